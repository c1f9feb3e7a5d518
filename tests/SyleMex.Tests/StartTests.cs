/*
 * Checks that loading the host brings the plugin up through the BepInEx chainloader and that every
 * Harmony patch method in the mod assembly is applied under the plugin's GUID. It also checks that
 * every config option starts at its default. Finally, it starts and ends worlds repeatedly to
 * confirm the plugin's world hooks run each time and the plugin outlives the teardown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

namespace SyleMex.Tests;

public class StartTests
{
    private static readonly string[] PatchNames = { "Prefix", "Postfix", "Transpiler", "Finalizer" };

    /// <summary>
    /// A method counts as a patch when it carries a Harmony patch attribute, or when it is named
    /// Prefix, Postfix, Transpiler or Finalizer inside a class that has a HarmonyPatch attribute.
    /// </summary>
    private static bool IsPatchMethod(MethodInfo method) =>
        method.GetCustomAttributes().Any(a => a is HarmonyPrefix or HarmonyPostfix or HarmonyTranspiler or HarmonyFinalizer)
        || (PatchNames.Contains(method.Name) && method.DeclaringType!.GetCustomAttribute<HarmonyPatch>() != null);

    [Fact]
    public void ChainloaderLoadsPluginAppliesEveryPatchAndBindsDefaults()
    {
        Host.Load();

        Assert.IsType<Plugin>(Chainloader.PluginInfos[Plugin.PluginGUID].Instance);

        Assembly mod = typeof(Plugin).Assembly;
        // Only static methods declared directly on each type are scanned, public or not.
        HashSet<MethodInfo> expected = mod.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(IsPatchMethod).ToHashSet();
        // Collects every prefix, postfix, transpiler and finalizer registered on any patched
        // method, keeping only those whose owner is the plugin GUID.
        HashSet<MethodInfo> applied = Harmony.GetAllPatchedMethods()
            .Select(Harmony.GetPatchInfo)
            .SelectMany(p => p.Prefixes.Concat(p.Postfixes).Concat(p.Transpilers).Concat(p.Finalizers))
            .Where(p => p.owner == Plugin.PluginGUID).Select(p => p.PatchMethod).ToHashSet();
        // Guards against a vacuous pass if discovery finds no patch methods at all.
        Assert.NotEmpty(expected);
        // The set difference is each patch that was never applied, reported as Type.Method so a
        // failure names it.
        Assert.Empty(expected.Except(applied).Select(m => $"{m.DeclaringType!.Name}.{m.Name}"));

        Assert.True(Host.OptionsAtLoad.Length > 40);
        Assert.All(Host.OptionsAtLoad, o => Assert.Equal(o.Default, o.Value));
        Assert.Equal(5f, Host.LodBiasAtLoad);
    }

    [Fact]
    public void EachWorldStartRunsThePluginsWorldHooks()
    {
        // Two rounds show the hooks run again after a world has ended, not just on the first
        // start.
        for (int world = 0; world < 2; world++)
        {
            Player player = Host.StartWorld();
            Assert.Same(player, Player.m_localPlayer);
            // CameraRules.RemoveDirt runs when the world starts.
            Assert.Equal(0f, GameCamera.instance.GetComponent<PostProcessingBehaviour>().profile.bloom.m_Settings.lensDirt.intensity);
            Engine.RunFrames(10);
            WorldSetup.EndWorld();
            Assert.False(Player.m_localPlayer);
            Assert.True(Plugin.Instance);
        }
    }
}
