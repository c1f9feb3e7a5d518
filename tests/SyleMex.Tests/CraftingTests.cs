/*
 * Tests of the mod's crafting tab, where an icon grid replaces the game's recipe list, group
 * buttons fill m_recipeListRoot and a search field filters the cells. Open starts a world, gives
 * the player items, optionally places a station, shows the inventory and runs frames. Reopen hides
 * and shows it again, which rebuilds the grid, so options that are read at a rebuild take effect.
 * Groups and Cells read the visible state in display order. Tests that change a persistent config
 * entry or register a fake plugin undo it in finally, because these outlive the test.
 */
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using GUIFramework;
using SyleMex.Compatibility;
using SyleMex.Section;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zen.Lib.Config;

namespace SyleMex.Tests;

public class CraftingTests
{
    static InventoryGui Gui => InventoryGui.instance;
    /// <summary>
    /// Found by path under the craft panel, with the name spelled as it stands in the hierarchy.
    /// </summary>
    static CraftingPanelGrid Grid => Gui.m_crafting.Find("Decription/SyleMex_CraftingGrid").GetComponent<CraftingPanelGrid>();
    static GuiInputField Search => Gui.m_crafting.Find("SyleMex_Search").GetComponent<GuiInputField>();

    // A world whose player holds the items, at a workbench or not, with the inventory open on the craft tab.
    static Player Open(bool atBench, params (string item, int amount)[] items)
    {
        Player player = Host.StartWorld();
        foreach (var (item, amount) in items) player.GetInventory().AddItem(WorldSetup.CreateItem(item, amount));
        // Places a copy of the first recipe's station; Workbench below relies on this being the
        // workbench.
        if (atBench) player.SetCraftingStation(Object.Instantiate(ObjectDB.instance.m_recipes[0].m_craftingStation));
        Gui.Show(null);
        Engine.RunFrames(2);
        return player;
    }

    static void Reopen()
    {
        Gui.Hide();
        Engine.RunFrames();
        Gui.Show(null);
        // Three frames after showing, for the rebuild to finish before the test reads the grid.
        Engine.RunFrames(3);
    }

    /// <summary>
    /// Child names of the recipe list root in sibling order: the mod's group buttons on the craft
    /// tab, the game's recipe elements on other tabs.
    /// </summary>
    static string[] Groups() => Gui.m_recipeListRoot.Cast<Transform>().Select(t => t.name).ToArray();

    // The icons the grid shows, row by row.
    static string[] Cells() => Grid.m_elements.Where(e => e.m_used).Select(e => e.m_icon.sprite.name).ToArray();

    /// <summary>
    /// The first used cell with that sprite name; First throws when none matches, which fails the
    /// test.
    /// </summary>
    static InventoryElement Cell(string icon) => Grid.m_elements.First(e => e.m_used && e.m_icon.sprite.name == icon);

    static void Click(string icon)
    {
        // Clicks through the cell's UIInputHandler as a pointer would, then runs a frame so the
        // selection shows.
        Cell(icon).GetComponent<UIInputHandler>().OnPointerClick();
        Engine.RunFrames();
    }

    static void Group(string group)
    {
        // Invokes the onClick of the group button named after the group, then runs a frame to
        // refill the grid.
        Gui.m_recipeListRoot.Find(group).GetComponent<Button>().onClick.Invoke();
        Engine.RunFrames();
    }

    static void Key(KeyCode key)
    {
        // The key is down for one frame and released without running another, so the next frame
        // sees it up.
        Input.Press(key);
        Engine.RunFrames();
        Input.Release(key);
    }

    /// <summary>
    /// Binds the group's entry in the "Crafting Group Assignment" section, defaulting to an empty
    /// list; tests set its Value and restore the default afterwards.
    /// </summary>
    static ConfigEntry<StringList> Assignment(string group) =>
        Plugin.Instance.Config.Bind(new ConfigDefinition("Crafting Group Assignment", group), new StringList());

