// Stand-in for the game's character classes: characters, humanoids with gear, the player and its skills (not the real game).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using ItemData = ItemDrop.ItemData;
using ItemType = ItemDrop.ItemData.ItemType;

public partial class Character : MonoBehaviour
{
    public string m_name = "";
    public SEMan m_seman;
    public Vector3 m_lookDir = Vector3.forward;

    public virtual void Awake() => m_seman = new SEMan(this);

    public SEMan GetSEMan() => m_seman;
    public Vector3 GetHeadPoint() => transform.position + Vector3.up * 1.6f;
    public virtual float GetSkillLevel(Skills.SkillType skill) => 0f;

    public void SetLookDir(Vector3 dir) => m_lookDir = dir.normalized;
    public void FaceLookDirection() => transform.forward = m_lookDir with { y = 0f };

    // Shown on the HUD for the local player only; the last flag is passed along and not used by the stand-in.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool log = true)
    {
        if (this == Player.m_localPlayer && MessageHud.instance) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }
}

public partial class Humanoid : Character
{
    public Inventory m_inventory = new("Inventory", null, 8, 4);
    public GameObject[] m_defaultItems = Array.Empty<GameObject>();
    public ItemData m_rightItem, m_leftItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem, m_ammoItem;

    public Inventory GetInventory() => m_inventory;

    // The weapon in hand: hand items take the right hand (below); tools and other items are no weapon.
    public ItemData GetCurrentWeapon() => m_rightItem != null && m_rightItem.IsWeapon() ? m_rightItem : null;

    public void GiveDefaultItems()
    {
        foreach (GameObject prefab in m_defaultItems) m_inventory.AddItem(prefab.GetComponent<ItemDrop>().m_itemData.Clone());
    }

    // One gear slot per item type; hand items share the right hand, shields take the left.
    ref ItemData Slot(ItemType type)
    {
        switch (type)
        {
            case ItemType.Helmet: return ref m_helmetItem;
            case ItemType.Chest: return ref m_chestItem;
            case ItemType.Legs: return ref m_legItem;
            case ItemType.Shoulder: return ref m_shoulderItem;
            case ItemType.Utility: return ref m_utilityItem;
            case ItemType.Trinket: return ref m_trinketItem;
            case ItemType.Ammo: return ref m_ammoItem;
            case ItemType.Shield: return ref m_leftItem;
            default: return ref m_rightItem;
        }
    }

    ItemData[] EquippedSlots() => new[] { m_rightItem, m_leftItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem, m_ammoItem };

    public bool IsItemEquiped(ItemData item) => item != null && Slot(item.m_shared.m_itemType) == item;

    // Takes the item's slot, unequipping what was there.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !item.IsEquipable()) return false;
        if (IsItemEquiped(item)) return true;
        UnequipItem(Slot(item.m_shared.m_itemType), triggerEquipEffects);
        Slot(item.m_shared.m_itemType) = item;
        item.m_equipped = true;
        return true;
    }

    public void UnequipItem(ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (IsItemEquiped(item)) Slot(item.m_shared.m_itemType) = null;
        item.m_equipped = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnequipAllItems()
    {
        foreach (ItemData item in EquippedSlots()) UnequipItem(item, false);
    }

    public int GetSetCount(string setName)
    {
        int count = 0;
        foreach (ItemData item in EquippedSlots())
            if (item != null && item.m_shared.m_setName == setName) count++;
        return count;
    }

    // Drops amount of the item one metre in front of the character, as a new world object.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DropItem(Inventory inventory, ItemData item, int amount)
    {
        if (amount <= 0 || !inventory.ContainsItem(item)) return false;
        amount = Math.Min(amount, item.m_stack);
        if (amount == item.m_stack) UnequipItem(item, false);
        ItemData dropped = item.Clone();
        dropped.m_stack = amount;
        dropped.m_equipped = false;
        inventory.RemoveItem(item, amount);
        var go = new GameObject(item.m_dropPrefab ? item.m_dropPrefab.name : item.m_shared.m_name);
        go.AddComponent<ItemDrop>().m_itemData = dropped;
        go.transform.position = transform.position + transform.forward + Vector3.up;
        return true;
    }
}

public partial class Player : Humanoid
{
    public static Player m_localPlayer;

    public class Food
    {
        public string m_name;
        public ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;
    }

    public float m_maxCarryWeight = 300f;
    public List<Food> m_foods = new();
    public HashSet<string> m_knownRecipes = new();
    public HashSet<string> m_knownMaterial = new();
    public HashSet<Heightmap.Biome> m_knownBiome = new();
    public Dictionary<string, string> m_uniqueKeyValues = new();
    public Skills m_skills;

