// Replacement for the Zen helper library, written from the mod's calls: extension methods on strings, collections, Unity objects and items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zen.Lib;

public static class StringExt
{
    // "$item_x" tokens through the game's localization; the text itself when there is none yet.
    public static string Localize(this string text) => Localization.instance != null ? Localization.instance.Localize(text) : text;

    public static bool ContainsString(this IEnumerable<string> list, string value) => value != null && list.Contains(value);
}

public static class CollectionExt
{
    public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> source) => source.Select((item, i) => (item, i));

    // Adds value to the collection under key, creating that collection first.
    public static void AddToList<TKey, TList, TValue>(this IDictionary<TKey, TList> dict, TKey key, TValue value)
        where TList : ICollection<TValue>, new()
    {
        if (!dict.TryGetValue(key, out TList list)) dict[key] = list = new TList();
        list.Add(value);
    }
}

public static class UnityExt
{
    public static Color SetAlpha(this Color color, float alpha) => color with { a = alpha };

    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component =>
        gameObject.TryGetComponent(out T component) ? component : gameObject.AddComponent<T>();

    // The prefab an instance came from: its object's name without the "(Clone)" suffix.
    public static string GetPrefabName(this Component component)
    {
        string name = component.gameObject.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (clone < 0 ? name : name[..clone]).TrimEnd();
    }
}

public static class ItemExt
{
    static readonly ConditionalWeakTable<ItemDrop.ItemData, string> TooltipExtra = new();

    // The item's prefab: its drop prefab, else the database prefab sharing its data, else its shared name.
    public static string GetPrefabName(this ItemDrop.ItemData item)
    {
        if (item.m_dropPrefab) return item.m_dropPrefab.name;
        GameObject prefab = ObjectDB.instance ? ObjectDB.instance.m_items.FirstOrDefault(
            p => p && p.TryGetComponent(out ItemDrop drop) && drop.m_itemData.m_shared == item.m_shared) : null;
        return prefab ? prefab.name : item.m_shared.m_name;
    }

    // Extra tooltip text other code attaches to one item; empty when none.
    public static string GetTooltipExtra(this ItemDrop.ItemData item) => TooltipExtra.TryGetValue(item, out string text) ? text : string.Empty;

    public static void SetTooltipExtra(this ItemDrop.ItemData item, string text) => TooltipExtra.AddOrUpdate(item, text ?? string.Empty);
}

public static class PlayerExt
{
    // True when the character is this very player (both alive).
    public static bool Is(this Player player, Character character) => player && character && ReferenceEquals(player, character);
}
