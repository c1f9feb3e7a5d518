/*
 * Adjusts the inventory tooltip. ApplyTooltipFormatDefaults edits the shared tooltip prefab: it
 * outlines the prefab's first child in dark gray and, when configured, gives its Topic text the
 * crafting-station font in small caps at size 28. The postfix strips the "$inventory_dmgmod: "
 * prefix from damage-modifier tooltip text.
 */
using HarmonyLib;
using Zen.Lib;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class TooltipFormat
{
    /// <summary>
    /// Looked up again on every access rather than cached.
    /// </summary>
    public static UnityEngine.GameObject TooltipPrefab => GlobalStatic.GetPrefab("InventoryTooltip");
    
    internal static void ApplyTooltipFormatDefaults()
    {
        UnityEngine.Transform container = TooltipPrefab.transform.GetChild(0);
        container.gameObject.AddOutline(2, UIColor.DarkGray);
        
        if (Configs.TooltipShowTitleNorse.Value)
        {
            TMPro.TMP_Text text = container.Find("Topic").GetComponent<TMPro.TMP_Text>();
            text.font = InventoryGui.instance.m_craftingStationName.font;
            text.fontStyle = TMPro.FontStyles.SmallCaps;
            text.fontSize = 28;
        }
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(SE_Stats), nameof(SE_Stats.GetDamageModifiersTooltipString))]
    private static void SE_Stats_GetDamageModifiersTooltipString(ref string __result)
        => __result = __result.Replace("$inventory_dmgmod: ", string.Empty);
}
