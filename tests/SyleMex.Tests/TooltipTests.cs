/*
 * Drives the game's inventory and store UI frame by frame, hovering items the way the game does
 * and reading the rendered tooltip text. The checks cover the plugin's summary, Abstract and
 * Detailed styles, the details key and gamepad Y, the hint line, the display delay, title styling,
 * and when the tooltip is hidden. The helpers place an item, hover it, run frames and return the
 * body text, while Game supplies the game's own tooltip as the reference for detail views. Config
 * values are changed mid-test and take effect after at least one more frame.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zen.Lib;

namespace SyleMex.Tests;

/// <summary>Tooltip jobs: items are hovered the game's way and the shown tooltip is read.</summary>
public class TooltipTests
{
    /// <summary>
    /// Null means no tooltip object exists, so tests use a null result as "not shown"; the path
    /// selects the body text or the Bkg/Topic title.
    /// </summary>
    private static string Shown(string path = "Bkg/Text") =>
        UITooltip.m_tooltip ? UITooltip.m_tooltip.transform.Find(path).GetComponent<TMP_Text>().text : null;

    /// <summary>
    /// Removes rich-text tags so assertions match only visible characters; for example,
    /// "&lt;color=orange&gt;A&lt;/color&gt;" becomes "A".
    /// </summary>
    private static string Plain(string text) => Regex.Replace(text, "<[^>]*>", "");

    /// <summary>
    /// The game's localized tooltip for the item, which the detail views must equal exactly; stack
    /// is passed through to GetTooltip unchanged.
    /// </summary>
    private static string Game(ItemDrop.ItemData item, int stack = -1) => Localization.instance.Localize(item.GetTooltip(stack));

    private static ItemDrop.ItemData Item(string prefab, int stack = 1, int quality = 1) => WorldSetup.CreateItem(prefab, stack, quality);

    private static void Press(KeyCode key)
    {
        Input.Press(key);
        // One frame after the press lets the plugin see the new key state.
        Engine.RunFrames();
    }

    /// <summary>Puts the item in the player's inventory, opens it and hovers the item's slot for some frames.</summary>
    private static string Hover(ItemDrop.ItemData item, int frames = 30)
    {
        Inventory inventory = Player.m_localPlayer.GetInventory();
        // Items already in the inventory, such as equipped armor, are not added again, so they
        // keep their slot.
        if (!inventory.GetAllItems().Contains(item)) inventory.AddItem(item);
        if (!InventoryGui.IsVisible()) InventoryGui.instance.Show(null);
        // Two frames let the grid build its elements before the slot is looked up.
        Engine.RunFrames(2);
        InventoryGrid grid = InventoryGui.instance.m_playerGrid;
        // The slot is found from the item's grid position, which it received when added to the
        // inventory.
        InventoryElement element = grid.GetElement(item.m_gridPos.x, item.m_gridPos.y, grid.m_width);
        element.m_tooltip.OnHoverStart(element.gameObject);
        // The default of 30 frames outlasts the hover delay; the delay tests pass fewer frames to
        // catch the tooltip before it appears.
        Engine.RunFrames(frames);
        return Shown();
    }

    private static Trader.TradeItem Trade(string prefab, int stack) =>
        new() { m_prefab = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>(), m_stack = stack };

    /// <summary>Opens a trader selling the one item and hovers its entry past the delay.</summary>
    private static UITooltip HoverTrade(Trader.TradeItem trade)
    {
        // A fresh trader with a single item, so its entry is always index 0 in the store list.
        Trader trader = new GameObject("Trader").AddComponent<Trader>();
        trader.m_items.Add(trade);
        StoreGui.instance.Show(trader);
        UITooltip tooltip = StoreGui.instance.m_itemList[0].GetComponent<UITooltip>();
        tooltip.OnHoverStart(tooltip.gameObject);
        Engine.RunFrames(30);
        return tooltip;
    }

    [Fact]
    public void IconicTooltipSummarizesWeaponArmorOfSetFoodAndStack()
    {
        Player player = Host.StartWorld();
        ItemDrop.ItemData helmet = Item("HelmetBronze");
        player.GetInventory().AddItem(helmet);
        player.EquipItem(helmet);

        string sword = Plain(Hover(Item("SwordIron", 1, 3)));
        Assert.Equal("Iron sword", Shown("Bkg/Topic"));
        Assert.Contains("A heavy blade of iron.\n\n⚔67    🛡\ufe0f10", sword);
        Assert.Contains("⚖ 1.5", sword);
        // One of three set pieces worn: the set effect is dimmed and its meter shows one of three.
        string helm = Hover(helmet);
        Assert.Contains("🔰8", Plain(helm));
        Assert.Contains($"<color={UIColor.DarkOrange}>Bronze set: $se_bronzeset_tooltip\n" +
                        $"<color={UIColor.Orange}>🔘</color><color={UIColor.DarkOrange}>🟣🟣", helm);
        Assert.Contains("💖7    💪20", Plain(Hover(Item("Raspberry", 10))));
        string bronze = Plain(Hover(Item("Bronze", 10)));
        Assert.Contains("Can't be teleported", bronze);
        Assert.Contains("⚖ 60", bronze);

        // The whole set worn: the effect is no longer dimmed; the worn chest's movement modifier shows.
        ItemDrop.ItemData chest = Item("ArmorBronzeChest"), legs = Item("ArmorBronzeLegs");
        // Chest and legs join the already equipped helmet to complete the three-piece set.
        player.GetInventory().AddItem(chest);
        player.GetInventory().AddItem(legs);
        player.EquipItem(chest);
        player.EquipItem(legs);
        string worn = Hover(chest);
        Assert.Contains($"<color={UIColor.Orange}>Bronze set: ", worn);
        Assert.Contains("⚖ 10🏃 -5%", Plain(worn));
    }

    [Fact]
    public void AbstractDropsIconsAndNumbersAndDetailedIsTheGameTooltip()
    {
        Host.StartWorld();
        Configs.TooltipDisplayMode.Value = TooltipStyle.Abstract;
        // Quality 3 matches the iconic test, so the absent 67 shows that the Abstract style drops
        // numbers the summary would show.
        string sword = Hover(Item("SwordIron", 1, 3));
        Assert.Contains("A heavy blade of iron.", sword);
        Assert.DoesNotContain("<nobr>", sword);
        Assert.DoesNotContain("67", sword);
        // The coin value row is built without Add.
        ItemDrop.ItemData amber = Item("Amber", 2);
        Assert.DoesNotContain("💰", Hover(amber));

        Configs.TooltipDisplayMode.Value = TooltipStyle.Detailed;
        // A frame lets the tooltip redraw in the new mode, after which it equals the game's text.
        Engine.RunFrames();
        Assert.Equal(Game(amber), Shown());
    }

    [Fact]
    public void HoldingDetailsKeyShowsTheGameTooltip()
    {
        Host.StartWorld();
        ItemDrop.ItemData sword = Item("SwordIron");
        string summary = Hover(sword);
        Press(KeyCode.LeftAlt);
        Assert.Equal(Game(sword), Shown());
        // Releasing the key and running a frame must restore the exact earlier summary.
        Input.Release(KeyCode.LeftAlt);
        Engine.RunFrames();
        Assert.Equal(summary, Shown());
    }

    [Fact]
    public void DetailsKeyTakesEitherKeyOfAPairAndRedrawsOnlyOnANamedChange()
    {
        Host.StartWorld();
        Trader.TradeItem wood = Trade("Wood", 20);
        HoverTrade(wood);
        string summary = Shown();
        // Overwriting the text shows whether anything redraws it: five frames with no named change
        // leave "stale" in place.
        TMP_Text text = UITooltip.m_tooltip.transform.Find("Bkg/Text").GetComponent<TMP_Text>();
        text.text = "stale";
        Engine.RunFrames(5);
        Assert.Equal("stale", Shown());
        // Shift (multicraft) redraws, and being another pair's key it keeps the summary.
        Press(KeyCode.LeftShift);
        Assert.Equal(summary, Shown());
        // The right key of the Alt pair opens the details just as the left one does.
        Press(KeyCode.RightAlt);
        Assert.Equal(Game(wood.m_prefab.m_itemData, 20), Shown());
    }

    [Fact]
    public void GamepadYShowsDetailsAndIsHeldBackFromTheInventoryOnlyInACompactStyle()
    {
        Host.StartWorld();
        ItemDrop.ItemData sword = Item("SwordIron");
        Hover(sword);
        // Gamepad mode makes button 3, the Y button, act as the details key.
        ZInput.m_gamepadActive = true;
        Press(KeyCode.JoystickButton3);
        // In the default compact style, Y is held back from the inventory, so it stays open.
        Assert.True(InventoryGui.IsVisible());
        Assert.Equal(Game(sword), Shown());

        Input.Release(KeyCode.JoystickButton3);
        Configs.TooltipDisplayMode.Value = TooltipStyle.Detailed;
        Press(KeyCode.JoystickButton3);
        // In the Detailed style, Y is not held back and reaches the inventory, which closes.
        Assert.False(InventoryGui.IsVisible());
    }

    [Fact]
    public void HintNamesTheDetailsKey()
    {
        Host.StartWorld();
        Assert.EndsWith("⬇ Hold Alt", Plain(Hover(Item("SwordIron"))));
    }

    [Fact]
    public void HintIsGoneWhenOffOrKeyNoneAndNamesYOnGamepad()
    {
        Host.StartWorld();
        Hover(Item("SwordIron"));
        Configs.TooltipShowHint.Value = false;
        Engine.RunFrames();
        Assert.DoesNotContain("⬇", Shown());

        Configs.TooltipShowHint.Value = true;
        // With no details key set there is nothing to hold, so the hint line is dropped.
        Configs.TooltipDetailKey.Value = KeyCode.None;
        Engine.RunFrames();
        Assert.DoesNotContain("⬇", Shown());

        // Once the gamepad is active, the hint names Y whatever the keyboard key is.
        Configs.TooltipDetailKey.Value = KeyCode.RightControl;
        ZInput.m_gamepadActive = true;
        Engine.RunFrames();
        Assert.EndsWith("⬇ Hold Y", Plain(Shown()));
    }

    [Fact]
    public void DisplayDelayIsTheValueInTenthsOfASecond()
    {
        Host.StartWorld();
        Configs.TooltipDelay.Value = 10;
        // A value of 10 tenths is one second: nothing shows after 45 hover frames, and the tooltip
        // appears ten frames later.
        Assert.Null(Hover(Item("SwordIron"), 45));
        Engine.RunFrames(10);
        Assert.NotNull(Shown());
    }

    [Fact]
    public void DisplayDelayMinusOneKeepsTheGamesHalfSecond()
    {
        Host.StartWorld();
        // With the default of -1, the game's half-second delay applies: nothing shows at 20
        // frames, and the tooltip appears by 30.
        Assert.Null(Hover(Item("SwordIron"), 20));
        Engine.RunFrames(10);
        Assert.NotNull(Shown());
    }

    [Fact]
    public void TitleTakesTheStationNameFontInSmallCapsAndTheTooltipAnOutline()
    {
        Host.StartWorld();
        Hover(Item("SwordIron"));
        TMP_Text topic = UITooltip.m_tooltip.transform.Find("Bkg/Topic").GetComponent<TMP_Text>();
        Assert.NotNull(topic.font);
        Assert.Same(InventoryGui.instance.m_craftingStationName.font, topic.font);
        Assert.Equal(FontStyles.SmallCaps, topic.fontStyle);
        Assert.Equal(28, topic.fontSize);
        Assert.Equal(UIColor.DarkGray.Color, UITooltip.m_tooltip.transform.Find("Bkg").GetComponent<Outline>().effectColor);
    }

    [Fact]
    public void TitleKeepsThePrefabStyleWhenOffAndStillGetsTheOutline()
    {
        Host.StartWorld();
        // The title setting is applied when a world starts, so the world is restarted after
        // changing it.
        WorldSetup.EndWorld();
        Configs.TooltipShowTitleNorse.Value = false;
        WorldSetup.StartWorld();
        Hover(Item("SwordIron"));
        TMP_Text topic = UITooltip.m_tooltip.transform.Find("Bkg/Topic").GetComponent<TMP_Text>();
        // A null font and the 36-point size show the prefab's title styling was left untouched.
        Assert.Null(topic.font);
        Assert.Equal(36, topic.fontSize);
        Assert.NotNull(UITooltip.m_tooltip.transform.Find("Bkg").GetComponent<Outline>());
    }

    [Fact]
    public void PlayerInventoryChangeHidesTheTooltip()
    {
        Player player = Host.StartWorld();
        Hover(Item("SwordIron"));
        player.GetInventory().AddItem(Item("Wood", 5));
        Assert.Null(Shown());
    }

    [Fact]
    public void OnlyTheOpenContainerAmongOtherInventoriesHidesItAndADisabledTooltipDropsItsData()
    {
        Player player = Host.StartWorld();
        Container chest = new GameObject("Chest").AddComponent<Container>();
        ItemDrop.ItemData sword = Item("SwordIron");
        player.GetInventory().AddItem(sword);
        InventoryGui.instance.Show(chest);
        Hover(sword);
        // A change to an unrelated inventory must leave the tooltip visible.
        new Inventory("Other", null, 2, 2).AddItem(Item("Wood", 5));
        Assert.NotNull(Shown());
        chest.GetInventory().AddItem(Item("Wood", 5));
        Assert.Null(Shown());

        // Without its data the tooltip falls back to the game's text.
        InventoryGui.instance.Hide();
        Trader.TradeItem wood = Trade("Wood", 20);
        UITooltip tooltip = HoverTrade(wood);
        // Disabling and re-enabling the tooltip clears the plugin's stored item data, so the next
        // hover shows the game text.
        tooltip.gameObject.SetActive(false);
        tooltip.gameObject.SetActive(true);
        tooltip.OnHoverStart(tooltip.gameObject);
        Engine.RunFrames(30);
        Assert.Equal(Game(wood.m_prefab.m_itemData, 20), Shown());
    }

    [Fact]
    public void TraderEntryShowsTheSummaryOfTheSoldStackAndItsDetail()
    {
        Host.StartWorld();
        Trader.TradeItem wood = Trade("Wood", 20);
        HoverTrade(wood);
        Assert.Equal("Wood", Shown("Bkg/Topic"));
        // The weight covers the whole stack of 20 being sold, not a single item.
        Assert.Contains("⚖ 40", Plain(Shown()));
        Press(KeyCode.LeftAlt);
        Assert.Equal(Game(wood.m_prefab.m_itemData, 20), Shown());
    }

    [Fact]
    public void TraderEntryWithoutPrefabSummarizesItsTextAndKeepsTheGameTextAsDetail()
    {
        Host.StartWorld();
        // This entry has only raw text and no prefab; the $item_weight token is localized to
        // "Weight".
        HoverTrade(new Trader.TradeItem { m_tooltip = "A sealed crate, $item_weight 9" });
        Assert.Contains("<align=center>A sealed crate, Weight 9</align>", Shown());
        Assert.EndsWith("⬇ Hold Alt", Plain(Shown()));
        Press(KeyCode.LeftAlt);
        Assert.Equal("A sealed crate, Weight 9", Shown());
    }

    [Fact]
    public void DamageModifierLinesLoseTheirLabel()
    {
        Host.StartWorld();
        string summary = Hover(Item("CapeDeerHide"));
        Press(KeyCode.LeftAlt);
        // The modifier line must lose its label in both the summary and the detail view.
        foreach (string text in new[] { summary, Shown() })
        {
            Assert.Contains("\n<color=orange>$inventory_resistant</color> $inventory_frost", text);
            Assert.DoesNotContain("Damage modifier", text);
        }
    }
}
