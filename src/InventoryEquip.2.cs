/*
 * When the local player equips armour or gear, moves the item to a configured inventory grid cell
 * for its item type. If another item is already in that cell, the two items swap positions.
 * InitConfigs creates one setting per type, seeded from the defaults in SlotPositionsByType, and
 * keeps the dictionary in step with later changes. Repositioning is turned off when an item is
 * dropped onto the grid and turned back on after an item is selected in the inventory.
 */
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zen.Lib;
using Zen.Lib.Config;

namespace SyleMex.Section;

[PublicAPI]
[HarmonyPatch]
internal static class InventoryEquip
{
  private static bool _autoReposition = true;

  /// <summary>
  /// A position of (-1, -1) disables a type, because MoveToConfigPosition skips any cell outside
  /// the grid.
  /// </summary>
  private static readonly Dictionary<ItemDrop.ItemData.ItemType, Vector2i> SlotPositionsByType = new()
  {
    { ItemDrop.ItemData.ItemType.Helmet,   new(0, 1) },
    { ItemDrop.ItemData.ItemType.Chest,    new(0, 2) },
    { ItemDrop.ItemData.ItemType.Legs,     new(0, 3) },
    { ItemDrop.ItemData.ItemType.Shoulder, new(1, 1) },
    { ItemDrop.ItemData.ItemType.Utility,  new(1, 2) },
    { ItemDrop.ItemData.ItemType.Trinket,  new(1, 3) },
    { ItemDrop.ItemData.ItemType.Torch,    new(-1,-1) },
    { ItemDrop.ItemData.ItemType.Ammo,     new(-1,-1) },
    { ItemDrop.ItemData.ItemType.Shield,   new(-1,-1) },
  };


  internal static void InitConfigs(string sectionName)
  {
    // The keys are copied first because the loop writes values back into the same dictionary.
    var itemTypes = SlotPositionsByType.Keys.ToArray();
    foreach (var itemType in itemTypes)
    {
      var position = SlotPositionsByType[itemType];
      var config = Config.Define(false, sectionName, $"Assigned Slot {itemType}", new Vector2(position.x, position.y),
        $"The inventory slot position for {itemType} items when equipped.\r\n" +
        "Integer values only.  Set to -1 to disable.\r\n" +
        "Be careful that every slot is assigned to a different grid position.");

      SlotPositionsByType[itemType] = new(config.Value);
      // Each handler captures its own itemType, so a change to one setting updates only that
      // type's entry.
      config.SettingChanged += (_,_) => SlotPositionsByType[itemType] = new(config.Value);
    }
  }


  private static void MoveToConfigPosition(ItemDrop.ItemData item)
  {
    // Item types with no entry are never moved.
    if (!SlotPositionsByType.TryGetValue(item!.GetItemType(), out var position))
      return;

    var inventory = Player.m_localPlayer.GetInventory();
    if (!inventory.ContainsItem(item))
      return;

    // Config position is out of bounds
    if (position.x < 0 || position.x > inventory.m_width-1 || position.y < 0 || position.y > inventory.m_height - 1)
      return;

    var existingItem = inventory.GetItemAt(position.x, position.y);
    // If the target cell is occupied, the two items exchange grid positions.
    if (existingItem is not null)
      SwapPosition(item, existingItem);
    else
      item.m_gridPos = position;
  }


  private static void SwapPosition(ItemDrop.ItemData item, ItemDrop.ItemData existingItem)
  {
    var existingItemPosition = existingItem.m_gridPos;
    var itemPosition = item.m_gridPos;
    existingItem.m_gridPos = itemPosition;
    item.m_gridPos = existingItemPosition;
  }


  /// <summary>
  /// A prefix, so the item is already in its new cell when the original EquipItem runs.
  /// </summary>
  [HarmonyPrefix]
  [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
  private static void Humanoid_EquipItem(Humanoid __instance, ItemDrop.ItemData item, ref bool __runOriginal)
  {
    if (!Configs.AssignedGearSlots.Value) return;

    // Only the local player's equips are moved; other humanoids are ignored.
    if (!Player.m_localPlayer.Is(__instance)) return;

    if (_autoReposition)
      MoveToConfigPosition(item);
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
  private static void InventoryGui_OnSelectedItem(InventoryGui __instance) => _autoReposition = true;

  [HarmonyPrefix]
  [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.DropItem))]
  private static void InventoryGrid_DropItem(InventoryGrid __instance) => _autoReposition = false;
}
