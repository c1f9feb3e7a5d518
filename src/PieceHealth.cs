/*
 * NoticePieceRepair rewrites Player.Repair so that its calls to Character.Message go through a
 * wrapper that forwards the message only while the repair-notice option is on. PieceHealthColor
 * recolors the piece health bar after each crosshair update, shading it from red at zero health to
 * green at full health.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class NoticePieceRepair
{
  [HarmonyTranspiler]
  [HarmonyPatch(typeof(Player), "Repair")]
  [HarmonyPriority(Priority.Last)]
  private static IEnumerable<CodeInstruction> Player_Repair(IEnumerable<CodeInstruction> codes)
  {
    var OriginalMethod = AccessTools.DeclaredMethod(typeof(Character), "Message");
    Action<Character, MessageHud.MessageType, string, int, Sprite> ReplacementMethod = Message;

    return Transpilers.MethodReplacer(codes, OriginalMethod, ReplacementMethod.Method);
  }

  /// <summary>
  /// Takes the Character as its first parameter so it fits in place of the original instance call.
  /// </summary>
  internal static void Message(Character character, MessageHud.MessageType type, string msg, int amount, Sprite icon)
  {
    if (Configs.NoticeShowPieceRepair.Value)
      character.Message(type, msg, amount, icon);
  }
}



[HarmonyPatch]
internal static class PieceHealthColor
{
  [HarmonyPostfix]
  [HarmonyPatch(typeof(Hud), "UpdateCrosshair")]
  [HarmonyPriority(Priority.VeryLow)]
  private static void Hud_UpdateCrosshair(Hud __instance)
  {
    if (!Configs.ShowPieceHealthColor.Value) return;
    if (!__instance.m_pieceHealthRoot.gameObject.activeSelf) return;

    __instance.m_pieceHealthBar.SetColor(AdjustColor(__instance.m_pieceHealthBar.m_value));
  }

  public static void ResetColor()
  {
    if (Hud.instance)
      Hud.instance.m_pieceHealthBar.ResetColor();
  }

  private static Color AdjustColor(float value, float maxValue=1.0f, float saturation = 1.0f, float brightness = 1.0f)
  {
    if (maxValue <= 0)
      return Color.red;

    // The hue goes from 0 (red) to 120/360 (green); for example, a value of 0.5 gives hue 60/360,
    // which is yellow.
    var hue = Mathf.Clamp01(value / maxValue) * (120.0f / 360.0f);
    return Color.HSVToRGB(hue, Mathf.Clamp01(saturation), Mathf.Clamp01(brightness));
  }
}
