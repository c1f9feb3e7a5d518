using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace SyleMex.Section;

[HarmonyPatch]
internal class StatusEffectRules
{
	/// <summary>
	/// Replaces the existing <see cref="StatusEffect.m_icon"/> check with a call to <see cref="ShowStatusEffect"/>.
	/// </summary>
	[HarmonyTranspiler]
	[HarmonyPatch(typeof(SEMan), nameof(SEMan.GetHUDStatusEffects))]
	private static IEnumerable<CodeInstruction> SEMan_GetHUDStatusEffects_Transpiler(IEnumerable<CodeInstruction> codes)
	{
		var method = ((System.Func<StatusEffect, List<StatusEffect>, bool>)ShowStatusEffect).Method;
		var targetSequence = new[]
		{
			new CodeMatch(OpCodes.Ldloc_1),
			new CodeMatch(OpCodes.Ldfld, AccessTools.Field(typeof(StatusEffect), nameof(StatusEffect.m_icon))),
			new CodeMatch(OpCodes.Call),
		};

		// Keeps ldloc_1 (the effect) and replaces the m_icon load with ldarg_1 (the list). The
		// next call becomes ShowStatusEffect, taking (effect, list) and leaving a bool.
		return new CodeMatcher(codes)
			.MatchStartForward(targetSequence)
			.ThrowIfInvalid("Unable to match IL sequence")
			.Advance(1)
			.SetAndAdvance(OpCodes.Ldarg_1, null)
			.Set(OpCodes.Call, method)
			.InstructionEnumeration();
	}

	/// <summary>
	/// Overrides whether the <paramref name="statusEffect"/> on the <paramref name="effects"/> list will be displayed.
	/// </summary>
	private static bool ShowStatusEffect(StatusEffect statusEffect, List<StatusEffect> effects)
	{
		// The hide list applies only to the HUD's temporary effects list. Other lists keep the
		// plain icon check, and names match ignoring case.
		if (effects == Hud.m_instance.m_tempStatusEffects)
		{
			return statusEffect.m_icon && !Configs.HideStatusEffects.Value.Contains(statusEffect.m_name, true);
		}

		return statusEffect.m_icon;
	}
}
