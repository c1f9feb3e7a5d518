/*
 * Silences the Character.Message calls inside Player.Repair unless NoticeShowPieceRepair is on, by
 * rerouting each of them through a forwarding check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class NoticePieceRepair
{
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Player), nameof(Player.Repair))]
    [HarmonyPriority(Priority.Last)]
    private static IEnumerable<CodeInstruction> Player_Repair(
        IEnumerable<CodeInstruction> codes)
    {
        // The local function takes the character first, then Message's own parameters, matching
        // the instance call it replaces; Priority.Last runs this transpiler after the others.
        MethodInfo targetMethod = AccessTools.DeclaredMethod(typeof(Character), nameof(Character.Message));
        void MessageIntercept(Character character, MessageHud.MessageType type, string msg, int amount, Sprite icon,
            bool log)
        {
            if (Configs.NoticeShowPieceRepair.Value)
            {
                character.Message(type, msg, amount, icon, log);
            }
        }

        Action<Character, MessageHud.MessageType, string, int, Sprite, bool> intercept = MessageIntercept;
        return codes.MethodReplacer(targetMethod, intercept.Method);
    }
}
