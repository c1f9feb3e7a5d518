/*
 * Rewrites SEMan.GetHUDStatusEffects at the IL sequence that loads an effect, reads its m_icon and
 * calls a method on it. The effect load is kept, the field read becomes a load of the list
 * argument, and the call becomes ShowStatusEffect. For the HUD's temporary list, effects whose
 * names appear in the HideStatusEffects setting are left out. Patching throws if the sequence is
 * not found.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;


namespace SyleMex.Section;

[HarmonyPatch]
// ReSharper disable once InconsistentNaming
internal class StatusEffectRules
{
  [HarmonyTranspiler]
  [HarmonyPatch(typeof(SEMan), nameof(SEMan.GetHUDStatusEffects))]
  private static IEnumerable<CodeInstruction> SEMan_GetHUDStatusEffects_Transpiler(
    IEnumerable<CodeInstruction> codes)
  {
    System.Func<StatusEffect, List<StatusEffect>, bool> showStatusEffect = ShowStatusEffect;

    return new CodeMatcher(codes)
      .MatchStartForward(OpCodes.Ldloc_1,
        new CodeMatch(OpCodes.Ldfld, AccessTools.Field(typeof(StatusEffect), nameof(StatusEffect.m_icon))),
        OpCodes.Call)
      .ThrowIfInvalid("Unable to match IL sequence")
      .Advance(1)
      .SetAndAdvance(OpCodes.Ldarg_1, null)
      .Set(OpCodes.Call, showStatusEffect.Method)
      .InstructionEnumeration();
  }

  private static bool ShowStatusEffect(StatusEffect statusEffect, List<StatusEffect>? effects)
  {
    if (effects == Hud.instance.m_tempStatusEffects)
      return statusEffect.m_icon &&
             !Configs.HideStatusEffects.Value.Contains(statusEffect.m_name, true);

    // Any list other than the HUD's temporary list keeps the original icon check.
    return statusEffect.m_icon;
  }
}
