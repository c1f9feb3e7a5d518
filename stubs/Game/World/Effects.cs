// Stand-in for the game's status effects: a character's effect list, effects and stat effects (not the real game).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public partial class SEMan
{
    public Character m_character;
    public List<StatusEffect> m_statusEffects = new();

    public SEMan(Character character) => m_character = character;

    public StatusEffect AddStatusEffect(StatusEffect statusEffect)
    {
        // Keeps the instance passed in, without setup; the game's SEMan adds a clone set up for
        // its character.
        if (!m_statusEffects.Contains(statusEffect)) m_statusEffects.Add(statusEffect);
        return statusEffect;
    }

    // The effects the HUD lists: those with an icon.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetHUDStatusEffects(List<StatusEffect> effects)
    {
        foreach (StatusEffect statusEffect in m_statusEffects)
            if (statusEffect.m_icon) effects.Add(statusEffect);
    }
}

public partial class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_category = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    public int m_itemLevel = 1;
    public float m_skillLevel;

    public virtual void SetLevel(int itemLevel, float skillLevel)
    {
        m_itemLevel = itemLevel;
        m_skillLevel = skillLevel;
    }

    public virtual string GetTooltipString() => m_tooltip;
}

public partial class SE_Stats : StatusEffect
{
    public List<HitData.DamageModPair> m_mods = new();

    /// <summary>
    /// Only tooltip and damage modifiers; the game's stat effect also lists its other stat changes.
    /// </summary>
    public override string GetTooltipString() => m_tooltip + GetDamageModifiersTooltipString(m_mods);

    // One line per changed damage type: "$inventory_dmgmod: <modifier> <damage type>".
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetDamageModifiersTooltipString(List<HitData.DamageModPair> mods)
    {
        var sb = new StringBuilder();
        foreach (HitData.DamageModPair mod in mods)
            if (mod.m_modifier != HitData.DamageModifier.Normal)
                sb.Append($"\n$inventory_dmgmod: <color=orange>$inventory_{mod.m_modifier.ToString().ToLowerInvariant()}</color> $inventory_{mod.m_type.ToString().ToLowerInvariant()}");
        return sb.ToString();
    }
}
