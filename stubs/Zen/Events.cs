// Replacement for the Zen helper library, written from the mod's calls: events raised for each hotbar and inventory grid element.
using System;

namespace Zen.Lib.Events;

public static class HotkeyBarUI
{
    // After HotkeyBar.UpdateIcons has written the element; the item is null for an empty slot.
    public static event Action<HotkeyBar, HotkeyBar.ElementData, ItemDrop.ItemData> UpdateElement;

    internal static void Raise(HotkeyBar bar)
    {
        if (UpdateElement == null) return;
        for (int i = 0; i < bar.m_elements.Count; i++)
            UpdateElement(bar, bar.m_elements[i], bar.m_items.Find(item => item.m_gridPos.x == i));
    }
}

public static class InventoryUI
{
    // After InventoryGrid.UpdateGui has written the element; the item is null for an empty slot.
    public static event Action<InventoryGrid, InventoryElement, ItemDrop.ItemData> UpdateGridElement;

    internal static void Raise(InventoryGrid grid)
    {
        if (UpdateGridElement == null) return;
        Inventory inventory = grid.GetInventory();
        foreach (InventoryElement element in grid.m_elements)
            UpdateGridElement(grid, element, inventory?.GetItemAt(element.Position.x, element.Position.y));
    }
}