    [Fact]
    public void IconGridShowsGroupsAndSortedVariantCellsAndACellClickedIsCrafted()
    {
        Player player = Open(true, ("Wood", 30), ("Resin", 10));

        // With wood and resin at a workbench, every group has a recipe, shown in this fixed order.
        Assert.Equal(new[] { "Everything", "Weapons", "Ammo", "Armor", "Shields", "Magic", "Tools", "Food" }, Groups());
        Transform weapons = Gui.m_recipeListRoot.Find("Weapons");
        Assert.Equal("Weapons", weapons.Find("name").GetComponent<TMP_Text>().text);
        // A group button shows its name and an item icon; BattleAxe is not among the cells.
        Assert.Equal("BattleAxe", weapons.Find("icon").GetComponent<Image>().sprite.name);
        // Craftable first, then by group; one cell per variant; five cells a row.
        Assert.Equal(new[]
        {
            "ArrowWood", "ArrowFire", "ShieldWood", "ShieldWood_variant1", "Torch", "KnifeFlint", "SwordIron", "Bow",
            "HelmetBronze", "ArmorBronzeChest", "ArmorBronzeLegs", "CapeDeerHide", "TrinketStone", "StaffFireball",
            "BeltStrength", "Hammer", "PickaxeAntler", "MeadHealthMinor", "CookedMeat"
        }, Cells());
        // Five cells a row: KnifeFlint is the sixth cell, at index 5, so it sits at column 0 of
        // row 1.
        Assert.Equal(new Vector2i(0, 1), Cell("KnifeFlint").Position);
        Assert.Equal(Color.white, Cell("Torch").m_icon.color);
        // Craftable cells keep a white icon; uncraftable ones take Hud.s_colorRedBlueZeroAlpha.
        Assert.Equal(Hud.s_colorRedBlueZeroAlpha, Cell("KnifeFlint").m_icon.color);
        // The amount shows the stack one craft makes.
        Assert.Equal("x20", Cell("ArrowWood").m_amount.text);

        Group("Shields");
        Assert.Equal(new[] { "ShieldWood", "ShieldWood_variant1" }, Cells());
        // A variant has its own cell, so clicking it selects variant 1 and the variant button
        // stays hidden; crafting then yields variant 1.
        Click("ShieldWood_variant1");
        Assert.Equal("Wood shield", Gui.m_recipeName.text);
        Assert.Equal(1, Gui.m_selectedVariant);
        Assert.False(Gui.m_variantButton.gameObject.activeSelf);
        Gui.m_craftButton.onClick.Invoke();
        Assert.Contains(player.GetInventory().GetAllItems(), i => i.m_shared.m_name == "$item_shieldwood" && i.m_variant == 1);
    }

    [Fact]
    public void GroupAssignmentEntriesRegroupItemsAtTheNextRebuild()
    {
        Player player = Open(true);
        ConfigEntry<StringList> weapons = Assignment("Weapons");
        try
        {
            // Staff* and Pickaxe* take these two-handed weapons out of Weapons, by name only.
            Group("Weapons");
            Assert.Equal(new[] { "KnifeFlint", "SwordIron", "Bow" }, Cells());
            Group("Magic");
            Assert.Equal(new[] { "TrinketStone", "StaffFireball" }, Cells());

            // Removes Bow from Weapons and adds Torch, but the grid only regroups at the next
            // rebuild.
            weapons.Value = StringList.Parse("-Bow, Torch");
            Group("Weapons");
            Assert.Equal(new[] { "KnifeFlint", "SwordIron", "Bow" }, Cells());

            // Resetting the known items triggers that rebuild: Torch moves from Tools to Weapons,
            // and Bow, now in no group, falls into a Misc group added last.
            player.ResetCharacterKnownItems();
            Engine.RunFrames();
            Assert.Equal("Misc", Groups().Last());
            Group("Weapons");
            Assert.Equal(new[] { "Torch", "KnifeFlint", "SwordIron" }, Cells());
            Group("Tools");
            Assert.DoesNotContain("Torch", Cells());
            Group("Misc");
            Assert.Equal(new[] { "Bow" }, Cells());
        }
        finally
        {
            // Restored even on failure, since the entry stays bound for later tests.
            weapons.BoxedValue = weapons.DefaultValue;
        }
    }

