/*
 * Replaces the crafting tab's recipe list with a column of crafting groups on the left and a
 * scrollable grid of recipe items in the description panel, using Harmony patches on InventoryGui,
 * InventoryGrid, Player and UITooltip. When the recipe list is rebuilt, a late prefix takes over
 * the vanilla fill: it maps each ObjectDB recipe that has an item to groups, by item type or by
 * configured prefab-name patterns, and collects the groups that contain an available recipe. The
 * postfix then draws one button per group and selects a group. Selecting a group fills the grid
 * with cached clones of each recipe's item, one per variant, in a long sort order, and
 * ItemRecipeData maps each grid item back to its recipe. Per-frame updates handle gamepad group
 * switching, per-group scroll memory and a keyboard/mouse info tooltip. Choosing a grid item
 * writes its recipe and variant into InventoryGui's own selection, so vanilla crafting works from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using Jotunn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zen;
using Zen.Lib;
using static ItemDrop;
using static ItemDrop.ItemData;
using UIColor = Zen.Lib.UIColor;

namespace SyleMex.Section;

[HarmonyPatch]
internal static class CraftingPanel
{
	// New CraftingPanel extends the existing CraftingPanel, retaining much of
	// the logic already in InventoryGui, while adding new extensions.
	// The DecriptionPanel (right Panel) size is also increased, needed for viewing
	// the icon and associated texts, only when the extended panel is active

	private const int DefaultWidth = 5;
	/// <summary>
	/// The grid is always 5 columns wide; 7 is only the minimum row count, since UpdateGridData
	/// grows the height to fit every item.
	/// </summary>
	private const int DefaultHeight = 7;

	/// <summary>
	/// Shared by UpdateRecipeList and UpdateGridData, which both restart it, so it only times the
	/// logging spans around them.
	/// </summary>
	private static readonly Stopwatch Stopwatch = new();

	/// <summary>
	/// Keyed by recipe and variant, so every rebuild of the grid reuses the same ItemData objects;
	/// this keeps them usable as keys into ItemRecipeData and lets the grid's selection survive a
	/// rebuild.
	/// </summary>
	private static readonly Dictionary<ValueTuple<Recipe, int>, ItemData> RecipeItemCloneCache = new();

	// Save the scroll position per group while changing groups
	private static readonly Dictionary<CraftGroup, float> ScrollPositions = new();

	/// <summary>
	/// Assigned in BuildPanel; Unity's implicit bool checks on it are how the patches tell whether
	/// the panel was built.
	/// </summary>
	private static CraftingPanelGrid _craftingGrid = null!;

	private static RectTransform _leftPanel = null!;
	private static RectTransform _rightPanel = null!;
	/// <summary>
	/// Refreshed at the end of each InventoryGui_Update, so IsStationChanged reports a station
	/// switch for the frame that first sees it.
	/// </summary>
	private static CraftingStation? _currentStation;
	private static CraftGroup? _currentGroup;

	/// <summary>
	/// Filled by AssignRecipesToCraftGroups. Each recipe with an item gets Everything plus at least
	/// one other group, because unassigned items fall back to Misc.
	/// </summary>
	private static readonly Dictionary<Recipe, HashSet<CraftGroup>> RecipeToGroups = new();
	/// <summary>
	/// Holds only the items currently in the grid and is cleared on every UpdateGridData, so a
	/// lookup for an item from an earlier group throws.
	/// </summary>
	private static readonly Dictionary<ItemData, InventoryGui.RecipeDataPair> ItemRecipeData = new();

	/// <summary>
	/// A sorted set ordered by enum value, so Everything comes first whenever present, and the
	/// button order and the default selection follow the CraftGroup declaration order.
	/// </summary>
	private static readonly SortedSet<CraftGroup> ActiveGroups = new();

	/// <summary>
	/// Set by SelectGroup and cleared at the end of each InventoryGui_Update, so
	/// UpdateScrollPosition sees a group change only once.
	/// </summary>
	private static bool _isGroupChanged;
	/// <summary>
	/// True while the group buttons occupy m_recipeListRoot, which tells the UpdateRecipeList
	/// prefixes to remove them before vanilla or this code draws the list again.
	/// </summary>
	private static bool _isLeftPanelDirty;
	/// <summary>
	/// Only the recipe count is compared, so the group mapping is rebuilt when recipes are added or
	/// removed, or after Reset sets the stored count to zero.
	/// </summary>
	private static bool IsObjectDBRecipesChanged => _lastObjectDBRecipesCount != ObjectDB.instance.m_recipes.Count;
	/// <summary>
	/// False when there is no local player, so station checks never reset scroll or selection
	/// before a player exists.
	/// </summary>
	private static bool IsStationChanged => Player.m_localPlayer && _currentStation != Player.m_localPlayer.GetCurrentCraftingStation();

	/// <summary>
	/// Recipes of the selected group that pass the search filter, in SortCraftRecipes order. It is
	/// evaluated lazily on each enumeration, and with no group selected it yields nothing.
	/// </summary>
	private static IEnumerable<InventoryGui.RecipeDataPair> ActiveRecipes =>
		_currentGroup is null ? Array.Empty<InventoryGui.RecipeDataPair>() :
		InventoryGui.instance.m_availableRecipes
		.Where(InCurrentGroup).Where(CraftingPanelSearch.ApplySearchFilter)
		.SortCraftRecipes();

	/// <summary>
	/// Mirrors the item chosen in the grid; InventoryGui's m_selectedRecipe and m_selectedVariant
	/// are set from it in SelectItem.
	/// </summary>
	private static ItemData? _selectedItem;
	private static GameObject? _itemInfoTooltip_KBM;
	private static bool _isItemInfoTooltipVisible_KBM;
	/// <summary>
	/// The last item whose text was written into the tooltip, so the tooltip text is not rebuilt
	/// every frame while the selection stays the same.
	/// </summary>
	private static ItemData? _lastSelectedItem_KBM;
	/// <summary>
	/// Captured in BuildPanel before any patch moves the upgrade notice. Shutdown restores it, and
	/// InventoryGui_UpdateRecipe keeps its x while changing y.
	/// </summary>
	private static Vector2 _craftTypeTextOrigPos;
	private const float CraftTypeTextVanillaPosY = 20f;
	private const float CraftTypeTextPosY = -150f;
	private static int _lastObjectDBRecipesCount;
	/// <summary>
	/// Nullable, so the first ShowCraftingGrid call always applies its state, whichever value it is
	/// given.
	/// </summary>
	private static bool? _isShowCraftingGrid;

	/// <summary>
	/// The item must be in the current grid, since ItemRecipeData is indexed directly. The no-cost
	/// global key or cheat makes every grid item craftable.
	/// </summary>
	internal static bool CanCraft(ItemData item) => ItemRecipeData[item].CanCraft || IsNoCraftCost;

	/// <summary>
	/// Being a key of ItemRecipeData is the test for being in the current group's grid, which also
	/// excludes null.
	/// </summary>
	private static bool InCurrentGroup(ItemData? item) => item != null && ItemRecipeData.ContainsKey(item);
	/// <summary>
	/// The recipe must have been mapped by AssignRecipesToCraftGroups, or the RecipeToGroups lookup
	/// throws.
	/// </summary>
	private static bool InCurrentGroup(InventoryGui.RecipeDataPair r) => _currentGroup is not null && RecipeToGroups[r.Recipe].Contains(_currentGroup.Value);

	private static bool IsInGroups(this InventoryGui.RecipeDataPair recipeData, params CraftGroup[] groups) => recipeData.Recipe.IsInGroups(groups);
	/// <summary>
	/// True when the recipe belongs to any of the listed groups; with no groups given it is false.
	/// </summary>
	private static bool IsInGroups(this Recipe recipe, params CraftGroup[] groups) => groups.Any(RecipeToGroups[recipe].Contains);

	private static bool IsNoCraftCost => ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost) || Player.m_localPlayer && Player.m_localPlayer.NoCostCheat();

	/// <summary>
	/// Registers one config entry per group other than Everything. The entry's default is the
	/// built-in pattern set, or an empty set for groups without one. The configured value then
	/// replaces the built-in set. Later edits swap the group's set and rebuild the combined pattern
	/// set. Recipes are only remapped with the new patterns the next time
	/// AssignRecipesToCraftGroups runs.
	/// </summary>
	internal static void InitExplicitGroupConfigs()
	{
		foreach (CraftGroup group in Enum.GetValues(typeof(CraftGroup)))
		{
			if (group is CraftGroup.Everything) continue;
			if (!ExplicitGroupAssignment.TryGetValue(group, out HashSet<string> assignment))
			{
				assignment = new HashSet<string>();
				ExplicitGroupAssignment.Add(group, assignment);
			}
			ConfigEntry<Zen.Lib.Config.StringList>
				config = Zen.Lib.Config.Config.Define(true, "Crafting Group Assignment", group.ToString(),
					new Zen.Lib.Config.StringList(assignment), "Comma separated list of item prefab names explicitly assigned to this group.\r\n" +
					"Use this to override the default groupings which are based on item type.\r\n" +
					"The prefix and suffix wildcard * is supported.\r\n" +
					"Explicltly remove an item from a group with: -prefabName\r\n" +
					"Removal wildcards are not supported. Example: -Wood* is not valid.");
			ExplicitGroupAssignment[group] = config.Value.ToHashSet();
			config.SettingChanged += (_, _) => UpdateExplicitGroupsFromConfigs(group, config.Value.ToHashSet());
		}
		UpdateExplicitAssignmentPatterns();
	}


	private static void UpdateExplicitGroupsFromConfigs(CraftGroup group, HashSet<string> patterns)
	{
		ExplicitGroupAssignment[group] = patterns;
		UpdateExplicitAssignmentPatterns();
	}

	/// <summary>
	/// AllExplicitAssignmentPatterns is the union of every group's patterns.
	/// AssignRecipeToCraftGroups uses it to decide whether an item is governed by explicit
	/// assignment at all.
	/// </summary>
	private static void UpdateExplicitAssignmentPatterns()
	{
		AllExplicitAssignmentPatterns.Clear();
		AllExplicitAssignmentPatterns.UnionWith(ExplicitGroupAssignment.SelectMany(kv => kv.Value));
	}

	/// <summary>
	/// Pairs a group with the item types it collects by default and a prefab name whose icon stands
	/// for the group in the list.
	/// </summary>
	private class CraftGroupItemTypes
	{
		private readonly string _iconPrefabName;
		public Sprite Icon { get; private set; } = null!;
		public readonly HashSet<ItemType> Types;

		public CraftGroupItemTypes(string iconPrefabName, HashSet<ItemType> types)
		{
			_iconPrefabName = iconPrefabName;
			Types = types;
		}

		/// <summary>
		/// Must run after prefabs are loaded, which BuildPanel does. It tries the name as an item
		/// prefab first and then as a piece. When neither is found, Icon stays null and the group
		/// button shows no sprite.
		/// </summary>
		public static void InitIcons()
		{
			foreach (CraftGroup group in CraftGroups.Keys)
			{
				CraftGroupItemTypes craftGroupItemTypes = CraftGroups[group];
				if (GlobalStatic.TryGetPrefab(craftGroupItemTypes._iconPrefabName, out ItemDrop item, false))
				{
					craftGroupItemTypes.Icon = item.GetIcon();
				}
				else if (GlobalStatic.TryGetPrefab(craftGroupItemTypes._iconPrefabName, out Piece piece, false))
				{
					craftGroupItemTypes.Icon = piece.m_icon;
				}
			}
		}
	}

	/// <summary>
	/// Sorted by enum value; iteration order here decides the order in which groups are checked
	/// during assignment. Everything lists every ItemType so it never filters anything out.
	/// </summary>
	private static readonly SortedDictionary<CraftGroup, CraftGroupItemTypes> CraftGroups = new()
	{
		{ CraftGroup.Everything, new CraftGroupItemTypes("Wisp", Enum.GetValues(typeof(ItemType)).Cast<ItemType>().ToHashSet()) },
		{ CraftGroup.Weapons, new CraftGroupItemTypes("Battleaxe", new HashSet<ItemType> { ItemType.OneHandedWeapon, ItemType.TwoHandedWeapon, ItemType.Bow, ItemType.TwoHandedWeaponLeft, ItemType.Attach_Atgeir }) },
		{ CraftGroup.Ammo, new CraftGroupItemTypes("ArrowIron", new HashSet<ItemType> { ItemType.Ammo, ItemType.AmmoNonEquipable }) },
		{ CraftGroup.Armor, new CraftGroupItemTypes("HelmetCarapace", new HashSet<ItemType> { ItemType.Helmet, ItemType.Chest, ItemType.Legs, ItemType.Shoulder }) },
		{ CraftGroup.Shields, new CraftGroupItemTypes("ShieldIronBuckler", new HashSet<ItemType> { ItemType.Shield }) },
		{ CraftGroup.Magic, new CraftGroupItemTypes("StaffFireball", new HashSet<ItemType> { ItemType.Trinket }) },
		{ CraftGroup.Tools, new CraftGroupItemTypes("PickaxeIron", new HashSet<ItemType> { ItemType.Tool, ItemType.Torch, ItemType.Utility, ItemType.Misc }) },
		{ CraftGroup.Equipment, new CraftGroupItemTypes("chest_hildir1", new HashSet<ItemType> { ItemType.Customization }) },
		{ CraftGroup.Resources, new CraftGroupItemTypes("piece_chest_barrel", new HashSet<ItemType> { ItemType.Material }) },
		{ CraftGroup.Food, new CraftGroupItemTypes("CookedMeat", new HashSet<ItemType> { ItemType.Consumable, ItemType.Fish }) },
		{ CraftGroup.Trophy, new CraftGroupItemTypes("TrophyDeer", new HashSet<ItemType> { ItemType.Trophy }) },
		{ CraftGroup.Misc, new CraftGroupItemTypes("BoneFragments", new HashSet<ItemType> { ItemType.None }) }
	};

	/// <summary>
	/// Built-in defaults that InitExplicitGroupConfigs offers as config defaults. Entries are exact
	/// prefab names or a single leading or trailing * wildcard.
	/// </summary>
	private static readonly Dictionary<CraftGroup, HashSet<string>> ExplicitGroupAssignment = new()
	{
		{ CraftGroup.Ammo, new HashSet<string>{"Catapult_ammo", "BombSiege"} },
		{ CraftGroup.Tools, new HashSet<string>{"Pickaxe*", "Scythe", "FishingRod", "Tankard*", "KnifeButcher"} },
		{ CraftGroup.Resources, new HashSet<string>{"FishingBait*"} },
		{ CraftGroup.Magic, new HashSet<string>{"Staff*"} },
		{ CraftGroup.Food, new HashSet<string>{"Feast*"} }
	};

	private static readonly HashSet<string> AllExplicitAssignmentPatterns = new();

	/// <summary>
	/// Leaves out Everything, which holds every type, so that the "No known type" log in
	/// AssignRecipeToCraftGroups fires for types no real group lists. It depends on CraftGroups
	/// being declared above it, since static initializers run in textual order.
	/// </summary>
	private static readonly HashSet<ItemType> AllKnownTypes = CraftGroups.Where(kvp => kvp.Key != CraftGroup.Everything).SelectMany(kvp => kvp.Value.Types).ToHashSet();

	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList))]
	private static class InventoryGuiUpdateRecipeList
	{
		/// <summary>
		/// Runs before other prefixes. When the list is rebuilt outside the craft tab, such as for
		/// upgrades, the group buttons are removed so vanilla recipe elements do not mix with them.
		/// </summary>
		[HarmonyPrefix]
		[HarmonyPriority(Priority.VeryHigh)]
		private static void PrefixEarly(InventoryGui __instance)
		{
			if (!Configs.CraftPanelEnabled.Value) return;
			// If the vanilla crafting tab loads the list, clear our panel first
			if (!__instance.InCraftTab() && _isLeftPanelDirty)
			{
				ClearLeftPanel();
			}
		}

		[UsedImplicitly]
		private static void Postfix(InventoryGui __instance)
		{
			if (!Configs.CraftPanelEnabled.Value) return;
			
			if (!__instance.InCraftTab())
			{
				return;
			}

			UpdateRecipeList();
		}

		/// <summary>
		/// Runs after every other prefix and takes over the craft tab's list build. The original
		/// method is skipped, and m_availableRecipes is refilled through AddRecipeToList, whose
		/// patch only stores a RecipeDataPair without creating UI elements.
		/// </summary>
		[HarmonyPrefix]
		[HarmonyPriority(Priority.Last)]
		private static void PrefixLate(InventoryGui __instance, List<Recipe> recipes, ref bool __runOriginal)
		{
			if (!Configs.CraftPanelEnabled.Value) return;
			
			if (!__instance.InCraftTab())
			{
				return;
			}

			if (_isLeftPanelDirty)
			{
				ClearLeftPanel();
			}

			__runOriginal = false;

			// The mapping is rebuilt only when ObjectDB's recipe count differs from the last
			// build, since mapping every recipe is costly.
			if (IsObjectDBRecipesChanged)
			{
				AssignRecipesToCraftGroups();
			}

			// Craftability is computed here for one unit; the no-cost global key skips the
			// requirement check.
			bool noCraftCost = ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost);
			ActiveGroups.Clear();
			__instance.m_availableRecipes.Clear();
			foreach (Recipe recipe in recipes)
			{
				bool canCraft = noCraftCost || Player.m_localPlayer.HaveRequirements(recipe, false, 1);
				InventoryGui.instance.AddRecipeToList(Player.m_localPlayer, recipe, null, canCraft);
				// A group becomes active only if at least one available recipe belongs to it.
				ActiveGroups.UnionWith(RecipeToGroups[recipe]);
			}

			// If only one group besides Everything is active, remove the Everything group
			if (ActiveGroups.Count == 2)
			{
				ActiveGroups.Remove(CraftGroup.Everything);
			}
		}
	}

	/// <summary>
	/// Order matters: the old buttons are removed, a group is chosen (which rebuilds the grid), and
	/// only then are the buttons drawn, so the "selected" marker matches the current group.
	/// </summary>
	internal static void UpdateRecipeList()
	{
		Stopwatch.Restart();
		Logging<Plugin>.Info("Update Recipe List");
		ClearLeftPanel();
		SelectDefaultGroup();
		UpdateCraftingGroupsUI();
		Logging<Plugin>.Info($"Time: {Stopwatch.ElapsedMilliseconds}ms");
	}

	/// <summary>
	/// Keeps the previous group across rebuilds unless the station changed or nothing was selected,
	/// in which case the first active group (normally Everything) is chosen. With no active groups
	/// the grid is emptied.
	/// </summary>
	private static void SelectDefaultGroup()
	{
		if (ActiveGroups.Count == 0)
		{
			SelectGroup(null);
			return;
		}
		// Select first group
		if (IsStationChanged || (_currentGroup is null && ActiveGroups.Count > 0))
		{
			SelectGroup(ActiveGroups.First());
			return;
		}

		// Re-selecting the same group still runs SelectGroup, so the grid is rebuilt from the
		// refreshed recipe list.
		SelectGroup(_currentGroup);
	}

	/// <summary>
	/// Returns false without scrolling when the item is null or not in the current grid; callers
	/// use that to decide whether to fall back to the saved scroll position.
	/// </summary>
	private static bool FocusOn(ItemData? item)
	{
		if (!InCurrentGroup(item)) return false;
		_craftingGrid.CenterOn(item!);
		return true;
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(Game), nameof(Game.Start))]
	internal static void Game_Start()
	{
		if (Configs.CraftPanelEnabled.Value) InitPanel();
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnDestroy))]
	private static void InventoryGui_OnDestroy(InventoryGui __instance)
	{
		if (Configs.CraftPanelEnabled.Value) Shutdown();
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.AddRecipeToList))]
	private static void InventoryGui_AddRecipeToList(InventoryGui __instance, Recipe recipe, ItemData item, bool canCraft, ref bool __runOriginal)
	{
		if (!Configs.CraftPanelEnabled.Value) return;
		if (!__instance.InCraftTab()) return;
		__runOriginal = false;

		var recipeDataPair = new InventoryGui.RecipeDataPair(recipe, item, null, canCraft);
		__instance.m_availableRecipes.Add(recipeDataPair);
	}

	/// <summary>
	/// Returns the shared cached clone for this recipe and variant. Stack, durability and variant
	/// are rewritten on every call, because the same object is returned each time. For a recipe
	/// yielding 3 per craft, each of its variants shows a stack of 3 at full durability.
	/// </summary>
	private static ItemData GetRecipeItemClone(Recipe recipe, int variant)
	{
		if (!RecipeItemCloneCache.TryGetValue((recipe, variant), out ItemData item))
		{
			Logging<Plugin>.Info($"Adding recipe item to cache: {recipe.m_item.GetPrefabName()} variant: {variant}");
			item = recipe.m_item.m_itemData.Clone();
			RecipeItemCloneCache.Add((recipe, variant), item);
		}

		// We need to set the stack for each usage, because variants share the same item
		item.m_stack = recipe.GetAmount();
		item.m_durability = item.GetMaxDurability();
		item.m_variant = variant;
		return item;
	}

	/// <summary>
	/// Rebuilds the grid's inventory from ActiveRecipes. Each variant takes the next cell in
	/// row-major order, and each placed item is recorded in ItemRecipeData. ResetCache on the grid
	/// is called before refilling, so the grid drops anything derived from the old contents.
	/// </summary>
	private static void UpdateGridData()
	{
		Logging<Plugin>.Info("Update grid data");

		Inventory inventory = _craftingGrid.GetInventory();
		inventory.m_inventory.Clear();
		ItemRecipeData.Clear();
		_craftingGrid.ResetCache();

		Stopwatch.Restart();
		int idx = 0;

		foreach (InventoryGui.RecipeDataPair data in ActiveRecipes)
		{
			Recipe recipe = data.Recipe;
			// Show only one variant if uncraftable
			int numberOfVariants = Configs.CraftPanelHideUncraftableVariants.Value && !data.CanCraft && !IsNoCraftCost ? 1 : recipe.m_item.m_itemData.m_shared.m_icons.Length;
			for (int variant = 0; variant < numberOfVariants; ++variant)
			{
				ItemData item = GetRecipeItemClone(recipe, variant);
				// Row-major placement: index 12 lands at column 12 % 5 = 2, row 12 / 5 = 2.
				item.m_gridPos = new Vector2i(idx % DefaultWidth, idx / DefaultWidth);
				if (Logging<Plugin>.IsEnabled)
				{
					Logging<Plugin>.Debug($"Item: {item.GetPrefabName()} Index: {idx} Variant: {variant} GridPos: {item.m_gridPos} Icons: {item.m_shared.m_icons.Length}");
				}
				_craftingGrid.AddItem(item);
				ItemRecipeData.Add(item, data);
				idx++;
			}
		}

		Stopwatch.Stop();
		Logging<Plugin>.Info($"Time: {Stopwatch.ElapsedMilliseconds}ms, count: {inventory.NrOfItems()}");
		// The height is at least 7 rows. For example, 38 items need ceil(38 / 5) = 8 rows, while
		// 20 items stay at 7.
		inventory.m_height = Mathf.Max(DefaultHeight, Mathf.CeilToInt(inventory.NrOfItems() / (float)DefaultWidth));
		Logging<Plugin>.Info($"Inventory size: {inventory.m_width}x{inventory.m_height}");
	}

	/// <summary>
	/// Requires ScrollPositions to hold the group, which ResetScrollCache guarantees for every enum
	/// value. With no group selected nothing is restored.
	/// </summary>
	private static void RestoreScrollPosition()
	{
		Logging<Plugin>.Info("Restore scroll position");
		if (TryGetCurrentGroup(out CraftGroup group))
		{
			_craftingGrid.ScrollRect.verticalNormalizedPosition = ScrollPositions[group];
		}
	}

	/// <summary>
	/// Undoes what BuildPanel and BuildPanel's later users added: the upgrade notice goes back to
	/// its saved spot, and the grid and tooltip objects are destroyed.
	/// </summary>
	public static void Shutdown()
	{
		if (!_craftingGrid) return;
		if (InventoryGui.instance)
		{
			InventoryGui.instance.m_itemCraftType.rectTransform.anchoredPosition = _craftTypeTextOrigPos;
		}
		Compatibility.ActivateOnCopy.Shutdown();
		UnityEngine.Object.Destroy(_craftingGrid.gameObject);
		UnityEngine.Object.Destroy(_itemInfoTooltip_KBM);
	}

	/// <summary>
	/// Returns the requested state, so callers can both toggle and branch on it. Work is done only
	/// when the state changes, which keeps the per-frame call cheap.
	/// </summary>
	private static bool ShowCraftingGrid(bool show)
	{
		if (show == _isShowCraftingGrid) return show;
		_isShowCraftingGrid = show;
		Logging<Plugin>.Info($"Show the crafting grid: {show}");
		_craftingGrid.gameObject.SetActive(show);
		if (_itemInfoTooltip_KBM)
		{
			_itemInfoTooltip_KBM.SetActive(show);
		}
		ShowVanillaUI(!show);
		return show;
	}

	/// <summary>
	/// The vanilla recipe name, icon, description and panel background are hidden while the grid
	/// occupies that space, and restored for other tabs.
	/// </summary>
	private static void ShowVanillaUI(bool isVanilla)
	{
		Logging<Plugin>.Info($"Show vanilla crafting panel UI elements: {isVanilla}");
		InventoryGui gui = InventoryGui.instance;
		gui.m_recipeDecription.gameObject.SetActive(isVanilla);
		gui.m_recipeIcon.gameObject.SetActive(isVanilla);
		gui.m_recipeName.gameObject.SetActive(isVanilla);

		_rightPanel.GetComponent<Image>().enabled = isVanilla;
		Compatibility.OtherModUI.Show(_rightPanel, isVanilla);
	}

	/// <summary>
	/// Destroys every child of the recipe list root, whether group buttons or vanilla recipe rows.
	/// </summary>
	private static void ClearLeftPanel()
	{
		Logging<Plugin>.Info("Clear left panel");
		foreach (Transform transform in InventoryGui.instance.m_recipeListRoot)
			UnityEngine.Object.Destroy(transform.gameObject);
		_isLeftPanelDirty = false;
	}

	/// <summary>
	/// Builds one button per active group from the vanilla recipe row prefab, stacked downward by
	/// m_recipeListSpace. The third group, at index 2, sits at y = -2 × m_recipeListSpace. Unused
	/// parts of the prefab, durability and quality level, are hidden. The button name is the group
	/// name, which SelectGroup later matches to move the selected marker.
	/// </summary>
	private static void UpdateCraftingGroupsUI()
	{
		InventoryGui gui = InventoryGui.instance;
		_isLeftPanelDirty = true;
		UpdateGroupListSizeRect(ActiveGroups.Count);
		foreach ((CraftGroup group, int index) in ActiveGroups.WithIndex())
		{
			GameObject element = UnityEngine.Object.Instantiate(gui.m_recipeElementPrefab, gui.m_recipeListRoot);
			element.SetActive(true);
			element.name = group.ToString();
			((RectTransform)element.transform).anchoredPosition = new Vector2(0, index * -gui.m_recipeListSpace);
			// The label comes from the localization key "$CraftGroup_" plus the enum name, for
			// example "$CraftGroup_Weapons".
			element.transform.Find("name").GetComponent<TMP_Text>().text = $"$CraftGroup_{group}".Localize();
			element.transform.Find("icon").GetComponent<Image>().sprite = CraftGroups[group].Icon;
			element.transform.Find("Durability").gameObject.SetActive(false);
			Transform? itemLevel = element.transform.Find("QualityLevel");
			itemLevel.GetComponent<TMP_Text>().text = "";
			itemLevel.gameObject.SetActive(false);
			element.GetComponent<Button>().onClick.AddListener(() =>
			{
				ApplySoundFx();
				SelectGroup(group);
			});
			element.transform.Find("selected").gameObject.SetActive(element.name == _currentGroup.ToString());
		}
	}

	/// <summary>
	/// The list never shrinks below the height recorded in BuildPanel, so a short group list still
	/// fills the panel.
	/// </summary>
	private static void UpdateGroupListSizeRect(int count)
	{
		InventoryGui gui = InventoryGui.instance;
		gui.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(gui.m_recipeListBaseSize, count * gui.m_recipeListSpace));
	}

	/// <summary>
	/// The crafting window is resized in BuildPanel, so the repair button is moved to a fixed y to
	/// line up with the new layout.
	/// </summary>
	private static void SetRepairPanelPosition(InventoryGui gui)
	{
		Logging<Plugin>.Info("Move the repair panel to compensate for the resized crafting panel");
		var rectTransform = (RectTransform)gui.m_repairButton.transform;
		Vector2 position = rectTransform.anchoredPosition;
		position.y = 185.5f;
		rectTransform.anchoredPosition = position;
	}

	/// <summary>
	/// Gives Everything as a placeholder when nothing is selected; callers must check the return
	/// value before using the group.
	/// </summary>
	private static bool TryGetCurrentGroup(out CraftGroup group)
	{
		group = _currentGroup ?? CraftGroup.Everything;
		return _currentGroup is not null;
	}

	#region UIListeners

	// Scroll position changed
	private static void ScrollChanged(float value)
	{
		if (TryGetCurrentGroup(out CraftGroup group))
		{
			ScrollPositions[group] = value;
		}
	}

	#endregion

	/// <summary>
	/// A value of 1 is the top of a Unity ScrollRect, so every group starts scrolled to the top.
	/// </summary>
	internal static void ResetScrollCache()
	{
		Logging<Plugin>.Info("Reset scroll position cached values for all groups");
		foreach (CraftGroup group in Enum.GetValues(typeof(CraftGroup)))
		{
			ScrollPositions[group] = 1f;
		}
	}

	/// <summary>
	/// Clears the remembered station, group and selection. Setting the recipe count to zero makes
	/// the next list build remap all recipes.
	/// </summary>
	private static void Reset()
	{
		_currentStation = null;
		_currentGroup = null;
		_lastObjectDBRecipesCount = 0;
		_selectedItem = null;
		SelectItem(null);
		ResetScrollCache();
	}

	private static void InitPanel()
	{
		Reset();
		BuildPanel();
	}

	/// <summary>
	/// Layout changes are absolute sizes and positions applied to the vanilla crafting window. The
	/// grid is a clone of the container grid with its InventoryGrid component swapped for a
	/// CraftingPanelGrid, so it keeps the container's visuals and scroll setup.
	/// </summary>
	private static void BuildPanel()
	{
		InventoryGui gui = InventoryGui.instance;
		_rightPanel = (RectTransform)gui.m_crafting.transform.Find("Decription");
		_leftPanel = (RectTransform)gui.m_crafting.transform.Find("RecipeList");

		Logging<Plugin>.Info("Resize the panels");
		Logging<Plugin>.Info("Resize the crafting window");
		var craftPanel = (RectTransform)gui.m_crafting.transform;
		Vector2 sizeDelta = craftPanel.sizeDelta;
		sizeDelta.y = 685;
		craftPanel.sizeDelta = sizeDelta;

		Logging<Plugin>.Info("Resize the right panel");
		sizeDelta = _rightPanel.sizeDelta;
		sizeDelta.y = 490;
		_rightPanel.sizeDelta = sizeDelta;

		Logging<Plugin>.Info("Resize the left panel");
		sizeDelta = _leftPanel.sizeDelta;
		sizeDelta.y = 490;
		_leftPanel.sizeDelta = sizeDelta;

		// Read after the left panel was resized, so the minimum list height in
		// UpdateGroupListSizeRect matches the new layout.
		gui.m_recipeListBaseSize = gui.m_recipeListRoot.rect.height;

		Logging<Plugin>.Info("Clone the ContainerGrid game object");
		GameObject gridClone = UnityEngine.Object.Instantiate(gui.ContainerGrid.gameObject, _rightPanel);
		gridClone.name = "SyleMex_CraftingGrid";

		Logging<Plugin>.Info("Replace the InventoryGrid with a CraftingPanelGrid");
		// Destroy is deferred until the end of the frame, so the clone briefly carries both
		// components; the new grid is initialized immediately after.
		UnityEngine.Object.Destroy(gridClone.GetComponent<InventoryGrid>());
		_craftingGrid = gridClone.AddComponent<CraftingPanelGrid>();
		_craftingGrid.Init(DefaultWidth, DefaultHeight);

		Logging<Plugin>.Info("Setup selected event handlers");
		_craftingGrid.OnSelectedItem += SelectItem;
		Logging<Plugin>.Info("Setup scroll event handlers");
		_craftingGrid.OnScrollChanged += ScrollChanged;


		Logging<Plugin>.Info("Move the crafting button down and to the left");
		// Move the crafting button down and to the left
		var craftButton = (RectTransform)gui.m_craftButton.transform.parent;
		craftButton.anchoredPosition = new Vector2(-280, -50);
		craftButton.sizeDelta = new Vector2(-160, 70);

		Logging<Plugin>.Info("Resize the progress bar to fit the new button shape");
		// Resize the progress bar to fit the new button shape
		var rect = gui.m_craftProgressPanel;
		rect.anchoredPosition = Vector2.zero;
		sizeDelta = rect.offsetMax;
		sizeDelta.x = 0;
		rect.offsetMax = sizeDelta;
		sizeDelta = rect.offsetMin;
		sizeDelta.x = 0;
		rect.offsetMin = sizeDelta;
		sizeDelta = rect.sizeDelta;
		sizeDelta.x = 180;
		rect.sizeDelta = sizeDelta;
		gui.m_craftProgressBar.SetWidth(180);

		Logging<Plugin>.Info("Move the requirements panel down and align the right margin");
		var requirementsPanel = (RectTransform)gui.m_crafting.transform.Find("Decription/requirements");
		// Zero spacing, a bottom anchor spanning the panel's width and a zero width delta make the
		// requirement slots stretch edge to edge.
		requirementsPanel.gameObject.GetOrAddComponent<HorizontalLayoutGroup>().spacing = 0f;
		requirementsPanel.anchoredPosition = new Vector2(0, -48);
		requirementsPanel.anchorMax = new Vector2(1, 0);
		requirementsPanel.anchorMin = new Vector2(0, 0);
		sizeDelta = requirementsPanel.sizeDelta;
		sizeDelta.x = 0; // Align Right margin
		requirementsPanel.sizeDelta = sizeDelta;
		foreach (Transform? child in requirementsPanel)
		{
			child.GetComponent<Image>().enabled = true;
		}


		Logging<Plugin>.Info("Save the original upgrade notice position");
		_craftTypeTextOrigPos = ((RectTransform)gui.m_itemCraftType.transform).anchoredPosition;

		Logging<Plugin>.Info("Setup crafting group icons");
		CraftGroupItemTypes.InitIcons();
	}

	/// <summary>
	/// Gamepad mode uses no keyboard/mouse tooltip, so any existing one is destroyed. Otherwise the
	/// tooltip is created on first use under the grid's tooltip anchor and hidden when nothing is
	/// selected. Its text is rewritten only when the selected item changes while the tooltip is
	/// visible.
	/// </summary>
	private static void UpdateSelectedItemInfo_KBM(ItemData? item)
	{
		#region Shutdown, no item, or gamepad
		if (ZInput.IsGamepadActive())
		{
			if (_itemInfoTooltip_KBM) UnityEngine.Object.Destroy(_itemInfoTooltip_KBM);
			return;
		}
		if (!_itemInfoTooltip_KBM)
		{
			_itemInfoTooltip_KBM = UnityEngine.Object.Instantiate(TooltipFormat.TooltipPrefab, _craftingGrid.m_tooltipAnchor);
			_itemInfoTooltip_KBM.name = "SyleMex_ItemInfoTooltip_KBM";
			_itemInfoTooltip_KBM.transform.localPosition = Configs.CraftPanelInfoPosition.Value;
			var frame = (RectTransform)_itemInfoTooltip_KBM.transform.GetChild(0);
			frame.gameObject.AddOutline(4f, UIColor.ValheimTooltipTitle);
			frame.gameObject.GetComponent<Image>().material = Zen.Lib.UI.Materials.LitPanel;
		}
		if (item == null)
		{
			_itemInfoTooltip_KBM.SetActive(false);
			_lastSelectedItem_KBM = null;
			return;
		}
		#endregion

		_itemInfoTooltip_KBM.SetActive(_isItemInfoTooltipVisible_KBM);
		// Because the cached item is only updated here, hiding the tooltip leaves it stale, and
		// the text is refreshed once the tooltip shows again for a different item.
		if (!_itemInfoTooltip_KBM.activeSelf || item == _lastSelectedItem_KBM) return;
		_lastSelectedItem_KBM = item;
		Logging<Plugin>.Info("Update selected item info UI element");

		#region Update Text
		Transform? text = Utils.FindChild(_itemInfoTooltip_KBM.transform, "Text");
		if (text)
		{
			// The detail mode shows the full item tooltip; otherwise a summary is used.
			string itemInfo_KBM = TooltipSummary.IsDetailMode() ? item.GetTooltip() : TooltipSummary.GetTooltipSummary(item);
			text.GetComponent<TMP_Text>().text = itemInfo_KBM.Localize();
		}
		Transform? topic = Utils.FindChild(_itemInfoTooltip_KBM.transform, "Topic");
		if (topic) topic.GetComponent<TMP_Text>().text = item.GetName().Localize();
		#endregion
	}

	internal static void ApplySoundFx()
	{
		InventoryGui.instance.m_moveItemEffects.Create(InventoryGui.instance.transform.position, Quaternion.identity, null, 1f, -1);
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Awake))]
	[HarmonyPriority(Priority.First)]
	private static void InventoryGui_Awake(InventoryGui __instance)
	{
		if (!Configs.CraftPanelEnabled.Value) return;
		Compatibility.ActivateOnCopy.Add(__instance.m_recipeDecription);
		Compatibility.ActivateOnCopy.Add(__instance.m_recipeIcon);
		Compatibility.ActivateOnCopy.Add(__instance.m_recipeName);
		Compatibility.ActivateOnCopy.IsSetupComplete = true;
		SetRepairPanelPosition(__instance);
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.CreateItemTooltip))]
	[SuppressMessage("ReSharper", "RedundantAssignment")]
	private static void InventoryGrid_CreateItemTooltip(InventoryGrid __instance, ItemData item, UITooltip tooltip, ref bool __runOriginal)
	{
		if (!Configs.CraftPanelEnabled.Value) return;
		if (__instance != _craftingGrid) return;
		if (!ItemRecipeData[item].Recipe.m_requireOnlyOneIngredient) return;
		__runOriginal = false;
			
		string text = item.GetTooltip();
		text += $"\n\n<color={UIColor.ValheimTooltipTitle}><align=center>$inventory_onlyoneingredient</align></color>".Localize();
		tooltip.Set(item.m_shared.m_name, text, __instance.m_tooltipAnchor);
		item.SetTooltipExtra("$inventory_onlyoneingredient");
	}

	// Show instead of ingredients
	private static void ShowRequiresOnlyOneIngredient(TMP_Text label)
	{
		Recipe? recipe = _selectedItem != null ? ItemRecipeData[_selectedItem].Recipe : null;
		if (recipe == null || !recipe.m_requireOnlyOneIngredient)
		{
			label.text = string.Empty;
			return;
		}
		label.text = "<color=white><mark=#0000007F><size=22>$inventory_onlyoneingredient</size></mark></color>".Localize();
		label.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// True when InventoryGui's selected recipe and variant are this grid item's; false when no
	/// recipe is selected.
	/// </summary>
	internal static bool IsSelectedItem(ItemData item)
	{
		InventoryGui gui = InventoryGui.instance;
		if (!gui.m_selectedRecipe.Recipe) return false;
		// Get the InventoryGUI selected recipe
		return gui.m_selectedRecipe.Recipe == ItemRecipeData[item].Recipe && gui.m_selectedVariant == item.m_variant;
	}

	/// <summary>
	/// With keyboard and mouse, choosing the already selected recipe and variant clears the
	/// selection, so a second click deselects; gamepad selection never toggles off. Null clears
	/// InventoryGui's selection to a default pair and variant 0 and hides the tooltip.
	/// </summary>
	internal static void SelectItem(ItemData? item)
	{
		if (!ZInput.IsGamepadActive() && item is not null && IsRecipeSelected(item))
		{
			item = null;
		}
		Logging<Plugin>.Info($"Selected Item: {item?.GetPrefabName() ?? "(none)"}");
		InventoryGui.instance.m_selectedRecipe = item is not null ? ItemRecipeData[item] : default;
		InventoryGui.instance.m_selectedVariant = item?.m_variant ?? 0;
		_selectedItem = item;
		_isItemInfoTooltipVisible_KBM = item is not null;
	}

	internal static bool IsRecipeSelected(ItemData item)
	{
		if (item == null) return false;
		Recipe selectedRecipe = InventoryGui.instance.m_selectedRecipe.Recipe;
		int selectedVariant = InventoryGui.instance.m_selectedVariant;
		return selectedRecipe == ItemRecipeData[item].Recipe && selectedVariant == item.m_variant;
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetupRequirement))]
	private static void InventoryGui_SetupRequirement(Transform elementRoot, Piece.Requirement req, bool __result)
	{
		if (!Configs.CraftPanelTooltipReq.Value) return;
		
		if (!InventoryGui.instance) return;
		if (!req.m_resItem) return;
		if (InventoryGui.instance.m_playerGrid.m_elements.Count == 0) return;
		// Skip while a tooltip is already shown
		if (UITooltip.m_tooltip) return;
		UITooltip tooltip = elementRoot.GetComponent<UITooltip>();
		tooltip.m_tooltipPrefab = TooltipFormat.TooltipPrefab;

		tooltip.Set(req.m_resItem.m_itemData.GetName(), req.m_resItem.m_itemData.GetTooltip(req.m_amount));
		tooltip.SetSummary(TooltipSummary.GetTooltipSummary(req.m_resItem.m_itemData, req.m_amount));
	}

	[HarmonyTranspiler]
	[HarmonyPatch(typeof(Player), nameof(Player.GetAvailableRecipes))]
	private static IEnumerable<CodeInstruction> Player_GetAvailableRecipes(IEnumerable<CodeInstruction> codes)
	{
		MethodInfo methodToReplace = AccessTools.Method(typeof(Player), nameof(Player.RequiredCraftingStation));
		Func<Player, Recipe, int, bool, bool> methodReplacement = RequiredCraftingStationOrAnyKnown;
		// Every call to RequiredCraftingStation inside GetAvailableRecipes is routed to
		// RequiredCraftingStationOrAnyKnown, which has the same arguments with the player passed as the
		// first one.
		return Transpilers.MethodReplacer(codes, methodToReplace, methodReplacement.Method);
	}

	/// <summary>
	/// Declaration order sets list order, default selection (Everything first) and the group key
	/// used when sorting recipes.
	/// </summary>
	private enum CraftGroup
	{
		Everything,
		Weapons,
		Ammo,
		Armor,
		Shields,
		Magic,
		Tools,
		Equipment,
		Resources,
		Food,
		Trophy,
		Misc,
	}

	/// <summary>
	/// Sorts the recipes of the current crafting group.
	/// </summary>
	/// <param name="recipes"></param>
	/// <returns></returns>
	private static IEnumerable<InventoryGui.RecipeDataPair> SortCraftRecipes(this IEnumerable<InventoryGui.RecipeDataPair> recipes)
	{
		Logging<Plugin>.Info("Sort crafting group recipes");
		int Neutral(InventoryGui.RecipeDataPair recipeData)
		{
			return 0;
		}

		bool Craftable(InventoryGui.RecipeDataPair recipeData)
		{
			return recipeData.CanCraft && Configs.CraftPanelSortCraftable.Value && !IsNoCraftCost;
		}

		CraftGroup GetFirstGroup(InventoryGui.RecipeDataPair recipeData)
		{
			// Return the first group the recipe is in after the Everything group
			return RecipeToGroups[recipeData.Recipe].First(g => g != CraftGroup.Everything);
		}

		float SkillType(InventoryGui.RecipeDataPair recipeData)
		{
			if (recipeData.IsInGroups(CraftGroup.Ammo))
			{
				return 0f;
			}

			Skills.SkillType skillType = recipeData.Recipe.m_item.m_itemData.m_shared.m_skillType;
			// Fractional keys place Unarmed, Knives and Crossbows between the integer values of
			// the other skill types.
			return skillType switch
			{
				Skills.SkillType.Unarmed => 0.5f,
				Skills.SkillType.Knives => 0.9f,
				Skills.SkillType.Crossbows => 8.1f,
				_ => (int)skillType
			};
		}

		string ItemAnimation(InventoryGui.RecipeDataPair recipeData)
		{
			if (!recipeData.IsInGroups(CraftGroup.Weapons, CraftGroup.Magic))
			{
				return string.Empty;
			}

			string itemAnimation = recipeData.Recipe.m_item.m_itemData.m_shared.m_attack.m_attackAnimation;
			const string knifeStabClones = "knife_stab,dual_knives";
			const string swingSwordClones = "swing_longsword,greatsword";

			switch (recipeData.Recipe.m_item.m_itemData.m_shared.m_skillType)
			{
				// A knife whose animation is not one of the two listed is treated as "knife_stab".
				// A knife with another attack animation therefore still ranks 1 and sorts as "01".
				case Skills.SkillType.Knives when knifeStabClones.Split(',').All(anim => anim != itemAnimation):
					{
						itemAnimation = knifeStabClones.Split(',')[0];
						break;
					}
				case Skills.SkillType.Swords when swingSwordClones.Split(',').All(anim => anim != itemAnimation):
					{
						itemAnimation = swingSwordClones.Split(',')[0];
						break;
					}
			}

			int animationRank = itemAnimation switch
			{
				"knife_stab" => 1,
				"dual_knives" => 2,
				"swing_longsword" => 3,
				"greatsword" => 4,
				_ => 0
			};
			if (animationRank <= 0)
			{
				return itemAnimation;
			}

			// A two-digit string, "01" to "04", so ranked styles compare in rank order as strings.
			// Unranked weapons keep their animation name as the key, and items outside Weapons and
			// Magic use an empty string.
			return animationRank.ToString("00");
		}

		string AmmoType(InventoryGui.RecipeDataPair recipeData)
		{
			if (!recipeData.IsInGroups(CraftGroup.Ammo))
			{
				return string.Empty;
			}

			return recipeData.Recipe.m_item.m_itemData.m_shared.m_ammoType;
		}

		ItemType GetItemType(InventoryGui.RecipeDataPair recipeData)
		{
			return recipeData.Recipe.m_item.m_itemData.GetItemType();
		}

		(float Sum, float Spirit, int Level) GetDamages(InventoryGui.RecipeDataPair recipeData)
		{
			ItemData itemData = recipeData.Recipe.m_item.m_itemData;

			// Non-weapons outside Ammo all get a zero key and tie here. For the rest, the tuple
			// compares total physical plus elemental damage first, then spirit plus poison, then
			// minimum station level.
			if (!itemData.IsWeapon() && !recipeData.IsInGroups(CraftGroup.Ammo))
			{
				return (0, 0, 0);
			}

			HitData.DamageTypes damage = itemData.GetDamage();
			float DamagePerHit = damage.GetTotalPhysicalDamage() + damage.GetTotalElementalDamage();
			float SpiritPerHit = damage.m_spirit + damage.m_poison;

			return (DamagePerHit, SpiritPerHit, recipeData.Recipe.m_minStationLevel);
		}

		(bool NoParryBonus, float NegativeParryBonus, float BlockPower, float DeflectionForce) GetShield(InventoryGui.RecipeDataPair recipeData)
		{
			if (!recipeData.IsInGroups(CraftGroup.Shields, CraftGroup.Weapons, CraftGroup.Magic))
			{
				return (false, 0, 0, 0);
			}

			ItemData itemData = recipeData.Recipe.m_item.m_itemData;
			float deflectionForce = itemData.GetDeflectionForce();
			float blockPower = itemData.GetBaseBlockPower();
			float parryBonus = itemData.m_shared.m_timedBlockBonus;

			// The parry flag sorts false first, so shields with a parry bonus come first. Negating
			// the bonus makes a larger bonus sort earlier, for example a bonus of 2 gives -2 and
			// comes before a bonus of 1 at -1.
			return (parryBonus == 0, -parryBonus, blockPower, deflectionForce);
		}

		float GetArmor(InventoryGui.RecipeDataPair recipeData)
		{
			if (!recipeData.IsInGroups(CraftGroup.Armor))
			{
				return 0;
			}

			return recipeData.Recipe.m_item.m_itemData.GetArmor();
		}

		(FoodPanel.FoodType FoodKind, float FoodValue) GetFoodTypeValue(InventoryGui.RecipeDataPair recipeData)
		{
			if (!recipeData.IsInGroups(CraftGroup.Food))
			{
				return (FoodPanel.FoodType.Default, 0);
			}

			ItemData item = recipeData.Recipe.m_item.m_itemData;
			// The food key is the type from FoodPanel, then the sum of health, stamina and eitr.
			return (FoodPanel.GetFoodType(item), item.m_shared.m_food + item.m_shared.m_foodStamina + item.m_shared.m_foodEitr);
		}

		string WorkBench(InventoryGui.RecipeDataPair recipeData)
		{
			return recipeData.Recipe.m_craftingStation?.GetHoverName() ?? string.Empty;
		}


		(string, int) NameAmount(InventoryGui.RecipeDataPair recipeData)
		{
			string itemName = recipeData.Recipe.m_item.m_itemData.GetName().Localize();
			var amount = recipeData.Recipe.m_amount;
			return (itemName, amount);
		}


		return recipes
              .OrderByDescending(Craftable)
              .ThenBy(GetFirstGroup)
              .ThenBy(SkillType)
              .ThenBy(ItemAnimation)
              .ThenBy(GetItemType)
              .ThenBy(AmmoType)
              .ThenBy(GetDamages)
              .ThenBy(GetArmor)
              .ThenBy(GetShield)
              .ThenBy(GetFoodTypeValue)
              .ThenBy(data => data.Recipe.m_item.m_itemData.m_shared.m_consumeStatusEffect?.m_category)
              .ThenBy(data => data.Recipe.m_item.m_itemData.m_shared.m_attackStatusEffect?.m_category)
              .ThenBy(data => data.Recipe.m_item.m_itemData.m_shared.m_equipStatusEffect?.m_category)
              .ThenBy(WorkBench)
              .ThenBy(NameAmount)
              .ThenBy(Neutral);
	}

	/// <summary>
	/// The "selected" marker is matched by button name, so no button is marked when the group is
	/// null.
	/// </summary>
	private static void SelectGroup(CraftGroup? group)
	{
		Logging<Plugin>.Info($"Selected group: {group}");
		_isGroupChanged = _currentGroup != group;
		_currentGroup = group;
		UpdateGridData();
		foreach (Transform child in InventoryGui.instance.m_recipeListRoot)
		{
			child.Find("selected").gameObject.SetActive(child.name == group.ToString());
		}
	}

	/// <summary>
	/// Gamepad only, with the grid's UI group active and groups present. D-pad up and down step
	/// through ActiveGroups and clamp at both ends: with four groups, up at index 0 stays at 0 and
	/// down at index 3 stays at 3. A group missing from the set counts as index 0.
	/// </summary>
	private static void UpdateGamepad()
	{
		if (!ZInput.IsGamepadActive() || !_craftingGrid.m_uiGroup.IsActive) return;
		if (!InventoryGui.instance.InCraftTab()) return;
		if (ActiveGroups.Count == 0) return;

		int ActiveGroupIndex(CraftGroup group)
		{
			int index = 0;
			foreach (CraftGroup g in ActiveGroups)
			{
				if (g == group) return index;
				index++;
			}
			return 0;
		}

		CraftGroup selected = _currentGroup ?? ActiveGroups.First();
		int currentIndex = ActiveGroupIndex(selected);
		if (ZInput.GetButtonDown("JoyDPadUp"))
		{
			selected = ActiveGroups.ElementAt(Mathf.Max(currentIndex - 1, 0));
		}
		if (ZInput.GetButtonDown("JoyDPadDown"))
		{
			selected = ActiveGroups.ElementAt(Mathf.Min(currentIndex + 1, ActiveGroups.Count - 1));
		}
		if (selected != _currentGroup) SelectGroup(selected);
	}


	/// <summary>
	/// The amount produced by one craft at quality 1; the out values are ignored.
	/// </summary>
	private static int GetAmount(this Recipe recipe)
	{
		return recipe.GetAmount(1, out int _, out ItemData _);
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe))]
	// Set and move the Crafting type description in the repair/crafting panel
	private static void InventoryGui_UpdateRecipe(InventoryGui __instance)
	{
		if (Configs.CraftPanelShowAnyKnownStation.Value)
		{
			ShowAnyKnownStation(__instance);
		}
		// The variant button is hidden because each variant already has its own grid cell.
		if (!Configs.CraftPanelEnabled.Value) return;
		__instance.m_variantButton.gameObject.SetActive(false);
		// In the craft tab the upgrade notice sits at y -150, below the enlarged icon area; in
		// other tabs at y 20.
		float pos = __instance.InCraftTab() ? CraftTypeTextPosY : CraftTypeTextVanillaPosY;
		__instance.m_itemCraftType.rectTransform.anchoredPosition = _craftTypeTextOrigPos with { y = pos };
	}

	/// <summary>
	/// At a station the normal station icon is restored. Away from one, the icon of the station
	/// that the selected recipe needs is shown, and its localized name is appended in grey beneath
	/// the station label. Without a selected recipe or required station, the icon is hidden.
	/// </summary>
	private static void ShowAnyKnownStation(InventoryGui gui)
	{
		if (Player.m_localPlayer.GetCurrentCraftingStation())
		{
			gui.m_craftingStationIcon.overrideSprite = null;
			gui.m_craftingStationIcon.gameObject.SetActive(true);
			return;
		}

		CraftingStation station = gui.m_selectedRecipe.Recipe?.m_craftingStation;
		gui.m_craftingStationIcon.overrideSprite = station?.m_icon;
		gui.m_craftingStationIcon.gameObject.SetActive(station);
		var stationName = station?.GetHoverName().Localize();
		if (stationName != null) gui.m_craftingStationName.text += $"\n<size=24><color={UIColor.Gray}>{stationName}</color></size>";
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTabCraftPressed))]
	private static void InventoryGui_OnTabCraftPressed(InventoryGui __instance)
	{
		SelectItem(_selectedItem);
	}

	/// <summary>
	/// After Reset, the next list build remaps every recipe and picks a fresh group; the rebuild is
	/// then requested from InventoryGui.
	/// </summary>
	private static void ForceRefresh()
	{
		Reset();
		InventoryGui.instance.UpdateCraftingPanel(false);
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
	private static void InventoryGui_Hide(InventoryGui __instance)
	{
		_isItemInfoTooltipVisible_KBM = false;
		TooltipSummary.ClearCache();
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
	private static void InventoryGui_Show(InventoryGui __instance)
	{
		// With the slide animation enabled this refresh is skipped; otherwise container, recipe
		// and repair views are brought up to date at once.
		if (Configs.EnableSlideAnimation.Value) return;

		__instance.UpdateContainer(Player.m_localPlayer);
		__instance.UpdateRecipe(Player.m_localPlayer, Time.deltaTime);
		__instance.UpdateRepair();

		// Only move if on same station
		if (!IsStationChanged)
		{
			FocusOn(_selectedItem);
		}

		// The tooltip is shown when the player is at a station or the craft button can be used.
		_isItemInfoTooltipVisible_KBM = Player.m_localPlayer.GetCurrentCraftingStation() || __instance.m_craftButton.interactable;
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(UITooltip), nameof(UITooltip.OnHoverStart))]
	private static void UITooltip_OnHoverStart()
	{
		// Reparent the shared tooltip after use if it was also used by the CraftingPanelGrid
		if (UITooltip.m_tooltip && _craftingGrid && UITooltip.m_tooltip.transform.parent == _craftingGrid.transform)
		{
			UITooltip.m_tooltip.transform.SetParent(InventoryGui.instance.transform);
		}
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
	private static void InventoryGui_Update(InventoryGui __instance)
	{
		if (!Configs.CraftPanelEnabled.Value) return;
		if (!_craftingGrid) return;
		if (!InventoryGui.IsVisible()) return;
		if (!ShowCraftingGrid(__instance.InCraftTab())) return;

		UpdateGamepad();
		_craftingGrid.UpdateGui();
		UpdateScrollPosition();
		UpdateSelectedItemInfo_KBM(_selectedItem);
		_isGroupChanged = false;
		_currentStation = Player.m_localPlayer ? Player.m_localPlayer.GetCurrentCraftingStation() : null;
	}

	/// <summary>
	/// After a group or station change, the view centres on the selected item if it is still in the
	/// grid. Otherwise the selection is dropped and the saved scroll position is applied. A station
	/// change first resets every group's saved position to the top.
	/// </summary>
	private static void UpdateScrollPosition()
	{
		bool resetScrollPosition = IsStationChanged;
		if ((_isGroupChanged || resetScrollPosition) && !FocusOn(_selectedItem))
		{
			SelectItem(null);
			if (resetScrollPosition) ResetScrollCache();
			RestoreScrollPosition();
		}
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetRecipe))]
	private static void InventoryGui_SetRecipe(InventoryGui __instance, ref bool __runOriginal)
	{
		if (!Configs.CraftPanelEnabled.Value) return;
		
		// Stop the original SetRecipe from writing to our GUI elements
		__runOriginal = !__instance.InCraftTab();
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Player), nameof(Player.ToggleNoPlacementCost))]
	private static void Player_ToggleNoPlacementCost(Player __instance)
	{
		if (!Configs.CraftPanelEnabled.Value) return;
		ForceRefresh();
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Player), nameof(Player.ResetCharacterKnownItems))]
	private static void Player_ResetCharacterKnownItems(Player __instance)
	{
		if (!Configs.CraftPanelEnabled.Value) return;
		
		ForceRefresh();
	}

#region Static Functions
	
	/// <summary>
	/// Recipes without an item prefab are left out and never appear in RecipeToGroups. The count
	/// saved here is what IsObjectDBRecipesChanged compares against.
	/// </summary>
	private static void AssignRecipesToCraftGroups()
	{
		Logging<Plugin>.Info("Assign all recipes to craft groups");
		RecipeToGroups.Clear();
		foreach (Recipe? recipe in ObjectDB.instance.m_recipes.Where(recipe => recipe.m_item))
		{
			AssignRecipeToCraftGroups(recipe);
		}
		_lastObjectDBRecipesCount = ObjectDB.instance.m_recipes.Count;
	}

	/// <summary>
	/// An item is always in Everything. An exact "-name" entry excludes it from that group. If any
	/// group's patterns name the item, it joins only the groups whose patterns name it, and
	/// type-based grouping is skipped. Otherwise it joins each group listing its item type. If
	/// nothing matched, it goes to Misc. With the default config, "PickaxeIron" matches "Pickaxe*",
	/// so it lands in Everything and Tools only, whatever its type.
	/// </summary>
	private static void AssignRecipeToCraftGroups(Recipe recipe)
	{
		string itemPrefabName = recipe.m_item.GetPrefabName();
		ItemType itemType = recipe.m_item.m_itemData.GetItemType();

		List<CraftGroup> groups = CraftGroups.Keys.Where(g => g != CraftGroup.Everything).ToList();
		if (!AllKnownTypes.Contains(itemType))
		{
			Logging<Plugin>.Info($"No known type: {itemType} for {itemPrefabName}");
		}

		void AddItem(CraftGroup group)
		{
			Logging<Plugin>.Info($"Add recipe: {itemPrefabName} to group: {group}");
			RecipeToGroups.AddToList(recipe, group);
		}

		bool IsSuffixMatch(string pattern)
		{
			// A leading * matches the rest as a suffix: "*Bait" matches any prefab name ending in
			// "Bait".
			return pattern.StartsWith("*") && itemPrefabName.EndsWith(pattern.Substring(1));
		}

		bool IsPrefixMatch(string pattern)
		{
			return pattern.EndsWith("*") && itemPrefabName.StartsWith(pattern.Substring(0, pattern.Length - 1));
		}

		bool ContainsItem(HashSet<string> list)
		{
			return list.Contains(itemPrefabName) || list.Any(pattern => IsSuffixMatch(pattern) || IsPrefixMatch(pattern));
		}

		bool IsExcludedFromGroup(CraftGroup group)
		{
			// Exclusions are exact names only; a wildcard after the minus is never compared as a
			// pattern here.
			bool isExcluded = ExplicitGroupAssignment.TryGetValue(group, out HashSet<string> list) && list.Contains($"-{itemPrefabName}");
			if (isExcluded) Logging<Plugin>.Info($"Remove item: {itemPrefabName} from group {group}");
			return isExcluded;
		}

		bool IsExplicitlyInGroup(CraftGroup group)
		{
			bool isExplicit = ExplicitGroupAssignment.TryGetValue(group, out HashSet<string> list) && ContainsItem(list);
			if (isExplicit) Logging<Plugin>.Info($"Explicit item: {itemPrefabName} in group {group}");
			return isExplicit;
		}

		AddItem(CraftGroup.Everything);
		bool isItemAssigned = false;

		foreach (CraftGroup group in groups)
		{
			// Filter group negative matches
			if (IsExcludedFromGroup(group)) continue;
			// Explicit matches
			if (ContainsItem(AllExplicitAssignmentPatterns))
			{
				if (!IsExplicitlyInGroup(group)) continue;
				AddItem(group);
				isItemAssigned = true;
				continue;
			}
			// Default groups
			if (!CraftGroups[group].Types.Contains(itemType)) continue;
			
			AddItem(group);
			isItemAssigned = true;
		}

		// If the item was not assigned to any group, add it to the Misc group
		if (!isItemAssigned)
		{
			AddItem(CraftGroup.Misc);
		}
	}

	/// <summary>
	/// Called from Player.GetAvailableRecipes in place of RequiredCraftingStation, with the same
	/// arguments. With the option off or while at a station it defers to the vanilla check.
	/// Otherwise recipes needing no station pass, and a station requirement alone is enough when
	/// levels are not checked, so away from a station the player sees recipes for any station.
	/// </summary>
	internal static bool RequiredCraftingStationOrAnyKnown(Player player, Recipe recipe, int qualityLevel, bool checkLevel)
	{
		if (!Configs.CraftPanelShowAnyKnownStation.Value || player.GetCurrentCraftingStation()) return player.RequiredCraftingStation(recipe, qualityLevel, checkLevel);
		if (!recipe.GetRequiredStation(qualityLevel)) return true;
		if (!checkLevel) return true;
		if (player.m_currentStation.GetLevel() < recipe.GetRequiredStationLevel(qualityLevel)) return false;
		return true;
	}
#endregion

}
