/*
 * Checks the inventory rules: rows from an option or a player key, default gear on first spawn,
 * assigned gear slots, drop direction, the order of removal by name, quick stack, the three
 * take-all modes, and stack amount text. Put places an item at an exact cell so each test controls
 * the layout. Slot reaches the assigned-slot config entries so a test can change them and restore
 * them afterwards. Text helpers read the take-all label, the player grid and the hotbar amounts.
 * Colored builds the rich-text strings those amounts are compared to.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using SyleMex.Section;
using UnityEngine;
using Xunit;
using Zen.Lib;
using Item = ItemDrop.ItemData;

namespace SyleMex.Tests;

public class InventoryTests
{
    private static Item Put(Inventory inv, string prefab, int stack, int x, int y, int quality = 1)
    {
        Item item = WorldSetup.CreateItem(prefab, stack, quality);
        item.m_gridPos = new Vector2i(x, y);
        inv.m_inventory.Add(item);
        inv.Changed();
        return item;
    }

    /// <summary>
    /// A bare container, not built like a placed piece, with an empty inventory.
    /// </summary>
    private static Container Chest() => new GameObject("Chest").AddComponent<Container>();
    private static string[] Names(Inventory inv) => inv.GetAllItems().Select(i => i.m_dropPrefab.name).ToArray();
    private static Vector2i At(int x, int y) => new(x, y);
    private static string Label() => InventoryGui.instance.m_takeAllButton.GetComponentInChildren<TMPro.TMP_Text>().text;
    /// <summary>
    /// Indexes y × 8 + x, which assumes the player grid is 8 wide.
    /// </summary>
    private static string Grid(int x, int y) => InventoryGui.instance.m_playerGrid.m_elements[y * 8 + x].m_amount.text;
    private static string Hotbar(int x) => Hud.instance.GetComponentInChildren<HotkeyBar>().m_elements[x].m_amount.text;
    private static string Colored(Color color, string text) => $"<color={new UIColor(color)}>{text}</color>";

    private static ConfigEntry<Vector2> Slot(string type) =>
        Plugin.Instance.Config.Bind(new ConfigDefinition("Inventory Equip", "Assigned Slot " + type), Vector2.zero);

    [Fact]
    public void SpawnSetsInventoryRowsFromTheOptionUnlessThePlayerHasTheKey()
    {
        Player player = Host.StartWorld();
        Assert.False(player.HaveUniqueKeyValueAny("invrows")); // -1: off
        Assert.Equal(4, player.GetInventory().GetHeight());

        // Option value 2 gives 3 rows on the next spawn, and the height is stored as the key
        // string "3".
        Configs.InventoryRowsDefault.Value = 2;
        player = Game.instance.SpawnPlayer(Vector3.zero);
        Assert.Equal("3", player.m_uniqueKeyValues["invrows"]);
        Assert.Equal(3, player.GetInventory().GetHeight());

        // A key already in the profile wins over the option. The spawn logs that the key exists,
        // and the grid takes the key's 6 rows.
        Game.instance.m_playerProfile.m_uniqueKeys["invrows"] = "6";
        var log = new System.IO.StringWriter();
        System.IO.TextWriter console = System.Console.Out;
        // Console output is captured to check the log line. It is restored in finally so later
        // code keeps the console even if the spawn throws.
        System.Console.SetOut(log);
        try { player = Game.instance.SpawnPlayer(Vector3.zero); }
        finally { System.Console.SetOut(console); }
        Assert.Contains("key already exists: invrows", log.ToString());
        Assert.Equal("6", player.m_uniqueKeyValues["invrows"]);
        Assert.Equal(6, player.GetInventory().GetHeight());
    }

    [Fact]
    public void FirstSpawnReplacesTheSavedGearWithTheDefaultItems()
    {
        Host.StartWorld();
        Item sword = WorldSetup.CreateItem("SwordIron");
        sword.m_equipped = true;
        Game.instance.m_playerProfile = new PlayerProfile { m_inventory = new List<Item> { sword, WorldSetup.CreateItem("Wood", 30) } };

        Player player = Game.instance.SpawnPlayer(Vector3.zero);
        // On first spawn the saved sword and wood are replaced by the four default items, and
        // nothing is equipped in the right hand.
        Assert.Null(player.m_rightItem);
        Assert.Equal(new[] { "Torch", "Hammer", "KnifeFlint", "CookedMeat" }, Names(player.GetInventory()));

        Game.instance.m_playerProfile.m_firstSpawn = false;
        // Once m_firstSpawn is false, the saved gear returns and the equipped sword is held again.
        player = Game.instance.SpawnPlayer(Vector3.zero);
        Assert.NotNull(player.m_rightItem);
        Assert.Equal(new[] { "SwordIron", "Wood" }, Names(player.GetInventory()));
    }

    [Fact]
    public void EquippingGearMovesItToItsAssignedSlotSwappingWhatSitsThere()
    {
        Player player = Host.StartWorld();
        Inventory inv = player.GetInventory();
        Item wood = Put(inv, "Wood", 10, 0, 1);
        Item helmet = Put(inv, "HelmetBronze", 1, 4, 2);

        player.EquipItem(helmet);
        // The helmet moves from (4, 2) to its assigned slot (0, 1), and the wood that sat there
        // takes (4, 2).
        Assert.Equal(At(0, 1), helmet.m_gridPos);
        Assert.Equal(At(4, 2), wood.m_gridPos);
    }

    [Fact]
    public void AssignedSlotsSkipSlotsOutsideTheGridForeignItemsAndDragsAndFollowEntryChanges()
    {
        Player player = Host.StartWorld();
        Inventory inv = player.GetInventory();
        ConfigEntry<Vector2> chestSlot = Slot("Chest"), helmetSlot = Slot("Helmet");
        try
        {
            chestSlot.Value = new Vector2(8, 1); // the grid is 8 wide
            Item chest = Put(inv, "ArmorBronzeChest", 1, 5, 1);
            player.EquipItem(chest);
            // The assigned slot lies outside the 8-wide grid, so the chest stays where it was.
            Assert.Equal(At(5, 1), chest.m_gridPos);

            Item wood = Put(inv, "Wood", 10, 0, 1);
            player.EquipItem(WorldSetup.CreateItem("HelmetBronze")); // not in the inventory
            // A helmet that isn't in the inventory doesn't displace the wood in the helmet slot.
            Assert.Equal(At(0, 1), wood.m_gridPos);

            Item helmet = Put(inv, "HelmetBronze", 1, 6, 2);
            Configs.AssignedGearSlots.Value = false;
            player.EquipItem(helmet);
            // With assigned slots off, equipping leaves the item where it is.
            Assert.Equal(At(6, 2), helmet.m_gridPos);

            Configs.AssignedGearSlots.Value = true;
            InventoryGui gui = InventoryGui.instance;
            gui.Show(null);
            Engine.RunFrames(1);
            gui.m_playerGrid.DropItem(inv, helmet, 1, At(7, 3));
            player.EquipItem(helmet);
            // An item placed by dragging keeps the dropped cell (7, 3) when equipped.
            Assert.Equal(At(7, 3), helmet.m_gridPos);

            gui.OnSelectedItem(gui.m_playerGrid, null, At(0, 0), InventoryGrid.Modifier.Select);
            helmetSlot.Value = new Vector2(2, 2);
            player.EquipItem(helmet);
            // After a new selection on the grid, equipping again follows the slot entry, now
            // changed to (2, 2).
            Assert.Equal(At(2, 2), helmet.m_gridPos);
        }
        finally
        {
            // The entries belong to the shared plugin config, so their defaults are put back for
            // later tests.
            chestSlot.BoxedValue = chestSlot.DefaultValue;
            helmetSlot.BoxedValue = helmetSlot.DefaultValue;
        }
    }

    [Fact]
    public void DroppingTurnsThePlayerToTheCameraUnlessVanilla()
    {
        Player player = Host.StartWorld();
        Inventory inv = player.GetInventory();
        GameCamera.instance.transform.forward = new Vector3(1f, -1f, 0f);
        player.DropItem(inv, inv.GetAllItems()[0], 1);
        ItemDrop dropped = Resources.FindObjectsOfTypeAll<ItemDrop>().Last();
        // Camera forward (1, -1, 0) turns the player toward +x, and the drop lands at (1, 1, 0).
        Assert.True(dropped.transform.position == new Vector3(1f, 1f, 0f));

        Configs.DiscardStyle.Value = InventoryRules.DropStyle.Vanilla;
        GameCamera.instance.transform.forward = new Vector3(0f, 0f, -1f);
        player.DropItem(inv, inv.GetAllItems()[0], 1);
        dropped = Resources.FindObjectsOfTypeAll<ItemDrop>().Last();
        // With the vanilla style the player isn't turned to the new camera, so the drop lands at
        // the same point.
        Assert.True(dropped.transform.position == new Vector3(1f, 1f, 0f));
    }

    [Fact]
    public void RemovingByNameTakesFromTheSmallestStacksFirst()
    {
        Inventory inv = Host.StartWorld().GetInventory();
        Item big = Put(inv, "Wood", 30, 0, 1), small = Put(inv, "Wood", 5, 1, 1), middle = Put(inv, "Wood", 20, 2, 1);

        inv.RemoveItem("$item_wood", 10);
        // Removing 10 takes the 5-stack first, then 5 from the 20-stack, leaving 15. The 30-stack
        // is untouched.
        Assert.False(inv.ContainsItem(small));
        Assert.Equal(15, middle.m_stack);
        Assert.Equal(30, big.m_stack);
    }

    [Fact]
    public void QuickStackCombinesTheContainersStacksAndSkipsHotbarAndEquipable()
    {
        Inventory inv = Host.StartWorld().GetInventory(), chest = Chest().GetInventory();
        Put(chest, "Wood", 10, 0, 0);
        Put(chest, "Wood", 10, 1, 0);
        Item bottom = Put(chest, "Wood", 10, 0, 1), better = Put(chest, "Wood", 10, 2, 1, quality: 2);
        Put(chest, "ArrowWood", 10, 3, 1);
        Item loose = Put(inv, "Wood", 5, 4, 1), hotbar = Put(inv, "Wood", 7, 4, 0), arrows = Put(inv, "ArrowWood", 20, 5, 1);

        chest.StackAll(inv, true);
        // The three quality-1 chest stacks and the player's loose 5 combine into the stack at (0,
        // 1): 10 + 10 + 10 + 5 = 35.
        Assert.Equal(35, bottom.m_stack);
        // The quality-2 stack doesn't merge with quality 1.
        Assert.Equal(10, better.m_stack);
        // The three items left are the two wood stacks and the arrows.
        Assert.Equal(3, chest.NrOfItems());
        Assert.False(inv.ContainsItem(loose));
        // The wood in row 0, the hotbar, stays, and so do the arrows, which are equipable.
        Assert.True(inv.ContainsItem(hotbar) && inv.ContainsItem(arrows));
    }

    [Fact]
    public void QuickStackFiltersOnlyThePlayersInventoryAndOnlyWhileOn()
    {
        Inventory inv = Host.StartWorld().GetInventory(), chest = Chest().GetInventory(), box = Chest().GetInventory();
        Put(chest, "Wood", 10, 0, 0);
        Put(chest, "ArrowWood", 10, 1, 0);
        Put(box, "Wood", 7, 0, 0);
        chest.StackAll(box);
        // Between two containers no filter applies, so the box's wood in row 0 still moves.
        Assert.Equal(0, box.NrOfItems());

        Configs.StackingExcludeHotbar.Value = Configs.StackingExcludeEquipable.Value = false;
        Item hotbar = Put(inv, "Wood", 7, 4, 0), arrows = Put(inv, "ArrowWood", 20, 5, 1);
        chest.StackAll(inv);
        // With both exclusions off, the hotbar wood and the arrows move too.
        Assert.False(inv.ContainsItem(hotbar) || inv.ContainsItem(arrows));
    }

    [Fact]
    public void TakeAllFillsStacksThenTakesWhatCanBeCarriedThenTakesAll()
    {
        Player player = Host.StartWorld();
        Inventory inv = player.GetInventory();
        Container box = Chest();
        Inventory chest = box.GetInventory();
        Put(chest, "CookedMeat", 5, 0, 0);
        Put(chest, "Stone", 50, 1, 0);
        Put(chest, "Wood", 50, 2, 0);
        Item bronze = Put(chest, "Bronze", 30, 3, 0); // 180, more than is left to carry
        Put(chest, "Resin", 10, 4, 0);
        InventoryGui gui = InventoryGui.instance;
        gui.Show(box);
        Engine.RunFrames(1);
        // The first mode only tops up stacks the player already holds.
        Assert.Equal("Take stacks", Label());
        gui.OnTakeAll();
        // Only the meat moved: 1 + 5 = 6. The chest keeps the rest in order.
        Assert.Equal(6, inv.GetAllItems().Single(i => i.m_dropPrefab.name == "CookedMeat").m_stack);
        Assert.Equal(new[] { "Stone", "Wood", "Bronze", "Resin" }, Names(chest));

        Engine.RunFrames(1);
        Assert.Equal("Take weight", Label());
        int changes = 0;
        chest.m_onChanged += () => changes++;
        inv.m_onChanged += () => changes += 10;
        gui.OnTakeAll();
        // Each inventory reports one change for the whole transfer: 1 from the chest and 10 from
        // the player, making 11, not one per item.
        Assert.Equal(11, changes);
        // Stone, wood and resin fit. The bronze would go over the carry weight, so it stays and
        // the message says so.
        Assert.Equal(new[] { bronze }, chest.GetAllItems());
        Assert.Equal("You can't carry more", MessageHud.instance.m_messageCenterText.text);

        Engine.RunFrames(1);
        Assert.Equal("Take all", Label());
        // The third mode takes everything, weight or not.
        gui.OnTakeAll();
        Assert.Empty(chest.GetAllItems());
    }

    [Fact]
    public void TakeAllIsTheGamesWhenOffAndTakesAllWhenNothingFits()
    {
        Player player = Host.StartWorld();
        Container box = Chest();
        Inventory chest = box.GetInventory();
        InventoryGui gui = InventoryGui.instance;
        gui.Show(box);
        Configs.EnableTakeStacks.Value = false;
        Put(chest, "CookedMeat", 5, 0, 0);
        Put(chest, "Bronze", 30, 1, 0);
        Engine.RunFrames(1);
        // With the option off, the label is the game's "Take all".
        Assert.Equal("Take all", Label());
        Configs.EnableTakeStacks.Value = true;
        Engine.RunFrames(1); // picks Stacks
        Configs.EnableTakeStacks.Value = false;
        // A Stacks mode picked while the option was on is ignored once it is off, and everything
        // is taken.
        gui.OnTakeAll();
        Assert.Empty(chest.GetAllItems());

        Configs.EnableTakeStacks.Value = true;
        player.m_maxCarryWeight = 200f; // 189.5 carried
        Put(chest, "Stone", 10, 0, 0);
        Engine.RunFrames(1);
        // 189.5 of 200 carried, nothing in the chest tops up a held stack and the stone doesn't
        // fit, so the label skips straight to "Take all".
        Assert.Equal("Take all", Label());
    }

    [Fact]
    public void StackAmountsHideAFullMaxInTheirColoursUnlessTheDetailsKeyIsHeld()
    {
        Player player = Host.StartWorld(); // cooked meat 1/20 on the hotbar at column 3
        Put(player.GetInventory(), "Wood", 50, 0, 1);
        InventoryGui.instance.Show(null);
        Engine.RunFrames(1);
        string partial = Colored(Configs.ItemStackColorPartial.Value, "1/20");
        // A partial stack shows its max in the partial colour, on both the hotbar and the grid.
        Assert.Equal(partial, Hotbar(3));
        Assert.Equal(partial, Grid(3, 0));
        // A full stack hides its max: 50 of 50 shows as "50".
        Assert.Equal(Colored(Configs.ItemStackColorFull.Value, "50"), Grid(0, 1));

        Input.Press(KeyCode.LeftAlt);
        Engine.RunFrames(1);
        // Holding left Alt, the details key, shows the max in full.
        Assert.Equal(Colored(Configs.ItemStackColorFull.Value, "50/50"), Grid(0, 1));
        Input.Release(KeyCode.LeftAlt);
    }

    [Fact]
    public void StackAmountsAreRedAtZeroOrAboveMaxAndFollowStyleAndColourOptions()
    {
        Player player = Host.StartWorld();
        Item meat = player.GetInventory().GetItemAt(3, 0);
        meat.m_stack = 0;
        Item wood = Put(player.GetInventory(), "Wood", 60, 0, 1);
        InventoryGui.instance.Show(null);
        Engine.RunFrames(1);
        // An empty stack shows red with its max.
        Assert.Equal(Colored(Color.red, "0/20"), Hotbar(3));
        // So does an overfull stack: 60 of a 50 max.
        Assert.Equal(Colored(Color.red, "60/50"), Grid(0, 1));

        Configs.ItemStackFormatStyle.Value = InventoryStackAmountText.FormatStyle.Vanilla;
        wood.m_stack = 50;
        Engine.RunFrames(1);
        // The vanilla style always shows the max but keeps the colour.
        Assert.Equal(Colored(Configs.ItemStackColorFull.Value, "50/50"), Grid(0, 1));

        Configs.ItemStackFormatStyle.Value = InventoryStackAmountText.FormatStyle.HideMaxAlways;
        Configs.ItemStackColorApply.Value = false;
        meat.m_stack = 5;
        Engine.RunFrames(1);
        // HideMaxAlways with colours off leaves the bare count.
        Assert.Equal("5", Hotbar(3));
    }
}
