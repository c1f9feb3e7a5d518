using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zen.Lib;
using Zen.Lib.Config;
using static ItemDrop.ItemData;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class InventoryEquip
{
  private static bool _autoReposition = true;

  /// <summary>
  /// Defaults as (column, row); (-1, -1) leaves that type unmanaged. Types missing from this table
  /// are never moved.
  /// </summary>
  private static readonly Dictionary<ItemType, Vector2i> SlotPositionsByType = new()
  {
    { ItemType.Helmet, new(0, 1) },
    { ItemType.Chest, new(0, 2) },
    { ItemType.Legs, new(0, 3) },
    { ItemType.Shoulder, new(1, 1) },
    { ItemType.Utility, new(1, 2) },
    { ItemType.Trinket, new(1, 3) },
    { ItemType.Torch, new(-1, -1) },
    { ItemType.Ammo, new(-1, -1) },
    { ItemType.Shield, new(-1, -1) },
  };

  internal static void InitConfigs(string sectionName)
  {
    // Keys are copied with ToArray because the loop writes to the dictionary, and writing to it
    // while enumerating its keys throws in .NET Framework.
    foreach (var type in SlotPositionsByType.Keys.ToArray())
    {
      var position = SlotPositionsByType[type];
      var configEntry = Config.Define(false, sectionName, $"Assigned Slot {type}", 
        new Vector2(position.x, position.y),
        $"The inventory slot position for {type} items when equipped.\r\nInteger values only.  Set to -1 to disable.\r\nBe careful that every slot is assigned to a different grid position.");
      SlotPositionsByType[type] = new Vector2i(configEntry.Value);
      // Each loop pass captures its own type, so the handler updates only the entry for its own
      // type when the config changes.
      configEntry.SettingChanged += (_, _) => SlotPositionsByType[type] = new Vector2i(configEntry.Value);
    }
  }

  private static void MoveToConfigPosition(ItemDrop.ItemData item)
  {
    // Only specific slot positions are managed
    if (!SlotPositionsByType.TryGetValue(item.GetItemType(), out var position))
      return;

    // Don't attempt to move anything not in inventory
    var inventory = Player.m_localPlayer.GetInventory();
    if (!inventory.ContainsItem(item))
      return;

    // Don't attempt to move to a position outside the range of the current inventory
    if (position.x < 0 || (position.x > inventory.m_width - 1) || (position.y < 0 || position.y > (inventory.m_height) - 1))
      return;

    // If the item is already at the target position, the swap is with itself and changes nothing.
    var existingItem = inventory.GetItemAt(position.x, position.y);
    // If moving to an existing item, then swap them
    if (existingItem != null)
      SwapPosition(item, existingItem);
    // Otherwise just move the item
    else
      item.m_gridPos = position;
  }

  /// <summary>
  /// Only grid positions are exchanged; neither item leaves the inventory.
  /// </summary>
  private static void SwapPosition(ItemDrop.ItemData item, ItemDrop.ItemData existingItem)
  {
    var existingItemPosition = existingItem.m_gridPos;
    var itemPosition = item.m_gridPos;

    existingItem.m_gridPos = itemPosition;
    item.m_gridPos = existingItemPosition;
  }

  [HarmonyPrefix]
  [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
  private static void Humanoid_EquipItem(Humanoid __instance, ItemDrop.ItemData item, ref bool __runOriginal)
  {
    if (!Configs.AssignedGearSlots.Value)
      return;

    // Equips by other humanoids are left alone.
    if (!Player.m_localPlayer.Is(__instance))
      return;

    // Cleared by a grid drag-and-drop and set again by the next grid selection, so an item dragged
    // out to be dropped isn't snapped back into its slot.
    if (_autoReposition)
      MoveToConfigPosition(item);
  }

  // Set a flag to automatically reposition item on sucessful inventory grid selection post-update
  [HarmonyPostfix]
  [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
  private static void InventoryGui_OnSelectedItem(InventoryGui __instance)
  {
    _autoReposition = true;
  }

  // Disable autoReposition if drag and drop was performed on inventory grid, prevents dragging out item to drop and having it reposition
  [HarmonyPrefix]
  [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.DropItem))]
  private static void InventoryGrid_DropItem(InventoryGrid __instance)
  {
    _autoReposition = false;
  }
}
