/*
 * Replaces the container take-all button with a three-way action: topping up the player's partial
 * stacks, taking the lightest items up to the carry limit, or the plain move-all. A Hud.Update
 * prefix picks the mode each frame from the player and open container inventories, stores it in
 * _takeMode and relabels the button. A transpiler reroutes the Inventory.MoveAll call inside
 * InventoryGui.OnTakeAll to an intercept that acts on that stored mode, so a click does what the
 * last frame's label showed. The stack and weight paths change items directly and then raise
 * Inventory.Changed once for both inventories through the nested patch class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using JetBrains.Annotations;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using Zen.Lib;
using static Zen.Logging<SyleMex.Plugin>;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class InventoryTakeAll
{
    /// <summary>
    /// Written by the latest Hud.Update run and read by the intercept on click, so it reflects the
    /// inventories as they were in that frame.
    /// </summary>
    private static TakeMode _takeMode;
    /// <summary>
    /// Looked up once from the button's children; Unity's null check makes it be looked up again if
    /// the cached text object is destroyed.
    /// </summary>
    private static TMP_Text? _takeAllButtonLabel;

    /// <summary>
    /// Matches by prefab name, the same key GetIncompleteSourceStacks uses.
    /// </summary>
    private static bool IsSameName(this ItemDrop.ItemData item, ItemDrop.ItemData other)
    {
        return item.GetPrefabName() == other.GetPrefabName();
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Hud), nameof(Hud.Update))]
    private static void Hud_Update()
    {
        // With the feature off the label is left untouched, and the intercept falls back to the
        // plain move-all.
        if (!Configs.EnableTakeStacks.Value)
        {
            return;
        }

        InventoryGui? gui = InventoryGui.instance;
        // Unity's implicit bool treats a missing or destroyed GUI or container as false; with no
        // open container there is nothing to label.
        if (!gui || !gui.m_currentContainer)
        {
            return;
        }

        Inventory playerInv = Player.m_localPlayer.GetInventory();
        Inventory containerInv = gui.m_currentContainer.GetInventory();
        if (playerInv == null || containerInv == null)
        {
            return;
        }

        // Re-evaluated every frame, so the label follows the inventories as items move in or out.
        _takeMode = GetMoveMode(playerInv, containerInv);
        string labelKey = _takeMode switch
        {
            TakeMode.Stacks => "$inventory_take_stacks",
            TakeMode.Weight => "$inventory_take_weight",
            TakeMode.All => "$inventory_takeall",
            _ => throw new ArgumentOutOfRangeException()
        };

        if (!_takeAllButtonLabel)
        {
            _takeAllButtonLabel = gui.m_takeAllButton.GetComponentInChildren<TMP_Text>();
        }

        _takeAllButtonLabel!.text = labelKey.Localize();
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTakeAll))]
    private static IEnumerable<CodeInstruction> InventoryGui_OnTakeAll_Transpiler(
        IEnumerable<CodeInstruction> codes)
    {
        // OnTakeAll calls MoveAll as an instance method on the destination, so the static
        // replacement receives that instance as its first argument: destInv first, sourceInv
        // second.
        MethodInfo targetMethod = AccessTools.Method(typeof(Inventory), nameof(Inventory.MoveAll));
        Action<Inventory, Inventory> replacement = InventoryMoveAll_Intercept;
        return Transpilers.MethodReplacer(codes, targetMethod, replacement.Method);
    }

    private static void InventoryMoveAll_Intercept(Inventory destInv, Inventory sourceInv)
    {
        if (!Configs.EnableTakeStacks.Value)
        {
            TakeAll(destInv, sourceInv);
            return;
        }

        Info($"Move mode: {_takeMode}");
        switch (_takeMode)
        {
            case TakeMode.Stacks:
                TakeStacks(destInv, sourceInv);
                break;
            case TakeMode.Weight:
                TakeWeightLimit(destInv, sourceInv);
                break;
            case TakeMode.All:
                TakeAll(destInv, sourceInv);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Decision order: if any source item could top up a partial destination stack, Stacks;
    /// otherwise, if the lightest source item still fits under the carry limit, Weight; otherwise
    /// All. An empty source has no lightest item and yields All.
    /// </summary>
    private static TakeMode GetMoveMode(Inventory destInv, Inventory sourceInv)
    {
        if (!HasIncompleteStacks())
        {
            if (!CanCarryMore())
            {
                return TakeMode.All;
            }

            return TakeMode.Weight;
        }

        return TakeMode.Stacks;

        bool HasIncompleteStacks()
        {
            return GetIncompleteSourceStacks(destInv, sourceInv).Any();
        }

        bool CanCarryMore()
        {
            // Items come sorted lightest first, so if this one does not fit, none will.
            ItemDrop.ItemData? item = sourceInv.GetItemsByWeight().FirstOrDefault();
            return item != null && destInv.GetTotalWeight() + item.GetWeight() <= Player.m_localPlayer.GetMaxCarryWeight();
        }
    }

    private enum TakeMode
    {
        Stacks,
        Weight,
        All
    }

    private static void TakeStacks(this Inventory destInv, Inventory sourceInv)
    {
        Info("Fill stacks");
        // Source items come lightest first; each is poured into destination items of the same
        // prefab until it is empty. Items drained to zero stay in the source list until the
        // removal step after the loop.
        foreach (ItemDrop.ItemData sourceItem in GetIncompleteSourceStacks(destInv, sourceInv))
        {
            FillStacksFrom(destInv, sourceItem);
        }

        if (Configs.StackingCombineExisting.Value)
        {
            destInv.CombineStacks();
        }

        // remove empty stacks in source
        sourceInv.m_inventory.RemoveAll(
            item => item.m_shared.m_maxStackSize > 1 && item.m_stack == 0);

        // source inventory is implied to changed in iteration
        InventoryChangedEvent.Invoke(destInv, sourceInv);
    }

    /// <summary>
    /// Walks matching destination items in inventory order. Example: 30 in the source, destination
    /// stacks at 45/50 and 10/50: the first takes 5 (source 25), the second takes 25 (source 0) and
    /// the loop stops. A full stack has capacity 0 and takes nothing.
    /// </summary>
    private static void FillStacksFrom(this Inventory destInv, ItemDrop.ItemData sourceItem)
    {
        Info($"Filling stack from {sourceItem.GetName()}");
        foreach (ItemDrop.ItemData item in destInv.GetAllItems().Where(d => IsSameName(d, sourceItem)))
        {
            int sourceItemStack = sourceItem.m_stack;
            int stackCapacity = item.m_shared.m_maxStackSize - item.m_stack;
            int stacked = Math.Min(sourceItemStack, stackCapacity);
            item.m_stack += stacked;
            sourceItem.m_stack -= stacked;

            Info($"Added {stacked} to stack of {item.GetName()}");
            if (sourceItem.m_stack < 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(sourceItem), sourceItem.m_stack, "Source stack is less than 0");
            }

            if (sourceItem.m_stack == 0)
            {
                // stack is fully transfer into availale stacks
                break;
            }
        }
    }

    /// <summary>
    /// Ascending by GetWeight; both the mode check and TakeWeightLimit rely on this lightest-first
    /// order.
    /// </summary>
    private static IEnumerable<ItemDrop.ItemData> GetItemsByWeight(this Inventory inv)
    {
        return inv.GetAllItems().OrderBy(item => item.GetWeight());
    }

    private static void TakeWeightLimit(this Inventory destInv, Inventory sourceInv)
    {
        Info("Take weight limit");

        // Suppresses Inventory.Changed for each single move so both inventories are refreshed once
        // at the end; that is why the total weight has to be recomputed by hand inside the loop.
        InventoryChangedEvent.CanInvoke = false;
        foreach (ItemDrop.ItemData item in sourceInv.GetItemsByWeight())
        {
            // weight is not updated approriately when called
            destInv.UpdateTotalWeight();
            // Example: carry limit 300, destination at 290: an item of weight 8 moves (298), then
            // one of weight 5 would make 303, so the message shows and the loop stops; the
            // remaining items weigh at least as much.
            if (destInv.GetTotalWeight() + item.GetWeight() <= Player.m_localPlayer.GetMaxCarryWeight())
            {
                destInv.MoveItemToThis(sourceInv, item);
            }
            else
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$se_max_carryweight");
                break;
            }
        }

        InventoryChangedEvent.CanInvoke = true;
        InventoryChangedEvent.Invoke(destInv, sourceInv);
    }

    /// <summary>
    /// While CanInvoke is false the prefix returns false, which makes Harmony skip the original
    /// Inventory.Changed; Priority.First places this prefix ahead of other prefixes on that method.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.Changed))]
    [HarmonyPriority(Priority.First)]
    private static class InventoryChangedEvent
    {
        public static bool CanInvoke = true;

        [UsedImplicitly]
        private static bool Prefix()
        {
            return CanInvoke;
        }

        /// <summary>
        /// Raises Changed on each inventory passed; it only takes effect while CanInvoke is true,
        /// since these calls go through the same prefix.
        /// </summary>
        public static void Invoke(params Inventory[] inventories)
        {
            foreach (Inventory inv in inventories)
            {
                inv.Changed(false, false);
            }
        }
    }

    /// <summary>
    /// Game behaviour, used for All mode and when the feature is disabled.
    /// </summary>
    private static void TakeAll(this Inventory destInv, Inventory sourceInv)
    {
        destInv.MoveAll(sourceInv);
    }

    /// <summary>
    /// Builds the set of prefab names that still have room in the destination, then filters the
    /// source by it, lightest first. A single item with max stack 1 is never below its max, so such
    /// items never appear. The name set is built at once, but the source filter is lazy and reads
    /// the source again on each enumeration.
    /// </summary>
    private static IEnumerable<ItemDrop.ItemData> GetIncompleteSourceStacks(Inventory destInv, Inventory sourceInv)
    {
        HashSet<string> incomplete = destInv.GetAllItems()
            .Where(item => item.m_stack < item.m_shared.m_maxStackSize)
            .Select(item => item.GetPrefabName())
            .ToHashSet();
        return sourceInv.GetItemsByWeight().Where(item => incomplete.Contains(item.GetPrefabName()));
    }
}
