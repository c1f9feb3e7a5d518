using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace SyleMex.Section
{
    [HarmonyPatch]
    static class TooltipState
    {
        // Harmony priorities used to order the summary patches relative to other mods.
        const int SuperFirst = 1000;
        const int SuperLast = -200;

        // Original tooltip text and its summary replacement.
        class State
        {
            public string Original;
            public string Summary;
        }

        private static readonly Dictionary<UITooltip, State> States = new();

        private static State GetState(UITooltip tooltip)
        {
            if (!States.TryGetValue(tooltip, out var state))
            {
                States[tooltip] = state = new();
            }

            return state;
        }

        public static void SetSummary(this UITooltip tooltip, string summary)
        {
            var state = GetState(tooltip);

            // Preserve the original text, unless it is itself our own custom summary text. In that case ignore
            // it, and use the current (or set) original content, which will be used in detail mode. The null
            // delimiter is a hack here designed for detection only.
            if (!tooltip.m_text.EndsWith("\0!ZEN"))
            {
                state.Original = tooltip.m_text;
            }

            // Note - using styled tooltip body for summaries.
            state.Summary = summary + "\0!ZEN";
        }

        private static bool TryGetStateText(UITooltip tooltip, out string text)
        {
            text = null;
            if (!States.TryGetValue(tooltip, out var state))
            {
                return false;
            }

            // Both halves must be present before the text is swapped; otherwise the game's own
            // text is used unchanged.
            if (state.Original == null || state.Summary == null)
            {
                return false;
            }

            text = TooltipSummary.IsDetailMode() ? state.Original : state.Summary;
            return true;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(UITooltip), nameof(UITooltip.OnDisable))]
        private static void UITooltip_OnDisable(UITooltip __instance)
        {
            // The state is dropped when the tooltip is disabled, so a reused tooltip starts again
            // from the text the game sets next.
            States.Remove(__instance);
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(UITooltip), nameof(UITooltip.LateUpdate))]
        private static void UITooltip_LateUpdate(UITooltip __instance)
        {
            if (__instance != UITooltip.m_current)
            {
                // Only the currently shown tooltip is updated.
                return;
            }

            // This happens BEFORE Valheim's native behavior updates the text to be displayed.
            if (TryGetStateText(__instance, out var text) && __instance.m_text != text)
            {
                __instance.m_text = text;
                // Rebuilding here shows the new text at once when the detail key is pressed or
                // released during hovering.
                __instance.UpdateTextElements();
            }
        }

        [HarmonyTranspiler]
        [HarmonyPatch(typeof(UITooltip), nameof(UITooltip.UpdateTextElements))]
        private static IEnumerable<CodeInstruction> UITooltip_UpdateTextElements(IEnumerable<CodeInstruction> codes, ILGenerator gen)
        {
            string TextIntercept(UITooltip tooltip)
            {
                return TryGetStateText(tooltip, out string text) ? text : tooltip.m_text;
            }

            var matches = new[]
            {
                new CodeMatch(OpCodes.Ldfld, AccessTools.DeclaredField(typeof(UITooltip), nameof(UITooltip.m_text))),
            };

            return new CodeMatcher(codes, gen)
                .MatchStartForward(matches)
                .ThrowIfInvalid("Unable to match IL sequence")
                .Set(OpCodes.Call, ((System.Func<UITooltip, string>)TextIntercept).Method)
                .InstructionEnumeration();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.CreateItemTooltip))]
        [HarmonyPriority(SuperLast)]
        private static void InventoryGrid_CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip)
        {
            tooltip.SetSummary(item.GetTooltipSummary());
        }

        [HarmonyTranspiler]
        [HarmonyPatch(typeof(StoreGui), nameof(StoreGui.FillList))]
        private static IEnumerable<CodeInstruction> StoreGui_FillList(IEnumerable<CodeInstruction> codes, ILGenerator gen)
        {
            void SetTooltip(UITooltip tooltip, string topic, string text, RectTransform anchor, Vector2 fixedPosition, Trader.TradeItem tradeItem)
            {
                tooltip.Set(topic, text, anchor, fixedPosition);
                tooltip.SetSummary(tradeItem.m_prefab.m_itemData.GetTooltipSummary(tradeItem.m_stack));
            }

            // Replace the tooltip Set call with one that also receives the TradeItem, which holds the item and its stack.
            var matches = new[]
            {
                new CodeMatch(OpCodes.Callvirt, AccessTools.DeclaredMethod(typeof(UITooltip), nameof(UITooltip.Set))),
            };

            return new CodeMatcher(codes, gen)
                .MatchStartForward(matches)
                .ThrowIfInvalid("Unable to match IL sequence")
                // Load the TradeItem local (index 7) as the extra argument.
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldloc_S, (byte)7))
                .Set(OpCodes.Call, ((System.Action<UITooltip, string, string, RectTransform, Vector2, Trader.TradeItem>)SetTooltip).Method)
                .InstructionEnumeration();
        }
    }
}
