/*
 * Checks the overlays drawn on item slots in the player grid, the hotbar and other grids: quality
 * as dots or symbols, with exceptions for some grids; durability bar colours by threshold;
 * equipped colours; and food colour and type by majority. Add puts an item through the inventory's
 * own AddItem with scaled durability, and Open shows the inventory and runs two frames so the
 * grids redraw. ShowOn builds a one-slot grid of a chosen type and name, which is how the per-grid
 * rules are reached.
 */
using System.Linq;
using SyleMex.Section;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Item = ItemDrop.ItemData;

namespace SyleMex.Tests;

public class ItemIconTests
{
    static InventoryGrid Grid => InventoryGui.instance.m_playerGrid;

    static Item Add(string prefab, int quality = 1, float durability = 1f)
    {
        Item item = WorldSetup.CreateItem(prefab, 1, quality);
        // Scales the item's starting durability, so 0.6 leaves 60 %.
        item.m_durability *= durability;
        Player.m_localPlayer.GetInventory().AddItem(item);
        return item;
    }

    /// <summary>
    /// Finds the slot by grid position, since AddItem chooses the cell.
    /// </summary>
    static InventoryElement Slot(Item item) => Grid.m_elements.First(e => e.Position == item.m_gridPos);

    static TMP_Text Quality(Item item) => Slot(item).m_quality;

    static void Open()
    {
        InventoryGui.instance.Show(null);
        Engine.RunFrames(2);
    }

    // A grid of its own kind beside the player's, showing one item through the game's UpdateInventory.
    static InventoryElement ShowOn<T>(string name, Item item) where T : InventoryGrid
    {
        // Takes its element prefab, tooltip anchor and scrollbar from the existing grids so
        // UpdateInventory has the references it uses.
        T grid = new GameObject(name, typeof(RectTransform)).AddComponent<T>();
        grid.m_elementPrefab = Grid.m_elementPrefab;
        grid.m_gridRoot = (RectTransform)new GameObject("Root", typeof(RectTransform)).transform;
        grid.m_tooltipAnchor = Grid.m_tooltipAnchor;
        grid.m_scrollbar = InventoryGui.instance.m_containerGrid.m_scrollbar;
        // A 1×1 inventory, so element 0 is the item's slot.
        Inventory inventory = new("grid", null, 1, 1);
        inventory.AddItem(item);
        grid.UpdateInventory(inventory, Player.m_localPlayer, null);
        return grid.m_elements[0];
    }

    [Fact]
    public void GridShowsQualityAsDotsThenSymbols()
    {
        Host.StartWorld();
        Item three = Add("SwordIron", 3), six = Add("SwordIron", 6);
        Open();
        Assert.Equal("***", Quality(three).text);
        // Quality 6 is shown with a symbol instead of all dots, enabled and in the symbol colour.
        Assert.Equal("★*", Quality(six).text);
        Assert.True(Quality(six).enabled);
        Assert.Equal(Configs.ItemQualitySymbolColor.Value, Quality(six).color);
    }

    [Fact]
    public void QualityTableHidesLevelOneOverflowsAsNumberAndRebuildsOnEdit()
    {
        Host.StartWorld();
        Item one = Add("SwordIron"), nine = Add("SwordIron", 9);
        Open();
        // Quality 1 shows nothing.
        Assert.False(Quality(one).enabled);
        // A level beyond the symbol table shows as its number followed by the symbol, left to
        // right.
        Assert.Equal("9★", Quality(nine).text);
        Assert.False(Quality(nine).isRightToLeftText);

        Configs.ExtraQualityLevelSym.Value = "★◈";
        Engine.RunFrames();
        // After editing the table, the next frame rebuilds the text from the new symbols.
        Assert.Equal("◈", Quality(nine).text);
        Configs.ShowQualityAsSymbols.Value = false;
        Engine.RunFrames();
        // With symbols off, the plain number shows.
        Assert.Equal("9", Quality(nine).text);
    }

