/*
 * Replaces what the container "take all" button does with one of three modes. While a container is
 * open, Hud_Update runs each frame, picks a mode with GetMoveMode, stores it in _takeMode and
 * relabels the button to match. The transpiler sends the Inventory.MoveAll call inside
 * InventoryGui.OnTakeAll to InventoryMoveAll_Intercept, which reads _takeMode. Stacks tops up the
 * player's partial stacks, Weight moves the lightest items until the carry limit, and All keeps
 * the plain MoveAll. InventoryChangedEvent holds back Inventory.Changed during bulk moves and then
 * fires it once for both inventories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zen.Lib;
using static Zen.Logging<SyleMex.Plugin>;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class InventoryTakeAll
{
    private enum TakeMode
    {
        Stacks,
        Weight,
        All
    }

    /// <summary>
    /// Written every frame by Hud_Update and read by the intercept when the button is pressed, so
    /// the action matches the label last shown; before any write it holds Stacks, the enum's
    /// default.
    /// </summary>
    private static TakeMode _takeMode;

    #region Extensions

    /// <summary>
    /// Items match when their prefab names are equal, whatever their stack counts.
    /// </summary>
    private static bool IsSameName(this ItemDrop.ItemData item, ItemDrop.ItemData other) => 
        item.GetPrefabName() == other.GetPrefabName();

    #endregion

    #region Label

    private static TMP_Text _takeAllButtonLabel;

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Hud), nameof(Hud.Update))]
    private static void Hud_Update()
    {
        if (!Configs.EnableTakeStacks.Value) return;
        
        InventoryGui inventoryGui = InventoryGui.instance;
        // The label only changes while a container is shown, so _takeMode keeps its last value
        // once the container closes.
        if (!inventoryGui || !inventoryGui.m_currentContainer) return;
        
        Inventory playerInv = Player.m_localPlayer.GetInventory();
        Inventory containerInv = inventoryGui.m_currentContainer.GetInventory();

        if (playerInv == null || containerInv == null) return;

        _takeMode = GetMoveMode(playerInv, containerInv);

        string labelKey = _takeMode switch
        {
            TakeMode.Stacks => "$inventory_take_stacks",
            TakeMode.Weight => "$inventory_take_weight",
            TakeMode.All => "$inventory_takeall",
            _ => throw new ArgumentOutOfRangeException()
        };

        // Looked up once and cached; Unity's overloaded null check fetches it again if the cached
        // label was destroyed.
        if (!_takeAllButtonLabel)
        {
            _takeAllButtonLabel = inventoryGui.m_takeAllButton.GetComponentInChildren<TMP_Text>();
        }
            
        // The $-prefixed key is resolved to display text through Localize.
        _takeAllButtonLabel.text = labelKey.Localize();
    }

    #endregion

    #region Logic

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTakeAll))]
    private static IEnumerable<CodeInstruction> InventoryGui_OnTakeAll_Transpiler(IEnumerable<CodeInstruction> codes)
    {
        System.Reflection.MethodInfo toBeReplaced = AccessTools.Method(typeof(Inventory), nameof(Inventory.MoveAll));
        Action<Inventory, Inventory> replacement = InventoryMoveAll_Intercept; // Must be declared first to get .Method
    
        // Every MoveAll call in OnTakeAll is swapped for the static intercept; the instance the
        // call was made on becomes its first argument, which is why the intercept takes (destInv,
        // sourceInv).
        return Transpilers.MethodReplacer(codes, toBeReplaced, replacement.Method);
    }

    private static void InventoryMoveAll_Intercept(Inventory destInv, Inventory sourceInv)
    {
        // With the feature off, the button behaves exactly like the replaced MoveAll call.
        if (!Configs.EnableTakeStacks.Value)
        {
            destInv.TakeAll(sourceInv);
            return;
        }

        Info($"Move mode: {_takeMode}");
            
        switch (_takeMode)
        {
            case TakeMode.Stacks:
                destInv.TakeStacks(sourceInv);
                break;
            case TakeMode.Weight:
                destInv.TakeWeightLimit(sourceInv);
                break;
            case TakeMode.All:
                destInv.TakeAll(sourceInv);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Partial player stacks with matching items in the container give Stacks, for example 30 of 50
    /// wood with wood in the chest. Otherwise, Weight is chosen if the container's lightest item
    /// fits under the carry limit, else All. An empty container yields a null item, so CanCarryMore
    /// is false and All is chosen.
    /// </summary>
    private static TakeMode GetMoveMode(Inventory destInv, Inventory sourceInv)
    {
        bool HasIncompleteStacks() => GetIncompleteSourceStacks(destInv, sourceInv).Any();

        bool CanCarryMore()
        {
            ItemDrop.ItemData nextItem = GetItemsByWeight(sourceInv).FirstOrDefault();
            return nextItem != null && destInv.GetTotalWeight() + nextItem.GetWeight() <= Player.m_localPlayer.GetMaxCarryWeight();
        }

        if (!HasIncompleteStacks())
        {
            if (!CanCarryMore())
            {
                // No incomplete stacks → no room in backpack
                return TakeMode.All;
            }
                
            // No incomplete stacks, and still room in backpack
            // Sort by weight and fill backpack
            return TakeMode.Weight;
        }
            
        // Fill incomplete stacks
        return TakeMode.Stacks;
    }
    
    #endregion

    #region TakeStacks

    private static void TakeStacks(this Inventory destInv, Inventory sourceInv)
    {
        Info("Fill stacks");
            
        // Each matching container item fills every same-name player stack in turn; stacks that
        // filled up earlier in this loop just take 0.
        foreach (ItemDrop.ItemData item in GetIncompleteSourceStacks(destInv, sourceInv))
        {
            destInv.FillStacksFrom(item);
        }

        if (Configs.StackingCombineExisting.Value)
        {
            // Merges partial stacks the player already had, after the container items have been
            // poured in.
            InventoryRules.CombineStacks(destInv);
        }
        
        // Stackable container items that were emptied are removed directly from the backing list;
        // non-stackable items are left untouched.
        sourceInv.m_inventory.RemoveAll(item => item.m_shared.m_maxStackSize > 1 && item.m_stack == 0);

        InventoryChangedEvent.Invoke(destInv, sourceInv);
    }

    private static void FillStacksFrom(this Inventory destInv, ItemDrop.ItemData sourceItem)
    {
        Info($"Filling stack from {sourceItem.GetName()}");
            
        // Example with a max stack of 50: a player stack at 30 and a source stack of 45 gives
        // target 20, so 20 is added and the source drops to 25. A second stack at 10 then takes
        // all 25, and the loop stops at 0.
        foreach (ItemDrop.ItemData item in destInv.GetAllItems().Where(d => d.IsSameName(sourceItem)))
        {
            int source = sourceItem.m_stack;
            int target = item.m_shared.m_maxStackSize - item.m_stack;

            int add = Math.Min(source, target);
            item.m_stack += add;
            sourceItem.m_stack -= add;
        
            Info($"Added {add} to stack of {item.GetName()}");
            if (sourceItem.m_stack < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sourceItem), sourceItem.m_stack, "Source stack is less than 0");
            }

            if (sourceItem.m_stack == 0)
            {
                break;
            }
        }
    }
    
    #endregion

    #region TakeWeightLimit

    /// <summary>
    /// Sorted lightest first, using each item's full stack weight.
    /// </summary>
    private static IEnumerable<ItemDrop.ItemData> GetItemsByWeight(this Inventory inv) => inv.GetAllItems().OrderBy(item => item.GetWeight());

    private static void TakeWeightLimit(this Inventory destInv, Inventory sourceInv)
    {
        Info("Take weight limit");

        // Take as many stacks as possible
        InventoryChangedEvent.CanInvoke = false;
        
        // Changed stays blocked for the whole loop, so each MoveItemToThis fires no event; one
        // combined event is raised after it is unblocked.
        foreach (ItemDrop.ItemData item in GetItemsByWeight(sourceInv))
        {
            // Update weight calc
            destInv.UpdateTotalWeight();

            // Move to backpack if not too heavy
            if (destInv.GetTotalWeight() + item.GetWeight() <= Player.m_localPlayer.GetMaxCarryWeight())
            {
                destInv.MoveItemToThis(sourceInv, item);
                continue;
            }

            // The list is sorted lightest first, so once one item does not fit, no later one can.
            // Example: limit 300, load 290, items 5 and 8: the 5 moves (295), then 8 would make
            // 303, so the loop stops.
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$se_max_carryweight");
            break;
        }
        
        InventoryChangedEvent.CanInvoke = true;
        InventoryChangedEvent.Invoke(destInv, sourceInv);
    }

    #endregion

    #region TakeAll

    /// <summary>
    /// Keeps the game's own behaviour: everything is moved regardless of weight.
    /// </summary>
    private static void TakeAll(this Inventory destInv, Inventory sourceInv) => destInv.MoveAll(sourceInv);

    #endregion

    #region Helper

    /// <summary>
    /// The name set is built right away from player items still below their max stack size. The
    /// returned weight-ordered filter over the container runs lazily, when it is enumerated.
    /// </summary>
    private static IEnumerable<ItemDrop.ItemData> GetIncompleteSourceStacks(Inventory destInv, Inventory sourceInv)
    {
        HashSet<string> incomplete = destInv.GetAllItems().Where(item => item.m_stack < item.m_shared.m_maxStackSize)
                                            .Select(item => item.GetPrefabName()).ToHashSet();

        return GetItemsByWeight(sourceInv)
               .Where(item => incomplete.Contains(item.GetPrefabName()));
    }

    #endregion

    /// <summary>
    /// Prevents the client from being spammed with inventory changed events
    /// </summary>
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.Changed))]
    [HarmonyPriority(Priority.High)]
    private static class InventoryChangedEvent
    {
        /// <summary>
        /// Shared static switch: while it is false, the Prefix returns false and Harmony skips the
        /// real Inventory.Changed.
        /// </summary>
        public static bool CanInvoke = true;

        [UsedImplicitly]
        private static bool Prefix() => CanInvoke;

        /// <summary>
        /// These calls go through the patched Changed too, so CanInvoke must already be true, which
        /// is why TakeWeightLimit resets it before calling this.
        /// </summary>
        public static void Invoke(params Inventory[] inventories)
        {
            foreach (Inventory inventory in inventories)
            {
                inventory.Changed();
            }
        }
    }
}