    [Fact]
    public void AwayFromAStationRecipesOfAnyKnownStationAreListedWithTheirStation()
    {
        // Away from any station, recipes of known stations are still listed.
        Player player = Open(false, ("Wood", 10), ("Bronze", 10), ("LeatherScraps", 10));

        Group("Weapons");
        Assert.Equal(new[] { "KnifeFlint", "SwordIron", "Bow" }, Cells());
        Click("SwordIron");
        Assert.True(Gui.m_craftingStationIcon.gameObject.activeSelf);
        // The selected recipe shows the station it needs, by icon and in rich text after the item
        // name.
        Assert.Equal(Workbench().m_icon, Gui.m_craftingStationIcon.overrideSprite);
        Assert.StartsWith("Iron sword\n", Gui.m_craftingStationName.text);
        Assert.Contains(">Workbench<", Gui.m_craftingStationName.text);
        Gui.m_craftButton.onClick.Invoke();
        // Crafting away from the needed station adds no sword.
        Assert.DoesNotContain(player.GetInventory().GetAllItems(), i => i.m_shared.m_name == "$item_swordiron");
        // Reopened, the selection keeps its info tooltip beside the grid.
        Reopen();
        Assert.Equal("Iron sword", Grid.m_tooltipAnchor.Find("SyleMex_ItemInfoTooltip_KBM/Bkg/Topic").GetComponent<TMP_Text>().text);

        // With the option off, only groups with recipes that need no station remain after the
        // rebuild.
        Configs.CraftPanelShowAnyKnownStation.Value = false;
        Reopen();
        Assert.Equal(new[] { "Everything", "Weapons", "Tools", "Food" }, Groups());
    }

    static CraftingStation Workbench() => ObjectDB.instance.m_recipes[0].m_craftingStation;

    [Fact]
    public void SearchFiltersByWordStartsAndTakesFocusFromTheChatKey()
    {
        Player player = Open(true);
        Assert.True(Search.gameObject.activeSelf);

        // The chat key with the panel open leaves Chat.instance.HasFocus true, and Escape clears
        // it without closing the inventory.
        Key(KeyCode.Return);
        Assert.True(Chat.instance.HasFocus());
        // "Bro" matches a word start in a name, or a requirement, which is how SwordIron gets in.
        Search.text = "Bro";
        Engine.RunFrames();
        // Bronze in the name, or a bronze requirement.
        Assert.Equal(new[] { "SwordIron", "HelmetBronze", "ArmorBronzeChest", "ArmorBronzeLegs", "BeltStrength" }, Cells());
        Key(KeyCode.Escape);
        Assert.False(Chat.instance.HasFocus());
        Assert.True(InventoryGui.IsVisible());

        player.SetCraftingStation(null);
        Reopen();
        // After a station change and a rebuild, the search is empty and all cells come back.
        Assert.Equal("", Search.text);
        Assert.Contains("SwordIron", Cells());
    }

    [Fact]
    public void CopiesOfTheRecipeTextTurnBackOnAndAnotherModsPanelFollowsTheGameUI()
    {
        Open(true);
        Transform description = Gui.m_crafting.Find("Decription");
        // A panel named as another mod's scroll view, and an entry in Chainloader.PluginInfos so
        // that mod counts as loaded.
        GameObject other = new GameObject("RecipeExpansionScrollView", typeof(RectTransform));
        other.transform.SetParent(description);
        Chainloader.PluginInfos["Azumatt.ItemCompare"] = new PluginInfo();
        try
        {
            Gui.m_recipeName.enabled = false;
            GameObject copy = Object.Instantiate(Gui.m_recipeName.gameObject, description);
            // A copy of the disabled recipe text is turned back on after a frame and loses its
            // ActivateOnCopy marker, while the original stays disabled.
            Engine.RunFrames();
            Assert.True(copy.activeSelf);
            Assert.True(copy.GetComponent<TMP_Text>().enabled);
            Assert.Null(copy.GetComponent<ActivateOnCopy>());
            Assert.False(Gui.m_recipeName.enabled);

            // The other mod's panel shows on the upgrade tab and is hidden on the craft tab, as
            // the game's own recipe UI is.
            Gui.OnTabUpgradePressed();
            Engine.RunFrames();
            Assert.True(other.activeSelf);
            Gui.OnTabCraftPressed();
            Engine.RunFrames();
            Assert.False(other.activeSelf);
        }
        finally
        {
            Chainloader.PluginInfos.Remove("Azumatt.ItemCompare");
        }
    }

