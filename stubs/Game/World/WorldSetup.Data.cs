// Stand-in for the game's data: the item and recipe database, the local player and item copies the world set-up makes (not the real game).
using System;
using System.Linq;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;
using Shared = ItemDrop.ItemData.SharedData;
using SkillType = Skills.SkillType;

public static partial class WorldSetup
{
    public const string Workbench = "piece_workbench";

    static readonly string[] DefaultItems = { "Torch", "Hammer", "KnifeFlint", "CookedMeat" };

    // Item prefabs of every kind, recipes at the workbench (levels 1 to 3) and without a station.
    public static ObjectDB CreateObjectDB()
    {
        // Only the items and recipes made below go into this database, unlike the game's ObjectDB,
        // which holds every item prefab and recipe of the game.
        ObjectDB db = new GameObject("_ObjectDB").AddComponent<ObjectDB>();

        GameObject benchPrefab = Prefab(Workbench);
        CraftingStation bench = benchPrefab.AddComponent<CraftingStation>();
        bench.m_name = Word("piece_workbench", "Workbench");
        bench.m_icon = Icon(Workbench);

        var bronzeSet = ScriptableObject.CreateInstance<SE_Stats>();
        bronzeSet.name = "SetEffect_Bronze";
        bronzeSet.m_name = Word("se_bronzeset", "Bronze set");
        bronzeSet.m_tooltip = "$se_bronzeset_tooltip";
        bronzeSet.m_icon = Icon(bronzeSet.name);
        bronzeSet.m_mods.Add(new HitData.DamageModPair { m_type = HitData.DamageType.Pierce, m_modifier = HitData.DamageModifier.Resistant });

        var mead = ScriptableObject.CreateInstance<SE_Stats>();
        mead.name = "Potion_health_minor";
        mead.m_name = Word("se_healthmead", "Healing mead");
        mead.m_tooltip = "$se_healthmead_tooltip";
        mead.m_icon = Icon(mead.name);
        mead.m_ttl = 10f;

        void Item(string prefab, string name, ItemType type, float weight, Action<Shared> set = null)
        {
            GameObject go = Prefab(prefab);
            ItemDrop drop = go.AddComponent<ItemDrop>();
            drop.m_itemData.m_dropPrefab = go;
            Shared s = drop.m_itemData.m_shared;
            s.m_name = Word("item_" + prefab.ToLowerInvariant(), name);
            s.m_itemType = type;
            s.m_weight = weight;
            s.m_icons = new[] { Icon(prefab) };
            set?.Invoke(s);
            drop.m_itemData.m_durability = drop.m_itemData.GetMaxDurability();
            db.m_items.Add(go);
        }

        void Weapon(Shared s, SkillType skill, string animation, float durability)
        {
            s.m_skillType = skill;
            s.m_attack.m_attackAnimation = animation;
            s.m_useDurability = true;
            s.m_maxDurability = durability;
            s.m_maxQuality = 4;
        }

        void Armor(Shared s, float armor)
        {
            s.m_armor = armor;
            s.m_armorPerLevel = 2f;
            s.m_useDurability = true;
            s.m_maxDurability = 1000f;
            s.m_maxQuality = 4;
            s.m_setName = "bronze";
            s.m_setSize = 3;
            s.m_setStatusEffect = bronzeSet;
        }

        void Stack(Shared s, int max) => s.m_maxStackSize = max;

        Item("SwordIron", "Iron sword", ItemType.OneHandedWeapon, 1.5f, s =>
        {
            Weapon(s, SkillType.Swords, "swing_longsword", 200f);
            s.m_damages.m_slash = 55f;
            s.m_damagesPerLevel.m_slash = 6f;
            s.m_blockPower = 10f;
            s.m_deflectionForce = 40f;
            s.m_description = "A heavy blade of iron.";
        });
        Item("KnifeFlint", "Flint knife", ItemType.OneHandedWeapon, 0.5f, s =>
        {
            Weapon(s, SkillType.Knives, "knife_stab", 75f);
            s.m_damages.m_slash = 10f;
            s.m_damages.m_pierce = 10f;
        });
        Item("Bow", "Crude bow", ItemType.Bow, 1f, s =>
        {
            Weapon(s, SkillType.Bows, "bow_fire", 100f);
            s.m_damages.m_pierce = 22f;
            s.m_ammoType = "$ammo_arrows";
            s.m_movementModifier = -0.05f;
        });
        Item("StaffFireball", "Staff of embers", ItemType.TwoHandedWeapon, 3f, s =>
        {
            Weapon(s, SkillType.ElementalMagic, "staff_fireball", 200f);
            s.m_damages.m_fire = 80f;
            s.m_attack.m_attackEitr = 35f;
        });
        Item("PickaxeAntler", "Antler pickaxe", ItemType.TwoHandedWeapon, 2f, s =>
        {
            Weapon(s, SkillType.Pickaxes, "swing_pickaxe", 100f);
            s.m_damages.m_pickaxe = 20f;
            s.m_damages.m_pierce = 20f;
        });
        Item("ArrowWood", "Wood arrow", ItemType.Ammo, 0.1f, s =>
        {
            Stack(s, 100);
            s.m_damages.m_pierce = 22f;
            s.m_ammoType = "$ammo_arrows";
        });
        Item("ArrowFire", "Fire arrow", ItemType.Ammo, 0.1f, s =>
        {
            Stack(s, 100);
            s.m_damages.m_pierce = 11f;
            s.m_damages.m_fire = 22f;
            s.m_ammoType = "$ammo_arrows";
        });
        Item("HelmetBronze", "Bronze helmet", ItemType.Helmet, 2f, s => Armor(s, 8f));
        Item("ArmorBronzeChest", "Bronze plate cuirass", ItemType.Chest, 10f, s =>
        {
            Armor(s, 8f);
            s.m_movementModifier = -0.05f;
        });
        Item("ArmorBronzeLegs", "Bronze plate leggings", ItemType.Legs, 10f, s => Armor(s, 8f));
        Item("CapeDeerHide", "Deer hide cape", ItemType.Shoulder, 1f, s =>
        {
            s.m_armor = 1f;
            s.m_damageModifiers.Add(new HitData.DamageModPair { m_type = HitData.DamageType.Frost, m_modifier = HitData.DamageModifier.Resistant });
        });
        Item("ShieldWood", "Wood shield", ItemType.Shield, 4f, s =>
        {
            s.m_icons = new[] { Icon("ShieldWood"), Icon("ShieldWood_variant1") };
            s.m_blockPower = 10f;
            s.m_blockPowerPerLevel = 5f;
            s.m_deflectionForce = 20f;
            s.m_useDurability = true;
            s.m_maxDurability = 200f;
            s.m_maxQuality = 3;
        });
        Item("CookedMeat", "Cooked meat", ItemType.Consumable, 1f, s =>
        {
            Stack(s, 20);
            s.m_food = 30f;
            s.m_foodStamina = 10f;
            s.m_foodBurnTime = 1200f;
        });
        Item("Raspberry", "Raspberries", ItemType.Consumable, 0.1f, s =>
        {
            Stack(s, 50);
            s.m_food = 7f;
            s.m_foodStamina = 20f;
            s.m_foodBurnTime = 600f;
        });
        Item("MushroomBlue", "Blue mushroom", ItemType.Consumable, 0.1f, s =>
        {
            Stack(s, 50);
            s.m_food = 10f;
            s.m_foodStamina = 10f;
            s.m_foodEitr = 40f;
            s.m_foodBurnTime = 900f;
        });
        Item("MeadHealthMinor", "Minor healing mead", ItemType.Consumable, 1f, s =>
        {
            Stack(s, 10);
            s.m_consumeStatusEffect = mead;
        });
        Item("Wood", "Wood", ItemType.Material, 2f, s => Stack(s, 50));
        Item("Stone", "Stone", ItemType.Material, 2f, s => Stack(s, 50));
        Item("Resin", "Resin", ItemType.Material, 0.3f, s => Stack(s, 50));
        Item("LeatherScraps", "Leather scraps", ItemType.Material, 0.5f, s => Stack(s, 50));
        Item("MeatUncooked", "Raw meat", ItemType.Material, 1f, s => Stack(s, 20));
        Item("Bronze", "Bronze", ItemType.Material, 6f, s =>
        {
            Stack(s, 30);
            s.m_teleportable = false;
        });
        Item("Amber", "Amber", ItemType.Material, 0.1f, s =>
        {
            Stack(s, 20);
            s.m_value = 5;
        });
        Item("TrophyBoar", "Boar trophy", ItemType.Trophy, 2f, s => Stack(s, 20));
        Item("Hammer", "Hammer", ItemType.Tool, 2f, s =>
        {
            s.m_useDurability = true;
            s.m_maxDurability = 100f;
        });
        Item("Torch", "Torch", ItemType.Torch, 1f, s =>
        {
            s.m_damages.m_fire = 5f;
            s.m_useDurability = true;
            s.m_maxDurability = 20f;
        });
        Item("BeltStrength", "Strength belt", ItemType.Utility, 1f);
        Item("TrinketStone", "Stone charm", ItemType.Trinket, 0.5f);

        void Recipe(string item, CraftingStation station, int level, int amount, params (string item, int amount)[] resources)
        {
            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + item;
            recipe.m_item = db.GetItemPrefab(item).GetComponent<ItemDrop>();
            recipe.m_craftingStation = station;
            recipe.m_minStationLevel = level;
            recipe.m_amount = amount;
            recipe.m_resources = resources.Select(r => new Piece.Requirement
                { m_resItem = db.GetItemPrefab(r.item).GetComponent<ItemDrop>(), m_amount = r.amount }).ToArray();
            db.m_recipes.Add(recipe);
        }

        Recipe("SwordIron", bench, 2, 1, ("Wood", 2), ("Bronze", 8), ("LeatherScraps", 2));
        Recipe("Bow", bench, 1, 1, ("Wood", 10), ("LeatherScraps", 8));
        Recipe("ArrowWood", bench, 1, 20, ("Wood", 8));
        Recipe("ArrowFire", bench, 1, 20, ("Wood", 8), ("Resin", 8));
        Recipe("StaffFireball", bench, 3, 1, ("Wood", 10), ("Amber", 5));
        Recipe("PickaxeAntler", bench, 1, 1, ("Wood", 10), ("TrophyBoar", 1));
        Recipe("HelmetBronze", bench, 2, 1, ("Bronze", 5), ("LeatherScraps", 2));
        Recipe("ArmorBronzeChest", bench, 2, 1, ("Bronze", 5), ("LeatherScraps", 2));
        Recipe("ArmorBronzeLegs", bench, 2, 1, ("Bronze", 5), ("LeatherScraps", 2));
        Recipe("CapeDeerHide", bench, 1, 1, ("LeatherScraps", 4));
        Recipe("ShieldWood", bench, 1, 1, ("Wood", 10), ("Resin", 4));
        Recipe("BeltStrength", bench, 2, 1, ("LeatherScraps", 10), ("Bronze", 2));
        Recipe("TrinketStone", bench, 1, 1, ("Stone", 5), ("Amber", 1));
        Recipe("Hammer", null, 1, 1, ("Wood", 3), ("Stone", 2));
        Recipe("Torch", null, 1, 1, ("Wood", 1), ("Resin", 1));
        Recipe("KnifeFlint", null, 1, 1, ("Wood", 2), ("Stone", 4));
        Recipe("CookedMeat", null, 1, 1, ("MeatUncooked", 1));
        Recipe("MeadHealthMinor", null, 1, 1, ("Raspberry", 5), ("MushroomBlue", 3));
        db.m_recipes[^1].m_requireOnlyOneIngredient = true;

        return db;
    }