    [Fact]
    public void RotatedSymbolsRunVerticallyButOverflowStaysLevel()
    {
        Host.StartWorld();
        Configs.Rotate90Degrees.Value = true;
        Item three = Add("SwordIron", 3), nine = Add("SwordIron", 9);
        Open();
        // Symbols are turned -90° to run vertically, but the number-and-symbol overflow for 9
        // stays level.
        Assert.Equal(Quaternion.Euler(0, 0, -90), Quality(three).rectTransform.localRotation);
        Assert.Equal(Quaternion.Euler(0, 0, 0), Quality(nine).rectTransform.localRotation);
    }

    [Fact]
    public void CraftingGridKeepsTheNumberAndEquipmentSlotGridHidesIt()
    {
        Host.StartWorld();
        InventoryElement crafting = ShowOn<CraftingPanelGrid>("Crafting", WorldSetup.CreateItem("SwordIron", 1, 3));
        // A crafting-panel grid keeps the game's plain number.
        Assert.Equal("3", crafting.m_quality.text);
        Assert.True(crafting.m_quality.enabled);
        InventoryElement slots = ShowOn<InventoryGrid>("EquipmentSlotGrid", WorldSetup.CreateItem("SwordIron", 1, 3));
        // The grid's name, not its type, hides the quality here. Another name shows dots.
        Assert.False(slots.m_quality.enabled);
        Assert.Equal("***", ShowOn<InventoryGrid>("OtherGrid", WorldSetup.CreateItem("SwordIron", 1, 3)).m_quality.text);
    }

    [Fact]
    public void HotbarDurabilityBarTakesTheWornColor()
    {
        Player player = Host.StartWorld();
        Item knife = player.GetInventory().GetAllItems().First(i => i.m_dropPrefab.name == "KnifeFlint");
        knife.m_durability *= 0.6f;
        Engine.RunFrames();
        HotkeyBar bar = Hud.instance.GetComponentInChildren<HotkeyBar>();
        // The hotbar holds row 0, so the knife's element is found by its x alone.
        Assert.Equal(Configs.DurabilityWorn.Value, bar.m_elements[knife.m_gridPos.x].m_durability.GetColor());
    }

    [Fact]
    public void DurabilityThresholdsAndBrokenAtFull()
    {
        Host.StartWorld();
        (float durability, Color color)[] cases =
        {
            (0.75f, Configs.DurabilityGood.Value), (0.74f, Configs.DurabilityWorn.Value), (0.5f, Configs.DurabilityWorn.Value),
            (0.49f, Configs.DurabilityAtRisk.Value), (0.01f, Configs.DurabilityAtRisk.Value), (0f, Configs.DurabilityBroken.Value),
        };
        Item[] items = cases.Select(c => Add("SwordIron", 1, c.durability)).ToArray();
        Open();
        // 0.75 and up is good, 0.74 to 0.5 is worn, 0.49 to 0.01 is at risk, and 0 is broken.
        for (int i = 0; i < cases.Length; i++)
            Assert.Equal(cases[i].color, Slot(items[i]).m_durability.GetColor());

        // A visible full bar that isn't the game's red broken bar hides; an empty bar shows as broken.
        GuiBar full = Slot(items[0]).m_durability;
        full.SetValue(1f);
        // Called with no item or other parts and a clear colour, so only the bar's own value
        // decides the result.
        ItemIcon.UpdateItemIcon(full, null, null, Color.clear);
        Assert.False(full.gameObject.activeSelf);
        full.SetValue(0f);
        ItemIcon.UpdateItemIcon(full, null, null, Color.clear);
        Assert.Equal(Configs.DurabilityBroken.Value, full.GetColor());

        Configs.DurabilityColorApply.Value = false;
        Engine.RunFrames();
        // With colours off, the broken bar keeps the game's red.
        Assert.Equal(Color.red, Slot(items[5]).m_durability.GetColor());
    }

