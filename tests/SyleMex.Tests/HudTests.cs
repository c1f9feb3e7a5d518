/*
 * Tests of the mod's HUD changes: food bar colours, another UI mod's food panels, hidden status
 * effects, piece and ship health bars, the repair message, the system clock and biome messages.
 * Each test starts a world and builds the objects it needs directly (pieces, ships, status
 * effects) before running frames. A fake entry in Chainloader.PluginInfos makes another plugin
 * count as loaded and is removed in finally. BiomesShown samples the message HUD frame by frame to
 * record each biome name as it appears.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using SyleMex.Section;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Mode = SyleMex.Section.SystemClock.DisplayMode;

namespace SyleMex.Tests;

public class HudTests
{
    /// <summary>
    /// Background colour of a health food's slot, used by two tests.
    /// </summary>
    private static readonly Color Health = new(1f, 0.5f, 0.5f, 0.4f);

    private static Image FoodBackground(int slot) => Hud.instance.m_foodIcons[slot].transform.parent.GetComponent<Image>();

    // A breakable piece the player hovers.
    private static WearNTear HoveredPiece(Player player)
    {
        // Piece and WearNTear share one object; the piece name "Wall" appears in the repair
        // message.
        var go = new GameObject("wood_wall");
        player.m_hoveringPiece = go.AddComponent<Piece>();
        player.m_hoveringPiece.m_name = "Wall";
        return go.AddComponent<WearNTear>();
    }

    private static StatusEffect Effect(Player player, string name, bool icon = true)
    {
        var effect = ScriptableObject.CreateInstance<StatusEffect>();
        effect.m_name = name;
        // An effect without an icon is passed as null.
        effect.m_icon = icon ? new Sprite() : null;
        return player.GetSEMan().AddStatusEffect(effect);
    }

    private static TMP_Text Clock() => Hud.instance.m_rootObject.transform.Find("SyleMex_SystemClock").GetComponent<TMP_Text>();

    // Runs frames of 0.1 s and lists each biome name the message HUD brings up.
    private static List<string> BiomesShown(float seconds)
    {
        var shown = new List<string>();
        MessageHud hud = MessageHud.instance;
        // Steps of 0.1 s summed in a float, so 3.3 s gives about 33 frames, give or take one from
        // rounding.
        for (float t = 0f; t < seconds; t += 0.1f)
        {
            (bool active, string text) = (hud.m_biomeFoundRoot.activeSelf, hud.m_biomeFoundName.text);
            Engine.RunFrames(1, 0.1f);
            // Records a name when the biome panel comes up, or when its text changes while it is
            // up.
            if (hud.m_biomeFoundRoot.activeSelf && (!active || text != hud.m_biomeFoundName.text)) shown.Add(hud.m_biomeFoundName.text);
        }
        return shown;
    }

    [Fact]
    public void FoodBarsTakeEachFoodsColourAndEmptySlotsGoBackToDefault()
    {
        Host.StartWorld(); // a world before: its panels must be cleared when it ends
        Player player = Host.StartWorld();
        Configs.ColoredFoodBars.Value = true;
        foreach (string food in new[] { "CookedMeat", "Raspberry", "MushroomBlue" }) player.EatFood(WorldSetup.CreateItem(food));
        Engine.RunFrames();
        Assert.Equal(Health, FoodBackground(0).color);
        // Each food's slot takes its own colour; here the second and third foods.
        Assert.Equal(new Color(1f, 1f, 0.5f, 0.2f), FoodBackground(1).color);
        Assert.Equal(new Color(0.6f, 0.6f, 1f, 0.5f), FoodBackground(2).color);

        // 0.01 s left runs out within the next two frames, and the emptied slot goes back to black
        // at alpha 0.5 while the others keep theirs.
        player.m_foods[2].m_time = 0.01f; // the eitr food runs out
        Engine.RunFrames(2);
        Assert.Equal(Color.black with { a = 0.5f }, FoodBackground(2).color);
        Assert.Equal(Health, FoodBackground(0).color);
    }

    [Fact]
    public void WithAugaLiteFoodPanelsTintBackgroundAndBorder()
    {
        Chainloader.PluginInfos["RenvoTro.AugaLite"] = new PluginInfo();
        try
        {
            Player player = Host.StartWorld();
            player.EatFood(WorldSetup.CreateItem("CookedMeat"));
            Engine.RunFrames();
            Transform background = Hud.instance.m_rootObject.transform.Find("FoodPanel0/IconBG");
            Assert.Equal(Health, background.GetComponent<Image>().color);
            // With that plugin loaded, the food panel's background and its Countdown border are
            // both tinted.
            Assert.Equal(new Color(0.6784f, 0.0863f, 0.0863f, 0.5f), background.Find("Countdown").GetComponent<Image>().color);
        }
        finally
        {
            Chainloader.PluginInfos.Remove("RenvoTro.AugaLite");
        }
    }

    [Fact]
    public void HiddenStatusEffectsAreLeftOutOfTheHudListOnly()
    {
        Player player = Host.StartWorld();
        StatusEffect windrun = Effect(player, "$se_windrun_name");
        StatusEffect demister = Effect(player, "$ITEM_Demister"); // case ignored
        StatusEffect rested = Effect(player, "$se_rested_name");
        Effect(player, "$se_wet_name", icon: false);
        Engine.RunFrames();
        // Only rested stays in the HUD list: windrun and demister are hidden names, and wet has no
        // icon.
        Assert.Equal(new[] { rested }, Hud.instance.m_tempStatusEffects);

        var other = new List<StatusEffect>();
        player.GetSEMan().GetHUDStatusEffects(other);
        // The status effect manager still returns the hidden ones; hiding touches only the HUD
        // list.
        Assert.Equal(new[] { windrun, demister, rested }, other);
    }

    [Fact]
    public void PieceHealthBarIsRedYellowGreenAndResetsWhenTurnedOff()
    {
        Player player = Host.StartWorld();
        GuiBar bar = Hud.instance.m_pieceHealthBar;
        Color original = bar.GetColor();
        Configs.ShowPieceHealthColor.Value = true;
        WearNTear wall = HoveredPiece(player);
        // Health 0, 50 and 100 give red, yellow and green.
        foreach ((float health, Color colour) in new[] { (0f, Color.red), (50f, new Color(1f, 1f, 0f)), (100f, Color.green) })
        {
            wall.m_currentHealth = health;
            Engine.RunFrames();
            // Compared as Color32 so small float differences from blending do not fail the check.
            Assert.Equal((Color32)colour, (Color32)bar.GetColor());
        }

        Configs.ShowPieceHealthColor.Value = false;
        // Turning the option off restores the original colour without a frame.
        Assert.Equal(original, bar.GetColor());
    }

    [Fact]
    public void RepairMessageShowsOnlyWithTheOptionOn()
    {
        Player player = Host.StartWorld();
        WearNTear wall = HoveredPiece(player);
        foreach (bool on in new[] { false, true })
        {
            Configs.NoticeShowPieceRepair.Value = on;
            wall.m_currentHealth = 10f;
            player.Repair(WorldSetup.CreateItem("Hammer"), player.m_hoveringPiece);
            Assert.Equal(100f, wall.m_currentHealth);
            // Repair works either way; only the message depends on the option.
            Assert.Equal(on ? "Wall repaired" : "", MessageHud.instance.m_messageText.text);
        }
    }

    [Fact]
    public void ShipHpBarSitsUnderTheShipControlsWhileSteeringAndGoesBackAfter()
    {
        Player player = Host.StartWorld();
        Hud hud = Hud.instance;
        Transform bar = hud.m_pieceHealthRoot, crosshair = bar.parent;
        Vector3 first = bar.localPosition;
        Ship ship = new GameObject("Karve").AddComponent<Ship>();
        ship.m_speed = Ship.Speed.Full;
        ship.gameObject.AddComponent<WearNTear>().m_currentHealth = 25f;
        (player.m_shipControl, player.m_attachedToShip) = (ship, true);
        Engine.RunFrames();
        Assert.Same(hud.m_shipControlsRoot.transform, bar.parent);
        // While steering, the bar moves under the ship controls at (-50, 20) and shows the ship's
        // health, 25 as 0.25.
        Assert.Equal(new Vector3(-50f, 20f), bar.localPosition);
        Assert.True(bar.gameObject.activeSelf);
        Assert.Equal(0.25f, hud.m_pieceHealthBar.m_value);
        Assert.False(hud.m_fullSail.activeSelf); // the sail indicator is off by default
        Configs.ShowShipSailIndicator.Value = true;
        Engine.RunFrames();
        Assert.True(hud.m_fullSail.activeSelf);

        player.m_attachedToShip = false;
        Engine.RunFrames();
        // Leaving the ship puts the bar back under the crosshair at its first position, hidden.
        Assert.Same(crosshair, bar.parent);
        Assert.Equal(first, bar.localPosition);
        Assert.False(bar.gameObject.activeSelf);
    }

    [Fact]
    public void SystemClockShowsLocalTimeWhileTheMenuIsOpenAndRefreshes()
    {
        // Taken before the world starts, so a minute turning over during the start still passes.
        string before = DateTime.Now.ToString("t");
        Host.StartWorld();
        TMP_Text clock = Clock();
        Assert.Contains(clock.text, new[] { before, DateTime.Now.ToString("t") });
        // Anchored at the bottom right, and shown only while the menu is open.
        Assert.Equal(new Vector2(1f, 0f), clock.rectTransform.anchorMin);
        Assert.False(clock.gameObject.activeSelf);
        Menu.instance.Show();
        Assert.True(clock.gameObject.activeSelf);
        Menu.instance.Hide();
        Assert.False(clock.gameObject.activeSelf);

        clock.text = "";
        // 61 frames of 1 s pass the minute between refreshes, so the cleared text is written
        // again.
        Engine.RunFrames(61, 1f);
        Assert.Equal(DateTime.Now.ToString("t"), clock.text);
    }

    [Fact]
    public void SystemClockNeverAndAlwaysApplyAtOnce()
    {
        Host.StartWorld();
        // Always and Never apply at once and ignore the menu.
        Configs.ShowSystemClock.Value = Mode.Always;
        Assert.True(Clock().gameObject.activeSelf);
        Menu.instance.Hide();
        Assert.True(Clock().gameObject.activeSelf);
        Configs.ShowSystemClock.Value = Mode.Never;
        Menu.instance.Show();
        Assert.False(Clock().gameObject.activeSelf);
    }

    [Fact]
    public void BiomeShowsAfterSpawnAndAfterATeleportToAnotherBiomeButNotDuringIt()
    {
        Player player = Host.StartWorld();
        Assert.Empty(BiomesShown(3.3f));
        // After a spawn no biome shows in the first 3.3 s, and Meadows shows within the next 3.5
        // s.
        Assert.Equal(new[] { "Meadows" }, BiomesShown(3.5f));

        // Black Forest is already known, yet it still shows after the teleport; Swamp, discovered
        // during the teleport, never does.
        player.m_knownBiome.Add(Heightmap.Biome.BlackForest);
        player.TeleportTo(new Vector3(1500f, 0f, 0f), Quaternion.identity, true);
        player.AddKnownBiome(Heightmap.Biome.Swamp); // a discovery during the teleport animation
        // Nothing during the first 1.9 s after the teleport, then Black Forest once.
        Assert.Empty(BiomesShown(1.9f));
        Assert.Equal(new[] { "Black Forest" }, BiomesShown(5f));
    }

    [Fact]
    public void NoBiomeForAValkyrieSpawnAQueuedMessageOrATeleportWithinOneBiome()
    {
        Host.StartWorld();
        // A valkyrie spawn shows no biome.
        Game.instance.SpawnPlayer(Vector3.zero, true);
        Assert.Empty(BiomesShown(5f));

        Player player = Game.instance.SpawnPlayer(Vector3.zero);
        MessageHud.instance.m_biomeMessageTime = 5f;
        MessageHud.instance.ShowBiomeFoundMsg("$biome_swamp", true);
        MessageHud.instance.ShowBiomeFoundMsg("$biome_plains", true);
        // With 5 s per message, both queued biomes show in turn within 12 s.
        Assert.Equal(new[] { "Swamp", "Plains" }, BiomesShown(12f));

        player.TeleportTo(new Vector3(500f, 0f, 0f), Quaternion.identity, true);
        // A teleport within the same biome shows nothing.
        Assert.Empty(BiomesShown(6f));
    }

    [Fact]
    public void BiomeDiscoveryShowsOnlyWithTheFlag()
    {
        Player player = Host.StartWorld();
        Queue<MessageHud.BiomeMessage> queue = MessageHud.instance.m_biomeFoundQueue;
        Configs.NoticeShowBiome.Value = BiomeNoticeType.PlayerSpawn | BiomeNoticeType.Teleport;
        player.AddKnownBiome(Heightmap.Biome.Swamp);
        // Without the Discovery flag the biome is still recorded as known, but no message is
        // queued.
        Assert.Empty(queue);
        Assert.Contains(Heightmap.Biome.Swamp, player.m_knownBiome);
        Configs.NoticeShowBiome.Value = BiomeNoticeType.Discovery;
        player.AddKnownBiome(Heightmap.Biome.Plains);
        Assert.Equal("$biome_plains", Assert.Single(queue).m_text);
    }
}