    // The local player's character: an 8x4 inventory with the default items, every recipe known, standing in the Meadows.
    public static Player CreatePlayer()
    {
        Player player = new GameObject("Player").AddComponent<Player>();
        player.m_name = "Player";
        player.m_knownBiome.Add(Heightmap.Biome.Meadows);
        if (ObjectDB.instance)
        {
            player.m_defaultItems = DefaultItems.Select(ObjectDB.instance.GetItemPrefab).ToArray();
            // Every recipe is known from the start here, unlike the game, where a new character
            // learns recipes as it comes upon their items and stations.
            foreach (Recipe recipe in ObjectDB.instance.m_recipes) player.m_knownRecipes.Add(recipe.m_item.GetName());
        }
        player.GiveDefaultItems();
        return player;
    }

    // A copy of the prefab's item, at full durability for its quality.
    public static ItemDrop.ItemData CreateItem(string prefabName, int stack = 1, int quality = 1)
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabName) ?? throw new ArgumentException("No item prefab " + prefabName);
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = stack;
        item.m_quality = quality;
        item.m_durability = item.GetMaxDurability();
        return item;
    }

    // Prefabs stay inactive: they are never part of the running world.
    static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Each icon is a blank 1x1 sprite carrying the given name, not the game's drawn item art, so
    /// only the name tells icons apart.
    /// </summary>
    static Sprite Icon(string name) => Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero);

    static string Word(string key, string text)
    {
        // The English text is registered as each name is made, instead of coming from the game's
        // language files, so the token localizes only to this text.
        Localization.instance.AddWord(key, text);
        return "$" + key;
    }
}
