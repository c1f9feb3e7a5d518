using System.Runtime.CompilerServices;
using BepInEx;
using SyleMex.Section;
using Zen;

namespace SyleMex;

/// <summary>
/// The start: BepInEx's chainloader creates this plugin. It binds every option, lets ZenMod apply
/// the Harmony patches of this assembly, and starts the sections that nothing else calls.
/// </summary>
[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
public class Plugin : ZenMod<Plugin>
{
    public const string PluginName = "SyleMex";
    public const string PluginGUID = "SyleMex";
    public const string PluginVersion = "1.0.0";

    protected override void Setup()
    {
        RuntimeHelpers.RunClassConstructor(typeof(Configs).TypeHandle);
        CameraRules.SetLodBias(Configs.CameraLodBias.Value);
        ItemIcon.Setup();
    }

    protected override void WorldStart()
    {
        ShipHud.Init();
        SystemClock.Init();
        TooltipFormat.ApplyTooltipFormatDefaults();
        CameraRules.RemoveDirt();
    }

    protected override void WorldEnd()
    {
        SystemClock.Shutdown();
        CraftingPanel.Shutdown();
        CraftingPanelSearch.Shutdown();
    }
}
