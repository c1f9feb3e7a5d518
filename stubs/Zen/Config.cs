// Replacement for the Zen helper library, written from the mod's calls: defines config entries in the current mod's config file.
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace Zen.Lib.Config;

public static class Config
{
    // Tag on entries defined with synced = true: their values are meant to follow the server's.
    public const string SyncedTag = "Synced";

    static Config()
    {
        TomlTypeConverter.AddConverter(typeof(StringList), new TypeConverter
        {
            ConvertToString = (o, _) => o.ToString(),
            ConvertToObject = (s, _) => StringList.Parse(s),
        });
        TomlTypeConverter.AddConverter(typeof(UIColor), new TypeConverter
        {
            ConvertToString = (o, _) => TomlTypeConverter.ToHex(((UIColor)o).Color),
            ConvertToObject = (s, _) => new UIColor(TomlTypeConverter.FromHex(s)),
        });
    }

    public static AcceptableValueRange<T> AcceptRange<T>(T min, T max) where T : IComparable => new(min, max);

    public static ConfigEntry<T> Define<T>(bool synced, string section, string key, T defaultValue, string description) =>
        Define(synced, section, key, defaultValue, null, description);

    public static ConfigEntry<T> Define<T>(bool synced, string section, string key, T defaultValue,
        AcceptableValueBase acceptableValues, string description)
    {
        ConfigFile file = ZenMod.Current is { } mod ? mod.Config
            : throw new InvalidOperationException($"Config.Define({section}.{key}) needs a ZenMod whose Awake has run");
        var tags = synced ? new object[] { SyncedTag } : Array.Empty<object>();
        return file.Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description, acceptableValues, tags));
    }

    // Colours given as UIColor or Color32 are stored as plain colours.
    public static ConfigEntry<Color> Define(bool synced, string section, string key, UIColor defaultValue, string description) =>
        Define(synced, section, key, defaultValue.Color, description);

    public static ConfigEntry<Color> Define(bool synced, string section, string key, Color32 defaultValue, string description) =>
        Define(synced, section, key, (Color)defaultValue, description);
}
