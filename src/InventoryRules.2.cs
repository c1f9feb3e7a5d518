using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Zen;
using Zen.Lib;
using SyleMex.Lib;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class InventoryRules
{
    public enum DropStyle
    {
        Vanilla,
        CameraDirection,
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.StackAll))]
    [HarmonyPriority(Priority.VeryLow)]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony")]
    private static IEnumerable<CodeInstruction> Inventory_StackAll_Transpile(IEnumerable<CodeInstruction> codes)
    {
        // GetAllItemsIntercept(Inventory) -> List<ItemData>
        List<ItemDrop.ItemData> GetAllItemsIntercept(Inventory inventory)
        {
            // Only the local player's own inventory is filtered; any other inventory, such as a
            // container, gets the full item list.
            bool isAffectsLocalPlayer = Player.m_localPlayer && Player.m_localPlayer.GetInventory() == inventory;

            if (!isAffectsLocalPlayer) return inventory.GetAllItems();

            // Row 0 is the hotbar, so with the exclusion on only items with y > 0 pass; -1 lets
            // every row through.
            int hotbarRow = Configs.StackingExcludeHotbar.Value ? 0 : -1;

            bool excludeEquip = Configs.StackingExcludeEquipable.Value;

            // A new filtered list is returned, so StackAll never sees the excluded items and
            // cannot pull from them.
            return inventory.GetAllItems()
                .Where(item => item.m_gridPos.y > hotbarRow)
                .Where(item => !excludeEquip || !item.IsEquipable())
                .ToList();
        }

        // IL patching to call our version of GetAllItems.
        return Transpilers.MethodReplacer(codes,
            AccessTools.Method(typeof(Inventory), nameof(Inventory.GetAllItems), Array.Empty<Type>()),
            ((Func<Inventory, List<ItemDrop.ItemData>>)GetAllItemsIntercept).Method
        );
    }

    // We are replacing with our version of GetAllItems, and combining stacks before sorting.
    // But on vanilla flow, if practically, there are no items to move to different stacks.
    // Therefore, invoking CombineStacks runs only when all stacks are full and can't put elsewhere.
    [HarmonyPrefix]
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.StackAll))]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony")]
    private static void Inventory_StackAll_Prefix(Inventory __instance)
    {
        // Runs before StackAll, so stacks are merged inside this inventory before anything is
        // moved out.
        if (!Configs.StackingCombineExisting.Value) return;
        CombineStacks(__instance);
    }

    /// <summary>
    /// Merges partial stacks of the same item, quality and world level, then removes the stacks
    /// left empty.
    /// </summary>
    [RequireNoForeignCallers]
    public static void CombineStacks(this Inventory inventory)
    {
        // Local data to work with (list)
        List<ItemDrop.ItemData> allItems = inventory.GetAllItems()
            .OrderByDescending(item => item.m_gridPos.y)
            .ThenBy(item => item.m_gridPos.x)
            .ToList();

        // Loop through list, prioritizing combining into upper left first.
        foreach ((ItemDrop.ItemData item, int i) in allItems.WithIndex())
        {
            // Each item only pulls from entries after it in the sorted list, so nothing is moved
            // back into a stack it already filled.
            CombineAllStack(item, i);
        }

        // Cleanup
        inventory.GetAllItems()
            .RemoveAll(item => item.m_shared.m_maxStackSize > 1 && item.m_stack == 0);

        return;

        // Greedy algorithm to search through stacks for ones with open space. Not efficient.
        void CombineAllStack(ItemDrop.ItemData current, int startIndex)
        {
            // No point if we can't combine anyway.
            if (current.m_shared.m_maxStackSize <= 1) return;

            // The search starts after the current item; stacks before it have already been filled
            // or emptied.
            int searchIndex = startIndex + 1;
            // Stops when the stack is full or no donor is left, so the loop runs at most once per
            // later entry.
            while (current.m_stack < current.m_shared.m_maxStackSize)
            {
                ItemDrop.ItemData occupantData = GetNextFreeItemDataStack(current, searchIndex);

                // If no more stacks of similar data, give up.
                if (occupantData == null) break;

                int availableSpace = current.m_shared.m_maxStackSize - current.m_stack;
                // Example: max 50, current 30, donor 35 gives min(20, 35) = 20; the result is 50
                // and 15.
                int numMove = Math.Min(availableSpace, occupantData.m_stack);

                // Combine data into a stack.
                current.m_stack += numMove;
                occupantData.m_stack -= numMove;

                // A donor that still has items is found again at a later index only if it comes
                // later; a drained donor is skipped by the zero check.
                searchIndex++;
            }
        }

        // Combine full stack(s) first, then partials. Usually last entry is a partial stack
        // due to how the game behaves when picking up items, but anyway.
        ItemDrop.ItemData GetNextFreeItemDataStack(ItemDrop.ItemData searchItem, int startIndex)
        {
            for (int i = startIndex; i < allItems.Count; i++)
            {
                ItemDrop.ItemData occupantItem = allItems[i];
                // Items with different quality or world level never merge, even if they share a
                // name.
                if (occupantItem.m_shared.m_name != searchItem.m_shared.m_name
                    || occupantItem.m_quality != searchItem.m_quality
                    || occupantItem.m_worldLevel !=
                    searchItem.m_worldLevel) continue; // Irrelevant to searching item.
                if (occupantItem.m_stack <= 0) continue; // Ran out of data to give out.

                return occupantItem;
            }

            return null;
        }
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), typeof(string), typeof(int), typeof(int), typeof(bool))]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony")]
    private static void Inventory_RemoveItem(Inventory __instance)
    {
        // Sorting by ascending count makes the game find and remove items from the smallest stacks
        // first.
        if (!Configs.RemoveItemFromSmallestStack.Value) return;

        // Smaller = priority for the game to search for.
        __instance.m_inventory.Sort((item1, item2) => item1.m_stack - item2.m_stack);
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.DropItem))]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony")]
    private static void Humanoid_DropItem(Humanoid __instance)
    {
        if (__instance is not Player player) return;
        // Only the local player is turned, so other humanoids keep vanilla drop behaviour.
        if (Player.m_localPlayer != player) return;

        switch (Configs.DiscardStyle.Value)
        {
            case DropStyle.Vanilla:
                return;

            case DropStyle.CameraDirection:
                Transform transform = player.transform;
                // The vertical part is zeroed so the player turns only on the horizontal plane,
                // however far the camera tilts.
                transform.forward = GameCamera.instance.transform.forward with {y = 0};
                // Look direction and facing are set before the game drops the item, so it is
                // thrown toward the camera.
                player.SetLookDir(transform.forward);
                player.FaceLookDirection();
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Game), nameof(Game.SpawnPlayer))]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony")]
    private static void Game_SpawnPlayer(Game __instance, Player __result)
    {
        // Only on a profile's first spawn; the player is stripped, then given the default items,
        // so starting gear comes only from GiveDefaultItems.
        if (!__instance.m_playerProfile.m_firstSpawn) return;
        Logging<Plugin>.Info("Init new players to have config defined starting gear");
        __result.UnequipAllItems();
        __result.GetInventory().RemoveAll();
        __result.GiveDefaultItems();
    }
}
