// Replacement for the Zen helper library, written from the mod's calls: the plugin base class, its own words and its world hooks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using BepInEx;
using HarmonyLib;
using Zen.Lib.Events;

namespace Zen;

public abstract class ZenMod : BaseUnityPlugin
{
    internal const string HarmonyId = "Zen.Lib";
    static readonly List<ZenMod> Mods = new();

    // The mod whose Awake runs now, or ran last: Config.Define binds into its config file.
    internal static ZenMod Current { get; private set; }

    public event Action RegisterInputs;

    protected virtual void Setup() { }
    protected virtual void WorldStart() { }
    protected virtual void WorldEnd() { }

    private protected abstract void SetInstance();

    protected void Awake()
    {
        Current = this;
        Mods.RemoveAll(m => !m);
        Mods.Add(this);
        SetInstance();
        AddWords();
        HarmonyFix.Apply();
        if (!Harmony.HasAnyPatches(HarmonyId)) new Harmony(HarmonyId).CreateClassProcessor(typeof(ZenHooks)).Patch();

        Setup();
        string guid = Info.Metadata.GUID;
        if (!Harmony.HasAnyPatches(guid)) new Harmony(guid).PatchAll(GetType().Assembly);
    }

    // The plugin's own words, an embedded resource ending in English.json (key to text), join the game's localization.
    void AddWords()
    {
        Assembly assembly = GetType().Assembly;
        foreach (string name in assembly.GetManifestResourceNames().Where(n => n.EndsWith("English.json")))
        {
            using Stream stream = assembly.GetManifestResourceStream(name)!;
            foreach (var (key, text) in JsonSerializer.Deserialize<Dictionary<string, string>>(stream))
                Localization.instance.AddWord(key, text);
        }
    }

    [HarmonyPatch]
    static class ZenHooks
    {
        static void ForEachMod(Action<ZenMod> action)
        {
            foreach (var mod in Mods.Where(m => m).ToList()) action(mod);
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Game), nameof(Game.Start))]
        static void Game_Start() => ForEachMod(m => m.WorldStart());

        [HarmonyPrefix, HarmonyPatch(typeof(Game), nameof(Game.OnDestroy))]
        static void Game_OnDestroy() => ForEachMod(m => m.WorldEnd());

        [HarmonyPostfix, HarmonyPatch(typeof(ZInput), nameof(ZInput.Initialize))]
        static void ZInput_Initialize() => ForEachMod(m => m.RegisterInputs?.Invoke());

        [HarmonyPostfix, HarmonyPatch(typeof(HotkeyBar), nameof(HotkeyBar.UpdateIcons))]
        static void HotkeyBar_UpdateIcons(HotkeyBar __instance) => HotkeyBarUI.Raise(__instance);

        [HarmonyPostfix, HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
        static void InventoryGrid_UpdateGui(InventoryGrid __instance) => InventoryUI.Raise(__instance);
    }
}

public abstract class ZenMod<T> : ZenMod where T : ZenMod<T>
{
    public static T Instance { get; private set; }

    private protected override void SetInstance() => Instance = (T)this;
}
