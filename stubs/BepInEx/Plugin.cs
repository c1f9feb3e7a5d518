// Stand-in for BepInEx (the mod loader): plugin base class, attribute, plugin info, paths; only what the mod calls.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public string GUID { get; }
    public string Name { get; }
    public Version Version { get; }

    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
    }
}

public class PluginInfo
{
    public BepInPlugin Metadata { get; set; }
    public BaseUnityPlugin Instance { get; set; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    public PluginInfo Info { get; }
    public ConfigFile Config { get; }

    // Like the real loader: metadata and the config file exist before Awake runs.
    protected BaseUnityPlugin()
    {
        var meta = GetType().GetCustomAttribute<BepInPlugin>()
                   ?? throw new InvalidOperationException($"{GetType()} has no [BepInPlugin] attribute");
        Info = new PluginInfo { Metadata = meta, Instance = this };
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
    }
}

public static class Paths
{
    static string _configPath;

    // Default: BepInEx/config under the current directory.
    public static string ConfigPath
    {
        get => _configPath ??= Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        set => _configPath = value;
    }
}

public static class Utility
{
    public static bool IsNullOrWhiteSpace(this string self) => string.IsNullOrWhiteSpace(self);
}
