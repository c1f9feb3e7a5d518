// Stand-in for the game's item classes: items, their shared data, attacks and damage (not the real game).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public string GetName() => m_itemData.GetName();

    [Serializable]
    public partial class ItemData
    {
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public SharedData m_shared = new();
        public GameObject m_dropPrefab;

        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Customization, Legs, Hands,
            Trophy, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Attach_Atgeir, Fish, TwoHandedWeaponLeft,
            AmmoNonEquipable, Trinket
        }

        [Serializable]
        public partial class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = Array.Empty<Sprite>();
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public int m_maxQuality = 1;
            public int m_value;
            public bool m_teleportable = true;
            public bool m_tamedOnly;
            public float m_movementModifier;

            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;

            public float m_armor;
            public float m_armorPerLevel;
            public float m_blockPower;
            public float m_blockPowerPerLevel;
            public float m_deflectionForce;
            public float m_deflectionForcePerLevel;
            public float m_timedBlockBonus = 1.5f;
            public bool m_buildBlockCharges;
            public int m_maxBlockCharges;

            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;

            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public List<HitData.DamageModPair> m_damageModifiers = new();
            public Attack m_attack = new();
            public Attack m_secondaryAttack = new();
            public Skills.SkillType m_skillType = Skills.SkillType.None;
            public string m_ammoType = "";

            public string m_setName = "";
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public StatusEffect m_equipStatusEffect;
            public StatusEffect m_consumeStatusEffect;
            public StatusEffect m_attackStatusEffect;
            public StatusEffect m_fullAdrenalineSE;
            public StatusEffect m_perfectBlockStatusEffect;
            public ItemDrop m_appendToolTip;
        }

        // Shares m_shared with the original, as items of one prefab do.
        public ItemData Clone() => (ItemData)MemberwiseClone();

        public string GetName() => m_shared.m_name;
        public ItemType GetItemType() => m_shared.m_itemType;
        public bool IsItemType(ItemType type) => m_shared.m_itemType == type;

        public Sprite GetIcon() => m_shared.m_icons.Length == 0 ? null : m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)];

        public float GetWeight(int stack = -1) => m_shared.m_weight * (stack >= 0 ? stack : m_stack);
        public int GetValue() => m_shared.m_value * m_stack;

        public float GetMaxDurability() => GetMaxDurability(m_quality);
        public float GetMaxDurability(int quality) => m_shared.m_maxDurability + Math.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;

        public float GetArmor() => m_shared.m_armor + Math.Max(0, m_quality - 1) * m_shared.m_armorPerLevel;
        public float GetBaseBlockPower() => m_shared.m_blockPower + Math.Max(0, m_quality - 1) * m_shared.m_blockPowerPerLevel;
        public float GetDeflectionForce() => m_shared.m_deflectionForce + Math.Max(0, m_quality - 1) * m_shared.m_deflectionForcePerLevel;
        public HitData.DamageTypes GetDamage() => m_shared.m_damages.Add(m_shared.m_damagesPerLevel, Math.Max(0, m_quality - 1));

        public bool IsWeapon() => m_shared.m_itemType is ItemType.OneHandedWeapon or ItemType.TwoHandedWeapon
            or ItemType.TwoHandedWeaponLeft or ItemType.Bow or ItemType.Torch or ItemType.Attach_Atgeir;
        public bool IsShield() => m_shared.m_itemType == ItemType.Shield;
        public bool IsArmor() => m_shared.m_itemType is ItemType.Helmet or ItemType.Chest or ItemType.Legs or ItemType.Hands or ItemType.Shoulder;
        public bool IsEquipable() => IsWeapon() || IsShield() || IsArmor() || m_shared.m_itemType is ItemType.Tool
            or ItemType.Ammo or ItemType.Utility or ItemType.Trinket or ItemType.Customization;

        public string GetTooltip(int stackOverride = -1) => GetTooltip(this, m_quality, false, stackOverride);
        public string GetTooltipCrafting(int stackOverride = -1) => GetTooltip(this, m_quality, true, stackOverride);

        // Plain text from the item's data: description, then one "$label: value" line per stat it has.
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, int stackOverride = -1)
        {
            SharedData s = item.m_shared;
            var sb = new StringBuilder(s.m_description).Append('\n');
            void Line(string label, object value) => sb.Append($"\n{label}: <color=orange>{value}</color>");

            if (s.m_maxQuality > 1 && !crafting) Line("$item_quality", qualityLevel);
            if (s.m_useDurability) Line("$item_durability", crafting ? $"{item.GetMaxDurability(qualityLevel):0}" : $"{item.m_durability:0}/{item.GetMaxDurability(qualityLevel):0}");
            Line("$item_weight", $"{item.GetWeight(stackOverride):0.0}");
            if (item.IsWeapon() || item.IsItemType(ItemType.Ammo)) sb.Append(item.GetDamage().GetTooltipString());
            if (s.m_blockPower > 0) Line("$item_blockpower", item.GetBaseBlockPower());
            if (item.IsArmor()) Line("$item_armor", item.GetArmor());
            if (s.m_food > 0 || s.m_foodStamina > 0 || s.m_foodEitr > 0)
            {
                Line("$item_food_health", s.m_food);
                Line("$item_food_stamina", s.m_foodStamina);
                if (s.m_foodEitr > 0) Line("$item_food_eitr", s.m_foodEitr);
                Line("$item_food_duration", $"{s.m_foodBurnTime:0}s");
            }
            if (s.m_movementModifier != 0) Line("$item_movement_modifier", $"{s.m_movementModifier * 100:+0;-0}%");
            sb.Append(SE_Stats.GetDamageModifiersTooltipString(s.m_damageModifiers));
            if (s.m_setSize > 0) Line("$item_seteffect", $"{s.m_setName} ({s.m_setSize})");
            return sb.ToString();
        }
    }
}