    public CraftingStation m_currentStation;
    public bool m_inCraftingStation;
    public bool m_noPlacementCost;
    public Piece m_hoveringPiece;
    public bool m_attachedToShip;
    public Ship m_shipControl;

    public bool m_teleporting;
    public bool m_distantTeleport;
    public float m_teleportTimer;
    public Vector3 m_teleportTargetPos;
    public Quaternion m_teleportTargetRot = Quaternion.identity;

    // 0 hides the body (the camera is in the head), 1 shows it.
    public float m_bodyAlpha = 1f;

    public override void Awake()
    {
        base.Awake();
        m_skills = gameObject.AddComponent<Skills>();
        m_inventory.m_onChanged += OnInventoryChanged;
    }

    public void OnDestroy()
    {
        if (m_localPlayer == this) m_localPlayer = null;
    }

    // Every item once held counts as known.
    void OnInventoryChanged()
    {
        foreach (ItemData item in m_inventory.GetAllItems()) m_knownMaterial.Add(item.m_shared.m_name);
    }

    public void Update()
    {
        if (this != m_localPlayer) return;
        float dt = Time.deltaTime;
        UpdateTeleport(dt);
        foreach (Food food in m_foods) food.m_time -= dt;
        m_foods.RemoveAll(f => f.m_time <= 0f);
        AddKnownBiome(WorldGenerator.instance.GetBiome(transform.position));
    }