    [Fact]
    public void CraftableSortFirstOnlyWithItsOptionAndNotOnceCraftingIsFree()
    {
        // The first six cells when ordered by group alone.
        string[] byGroup = { "KnifeFlint", "SwordIron", "Bow", "ArrowWood", "ArrowFire", "HelmetBronze" };
        Player player = Open(true, ("Wood", 30), ("Resin", 10));
        Configs.CraftPanelSortCraftable.Value = false;
        Reopen();
        Assert.Equal(byGroup, Cells().Take(6));
        Configs.CraftPanelSortCraftable.Value = true;
        Reopen();
        Assert.Equal("ArrowWood", Cells()[0]);
        // Sorting only reorders: an uncraftable cell keeps its colour.
        Assert.Equal(Hud.s_colorRedBlueZeroAlpha, Cell("KnifeFlint").m_icon.color);

        // Free crafting refreshes the open panel: every cell craftable, none sorted first.
        player.ToggleNoPlacementCost();
        Engine.RunFrames();
        Assert.Equal(byGroup, Cells().Take(6));
        Assert.All(Grid.m_elements.Where(e => e.m_used), e => Assert.Equal(Color.white, e.m_icon.color));
    }

    [Fact]
    public void WildcardsAssignAndRemoveAndARemovedItemFallsToMisc()
    {
        // Loads the plugin first so the entries exist before they are set and the world opens.
        Host.Load();
        ConfigEntry<StringList> tools = Assignment("Tools"), ammo = Assignment("Ammo");
        try
        {
            // Wildcards match name starts or ends: "*Flint" takes KnifeFlint and "Hammer*" takes
            // Hammer into Tools, and "-Arrow*" removes both arrows from Ammo.
            tools.Value = StringList.Parse("*Flint, Hammer*");
            ammo.Value = StringList.Parse("-Arrow*");
            Open(true);
            // With its arrows removed, Ammo is empty and gone, and the arrows fall into Misc.
            Assert.Equal(new[] { "Everything", "Weapons", "Armor", "Shields", "Magic", "Tools", "Food", "Misc" }, Groups());
            Group("Tools");
            Assert.Equal(new[] { "Torch", "BeltStrength", "Hammer", "KnifeFlint" }, Cells());
            Group("Weapons");
            // PickaxeAntler is back in Weapons once Tools holds only these patterns.
            Assert.Equal(new[] { "SwordIron", "Bow", "PickaxeAntler" }, Cells());
            Group("Misc");
            Assert.Equal(new[] { "ArrowFire", "ArrowWood" }, Cells());
        }
        finally
        {
            tools.BoxedValue = tools.DefaultValue;
            ammo.BoxedValue = ammo.DefaultValue;
        }
    }

    [Fact]
    public void UncraftableVariantsAreHiddenPerOptionUntilCraftable()
    {
        Player player = Open(true, ("Wood", 10));
        Group("Shields");
        // With wood and no resin, variant1 cannot be crafted and is hidden by default.
        Assert.Equal(new[] { "ShieldWood" }, Cells());
        Configs.CraftPanelHideUncraftableVariants.Value = false;
        Group("Shields");
        Assert.Equal(new[] { "ShieldWood", "ShieldWood_variant1" }, Cells());
        Configs.CraftPanelHideUncraftableVariants.Value = true;
        player.GetInventory().AddItem(WorldSetup.CreateItem("Resin", 4));
        // After 4 resin and a rebuild, the variant is craftable and shows with the option back on.
        Reopen();
        Assert.Equal(new[] { "ShieldWood", "ShieldWood_variant1" }, Cells());
    }

