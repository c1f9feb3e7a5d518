/*
 * Restyles the shared inventory tooltip prefab and strips a label prefix from damage-modifier
 * tooltip text. ApplyTooltipFormatDefaults edits the prefab itself, adding a dark gray outline
 * and, if enabled, a Norse-styled title, so tooltips instantiated from it afterwards carry the
 * changes.
 */
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Zen.Lib;
using static System.Text.RegularExpressions.RegexOptions;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class TooltipFormat
{
	/// <summary>
	/// Looked up again on every access; nothing is cached.
	/// </summary>
	public static GameObject TooltipPrefab => GlobalStatic.GetPrefab("InventoryTooltip");

	internal static void ApplyTooltipFormatDefaults()
	{
		Transform container = TooltipPrefab.transform.GetChild(0);

		container.gameObject.AddOutline(2f, UIColor.DarkGray);

		// The title takes the crafting station name's font, in small caps at size 28.
		if (Configs.TooltipShowTitleNorse.Value)
		{
			TMP_Text title = container.Find("Topic").GetComponent<TMP_Text>();
			title.font = InventoryGui.instance.m_craftingStationName.font;
			title.fontStyle = FontStyles.SmallCaps;
			title.fontSize = 28;
		}
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(SE_Stats), nameof(SE_Stats.GetDamageModifiersTooltipString))]
	private static void SE_Stats_GetDamageModifiersTooltipString(ref string __result)
	{
		// Removes every occurrence of this token, together with its colon and space.
		__result = __result.Replace("$inventory_dmgmod: ", string.Empty);
	}
}