    [Fact]
    public void EquippedItemsTakeTheActivatedColors()
    {
        Player player = Host.StartWorld();
        Item knife = player.GetInventory().GetAllItems().First(i => i.m_dropPrefab.name == "KnifeFlint");
        player.EquipItem(knife);
        Configs.ItemActivatedColor.Value = Color.green;
        Open();
        // The grid's equipped marker takes the configured colour.
        Assert.Equal(Color.green, Slot(knife).m_equiped.color);
        HotkeyBar bar = Hud.instance.GetComponentInChildren<HotkeyBar>();
        // The hotbar marker takes its own separate option.
        Assert.Equal(Configs.ItemActivatedHotbarColor.Value, bar.m_elements[knife.m_gridPos.x].m_equiped.GetComponent<Image>().color);
    }

    [Fact]
    public void ClearActivatedColorPutsTheGamesColorBack()
    {
        Player player = Host.StartWorld();
        Item knife = player.GetInventory().GetAllItems().First(i => i.m_dropPrefab.name == "KnifeFlint");
        player.EquipItem(knife);
        Configs.ItemActivatedColor.Value = Color.green;
        Open();
        Configs.ItemActivatedColor.Value = Color.clear;
        Engine.RunFrames();
        // A clear colour falls back to the marker colour on the grid's element prefab.
        Assert.Equal(Grid.m_elementPrefab.GetComponent<InventoryElement>().m_equiped.color, Slot(knife).m_equiped.color);
    }

    [Fact]
    public void FoodIconTakesTheColorOfTheSimpleMajority()
    {
        Host.StartWorld();
        Item berries = Add("Raspberry");
        berries.m_shared.m_food = 15f; // stamina 20: larger, but not more than twice
        Open();
        // Stamina 20 beats health 15, so the icon takes the grid's stamina colour.
        Assert.Equal(Grid.m_foodStaminaColor, Slot(berries).m_food.color);
        Configs.ColoredFoodBySimpleMajority.Value = false;
        Engine.RunFrames();
        // With majority off, 20 isn't more than twice 15, so the icon stays white.
        Assert.Equal(Color.white, Slot(berries).m_food.color);
    }

    static Item Food(float health, float stamina, float eitr) =>
        new() { m_shared = new Item.SharedData { m_food = health, m_foodStamina = stamina, m_foodEitr = eitr } };

    [Fact]
    public void FoodTypeBySimpleMajorityOrByMoreThanTwice()
    {
        Host.StartWorld();
        Assert.Equal(FoodPanel.FoodType.Health, Food(30, 20, 0).GetFoodType());
        Assert.Equal(FoodPanel.FoodType.Stamina, Food(20, 30, 0).GetFoodType());
        Assert.Equal(FoodPanel.FoodType.Eitr, Food(10, 10, 15).GetFoodType());
        // A tie, 20 and 20, has no majority.
        Assert.Equal(FoodPanel.FoodType.Default, Food(20, 20, 0).GetFoodType());

        Configs.ColoredFoodBySimpleMajority.Value = false;
        // With the option off a value must exceed twice each other value: 30 is not more than 2 ×
        // 20.
        Assert.Equal(FoodPanel.FoodType.Default, Food(30, 20, 0).GetFoodType());
        Assert.Equal(FoodPanel.FoodType.Default, Food(10, 10, 15).GetFoodType());
        // 50 is more than 2 × 20, and 25 is more than 2 × 10, so those are typed.
        Assert.Equal(FoodPanel.FoodType.Health, Food(50, 20, 0).GetFoodType());
        Assert.Equal(FoodPanel.FoodType.Stamina, Food(10, 25, 0).GetFoodType());
        Assert.Equal(FoodPanel.FoodType.Eitr, Food(10, 10, 25).GetFoodType());
    }
}
