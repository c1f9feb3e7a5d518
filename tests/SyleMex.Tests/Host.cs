using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyleMex.Tests;

/// <summary>The host's part: BepInEx loads the plugin once per run; each test starts a fresh world.</summary>
internal static class Host
{
    private static bool _loaded;

    /// <summary>Every option's value and the LOD bias right after the plugin loaded, before any test changed them.</summary>
    public static (object Default, object Value)[] OptionsAtLoad { get; private set; }
    public static float LodBiasAtLoad { get; private set; }

    private static ConfigEntryBase[] Options => typeof(Configs).GetFields(BindingFlags.Static | BindingFlags.Public)
        .Select(f => f.GetValue(null)).OfType<ConfigEntryBase>().ToArray();

    public static void Load()
    {
        if (_loaded) return;
        _loaded = true;
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "SyleMex.Tests", Guid.NewGuid().ToString("N"));
        Chainloader.Start(Path.Combine(AppContext.BaseDirectory, "SyleMex.dll"));
        OptionsAtLoad = Options.Select(e => (e.DefaultValue, e.BoxedValue)).ToArray();
        LodBiasAtLoad = QualitySettings.lodBias;
    }

    /// <summary>
    /// Loads the plugin, ends any world a test left, sets every option back to its default, then
    /// starts a world with a local player and runs one frame.
    /// </summary>
    public static Player StartWorld()
    {
        Load();
        WorldSetup.EndWorld();
        foreach (ConfigEntryBase entry in Options) entry.BoxedValue = entry.DefaultValue;
        Player player = WorldSetup.StartWorld();
        Engine.RunFrames();
        return player;
    }
}
