/*
 * Shows the local time in the bottom-right corner of the HUD: never, always, or only while the
 * system menu is open, as ShowSystemClock selects. Init, skipped on a dedicated server, starts a
 * coroutine on the Hud that rewrites the label once a minute, then applies the display mode; the
 * mode is applied again when the setting changes or the menu shows or hides. The label is built on
 * first access to ClockUI and copies its look from the HUD's hover name. _updater also marks that
 * the clock runs: ShowClock does nothing while it is null, and it is cleared when the Hud is
 * destroyed.
 */
using System;
using System.Collections;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zen.Lib;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class SystemClock
{
	public enum DisplayMode { Never, Always, SystemMenu }

	static SystemClock()
	{
		Configs.ShowSystemClock.SettingChanged += (_, _) => UpdateDisplayMode();
	}

	private static TMP_Text _clockUI;
	/// <summary>
	/// Builds the label again when the field is null or its Unity object has been destroyed.
	/// </summary>
	private static TMP_Text ClockUI => _clockUI ? _clockUI : _clockUI = CreateClockUI();

	private static Coroutine _updater;

	public static void Init()
	{
		if (ZNet.instance.IsDedicated())
		{
			return;
		}

		_updater = Hud.instance.StartCoroutine(UpdateClock());
		UpdateDisplayMode();
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Hud), nameof(Hud.OnDestroy))]
	private static void Hud_OnDestroy()
	{
		// Clear this so that we don't attempt to stop the coroutine in Shutdown
		_updater = null;
	}

	private static void ShowClock(bool isVisible)
	{
		if (_updater is null)
		{
			return;
		}

		if (ClockUI.gameObject.activeSelf != isVisible)
		{
			ClockUI.gameObject.SetActive(isVisible);
		}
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
				// Thrown for any value outside the three DisplayMode members.
				throw new ArgumentOutOfRangeException();
		}
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Menu), nameof(Menu.Show))]
	private static void Menu_Show() => UpdateDisplayMode();

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Menu), nameof(Menu.Hide))]
	private static void Menu_Hide() => UpdateDisplayMode();

	private static IEnumerator UpdateClock()
	{
		// The loop ends once Hud.instance is gone.
		while (Hud.instance)
		{
			ClockUI.text = DateTime.Now.ToString("t");

			// Sleeps until the next minute boundary: at 12:30:45 the delay is 15 seconds. The
			// realtime wait ignores Time.timeScale.
			int delay = 60 - DateTime.Now.Second;
			yield return new WaitForSecondsRealtime(delay);
		}
	}

	public static void Shutdown()
	{
		RemoveUI();
	}

	private static void RemoveUI()
	{
		// The coroutine can be stopped only through the Hud that runs it, so this needs both the
		// handle and a live Hud.
		if (_updater != null && Hud.instance)
		{
			Hud.instance.StopCoroutine(_updater);
			_updater = null;
		}

		if (_clockUI)
		{
			UnityEngine.Object.Destroy(_clockUI.gameObject);
		}
	}

	private static TMP_Text CreateClockUI()
	{
		var gameObject = new GameObject("SyleMex_SystemClock", typeof(RectTransform));
		// Kept inactive while the transform and text are set up, then turned on at the end.
		gameObject.SetActive(false); // Defer activation

		gameObject.transform.SetParent(Hud.instance.m_rootObject.transform, false);

		var rectTransform = (RectTransform)gameObject.transform;
		// Anchor and pivot sit at the bottom-right corner, with the label placed 20 units left of
		// and 10 below that corner.
		rectTransform.anchorMin = new Vector2(1f, 0f);
		rectTransform.anchorMax = new Vector2(1f, 0f);
		rectTransform.pivot = new Vector2(1f, 0f);
		rectTransform.sizeDelta = new Vector2(200f, 50f);
		rectTransform.anchoredPosition = new Vector2(-20f, -10f);

		var tmp = gameObject.AddComponent<TextMeshProUGUI>();

		tmp.font = Hud.instance.m_hoverName.font;
		tmp.color = Hud.instance.m_hoverName.color;
		// Three points larger than the hover name text.
		tmp.fontSize = Hud.instance.m_hoverName.fontSize + 3;
		tmp.fontSharedMaterial = Hud.instance.m_hoverName.fontSharedMaterial;
		tmp.fontStyle = Hud.instance.m_hoverName.fontStyle;
		tmp.alignment = TextAlignmentOptions.BottomRight;
		tmp.margin = new Vector4(0, -5, 0, 5);

		gameObject.SetActive(true);

		return tmp;
	}
}
