// Stand-in for the game's inventory classes: a grid of item stacks and its grid position type (not the real game).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using ItemData = ItemDrop.ItemData;

[Serializable]
public partial struct Vector2i : IEquatable<Vector2i>
{
    public int x;
    public int y;

    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public Vector2i(Vector2 v) : this((int)v.x, (int)v.y) { }

    public bool Equals(Vector2i other) => x == other.x && y == other.y;
    public override bool Equals(object obj) => obj is Vector2i other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(x, y);
    public static bool operator ==(Vector2i a, Vector2i b) => a.Equals(b);
    public static bool operator !=(Vector2i a, Vector2i b) => !a.Equals(b);
    public override string ToString() => $"({x}, {y})";
}

public partial class Inventory
{
    public string m_name;
    public Sprite m_bkg;
    public List<ItemData> m_inventory = new();
    public int m_width;
    public int m_height;
    public float m_totalWeight;
    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public string GetName() => m_name;
    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemData> GetAllItems() => m_inventory;
    public int NrOfItems() => m_inventory.Count;
    public bool ContainsItem(ItemData item) => m_inventory.Contains(item);
    public ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public bool HaveItem(string name) => m_inventory.Exists(i => i.m_shared.m_name == name);
    public float GetTotalWeight() => m_totalWeight;

    public int CountItems(string name, int quality = -1)
    {
        int count = 0;
        foreach (ItemData item in m_inventory)
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)) count += item.m_stack;
        return count;
    }

    public void UpdateTotalWeight()
    {
        m_totalWeight = 0f;
        foreach (ItemData item in m_inventory) m_totalWeight += item.GetWeight();
    }

    // The mod passes two flags; the stand-in always refreshes the weight and raises m_onChanged.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Changed(bool flag1 = false, bool flag2 = false)
    {
        UpdateTotalWeight();
        m_onChanged?.Invoke();
    }

    static bool CanStack(ItemData a, ItemData b) => a != b && a.m_shared.m_name == b.m_shared.m_name
        && a.m_quality == b.m_quality && a.m_worldLevel == b.m_worldLevel && a.m_shared.m_maxStackSize > 1;

    // Weapons, tools and food go to the hotbar row first.
    public bool TopFirst(ItemData item) => item.IsWeapon() || item.m_shared.m_itemType is ItemData.ItemType.Tool
        or ItemData.ItemType.Shield or ItemData.ItemType.Consumable;

    // topFirst: rows from the top (the hotbar row 0); otherwise from row 1 down, then row 0. (-1, -1) when full.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int i = 0; i < m_height; i++)
        {
            int y = topFirst ? i : (i + 1) % m_height;
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        }
        return new Vector2i(-1, -1);
    }

    // Fills partial stacks of the same item first, then takes an empty slot; false when some is left over.
    public bool AddItem(ItemData item)
    {
        bool added = true;
        foreach (ItemData other in m_inventory)
        {
            if (item.m_stack == 0) break;
            if (!CanStack(other, item)) continue;
            int n = Math.Min(other.m_shared.m_maxStackSize - other.m_stack, item.m_stack);
            other.m_stack += n;
            item.m_stack -= n;
        }
        if (item.m_stack > 0)
        {
            Vector2i pos = FindEmptySlot(TopFirst(item));
            if (pos.x >= 0)
            {
                item.m_gridPos = pos;
                m_inventory.Add(item);
            }
            else added = false;
        }
        Changed();
        return added;
    }

    // Makes stack items of the prefab with that name, in full stacks; returns the last one, null when not all fit.
    public ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName)
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
        ItemData item = null;
        while (prefab && stack > 0)
        {
            item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_stack = Math.Min(stack, item.m_shared.m_maxStackSize);
            stack -= item.m_stack;
            item.m_quality = quality;
            item.m_variant = variant;
            item.m_durability = item.GetMaxDurability();
            if (!AddItem(item)) return null;
        }
        return item;
    }

    public bool RemoveItem(ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    public bool RemoveItem(ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= Math.Min(amount, item.m_stack);
        if (item.m_stack == 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    // Takes amount from the matching stacks in list order; itemQuality -1 takes any quality.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (ItemData item in m_inventory.ToArray())
        {
            if (amount <= 0) break;
            if (item.m_shared.m_name != name || (itemQuality >= 0 && item.m_quality != itemQuality)
                || (worldLevelBased && item.m_worldLevel < Game.m_worldLevel)) continue;
            int n = Math.Min(item.m_stack, amount);
            item.m_stack -= n;
            amount -= n;
            if (item.m_stack == 0) m_inventory.Remove(item);
        }
        Changed();
    }

    public void RemoveAll()
    {
        m_inventory.Clear();
        Changed();
    }

    // As much of the item as fits moves here; what is left stays in fromInventory.
    public void MoveItemToThis(Inventory fromInventory, ItemData item)
    {
        if (!fromInventory.m_inventory.Remove(item)) return;
        Vector2i from = item.m_gridPos;
        if (!AddItem(item))
        {
            item.m_gridPos = from;
            fromInventory.m_inventory.Add(item);
        }
        fromInventory.Changed();
    }

    public void MoveAll(Inventory fromInventory)
    {
        foreach (ItemData item in fromInventory.m_inventory.ToArray()) MoveItemToThis(fromInventory, item);
        Changed();
    }

    // Quick stack: items of fromInventory that this inventory already holds move here. Returns how many moved.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int StackAll(Inventory fromInventory, bool message = false)
    {
        int moved = 0;
        foreach (ItemData item in new List<ItemData>(fromInventory.GetAllItems()))
        {
            if (item.m_shared.m_maxStackSize <= 1 || item.m_equipped || !HaveItem(item.m_shared.m_name)) continue;
            int before = item.m_stack;
            MoveItemToThis(fromInventory, item);
            moved += fromInventory.ContainsItem(item) ? before - item.m_stack : before;
        }
        if (message && moved > 0 && Player.m_localPlayer)
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, $"$msg_stackall {moved}");
        return moved;
    }
}