[Serializable]
public partial class Attack
{
    public string m_attackAnimation = "";
    public float m_attackEitr;
    public float m_attackHealth;
    public float m_attackHealthPercentage;
    public float m_damageMultiplierPerMissingHP;
    public float m_damageMultiplierByTotalHealthMissing;
    public GameObject m_spawnOnHit;
}

public partial class Aoe : MonoBehaviour
{
    public string m_name = "";
}

public partial class HitData
{
    /// <summary>
    /// Numbered 0 to 9 in this order here, while the game's damage types are bit flags, so numeric
    /// values and casts to or from int do not match it; the names, and so the tooltip text, are the
    /// same.
    /// </summary>
    public enum DamageType { Blunt, Slash, Pierce, Chop, Pickaxe, Fire, Frost, Lightning, Poison, Spirit }

    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak }

    [Serializable]
    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    [Serializable]
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public float GetTotalPhysicalDamage() => m_blunt + m_slash + m_pierce;
        public float GetTotalElementalDamage() => m_fire + m_frost + m_lightning;

        public DamageTypes Add(DamageTypes other, float times)
        {
            float[] a = Values(), b = other.Values();
            for (int i = 0; i < a.Length; i++) a[i] += b[i] * times;
            return new DamageTypes
            {
                m_damage = a[0], m_blunt = a[1], m_slash = a[2], m_pierce = a[3], m_chop = a[4], m_pickaxe = a[5],
                m_fire = a[6], m_frost = a[7], m_lightning = a[8], m_poison = a[9], m_spirit = a[10]
            };
        }

        float[] Values() => new[] { m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit };

        static readonly string[] Names = { "damage", "blunt", "slash", "pierce", "chop", "pickaxe", "fire", "frost", "lightning", "poison", "spirit" };

        public string GetTooltipString()
        {
            var sb = new StringBuilder();
            float[] v = Values();
            for (int i = 0; i < v.Length; i++)
                if (v[i] != 0) sb.Append($"\n$inventory_{Names[i]}: <color=orange>{v[i]:0.#}</color>");
            return sb.ToString();
        }
    }
}