    [Fact]
    public void SearchMatchesOnlyWordStartsAndSetsAndRequirementsPerOption()
    {
        Open(true);
        string[] Find(string text)
        {
            Search.text = text;
            Engine.RunFrames();
            return Cells();
        }

        // Only word starts match: "ron" lies inside "Iron" and "Bronze" and matches nothing.
        Assert.Empty(Find("ron"));
        // "set" matches the armor set pieces, and "SCR", compared without case, matches recipes
        // that need scraps.
        Assert.Equal(new[] { "HelmetBronze", "ArmorBronzeChest", "ArmorBronzeLegs" }, Find("set"));
        Assert.Equal(new[] { "SwordIron", "Bow", "HelmetBronze", "ArmorBronzeChest", "ArmorBronzeLegs", "CapeDeerHide", "BeltStrength" }, Find("SCR"));
        Configs.CraftPanelSearchArmorSets.Value = false;
        Configs.CraftPanelSearchResources.Value = false;
        Assert.Empty(Find("set"));
        Assert.Empty(Find("scr"));
        // With both options off only names match, and the shield's uncraftable variant stays
        // hidden.
        Assert.Equal(new[] { "ShieldWood" }, Find("shield"));
    }

    [Fact]
    public void EverythingIsDroppedWhenOneOtherGroupIsLeft()
    {
        Player player = Open(false);
        // Keeps only the two food recipes; with Food as the one group left, Everything is dropped
        // too.
        player.m_knownRecipes.RemoveWhere(name => name != "$item_cookedmeat" && name != "$item_meadhealthminor");
        Reopen();
        Assert.Equal(new[] { "Food" }, Groups());
        Assert.Equal(new[] { "MeadHealthMinor", "CookedMeat" }, Cells());
    }

    [Fact]
    public void UncraftableAndUntouchedCellsAreMarkedAsConfigured()
    {
        Open(true, ("Wood", 10));
        Configs.CraftPanelUncraftableBrightness.Value = 0.4f;
        Configs.CraftPanelUncraftableSymbol.Value = "!";
        Configs.CraftPanelUncraftableSymbolPosition.Value = UncraftableSymbolPosition.TopLeft;
        Configs.CraftPanelTooltipHover.Value = false;
        Group("Weapons");
        Group("Everything");

        InventoryElement knife = Cell("KnifeFlint"), sword = Cell("SwordIron"), arrow = Cell("ArrowWood");
        // Brightness 0.4 scales the uncraftable icon to (0.4, 0.4, 0.4) at full alpha.
        Assert.Equal(new Color(0.4f, 0.4f, 0.4f, 1f), knife.m_icon.color);
        Assert.True(knife.m_quality.enabled);
        // The symbol is written into the quality text in a colour tag, and TopLeft gives Top
        // alignment; craftable arrows get no symbol.
        Assert.Equal("<color=#AA3300CC>!</color>", knife.m_quality.text);
        Assert.Equal(TextAlignmentOptions.Top, knife.m_quality.alignment);
        Assert.False(arrow.m_quality.enabled);
        // With hover tooltips off, the cell's tooltip is disabled.
        Assert.False(knife.m_tooltip.enabled);
        // The knife was held; the sword and the arrows never were.
        Assert.False(knife.m_noteleport.enabled);
        Color untouched = Configs.CraftPanelUntouchedItemIndicatorColor.Value;
        Assert.Equal(untouched, arrow.m_noteleport.color);
        // The arrows take the indicator colour as set, the sword takes it at alpha 0.5.
        Assert.Equal(untouched with { a = 0.5f }, sword.m_noteleport.color);
    }