    // Within 0.4 m of the head the body shows only as far as the camera is behind the head (along the look
    // direction, fading in over 0.4 m): inside or in front of it (first person) it is hidden. The check is a
    // conditional whose second arm is long, so in any build it compiles to the long-form bge.un the mod's
    // transpiler matches.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        GameCamera camera = GameCamera.instance;
        if (this != m_localPlayer || !camera) return;
        m_bodyAlpha = !(Vector3.Distance(camera.transform.position, GetHeadPoint()) < 0.4f) ? 1f
            : Mathf.Clamp01(-((camera.transform.position.x - GetHeadPoint().x) * m_lookDir.x
                              + (camera.transform.position.y - GetHeadPoint().y) * m_lookDir.y
                              + (camera.transform.position.z - GetHeadPoint().z) * m_lookDir.z) / 0.4f);
    }

    // The inventory has as many rows, hotbar included, as the player key "invrows" says.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned(bool spawnValkyrie)
    {
        if (m_uniqueKeyValues.TryGetValue("invrows", out string rows) && int.TryParse(rows, out int height) && height > 0)
        {
            m_inventory.m_height = height;
            m_inventory.Changed();
        }
    }

    public bool HaveUniqueKeyValueAny(string key) => m_uniqueKeyValues.ContainsKey(key);
    public void AddUniqueKeyValue(string key, int value) => m_uniqueKeyValues[key] = value.ToString();

    public override float GetSkillLevel(Skills.SkillType skill) => m_skills ? m_skills.GetSkillLevel(skill) : 0f;
    public float GetMaxCarryWeight() => m_maxCarryWeight;
    public List<Food> GetFoods() => m_foods;
    public Piece GetHoveringPiece() => m_hoveringPiece;
    public bool IsKnownMaterial(string name) => m_knownMaterial.Contains(name);
    public bool IsAttachedToShip() => m_attachedToShip && m_shipControl;
    public Ship GetControlledShip() => IsAttachedToShip() ? m_shipControl : null;

    // Up to three different foods at once.
    public bool EatFood(ItemData item)
    {
        ItemData.SharedData s = item.m_shared;
        if (m_foods.Count >= 3 || m_foods.Exists(f => f.m_name == s.m_name)) return false;
        m_foods.Add(new Food { m_name = s.m_name, m_item = item, m_time = s.m_foodBurnTime, m_health = s.m_food, m_stamina = s.m_foodStamina, m_eitr = s.m_foodEitr });
        return true;
    }

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public void SetCraftingStation(CraftingStation station)
    {
        m_currentStation = station;
        m_inCraftingStation = station;
    }

    public bool NoCostCheat() => m_noPlacementCost;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleNoPlacementCost() => m_noPlacementCost = !m_noPlacementCost;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetCharacterKnownItems() => m_knownMaterial.Clear();

    // Known recipes whose station is the current one (or none is needed); the level is checked when crafting.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAvailableRecipes(ref List<Recipe> available)
    {
        available ??= new List<Recipe>();
        available.Clear();
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            if (recipe.m_enabled && recipe.m_item && (m_noPlacementCost || m_knownRecipes.Contains(recipe.m_item.m_itemData.m_shared.m_name))
                && RequiredCraftingStation(recipe, 1, false))
                available.Add(recipe);
    }

    public bool RequiredCraftingStation(Recipe recipe, int qualityLevel, bool checkLevel)
    {
        CraftingStation required = recipe.GetRequiredStation(qualityLevel);
        if (!required) return true;
        if (!m_currentStation || m_currentStation.m_name != required.m_name) return false;
        return !checkLevel || m_currentStation.GetLevel() >= recipe.GetRequiredStationLevel(qualityLevel);
    }

    // discover: whether the player has held every resource; otherwise whether it can craft amount now.
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        if (discover) return Array.TrueForAll(recipe.m_resources, r => !r.m_resItem || IsKnownMaterial(r.m_resItem.GetName()));
        if (m_noPlacementCost) return true;
        if (!RequiredCraftingStation(recipe, qualityLevel, true)) return false;
        bool Have(Piece.Requirement r) => !r.m_resItem || m_inventory.CountItems(r.m_resItem.GetName()) >= r.GetAmount(qualityLevel) * amount;
        return recipe.m_requireOnlyOneIngredient ? Array.Exists(recipe.m_resources, Have) : Array.TrueForAll(recipe.m_resources, Have);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownBiome(Heightmap.Biome biome)
    {
        if (biome != Heightmap.Biome.None && m_knownBiome.Add(biome) && MessageHud.instance)
            MessageHud.instance.ShowBiomeFoundMsg("$biome_" + biome.ToString().ToLowerInvariant(), true);
    }

    // Repairs the hovered piece with the tool and says so.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Repair(ItemData toolItem, Piece repairPiece)
    {
        Piece piece = GetHoveringPiece();
        if (!piece || !piece.TryGetComponent(out WearNTear wearNTear)) return;
        if (wearNTear.Repair())
            Message(MessageHud.MessageType.TopLeft, piece.m_name + " $msg_repaired");
        else
            Message(MessageHud.MessageType.TopLeft, piece.m_name + " $msg_doesnotneedrepair");
    }

    // A distant teleport plays the animation; the player arrives after two seconds.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (m_teleporting) return false;
        m_teleporting = true;
        m_distantTeleport = distantTeleport;
        m_teleportTimer = 0f;
        m_teleportTargetPos = pos;
        m_teleportTargetRot = rot;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTeleport(float dt)
    {
        if (!m_teleporting) return;
        m_teleportTimer += dt;
        if (m_teleportTimer < 2f) return;
        transform.position = m_teleportTargetPos;
        transform.rotation = m_teleportTargetRot;
        m_teleporting = false;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement req in requirements)
            if (req.m_resItem) m_inventory.RemoveItem(req.m_resItem.GetName(), req.GetAmount(qualityLevel) * multiplier, itemQuality);
    }

    public bool IsReady() => !m_teleporting;
    public bool IsTeleporting() => m_teleporting;
    public bool ShowTeleportAnimation() => m_teleporting && m_distantTeleport;
}

public partial class PlayerProfile
{
    public string m_playerName = "Player";
    public bool m_firstSpawn = true;
    // The saved player data: unique keys and the inventory (null for a character never saved).
    public Dictionary<string, string> m_uniqueKeys = new();
    public List<ItemData> m_inventory;

    // Gives the player its saved keys and, when saved, its inventory in place of the one it has, equipping what was equipped.
    public void LoadPlayerData(Player player)
    {
        foreach (KeyValuePair<string, string> key in m_uniqueKeys) player.m_uniqueKeyValues[key.Key] = key.Value;
        if (m_inventory == null) return;
        player.GetInventory().m_inventory.Clear();
        foreach (ItemData saved in m_inventory)
        {
            ItemData item = saved.Clone();
            item.m_equipped = false;
            player.GetInventory().m_inventory.Add(item);
            if (saved.m_equipped) player.EquipItem(item, false);
        }
        player.GetInventory().Changed();
    }
}

public partial class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic, Unarmed,
        Pickaxes, WoodCutting, Crossbows, Jump, Sneak, Run, Swim, Fishing, Cooking, Farming, Crafting, Ride, All = 999
    }

    public Dictionary<SkillType, float> m_skillLevels = new();

    public float GetSkillLevel(SkillType type) => m_skillLevels.TryGetValue(type, out float level) ? level : 0f;
}
