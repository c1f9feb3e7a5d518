/*
 * Drives the inventory screen through a started world and stepped frames to check three
 * behaviours: show and hide jump to the end of their animation with the container panel emptied,
 * the skills panel opens one frame after the inventory as a gamepad UI group, and a tall chest's
 * grid is scaled, turned and anchored to fit. Chest builds a placed container whose prefab name
 * picks the layout. Tap presses a gamepad button through its mapped key. State reads the animator.
 * Options are set before Show because the tests read the result at show time or one frame later.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SyleMex.Tests;

/// <summary>Inventory panel jobs: no slide animation, auto-open skills panel, container grid that fits.</summary>
public class InventoryPanelTests
{
    private static InventoryGui Gui => InventoryGui.instance;
    /// <summary>
    /// The container grid's root, whose scale, rotation and anchored position the grid-fitting
    /// tests compare.
    /// </summary>
    private static RectTransform Root => Gui.m_containerGrid.m_gridRoot;

    /// <summary>A placed piece as the game makes it: a clone of an inactive prefab holding a Piece and a Container.</summary>
    private static Container Chest(string prefab, int width, int height)
    {
        var go = new GameObject(prefab);
        // Components added to an inactive object don't run Awake until it is activated, so only
        // the clone below comes alive, as a placed piece would.
        go.SetActive(false);
        go.AddComponent<Piece>();
        Container container = go.AddComponent<Container>();
        (container.m_width, container.m_height) = (width, height);
        Container placed = Object.Instantiate(container);
        placed.gameObject.SetActive(true);
        return placed;
    }

    private static void Tap(string button, int times = 1)
    {
        // Goes through the button's key mapping, so a remapped button still works.
        KeyCode key = ZInput.instance.m_buttons[button];
        for (int i = 0; i < times; i++)
        {
            Input.Press(key);
            // The key stays down for a whole frame so the input is read as a press. A press
            // released before any frame runs would be missed.
            Engine.RunFrames();
            Input.Release(key);
        }
    }

    /// <summary>
    /// Layer 0 only. A normalizedTime of 1 means the clip has reached its end, and 0 means it has
    /// not started.
    /// </summary>
    private static AnimatorStateInfo State => Gui.m_animator.GetCurrentAnimatorStateInfo(0);

    private static void OpenSkills(bool gamepad = false)
    {
        Host.StartWorld();
        // The gamepad flag is set before Show so the UI groups are set up in that mode.
        ZInput.m_gamepadActive = gamepad;
        Configs.AutoOpenSkillsPanel.Value = true;
        Gui.Show(null);
        Engine.RunFrames();
        // The panel opens on the frame after Show, so one frame is run before asserting.
        Assert.True(Gui.IsSkillsPanelOpen);
    }

    [Fact]
    public void NoSlideJumpsToTheEndAndHideClearsTheContainerPanel()
    {
        Host.StartWorld();
        Gui.Show(null);
        // NoSlideAnimation is on by default, so the show clip is already at its end. With no
        // container, the container panel stays hidden.
        Assert.True(State.IsName("inventory_show") && State.normalizedTime == 1f);
        Assert.False(Gui.m_container.gameObject.activeSelf);

        // Hides first so the chest is shown as a fresh opening.
        Gui.Hide();
        Container chest = Chest("piece_chest", 6, 4);
        chest.GetInventory().AddItem("Hammer", 1, 1, 0, 0L, "");
        Gui.Show(chest);
        // One frame lets the grid fill its elements before the name and icons are checked.
        Engine.RunFrames();
        Assert.NotEqual("", Gui.m_containerName.text);
        Assert.Contains(Gui.m_containerGrid.m_elements, e => e.m_icon.enabled);

        Gui.Hide();
        // Right after Hide, without running a frame, the hide clip is at its end and the container
        // name and icons are already cleared.
        Assert.True(State.IsName("inventory_hide") && State.normalizedTime == 1f);
        Assert.Equal("", Gui.m_containerName.text);
        Assert.All(Gui.m_containerGrid.m_elements, e => Assert.False(e.m_icon.enabled));
    }

    [Fact]
    public void WithNoSlideOffTheGameSlides()
    {
        Host.StartWorld();
        // Turned off before Show, so the game's own sliding path runs: both clips stay at time 0
        // and the container panel stays active.
        Configs.NoSlideAnimation.Value = false;
        Gui.Show(null);
        Assert.True(State.IsName("inventory_show") && State.normalizedTime == 0f);
        Assert.True(Gui.m_container.gameObject.activeSelf);
        Gui.Hide();
        Assert.True(State.IsName("inventory_hide") && State.normalizedTime == 0f);
    }

    [Fact]
    public void OpeningTheInventoryOpensTheSkillsPanelNextFrameAsAUIGroup()
    {
        Host.StartWorld();
        Configs.AutoOpenSkillsPanel.Value = true;
        Gui.Show(null);
        // Not in the same frame as Show. It opens only after the next frame runs.
        Assert.False(Gui.IsSkillsPanelOpen);
        Engine.RunFrames();
        Assert.True(Gui.IsSkillsPanelOpen);

        SkillsDialog skills = Gui.m_skillsDialog;
        UIGroupHandler group = skills.GetComponent<UIGroupHandler>();
        // Its first child, selected_frame, is the highlight the group shows when active under a
        // gamepad.
        Transform frame = skills.transform.Find("SkillsFrame").GetChild(0);
        Assert.Equal("selected_frame", frame.name);
        Assert.Same(frame.gameObject, group.m_enableWhenActiveAndGamepad);
        Assert.True(group.enabled);
        Assert.Equal(1, group.m_groupPriority);
        // Appended after the game's groups with priority 1, so it becomes the last group in
        // m_uiGroups.
        Assert.Same(group, Gui.m_uiGroups.Last());
        Assert.False(skills.transform.Find("Closebutton").gameObject.activeSelf);
        Assert.False(skills.transform.Find("darken").gameObject.activeSelf);
        Assert.Equal(1, skills.transform.GetSiblingIndex());

        // The second opening reuses the group.
        int groups = Gui.m_uiGroups.Length;
        Gui.Hide();
        Gui.Show(null);
        Engine.RunFrames();
        Assert.True(Gui.IsSkillsPanelOpen);
        // The count is unchanged, so reopening did not append a second group.
        Assert.Equal(groups, Gui.m_uiGroups.Length);
    }

    [Fact]
    public void SkillsPanelStaysClosedAtAStationWithAContainerOrWhenOff()
    {
        Player player = Host.StartWorld();
        Gui.Show(null);
        // Two frames, more than the one the panel needs, so a late open would still be caught. The
        // option is off by default here.
        Engine.RunFrames(2);
        Assert.False(Gui.IsSkillsPanelOpen);

        Configs.AutoOpenSkillsPanel.Value = true;
        Gui.Hide();
        // A container is open, so the panel stays closed even with the option on.
        Gui.Show(Chest("piece_chest", 6, 4));
        Engine.RunFrames(2);
        Assert.False(Gui.IsSkillsPanelOpen);

        Gui.Hide();
        // At a crafting station the panel also stays closed.
        player.SetCraftingStation(new GameObject("piece_workbench").AddComponent<CraftingStation>());
        Gui.Show(null);
        Engine.RunFrames(2);
        Assert.False(Gui.IsSkillsPanelOpen);
    }

    [Fact]
    public void SetupClosesTheOpenSkillsPanelAndClosingClosesOtherPanelsFirst()
    {
        OpenSkills();
        // OnOpenSkills toggles: on an open panel it closes it, and a second call opens it again.
        Gui.OnOpenSkills();
        Assert.False(Gui.IsSkillsPanelOpen);
        Gui.OnOpenSkills();
        Assert.True(Gui.IsSkillsPanelOpen);

        Gui.m_trophiesPanel.SetActive(true);
        Gui.m_variantDialog.gameObject.SetActive(true);
        // Each OnClose closes one panel: first the trophies panel, then the variant dialog, and
        // only then the skills panel itself.
        Gui.m_skillsDialog.OnClose();
        Assert.False(Gui.m_trophiesPanel.activeSelf);
        Assert.True(Gui.m_variantDialog.gameObject.activeSelf && Gui.IsSkillsPanelOpen);
        Gui.m_skillsDialog.OnClose();
        Assert.False(Gui.m_variantDialog.gameObject.activeSelf);
        Assert.True(Gui.IsSkillsPanelOpen);
        Gui.m_skillsDialog.OnClose();
        Assert.False(Gui.IsSkillsPanelOpen);
    }

    [Fact]
    public void GamepadScrollsSkillsOnlyInItsGroupAndGroupSteppingSkipsItWhenClosed()
    {
        OpenSkills(gamepad: true);
        var scroll = Gui.m_skillsDialog.m_scrollRect;
        Tap("JoyDPadDown");
        // The skills group isn't active yet, so DPad down leaves the scroll at 1, the top.
        Assert.Equal(1f, scroll.verticalNormalizedPosition);

        // Three right-bumper steps reach group 4, the skills group appended last.
        Tap("JoyRBumper", 3);
        Assert.Equal(4, Gui.m_activeGroup);
        Tap("JoyDPadDown");
        // Now the group is active, so DPad down scrolls the panel.
        Assert.True(scroll.verticalNormalizedPosition < 1f);

        Gui.m_skillsDialog.OnClose();
        // With the panel closed, stepping back and then forward ends on group 3 rather than the
        // closed panel's group 4.
        Tap("JoyLBumper");
        Tap("JoyRBumper");
        Assert.Equal(3, Gui.m_activeGroup);
        Assert.True(Gui.m_uiGroups[3].IsActive);
    }

    [Fact]
    public void KeyHintsTreatTheSkillsPanelAsClosed()
    {
        OpenSkills(gamepad: true);
        Engine.RunFrames();
        // While the auto-opened panel is up, the inventory hints show and the skills hints stay
        // hidden, as if the panel were closed.
        Assert.True(KeyHints.instance.m_inventoryHints.activeSelf);
        Assert.False(KeyHints.instance.m_skillsHints.activeSelf);

        Configs.AutoOpenSkillsPanel.Value = false;
        // With the option off, the next frame shows the game's skills hints for the open panel.
        Engine.RunFrames();
        Assert.True(KeyHints.instance.m_skillsHints.activeSelf);
    }

    [Fact]
    public void WardrobeGridIsScaledTurnedAnchoredAndResetOnClose()
    {
        Host.StartWorld();
        Gui.Show(Chest("piece_chest_warderobe", 5, 8));
        Engine.RunFrames();

        // The 5×8 wardrobe grid is scaled to 0.8 and turned to 270°, so its 8-cell rows run down
        // the screen.
        Assert.Equal(Vector3.one * 0.8f, Root.localScale);
        Assert.Equal(270f, Root.rotation.eulerAngles.z, 2);
        Assert.Equal(40, Gui.m_containerGrid.m_elements.Count);
        // Each of the 40 cells is turned back to identity so the icons stay upright.
        Assert.All(Gui.m_containerGrid.m_elements, e => Assert.True(e.transform.rotation == Quaternion.identity));
        // Turned, the 8 cells of a row lie across: half their scaled width, plus the top offset in grid units.
        float top = ((RectTransform)Root.parent).offsetMax.y / 0.8f;
        // For example, 8 × 70 × 0.8 / 2 = 224, plus the top offset in grid units.
        Assert.Equal(8 * 70f * 0.8f / 2f + top, Root.anchoredPosition.x, 2);

        Gui.Hide();
        // Hide resets scale and rotation so the next container starts from the game's layout.
        Assert.Equal(Vector3.one, Root.localScale);
        Assert.True(Root.rotation == Quaternion.identity);
    }

    [Fact]
    public void GraustenScaledUnturnedUnlistedAndNoSlideOffKeepTheGrid()
    {
        Host.StartWorld();
        Gui.Show(Chest("piece_chest_grausten", 8, 5));
        Engine.RunFrames();
        // The 8×5 grausten grid is scaled to 0.84 but not turned. Its x is -8 × 70 × 0.84 / 2 =
        // -235.2.
        Assert.Equal(Vector3.one * 0.84f, Root.localScale);
        Assert.True(Root.rotation == Quaternion.identity);
        Assert.Equal(-8 * 70f * 0.84f / 2f, Root.anchoredPosition.x, 2);

        Gui.Hide();
        Gui.Show(Chest("piece_chest", 6, 4));
        Engine.RunFrames();
        // A plain chest keeps scale 1. Its x is -6 × 70 / 2 = -210.
        Assert.Equal(Vector3.one, Root.localScale);
        Assert.True(Root.rotation == Quaternion.identity);
        Assert.Equal(-6 * 70f / 2f, Root.anchoredPosition.x, 2);

        Gui.Hide();
        Configs.NoSlideAnimation.Value = false;
        Gui.Show(Chest("piece_chest_warderobe", 5, 8));
        Engine.RunFrames();
        // With the slide animation back on, even the wardrobe keeps the game's untouched grid.
        Assert.Equal(Vector3.one, Root.localScale);
        Assert.True(Root.rotation == Quaternion.identity);
    }

    [Fact]
    public void GamepadMovesFollowTheTurnedGridFromEachEndColumn()
    {
        Host.StartWorld();
        ZInput.m_gamepadActive = true;
        Gui.Show(Chest("piece_chest_warderobe", 5, 8));
        Engine.RunFrames();
        InventoryGrid container = Gui.m_containerGrid, player = Gui.m_playerGrid;

        // Screen column c of the turned grid is y = 7 - c; screen row r is x = r.
        Tap("JoyDPadDown", 4);
        Assert.Equal(new Vector2i(0, 7), container.m_selected);
        Assert.True(container.m_uiGroup.IsActive);
        // Right moves to screen column 1, which is y = 6.
        Tap("JoyDPadRight");
        Assert.Equal(new Vector2i(0, 6), container.m_selected);
        // Up from the container's top screen row goes into the player grid at column 1 of its
        // bottom row 3.
        Tap("JoyDPadUp");
        Assert.Equal(new Vector2i(1, 3), player.m_selected);

        // Six rights reach player column 7. Down then enters screen column 7 of the container,
        // which is y = 0.
        Tap("JoyDPadRight", 6);
        Tap("JoyDPadDown");
        Assert.Equal(new Vector2i(0, 0), container.m_selected);
    }

    [Fact]
    public void MovedItemsFillTheTopScreenRowOfTheTurnedContainerLeftToRight()
    {
        Player player = Host.StartWorld();
        Container chest = Chest("piece_chest_warderobe", 5, 8);
        Gui.Show(chest);
        Engine.RunFrames();

        Input.Press(KeyCode.LeftControl);
        for (int x = 0; x < 3; x++)
            Gui.m_playerGrid.GetElement(x, 0, 8).GetComponent<UIInputHandler>().OnPointerClick();
        Input.Release(KeyCode.LeftControl);

        // They fill screen row 0 from the left: columns 0, 1, 2 are y = 7, 6, 5.
        Assert.Equal(new[] { new Vector2i(0, 7), new Vector2i(0, 6), new Vector2i(0, 5) },
            chest.GetInventory().GetAllItems().Select(i => i.m_gridPos));
        // The player's own inventory keeps the game's search.
        Assert.Equal(new Vector2i(0, 0), player.GetInventory().FindEmptySlot(true));
    }
}
