using HarmonyLib;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using Zen;
using Zen.Lib;
using Zen.Lib.Config;
using static System.Linq.Enumerable;
using static HarmonyLib.Transpilers;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class InventoryRules
{
  public enum DropStyle
  {
    Vanilla,
    CameraDirection
  }

  //
  // Existing stacks can be combined before stacking happens
  //   - items from the first stack in the list will receive items from subsequent stacks
  //
  // The GetAllItems intercept will:
  // - prevent quickstack to move hotbar items
  // - prevent quickstack to move equippable items
  // - disable custom logic if the inventory isn't the local player's inventory
  //

  [HarmonyTranspiler]
  [HarmonyPatch(typeof(Inventory), nameof(Inventory.StackAll))]
  [HarmonyPriority(Priority.VeryLow)]
  private static IEnumerable<CodeInstruction> Inventory_StackAll_Transpile(IEnumerable<CodeInstruction> codes)
  {
    // Replaces every GetAllItems call inside StackAll, so filtering applies only to
    // quick-stacking.
    List<ItemDrop.ItemData> GetAllItemsIntercept(Inventory inventory)
    {
      // If there isn't a local player, or if the inventory isn't the player's inventory, then disable logic
      // Allows quickstack to function on storage containers normally
      if (!Player.m_localPlayer || Player.m_localPlayer.GetInventory() != inventory)
        return inventory.GetAllItems();

      // Exclude hotbar only
      var hotbarRow = Configs.StackingExcludeHotbar.Value ? 0 : -1;

      // Additional excluding of equipable items
      var excludeEquip = Configs.StackingExcludeEquipable.Value;

      return inventory.GetAllItems()
        .Where(item => item.m_gridPos.y > hotbarRow)
        .Where(item => !excludeEquip || !item.IsEquipable())
        .ToList();
    }

    // EmptyTypes selects the parameterless overload.
    var getAllItemsMethod = AccessTools.Method(typeof(Inventory), "GetAllItems", System.Type.EmptyTypes);
    var getAllItemsIntercept = ((System.Func<Inventory, List<ItemDrop.ItemData>>)GetAllItemsIntercept).Method;
    return Transpilers.MethodReplacer(codes, getAllItemsMethod, getAllItemsIntercept);
  }

  [HarmonyPrefix]
  [HarmonyPatch(typeof(Inventory), nameof(Inventory.StackAll))]
  private static void Inventory_StackAll_Prefix(Inventory __instance)
  {
    if (Configs.StackingCombineExisting.Value)
      CombineStacks(__instance);
  }

  public static void CombineStacks(this Inventory inventory)
  {
    // Bottom row first, then left to right. The earliest stack in this order receives items, so
    // hotbar stacks (row 0) give theirs up last.
    var allItems = inventory.GetAllItems()
      .OrderByDescending(item => item.m_gridPos.y)
      .ThenBy(item => item.m_gridPos.x)
      .ToList();

    // Combine items, iterating over every item
    foreach (var (current, startIndex) in allItems.WithIndex())
    {
      // Unstackable items are neither filled nor used as donors.
      if (current.m_shared.m_maxStackSize <= 1)
        continue;

      // Only later items are searched. Earlier items have already been filled, or have given what
      // they could.
      var i = startIndex + 1;
      while (current.m_stack < current.m_shared.m_maxStackSize)
      {
        var item = FindNextItemFrom(current, i, allItems);
        if (item == null)
          break;

        // Move the amount needed from the found item, or move the whole amount of the item if the item has less than we need to fill up
        // the current stack
        var moveAmount = System.Math.Min(current.m_shared.m_maxStackSize - current.m_stack, item.m_stack);
        current.m_stack += moveAmount;
        item.m_stack -= moveAmount;
        
        // Drained donors are skipped by the m_stack > 0 check, so stepping by one still reaches
        // the next donor.
        i++;
      }
    }

    // Remove empty items
    inventory.GetAllItems().RemoveAll(item => item.m_shared.m_maxStackSize > 1 && item.m_stack == 0);
  }

  [HarmonyPrefix]
  [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), typeof(string), typeof(int), typeof(int), typeof(bool))]
  private static void Inventory_RemoveItem(Inventory __instance)
  {
    // Sorts the inventory list itself, smallest stack first, so removal drains small stacks first
    // and the item order stays changed afterwards.
    if (Configs.RemoveItemFromSmallestStack.Value)
      __instance.m_inventory.Sort((item1, item2) => item1.m_stack.CompareTo(item2.m_stack));
  }

  [HarmonyPrefix]
  [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.DropItem))]
  private static void Humanoid_DropItem(Humanoid __instance)
  {
    if (__instance is not Player player || player != Player.m_localPlayer) return;

    switch (Configs.DiscardStyle.Value)
    {
      case DropStyle.Vanilla:
        break;
      case DropStyle.CameraDirection:
        var transform = player.transform;
        // Y is zeroed so the player only turns horizontally. This runs as a prefix so the drop
        // uses the new facing.
        transform.forward = GameCamera.instance.transform.forward with { y = 0f };
        player.SetLookDir(transform.forward);
        player.FaceLookDirection();
        break;
      default:
        throw new System.ArgumentOutOfRangeException();
    }
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Game), nameof(Game.SpawnPlayer))]
  private static void Game_SpawnPlayer(Game __instance, Player __result)
  {
    // Detect if this is a first spawn for the character, if it's not, don't do anything; if it is, then remove all items and apply new configured default items
    if (!__instance.m_playerProfile.m_firstSpawn)
      return;

    Logging<Plugin>.Info("Init new players to have config defined starting gear");
    // Unequip before RemoveAll so no equipped slot still points at a removed item.
    __result.UnequipAllItems();
    __result.GetInventory().RemoveAll();
    __result.GiveDefaultItems();
  }

  [HarmonyPrefix]
  [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
  private static void Player_OnSpawned(Player __instance)
  {
    var defaultRows = Configs.InventoryRowsDefault.Value;
    // -1 disables this setting.
    if (defaultRows == -1)
      return;
    
    // An existing key is kept, so the config only affects characters that don't have one yet.
    if (__instance.HaveUniqueKeyValueAny("invrows"))
      Logging<Plugin>.Message($"Ignoring config {Configs.InventoryRowsDefault.Definition.Key}, key already exists: invrows");
    else
    {
      Logging<Plugin>.Message($"Set default inventory rows: {defaultRows}");
      // Stored as the setting plus one, e.g. 2 is stored as 3.
      __instance.AddUniqueKeyValue("invrows", defaultRows + 1);
    }
  }

  private static ItemDrop.ItemData FindNextItemFrom(ItemDrop.ItemData searchItem, int startIndex, List<ItemDrop.ItemData> allItems)
  {
    for (var i = startIndex; i < allItems.Count; i++)
    {
      var item = allItems[i];

      // Same name, quality and world level count as one item; empty donors are skipped.
      if (item.m_shared.m_name == searchItem.m_shared.m_name 
          && item.m_quality == searchItem.m_quality 
          && item.m_worldLevel == searchItem.m_worldLevel
          && item.m_stack > 0)
      {
        return item;
      }
    }
    return null;
  }
}