    [Fact]
    public void MulticraftMultipliesButtonCellsAndRequirementTooltipsAndASecondClickDeselects()
    {
        Open(true, ("Wood", 30));
        Configs.CraftPanelInfoPosition.Value = new Vector2(10f, 20f);
        Click("ArrowWood");
        Engine.RunFrames();
        Transform info = Grid.m_tooltipAnchor.Find("SyleMex_ItemInfoTooltip_KBM");
        Assert.Equal("Wood arrow", info.Find("Bkg/Topic").GetComponent<TMP_Text>().text);
        // The info tooltip is placed at the configured offset under the grid's tooltip anchor.
        Assert.Equal(new Vector3(10f, 20f, 0f), info.localPosition);

        Input.Press(KeyCode.LeftShift);
        Engine.RunFrames(2);
        // Holding shift for two frames turns on multicraft at x 3, so a 20-arrow craft shows x60.
        Assert.Equal("Craft x 3", Gui.m_craftButton.GetComponentInChildren<TMP_Text>().text);
        Assert.Equal("x60", Cell("ArrowWood").m_amount.text);
        // 8 wood a craft, three crafts, 2 weight each.
        Assert.Contains(">48.0<", Gui.m_recipeRequirementList[0].GetComponent<UITooltip>().m_text);
        Input.Release(KeyCode.LeftShift);

        Click("ArrowWood");
        // A second click on the selected cell clears the selection.
        Assert.Null(Gui.m_selectedRecipe.Recipe);
    }

    [Fact]
    public void ScrollIsKeptPerGroupUntilTheStationChangesAndTheGamepadDpadChangesGroup()
    {
        Player player = Open(true);
        // Each group keeps its own scroll: Armor starts at the top (1), and Everything gets its
        // 0.3 back.
        Grid.m_scrollbar.value = 0.3f;
        Group("Armor");
        Assert.Equal(1f, Grid.ScrollRect.verticalNormalizedPosition);
        Group("Everything");
        Assert.Equal(0.3f, Grid.ScrollRect.verticalNormalizedPosition);
        player.SetCraftingStation(null);
        Reopen();
        // A station change and a rebuild reset the scroll to the top.
        Assert.Equal(1f, Grid.ScrollRect.verticalNormalizedPosition);

        ZInput.m_gamepadActive = true;
        Key(KeyCode.JoystickButton5); // right bumper: to the crafting panel
        Key(KeyCode.JoystickButton11); // d-pad down
        // With a gamepad, d-pad down moves from Everything to Weapons and shows its cells, and the
        // search field is hidden.
        Assert.True(Gui.m_recipeListRoot.Find("Weapons").Find("selected").gameObject.activeSelf);
        Assert.Equal(new[] { "KnifeFlint", "SwordIron", "Bow" }, Cells());
        Assert.False(Search.gameObject.activeSelf);
    }

    [Fact]
    public void OutsideTheCraftTabTheGamesListAndRecipeUIComeBack()
    {
        Open(true);
        Gui.OnTabUpgradePressed();
        Engine.RunFrames();
        // On the upgrade tab the game's own list and recipe text come back, and the grid and the
        // search are hidden, so Return no longer gives focus.
        Assert.Equal(new[] { "RecipeElement(Clone)" }, Groups());
        Assert.False(Grid.gameObject.activeSelf);
        Assert.False(Search.gameObject.activeSelf);
        Key(KeyCode.Return);
        Assert.False(Chat.instance.HasFocus());
        Assert.True(Gui.m_recipeName.gameObject.activeSelf);
        Assert.Equal("Flint knife", Gui.m_recipeName.text);

        Gui.OnTabCraftPressed();
        Engine.RunFrames();
        // Back on the craft tab, the group buttons and the grid return and the recipe text is
        // hidden again.
        Assert.Equal("Everything", Groups()[0]);
        Assert.True(Grid.gameObject.activeSelf);
        Assert.False(Gui.m_recipeName.gameObject.activeSelf);
    }
}
