/*
 * Makes the game's forced case in chat switchable. A Harmony transpiler rewrites Chat.AddString so
 * its ToUpper call and the next ToLowerInvariant call go through Upper and Lower, which change the
 * text only while the option is on.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class ChatForceCase
{
    /// <summary>
    /// Replaces the game's upper-casing of shouts and lower-casing of whispers with calls that
    /// change the case only while <see cref="Configs.ChatForceCase"/> is on.
    /// </summary>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Chat), nameof(Chat.AddString))]
    private static IEnumerable<CodeInstruction> Chat_AddString_Transpiler(IEnumerable<CodeInstruction> codes)
    {
        var toUpper = AccessTools.Method(typeof(string), nameof(string.ToUpper), Type.EmptyTypes);
        var toLower = AccessTools.Method(typeof(string), nameof(string.ToLowerInvariant), Type.EmptyTypes);

        // The second search starts after the first replacement, so the lower-casing must come
        // after the upper-casing in the IL; if either is absent, ThrowIfInvalid throws rather than
        // leave the method half rewritten.
        return new CodeMatcher(codes)
            .MatchStartForward(new CodeMatch(code => code.Calls(toUpper)))
            .ThrowIfInvalid("Unable to match IL sequence: ToUpper")
            .SetAndAdvance(OpCodes.Call, ((Func<string, string>)Upper).Method)
            .MatchStartForward(new CodeMatch(code => code.Calls(toLower)))
            .ThrowIfInvalid("Unable to match IL sequence: ToLowerInvariant")
            .SetAndAdvance(OpCodes.Call, ((Func<string, string>)Lower).Method)
            .InstructionEnumeration();
    }

    /// <summary>
    /// The option is read on every message, so switching it takes effect at once.
    /// </summary>
    private static string Upper(string text) => Configs.ChatForceCase.Value ? text.ToUpper() : text;

    private static string Lower(string text) => Configs.ChatForceCase.Value ? text.ToLowerInvariant() : text;
}
