/*
 * Shows a wall-clock time label in the bottom-right corner of the HUD. Init starts a coroutine on
 * the Hud that rewrites the text once a minute, then applies the configured display mode: never,
 * always, or only while the system menu is open. The mode is re-applied when the setting changes
 * and when the menu opens or closes. The label is created lazily on first use, and it is shown
 * only while the coroutine handle is set. Hud destruction clears that handle, and Shutdown stops
 * the coroutine and destroys the label.
 */
using System;
using System.Collections;
using HarmonyLib;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SyleMex.Section;


[HarmonyPatch]
internal static class SystemClock
{
  public enum DisplayMode
  {
    Never,
    Always,
    SystemMenu
  }

  private static          TMP_Text?  _clockUI;
  private static          Coroutine? _updater;

  static SystemClock()
  {
    Configs.ShowSystemClock.SettingChanged += (_,_) => UpdateDisplayMode();
  }

  private static TMP_Text ClockUI
  {
    // Unity's null check also treats a destroyed label as missing, so a new one is built.
    get { return _clockUI ? _clockUI! : (_clockUI = CreateClockUI()); }
  }

  public static void Init()
  {
    if (ZNet.instance.IsDedicated()) return;

    // Starting the coroutine reads ClockUI, which creates the label before UpdateDisplayMode uses
    // it.
    _updater = Hud.instance.StartCoroutine(UpdateClock());
    UpdateDisplayMode();
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Hud), "OnDestroy")]
  private static void Hud_OnDestroy() => _updater = null;

  private static void ShowClock(bool isVisible)
  {
    if (_updater is null) return;
    if (ClockUI.gameObject.activeSelf != isVisible)
      ClockUI.gameObject.SetActive(isVisible);
  }

  private static void UpdateDisplayMode()
  {
    switch (Configs.ShowSystemClock.Value)
    {
      case DisplayMode.Never:
        ShowClock(false);
        break;

      case DisplayMode.SystemMenu:
        ShowClock(Menu.instance.m_root.gameObject.activeSelf);
        break;

      case DisplayMode.Always:
        ShowClock(true);
        break;

      default:
        throw new ArgumentOutOfRangeException();
    }
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Menu), "Show")]
  private static void Menu_Show() => UpdateDisplayMode();

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Menu), "Hide")]
  private static void Menu_Hide() => UpdateDisplayMode();

  private static IEnumerator UpdateClock()
  {
    // The loop ends once the Hud is gone.
    while (Hud.instance)
    {
      // "t" is the short time pattern of the current culture.
      ClockUI.text = DateTime.Now.ToString("t");

      // Calculate nearest interval based on seconds
      var secondsUntilNextMinute = 60 - DateTime.Now.Second;

      // Wait until next minute shifts
      yield return new WaitForSecondsRealtime(secondsUntilNextMinute);
    }
  }

  public static void Shutdown()
  {
    RemoveUI();
  }

  private static void RemoveUI()
  {
    // The coroutine can be stopped only through a Hud that still exists.
    if (_updater is not null && Hud.instance)
    {
      Hud.instance.StopCoroutine(_updater);
      _updater = null;
    }

    if (_clockUI) UnityEngine.Object.Destroy(_clockUI.gameObject);
  }

  private static TMP_Text CreateClockUI()
  {
    var go = new GameObject("SyleMex_RealtimeClock", typeof(RectTransform), typeof(TextMeshProUGUI));
    // The object stays inactive while it is parented and styled, then is activated at the end.
    go.SetActive(false);
    go.transform.SetParent(Hud.instance.m_rootObject.transform, false);

    var rect = (RectTransform)go.transform;
    rect.anchorMin        = new(1f, 0f); // Bottom right
    rect.anchorMax        = new(1f, 0f);
    rect.pivot            = new(1f, 0f);
    rect.sizeDelta        = new(200f, 50f);
    rect.anchoredPosition = new(-20f, -10f);

    var textMesh = go.GetComponent<TMP_Text>();
    textMesh.font          = Hud.instance.m_hoverName.font;
    textMesh.color         = Hud.instance.m_hoverName.color;
    // The style is copied from the HUD hover name, with the font size 3 points larger.
    textMesh.fontSize      = Hud.instance.m_hoverName.fontSize + 3;
    textMesh.fontSharedMaterial = Hud.instance.m_hoverName.fontSharedMaterial;
    textMesh.fontStyle     = Hud.instance.m_hoverName.fontStyle;
    textMesh.alignment     = TextAlignmentOptions.MidlineRight;
    textMesh.margin        = new(0, -5f, 0, 5f);

    go.SetActive(true);

    return textMesh;
  }
}
