/*
 * Harmony patches give item and store tooltips a detail or summary text kept per tooltip, and
 * redraw the shown tooltip when its state changes. The inventory grid and the store list store an
 * ITooltipData for each tooltip through SetData, and the rewritten UpdateTextElements reads
 * GetDynamic wherever it used to read m_text. A LateUpdate prefix compares a StateID snapshot of
 * the current tooltip with the last one and redraws on any difference. A disabled tooltip or a
 * change to a shown inventory drops the stored data and resets the last state; the dictionary and
 * _lastStateID are static and shared by every tooltip.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Text;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zen.Lib;
using static System.Reflection.Emit.OpCodes;

namespace SyleMex.Section {
  [HarmonyPatch]
  static class TooltipState {
    enum TipStyle {
      Detail, Summary
    }

    /// <summary>
    /// Value equality over topic, style, multicraft flag and equipped flag, so a change in any one
    /// of them makes the tooltip count as changed and be redrawn.
    /// </summary>
    readonly struct StateID : IEquatable<StateID> {
      [UsedImplicitly] readonly string _topic;
      [UsedImplicitly] readonly TipStyle _style;
      [UsedImplicitly] readonly bool _isMulticraft;
      [UsedImplicitly] readonly bool _isEquipped;

      public StateID(UITooltip tooltip) {
        _topic       = tooltip.m_topic;
        _style       = CurrentStyle;
        _isMulticraft = CraftingPanel.IsMulticraftPressed;
        // True only when the stored data is a TooltipDataItem with a non-null Item whose
        // m_equipped is set; a tooltip with no data, or with other data, gives false.
        _isEquipped   = TooltipData.TryGetValue(tooltip, out var tipData) && (tipData as TooltipDataItem)?.Item is { } item && item.m_equipped;
      }

      public override string ToString() {
        var builder = new StringBuilder();
        builder.Append("StateID");
        builder.Append(" { ");
        if (PrintMembers(builder)) { builder.Append(' '); }

        builder.Append('}');
        return builder.ToString();
      }

      bool PrintMembers(StringBuilder builder) => false;

      public static bool operator !=(StateID left, StateID right) => !(left == right);
      public static bool operator ==(StateID left, StateID right) => left.Equals(right);

      /// <summary>
      /// Folds the four fields into one hash by multiplying the running value by a fixed constant
      /// before adding the next field's hash.
      /// </summary>
      public override int GetHashCode() {
        int hashCode = EqualityComparer<string>.Default.GetHashCode(_topic);
        hashCode = hashCode * -1521134295 + EqualityComparer<TipStyle>.Default.GetHashCode(_style);
        hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_isMulticraft);
        hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_isEquipped);
        return hashCode;
      }

      public override bool Equals(object obj) => obj is StateID && Equals((StateID) obj);
      public                bool Equals(StateID other) {
        return EqualityComparer<string >.Default.Equals(_topic, other._topic) &&
               EqualityComparer<TipStyle>.Default.Equals(_style, other._style) &&
               EqualityComparer<bool     >.Default.Equals(_isMulticraft, other._isMulticraft) &&
               EqualityComparer<bool     >.Default.Equals(_isEquipped, other._isEquipped);
      }
    }

    /// <summary>
    /// Resetting this to default gives a null topic, Detail (the enum's first value) and both flags
    /// false, so the next check differs for any tooltip whose topic is not null.
    /// </summary>
    static StateID _lastStateID = default;
    static TipStyle CurrentStyle => TooltipSummary.IsDetailMode() ? TipStyle.Detail : TipStyle.Summary;

    static readonly Dictionary<UITooltip, ITooltipData> TooltipData = new Dictionary<UITooltip, ITooltipData>();

    public static void SetData(this UITooltip tooltip, ITooltipData tipData) {
      TooltipData[tooltip] = tipData;
    }

    public static bool IsLastStateChanged(this UITooltip tooltip) => IsLastStateChanged(tooltip, out _);
    /// <summary>
    /// Also reports a change whenever this tooltip is not UITooltip.m_current, even if the
    /// snapshots match.
    /// </summary>
    static         bool IsLastStateChanged(this UITooltip tooltip, out StateID current) {
      current = new StateID(tooltip);
      return UITooltip.m_current != tooltip || _lastStateID != current;
    }

    /// <summary>
    /// With the feature off, or with no stored data, this returns the vanilla m_text; otherwise it
    /// returns Detail() or Summary() for the style in effect at the time of the call.
    /// </summary>
    public static string GetDynamic(this UITooltip tooltip) {
      if (!TooltipSummary.IsFeatureEnabled) {
        return tooltip.m_text;
      }

      if (TooltipData.TryGetValue(tooltip, out var tipData)) {
        return CurrentStyle == TipStyle.Detail ? tipData.Detail() : tipData.Summary();
      }

      Zen.Logging<Plugin>.Debug("Summary TooltipData is missing, falling back to vanilla tooltip");
      return tooltip.m_text;
    }

    /// <summary>
    /// The transpiler emits a call to this method's MethodInfo in place of every read of m_text.
    /// </summary>
    internal static string GetDynamicText(UITooltip tooltip) => GetDynamic(tooltip);


    [HarmonyPostfix]
    [HarmonyPatch(typeof(UITooltip), nameof(UITooltip.OnDisable))]
    static void UITooltip_OnDisable(UITooltip __instance) {
      TooltipData.Remove(__instance);
      // Resetting the last state forces a redraw the next time a tooltip is shown.
      _lastStateID = default;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.Changed))]
    static void Inventory_Changed(Inventory __instance) {
      if (!InventoryGui.IsVisible()) { return; }
      // Only the local player's inventory or the inventory of the open container grid counts;
      // changes to any other inventory leave the tooltips alone.
      if (Player.m_localPlayer.GetInventory() != __instance && !(InventoryGui.instance.ContainerGrid && InventoryGui.instance.ContainerGrid.GetInventory() == __instance)) { return; }
      // All stored data is dropped, not only that of the changed inventory, and the tooltip is
      // hidden so it gets rebuilt.
      TooltipData.Clear();
      _lastStateID = default(StateID);
      UITooltip.HideTooltip();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.CreateItemTooltip))]
    static void InventoryGrid_CreateItemTooltip(InventoryGrid __instance, ItemDrop.ItemData item, UITooltip tooltip) {
      // Rebuilding is skipped only when data already exists and the state is unchanged, which also
      // needs this tooltip to be the current one.
      if (TooltipData.ContainsKey(tooltip) && !tooltip.IsLastStateChanged()) { return; }

      var isCraftPanel = __instance is CraftingPanelGrid;
      // Passes -1 where the store path passes the trade item's stack count.
      var tipData      = new TooltipDataItem(item, isCraftPanel, -1);

      tooltip.SetData(tipData);
    }


    [HarmonyPrefix]
    [HarmonyPatch(typeof(UITooltip), nameof(UITooltip.LateUpdate))]
    static void UITooltip_LateUpdate(UITooltip __instance) {
      if (UITooltip.m_current != __instance) { return; }
      // The snapshot is stored before UpdateTextElements runs, so the next frame compares against
      // the state just drawn.
      if (__instance.IsLastStateChanged(out var current)) {
        _lastStateID = current;
        __instance.UpdateTextElements();
      }
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(UITooltip), nameof(UITooltip.UpdateTextElements))]
    static IEnumerable<CodeInstruction> UITooltip_UpdateTextElements(IEnumerable<CodeInstruction> codes) {
      var textField = AccessTools.DeclaredField(typeof(UITooltip), nameof(UITooltip.m_text));

      // Replaces each ldfld m_text with a call to GetDynamicText; the UITooltip already on the
      // stack becomes the argument, so the stack stays the same, e.g. ldarg.0, ldfld m_text
      // becomes ldarg.0, call GetDynamicText.
      return codes.Manipulator(c => c.Is(Ldfld, textField),
                               c => {
                                 c.opcode  = Call;
                                 c.operand = ((Func<UITooltip, string>) GetDynamicText).Method;
                               }
      );
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(StoreGui), nameof(StoreGui.FillList))]
    static IEnumerable<CodeInstruction> StoreGui_FillList(IEnumerable<CodeInstruction> codes) {
      // Every callvirt to UITooltip.Set in FillList is matched; ThrowIfInvalid throws when there
      // is none, and Repeat rewrites every match.
      var match = new CodeMatch(Callvirt, AccessTools.DeclaredMethod(typeof(UITooltip), nameof(UITooltip.Set)));
      Action<UITooltip, string, string, RectTransform, Vector2, Trader.TradeItem> intercept = SetTooltip;

      return new CodeMatcher(codes)
             .MatchStartForward(match).ThrowIfInvalid("Unable to match IL sequence")
             .Repeat(m => {
                       // Pushes local slot 7 as an extra sixth argument, which SetTooltip receives
                       // as its trade item, then turns the virtual call into a static call to
                       // SetTooltip.
                       m.InsertAndAdvance(new CodeInstruction(Ldloc_S, (byte) 7));
                       m.Set(Call, intercept.Method);
                     }
             ).InstructionEnumeration();

      // The receiver and the four arguments of the replaced Set call arrive as the first five
      // parameters, so the vanilla Set still runs before the data is stored.
      void SetTooltip(UITooltip tooltip, string  topic, string text, RectTransform anchor, Vector2 fixedPosition, Trader.TradeItem tradeItem) {
        tooltip.Set(topic, text, anchor, fixedPosition);
        ITooltipData tipData;
        // Unity's object test is false for a missing or destroyed prefab, which sends that case to
        // the text-based data below.
        if (tradeItem.m_prefab) {
          tipData = new TooltipDataItem(tradeItem.m_prefab.m_itemData, false, tradeItem.m_stack);
        } else {
          // Without a prefab, the detail is the vanilla text and the summary comes from the trade
          // item's tooltip.
          var summary = TooltipSummary.Format(tradeItem.m_tooltip, "", "").Localize();
          tipData = new TooltipData(text, summary);
        }

        tooltip.SetData(tipData);
      }
    }
  }
}
