/*
 * Rewrites the stack count text in the hotbar and inventory grid by replacing the string.Format
 * call that builds it with FormatStackAmount, which colours the count and can hide the maximum.
 * Harmony runs Transpiler over both methods named by TargetMethods.
 */
using HarmonyLib;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Zen.Lib;
using ItemData = ItemDrop.ItemData;
using ItemDataShared = ItemDrop.ItemData.SharedData;
using static HarmonyLib.AccessTools;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class InventoryStackAmountText
{
  public enum FormatStyle
  {
    Vanilla,
    HideMaxWhenFull,
    HideMaxAlways
  }

  // Target two methods which both use the same vanilla format style, and transpile them.
  [UsedImplicitly]
  private static IEnumerable<System.Reflection.MethodInfo> TargetMethods()
  {
    return new[] {
      DeclaredMethod(typeof(HotkeyBar), nameof(HotkeyBar.UpdateIcons)),
      DeclaredMethod(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))
    };
  }
  
  /// <summary>
  /// CodeMatcher finds the first ldfld m_maxStackSize, box, string.Format sequence and swaps the
  /// call's target. The replacement takes the same three arguments, so the stack stays valid and
  /// the format string is ignored. A method without this sequence makes the patch throw.
  /// </summary>
  [UsedImplicitly]
  private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> codes)
  {
    // C# string Format method precomputes the arguments, so this doesn't require a Calli to work with
    string FormatStackAmount(string format, object arg0, object arg1)
    {
      // The arguments arrive boxed, stack size first and maximum second.
      var stackSize = (int)arg0;
      var maxStackSize = (int)arg1;
      var color = UIColor.White;
      var stackFull = false;

      // A count of zero or less, or one over the maximum, is red; below the maximum uses the
      // partial colour; exactly full uses the full colour. For example, 30 of 50 is partial.
      if (stackSize <= 0)
        color = UIColor.Red;
      else if (stackSize > maxStackSize)
        color = UIColor.Red;
      else if (stackSize < maxStackSize)
        color = Configs.ItemStackColorPartial.Value;
      else if (stackSize == maxStackSize)
      {
        color = Configs.ItemStackColorFull.Value;
        stackFull = true;
      }

      string stackString;
      // Holding the detail key always shows the maximum. HideMaxWhenFull turns 50/50 into 50 but
      // keeps 30/50.
      var showMax = TooltipSummary.IsDetailKeyPressed() ? true : Configs.ItemStackFormatStyle.Value switch
      {
        FormatStyle.Vanilla => true,
        FormatStyle.HideMaxWhenFull => !stackFull,
        FormatStyle.HideMaxAlways => false,
        _ => throw new ArgumentOutOfRangeException()
      };
      stackString = showMax ? $"{stackSize}/{maxStackSize}" : stackSize.ToString();

      if (!Configs.ItemStackColorApply.Value)
        return stackString;

      return $"<color={color}>{stackString}</color>";
    }

    var stringFormat = DeclaredMethod(typeof(string), nameof(string.Format), new[] { typeof(string), typeof(object), typeof(object) });
    return new CodeMatcher(codes)
        .MatchEndForward(
          new CodeMatch(OpCodes.Ldfld, DeclaredField(typeof(ItemDataShared), nameof(ItemDataShared.m_maxStackSize))),
          new CodeMatch(OpCodes.Box), // int to object
          new CodeMatch(OpCodes.Call, stringFormat)
        )
        .ThrowIfInvalid("Unable to match IL")
        .Set(OpCodes.Call, ((Func<string, object, object, string>)FormatStackAmount).Method)
        .InstructionEnumeration();
  }
}
