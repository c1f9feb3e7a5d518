/*
 * Swaps the string.Format call that builds the stack counter in HotkeyBar.UpdateIcons and
 * InventoryGrid.UpdateGui for ZenItemStatusColorize, which wraps the numbers in a color tag. Set
 * rewrites the matched call in place; the replacement takes the same three arguments, so the
 * surrounding IL stays valid.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using JetBrains.Annotations;
using Zen.Lib;

namespace SyleMex.Section;

/// <summary>Patch stack counter numbers.</summary>
[HarmonyPatch]
internal static class InvStackColor
{
    [UsedImplicitly]
    private static IEnumerable<System.Reflection.MethodInfo> TargetMethods() => new[]
    {
        AccessTools.DeclaredMethod(typeof(HotkeyBar), nameof(HotkeyBar.UpdateIcons)),
        AccessTools.DeclaredMethod(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui)),
    };

    [UsedImplicitly]
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> codes)
    {
        // A specific colorful method that will presumably return decorated string.
        var colorMethodInfo = ((System.Func<string, object, object, string>)ZenItemStatusColorize).Method;

        // Matching the highlighted IL block to replace.
        var matches = new CodeMatch[]
        {
            new (OpCodes.Ldfld, AccessTools.DeclaredField(typeof(ItemDrop.ItemData.SharedData), nameof(ItemDrop.ItemData.SharedData.m_maxStackSize))),
            new (OpCodes.Box),
            new (OpCodes.Call, AccessTools.DeclaredMethod(typeof(string), nameof(string.Format), new System.Type[] {typeof(string), typeof(object), typeof(object)})),
        };

        return new CodeMatcher(codes)
            .MatchEndForward(matches)
            .ThrowIfInvalid("Unable to match IL")
            .Set(OpCodes.Call, colorMethodInfo)
            .InstructionEnumeration();
    }

    /// <summary>
    /// With the option off it returns the plain string.Format result; otherwise the format string
    /// is ignored. Both arguments must be boxed ints. With max 20, a stack of 5 gets the partial
    /// color, 20 gets the full color, and 0 or 25 gets red.
    /// </summary>
    internal static string ZenItemStatusColorize(string format, object arg0, object arg1)
    {
        if (!Configs.ItemStackColorApply.Value) return string.Format(format, arg0, arg1);

        int stackSize = (int)arg0;
        int maxStackSize = (int)arg1;

        UIColor color = UIColor.White;

        if (stackSize <= 0) color = UIColor.Red;
        else if (stackSize > maxStackSize) color = UIColor.Red;
        else if (stackSize == maxStackSize) color = Configs.ItemStackColorFull.Value;
        else if (stackSize < maxStackSize) color = Configs.ItemStackColorPartial.Value;

        return $"<color={color}>{stackSize}/{maxStackSize}</color>";
    }
}
