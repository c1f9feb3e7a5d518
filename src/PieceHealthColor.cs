/*
 * Tints the piece health bar under the crosshair from red through yellow to green by its fill
 * value when ShowPieceHealthColor is on; ResetColor undoes the tint on the HUD's bar when a HUD
 * exists.
 */
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class PieceHealthColor
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Hud), nameof(Hud.UpdateCrosshair))]
    [HarmonyPriority(Priority.VeryLow)]
    private static void Hud_UpdateCrosshair(Hud __instance)
    {
        if (!Configs.ShowPieceHealthColor.Value)
        {
            return;
        }

        if (!__instance.m_pieceHealthRoot.gameObject.activeSelf)
        {
            return;
        }

        // VeryLow priority runs this postfix after the others, so its color is the one that
        // remains.
        __instance.m_pieceHealthBar.SetColor(AdjustColor(__instance.m_pieceHealthBar.m_value));
    }

    public static void ResetColor()
    {
        // reset color when revert the settings
        if (Hud.instance)
        {
            Hud.instance.m_pieceHealthBar.ResetColor();
        }
    }

    /// <summary>
    /// Hue scales from 0 (red) to 1/3 (green); a value of 0.5 gives hue 1/6, yellow. A non-positive
    /// maxValue returns plain red.
    /// </summary>
    private static Color AdjustColor(float value, float maxValue = 1, float saturation = 1, float brightness = 1)
    {
        if (maxValue <= 0)
        {
            return Color.red;
        }

        float clampedValue = Mathf.Clamp01(value / maxValue);

        float hue = Mathf.Clamp01(clampedValue) * 0.33333334f; // 0 for red, 0.333 for green
        float sat = Mathf.Clamp01(saturation);
        float bri = Mathf.Clamp01(brightness);
        return Color.HSVToRGB(hue, sat, bri);
    }
}
