// Stand-in for the game's item database, recipes, building pieces, stations, containers, ships and traders (not the real game).
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(p => p && p.name == name);
}

public partial class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public bool m_requireOnlyOneIngredient;
    public bool m_noCraftOnlyUpgrade;
    public Piece.Requirement[] m_resources = Array.Empty<Piece.Requirement>();

    public CraftingStation GetRequiredStation(int quality) => m_craftingStation;

    // One station level more for each quality above 1.
    public int GetRequiredStationLevel(int quality) => Math.Max(1, m_minStationLevel) + Math.Max(0, quality - 1);

    // With one-of ingredients, the first the local player holds is the one used.
    public int GetAmount(int quality, out int need, out ItemDrop.ItemData singleReqItem)
    {
        need = 0;
        singleReqItem = null;
        if (m_requireOnlyOneIngredient && Player.m_localPlayer)
            foreach (Piece.Requirement req in m_resources)
            {
                if (!req.m_resItem || Player.m_localPlayer.GetInventory().CountItems(req.m_resItem.GetName()) < req.GetAmount(quality)) continue;
                need = req.GetAmount(quality);
                singleReqItem = req.m_resItem.m_itemData;
                break;
            }
        return m_amount;
    }
}

public partial class Piece : MonoBehaviour
{
    public string m_name = "";
    public Sprite m_icon;
    public Requirement[] m_resources = Array.Empty<Requirement>();

    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;

        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

public partial class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public Sprite m_icon;
    public int m_level = 1;

    /// <summary>
    /// checkExtensions is ignored in this stub, so the level is always m_level; the game's station
    /// instead raises its level by the extensions attached to it when the flag is set.
    /// </summary>
    public int GetLevel(bool checkExtensions = true) => m_level;
    public string GetHoverName() => m_name;
}

public partial class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 6;
    public int m_height = 4;
    public Inventory m_inventory;
    public Piece m_piece;

    public void Awake()
    {
        m_inventory = new Inventory(m_name, null, m_width, m_height);
        m_piece = GetComponent<Piece>();
    }

    public Inventory GetInventory() => m_inventory;
}

public partial class Ship : MonoBehaviour
{
    public enum Speed { Stop, Back, Slow, Half, Full }

    public Speed m_speed;

    public Speed GetSpeedSetting() => m_speed;
}

public partial class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    public float m_currentHealth = 100f;

    public float GetHealthPercentage() => m_health > 0f ? Mathf.Clamp01(m_currentHealth / m_health) : 0f;

    public bool Repair()
    {
        if (m_currentHealth >= m_health) return false;
        m_currentHealth = m_health;
        return true;
    }
}

public partial class Trader : MonoBehaviour
{
    public string m_name = "";
    public List<TradeItem> m_items = new();

    [Serializable]
    public partial class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1;
        public int m_price = 100;
        public string m_tooltip = "";
    }

    public List<TradeItem> GetAvailableItems() => m_items;
}
