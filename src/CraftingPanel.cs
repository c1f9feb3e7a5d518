/*
 * Replaces the crafting tab with a grid of recipe items split into categories listed in the left
 * panel, using Harmony patches on InventoryGui, Player, InventoryGrid and UITooltip. When the
 * ObjectDB recipe count differs from the saved count, each recipe with an item is first mapped to
 * groups by item type plus configurable prefab-name patterns. The patched UpdateRecipeList then
 * collects the player's recipes and the groups they cover, redraws one button per group and
 * selects a group. Selecting a group filters, searches and sorts its recipes and lays cached item
 * clones into the grid, recording each clone's recipe in ItemRecipeData for later selection,
 * tooltip and CanCraft lookups. A prefix on InventoryGui.Update drives gamepad group switching,
 * grid refresh, scroll restoring and the keyboard/mouse info tooltip, and all of this shares
 * static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using JetBrains.Annotations;
using Jotunn;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SyleMex.Compatibility;
using Zen;
using Zen.Lib;
using Zen.Lib.Config;

namespace SyleMex.Section
{
    [HarmonyPatch]
    static partial class CraftingPanel
    {
        /// <summary>
        /// Shared by UpdateGridData and UpdateRecipeList, and used only to time work for log
        /// messages.
        /// </summary>
        static readonly Stopwatch Stopwatch = new Stopwatch();

        /// <summary>
        /// SetupCraftingPanel assigns these three fields; they stay unset until InitPanel has run.
        /// </summary>
        static CraftingPanelGrid _craftingGrid = null!;
        static RectTransform _leftPanel = null!;
        static RectTransform _rightPanel = null!;

        /// <summary>
        /// Holds one clone per recipe and variant and keeps it across refreshes. Each fetch
        /// rewrites the clone's stack, durability and variant, and because the same object comes
        /// back each time it serves as a stable key in ItemRecipeData.
        /// </summary>
        static readonly Dictionary<(Recipe recipe, int variant), ItemDrop.ItemData> RecipeItemCloneCache = new Dictionary<(Recipe, int), ItemDrop.ItemData>();

        /// <summary>
        ///     Remember last scroll position per group
        /// </summary>
        static readonly Dictionary<CraftGroup, float> ScrollPositions = new Dictionary<CraftGroup, float>();

        /// <summary>
        /// Rebuilt by AssignRecipesToCraftGroups. Each recipe with an item maps to Everything plus
        /// at least one other group, with Misc as the fallback. Recipes whose m_item is unset are
        /// never added.
        /// </summary>
        static readonly Dictionary<Recipe, HashSet<CraftGroup>> RecipeToGroups = new Dictionary<Recipe, HashSet<CraftGroup>>();
        /// <summary>
        /// Maps each clone currently in the grid to its recipe data. UpdateGridData clears and
        /// refills it, so it only covers the selected group.
        /// </summary>
        static readonly Dictionary<ItemDrop.ItemData, InventoryGui.RecipeDataPair> ItemRecipeData = new Dictionary<ItemDrop.ItemData, InventoryGui.RecipeDataPair>();
        /// <summary>
        /// Filled during each recipe list update. Being sorted by enum value, it lists the left
        /// panel buttons in CraftGroup order with Everything first.
        /// </summary>
        static readonly SortedSet<CraftGroup> ActiveGroups = new SortedSet<CraftGroup>();

        /// <summary>
        /// Gives each group the sprite name for its button icon and the item types it takes by
        /// default. Everything lists every ItemType value. The SortedDictionary iterates its keys
        /// in enum order, and AssignRecipeToCraftGroups follows that order.
        /// </summary>
        static readonly SortedDictionary<CraftGroup, CraftGroupItemTypes> CraftGroups =
            new SortedDictionary<CraftGroup, CraftGroupItemTypes>
            {
                // @formatter:off

                { CraftGroup.Everything, new CraftGroupItemTypes("wisp", Enum.GetValues(typeof(ItemDrop.ItemData.ItemType)).Cast<ItemDrop.ItemData.ItemType>().ToHashSet())          },
                { CraftGroup.Weapons   , new CraftGroupItemTypes("BattleAxe", new HashSet<ItemDrop.ItemData.ItemType>
                                                                              {
                                                                                  ItemDrop.ItemData.ItemType.OneHandedWeapon,
                                                                                  ItemDrop.ItemData.ItemType.TwoHandedWeapon,
                                                                                  ItemDrop.ItemData.ItemType.Bow,
                                                                                  ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft,
                                                                                  ItemDrop.ItemData.ItemType.Attach_Atgeir,
                                                                              })                     },
                { CraftGroup.Ammo      , new CraftGroupItemTypes("arrow_iron", new HashSet<ItemDrop.ItemData.ItemType>
                                                                              {
                                                                                  ItemDrop.ItemData.ItemType.Ammo,
                                                                                  ItemDrop.ItemData.ItemType.AmmoNonEquipable
                                                                              })                     },
                { CraftGroup.Armor     , new CraftGroupItemTypes("HelmetCarapace", new HashSet<ItemDrop.ItemData.ItemType>
                                                                              {
                                                                                  ItemDrop.ItemData.ItemType.Helmet,
                                                                                  ItemDrop.ItemData.ItemType.Chest,
                                                                                  ItemDrop.ItemData.ItemType.Legs,
                                                                                  ItemDrop.ItemData.ItemType.Shoulder
                                                                              })                               },
                { CraftGroup.Shields   , new CraftGroupItemTypes("shield_ironbuckler", new HashSet<ItemDrop.ItemData.ItemType>
                                                                              {
                                                                                  ItemDrop.ItemData.ItemType.Shield
                                                                              })                                            },
                { CraftGroup.Magic     , new CraftGroupItemTypes("StaffFireball" , new HashSet<ItemDrop.ItemData.ItemType>
                                                                              {
                                                                                  ItemDrop.ItemData.ItemType.Trinket
                                                                              })                                            },
                { CraftGroup.Tools     , new CraftGroupItemTypes("pickaxe_iron", new HashSet<ItemDrop.ItemData.ItemType>
                                                                              {
                                                                                  ItemDrop.ItemData.ItemType.Tool,
                                                                                  ItemDrop.ItemData.ItemType.Torch,
                                                                                  ItemDrop.ItemData.ItemType.Utility,
                                                                                  ItemDrop.ItemData.ItemType.Misc,
                                                                              })                               },
                { CraftGroup.Equipment , new CraftGroupItemTypes("chest_hildir1", new HashSet<ItemDrop.ItemData.ItemType>
                                                                              {
                                                                                  ItemDrop.ItemData.ItemType.Customization
                                                                              })                                            },
                { CraftGroup.Resources , new CraftGroupItemTypes("Barrel", new HashSet<ItemDrop.ItemData.ItemType>
                                                                              {
                                                                                  ItemDrop.ItemData.ItemType.Material
                                                                              })                                            },
                { CraftGroup.Food      , new CraftGroupItemTypes("meat_cooked", new HashSet<ItemDrop.ItemData.ItemType>
                                                                              {
                                                                                  ItemDrop.ItemData.ItemType.Consumable,
                                                                                  ItemDrop.ItemData.ItemType.Fish,
                                                                              })                               },
                { CraftGroup.Trophy    , new CraftGroupItemTypes("TrophyDeer" , new HashSet<ItemDrop.ItemData.ItemType>
                                                                              {
                                                                                  ItemDrop.ItemData.ItemType.Trophy
                                                                              })                               },
                { CraftGroup.Misc      , new CraftGroupItemTypes("bonefragments" , new HashSet<ItemDrop.ItemData.ItemType>
                                                                              {
                                                                                  ItemDrop.ItemData.ItemType.None
                                                                              })                                            }
            };

        /// <summary>
        ///     This can be useful and simpler than configuring every item.
        ///     Item prefab name patterns explicitly assigned to a group, a - prefix removes an item from the group.
        /// </summary>
        static readonly Dictionary<CraftGroup, HashSet<string>> ExplicitGroupAssignment = new Dictionary<CraftGroup, HashSet<string>>
        {
            // @formatter:off
            { CraftGroup.Ammo  , new HashSet<string> { "Catapult_ammo", "BombSiege" } },
            { CraftGroup.Tools , new HashSet<string> { "Pickaxe*", "Scythe", "FishingRod", "Tankard*", "KnifeButcher", "Shovel" } },
            { CraftGroup.Resources, new HashSet<string> { "FishingBait*", "*Uncooked" } },
            { CraftGroup.Magic , new HashSet<string> { "Staff*", "-*Uncooked" } },
            { CraftGroup.Food  , new HashSet<string> { "Feast*" } },
        };

        /// <summary>
        /// Holds the union of every group's patterns, removal patterns included. In include mode a
        /// "-" entry never matches: "-*Uncooked" neither starts with "*" nor ends with "*", and no
        /// name equals it.
        /// </summary>
        static readonly HashSet<string> AllExplicitAssignmentPatterns = new HashSet<string>();

        /// <summary>
        /// Every item type that some real group claims, used only to log recipes whose type none of
        /// them lists.
        /// </summary>
        static readonly HashSet<ItemDrop.ItemData.ItemType> AllKnownTypes =
            CraftGroups
                .Where(kvp => kvp.Key != CraftGroup.Everything)
                .SelectMany(kvp => kvp.Value.Types)
                .ToHashSet();

        /// <summary>
        /// The declaration order sets both the left panel order and the order CraftGroupSortKey
        /// produces.
        /// </summary>
        enum CraftGroup
        {
            /// <summary>
            /// Holds all recipes. It is dropped from the panel when only one other group is active.
            /// </summary>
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
            Misc
        }

        /// <summary>
        /// Pairs a group's default item types with a sprite that is loaded on first use.
        /// </summary>
        class CraftGroupItemTypes
        {
            readonly string _iconSpriteName;
            public readonly HashSet<ItemDrop.ItemData.ItemType> Types;
            Sprite? _icon;

            public CraftGroupItemTypes(string iconSpriteName, HashSet<ItemDrop.ItemData.ItemType> types)
            {
                _iconSpriteName = iconSpriteName;
                Types = types;
            }

            /// <summary>
            /// Uses Unity's object truth test. The first access fetches the sprite by name through
            /// GUIManager and caches it; if the lookup returns nothing, the next access tries
            /// again.
            /// </summary>
            public Sprite Icon => _icon ? _icon! : (_icon = GUIManager.Instance.GetSprite(_iconSpriteName));
        }

        /// <summary>
        /// Looks up the craft button's TMP_Text on the first read and again whenever the cached
        /// component has been destroyed.
        /// </summary>
        static TMP_Text CraftButtonLabel
        {
            get
            {
                return _craftButtonLabelCache
                    ? _craftButtonLabelCache!
                    : _craftButtonLabelCache = InventoryGui.instance.m_craftButton.GetComponentInChildren<TMP_Text>();
            }
        }

        /// <summary>
        /// Compares only the recipe count with the count saved by AssignRecipesToCraftGroups. Reset
        /// sets the saved count to 0, so the next refresh rebuilds the mapping.
        /// </summary>
        static bool IsObjectDBRecipesChanged => !(_lastObjectDBRecipesCount == ObjectDB.instance.m_recipes.Count);
        /// <summary>
        /// Compares against the station stored at the end of each InventoryGui_Update pass. It is
        /// false while there is no local player.
        /// </summary>
        public static bool IsStationChanged => Player.m_localPlayer && _currentStation != Player.m_localPlayer.GetCurrentCraftingStation();

        /// <summary>
        /// Without a selected group this yields nothing. Otherwise it drops upgrade-only recipes,
        /// keeps the current group's recipes, applies the search filter and sorts. Because the
        /// query is lazy, the filters and sort run again on every enumeration.
        /// </summary>
        static IEnumerable<InventoryGui.RecipeDataPair> ActiveRecipes => _currentGroup is not null
            ? InventoryGui.instance.m_availableRecipes.Where(r => !r.Recipe.m_noCraftOnlyUpgrade)
                .Where(InCurrentGroup)
                .Where(CraftingPanelSearch.ApplySearchFilter)
                .SortCraftRecipes()
            : Array.Empty<InventoryGui.RecipeDataPair>();

        public static bool IsMulticraftPressed => InventoryGui.instance.IsMulticraftPressed();

        /// <summary>
        /// Both Unity truth tests guard against the zone system or the local player not existing
        /// yet.
        /// </summary>
        static bool IsNoCraftCost =>
            (ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost)) ||
            (Player.m_localPlayer && Player.m_localPlayer.NoCostCheat());

        /// <summary>
        /// The item must be a clone in ItemRecipeData. With the no-craft-cost key or cheat active,
        /// every item counts as craftable.
        /// </summary>
        internal static bool CanCraft(ItemDrop.ItemData item)
        {
            return ItemRecipeData[item].CanCraft || IsNoCraftCost;
        }

        /// <summary>
        /// True only for a clone currently in the grid, so null or stale items give false.
        /// </summary>
        static bool InCurrentGroup(ItemDrop.ItemData? item) => item is not null && ItemRecipeData.ContainsKey(item);

        /// <summary>
        /// The recipe must already be mapped in RecipeToGroups.
        /// </summary>
        static bool InCurrentGroup(InventoryGui.RecipeDataPair r) => _currentGroup is not null && RecipeToGroups[r.Recipe].Contains(_currentGroup.Value);

        static bool IsInGroups(this InventoryGui.RecipeDataPair recipeData, params CraftGroup[] groups)
            => recipeData.Recipe.IsInGroups(groups);

        /// <summary>
        /// True when the recipe belongs to any of the listed groups; an empty list gives false.
        /// </summary>
        static bool IsInGroups(this Recipe recipe, params CraftGroup[] groups)
            => groups.Any(RecipeToGroups[recipe].Contains);

        /// <summary>
        /// Binds one config entry per group except Everything. Each entry's default is that group's
        /// built-in patterns, or an empty set for groups that have none. It loads the current
        /// values, watches for changes, and finally rebuilds the combined pattern set. Pattern
        /// changes reach RecipeToGroups only at the next AssignRecipesToCraftGroups.
        /// </summary>
        internal static void InitExplicitGroupConfigs()
        {
            // @formatter:off

            foreach (CraftGroup group in Enum.GetValues(typeof(CraftGroup)))
            {
                if (group is CraftGroup.Everything)
                    continue;

                // Groups with no built-in patterns get an empty set, so every group has a key and
                // a config entry.
                if (!ExplicitGroupAssignment!.TryGetValue(group, out HashSet<string> patterns))
                    ExplicitGroupAssignment.Add(group, patterns = new HashSet<string>());

                var config = Zen.Lib.Config.Config.Define(true, "Crafting Group Assignment", group.ToString(), new StringList(patterns),
                    "Comma separated list of item prefab names explicitly assigned to this group.\r\n" +
                    "Use this to override the default groupings which are based on item type.\r\n" +
                    "The prefix and suffix wildcard * is supported.\r\n" +
                    "Explicltly remove an item from a group with a - prefix: -prefabName\r\n" +
                    "Removal wildcards are also supported, example: -Wood* or -*Wood"
                );

                // The stored config value replaces the built-in defaults immediately.
                ExplicitGroupAssignment[group] = config.Value.ToHashSet();
                // Each handler captures its own group, so an edit updates only that group's set
                // before the union is rebuilt.
                config.SettingChanged += (_, _) => UpdateExplicitGroupAssignment(group, config.Value.ToHashSet());
            }

            UpdateExplicitAssignmentPatterns();
        }

        static void UpdateExplicitGroupAssignment(CraftGroup group, HashSet<string> patterns)
        {
            ExplicitGroupAssignment[group] = patterns;
            UpdateExplicitAssignmentPatterns();
        }

        static void UpdateExplicitAssignmentPatterns()
        {
            // Clearing first keeps patterns deleted from a config out of the union.
            AllExplicitAssignmentPatterns.Clear();
            AllExplicitAssignmentPatterns.UnionWith(ExplicitGroupAssignment.SelectMany(kv => kv.Value));
        }

        /// <summary>
        /// Destroys the info tooltip and forgets the last (item, detail, multicraft) state, so the
        /// next UpdateSelectedItemInfo_KBM call builds it again.
        /// </summary>
        static void ResetInfoPanel_KBM()
        {
            UnityEngine.Object.Destroy(_itemInfoTooltip_KBM!);
            _itemStateLastSelected_KBM = default((ItemDrop.ItemData selected, bool info, bool multi));
        }

        /// <summary>
        /// Runs from the Game.Start prefix when the panel is enabled. State is reset before the UI
        /// is built, and the tooltip is dropped whenever inputs are registered again.
        /// </summary>
        static void InitPanel()
        {
            ZenMod<Plugin>.Instance.RegisterInputs += ResetInfoPanel_KBM;

            Reset();
            SetupCraftingPanel();
        }


        /// <summary>
        /// Locates the right and left panels by child name, resizes the window and both panels,
        /// adds the hidden crafting grid under the right panel, and moves the craft button,
        /// progress bar and requirements row into the new layout.
        /// </summary>
        static void SetupCraftingPanel()
        {
            var instance = InventoryGui.instance;


            _rightPanel = (RectTransform)instance.m_crafting.transform.Find("Decription");
            _leftPanel = (RectTransform)instance.m_crafting.transform.Find("RecipeList");
            
            Logging<Plugin>.Info("Resize the panels");

            


            Logging<Plugin>.Info("Resize the crafting window");
            RectTransform rectTransform = (RectTransform) instance.m_crafting.transform;

            Vector2 sizeDelta = rectTransform.sizeDelta;
            // Only the height changes; the width keeps its existing value.
            sizeDelta.y = 685f;
            rectTransform.sizeDelta = sizeDelta;

            Logging<Plugin>.Info("Resize the right panel");
            _rightPanel.sizeDelta = new Vector2(_rightPanel.sizeDelta.x, 490f);

            Logging<Plugin>.Info("Resize the left panel");
            _leftPanel.sizeDelta = new Vector2(_leftPanel.sizeDelta.x, 490f);
            
            // Captured after the resize, so UpdateGroupListSizeRect uses the new list height as
            // its minimum.
            instance.m_recipeListBaseSize = instance.m_recipeListRoot.rect.height;

            Logging<Plugin>.Info("Clone the ContainerGrid game object");
            // The clone starts inactive; ShowCraftingGrid turns it on in the craft tab.
            GameObject craftingGridObj = UnityEngine.Object.Instantiate(instance.ContainerGrid.gameObject, _rightPanel);
            craftingGridObj.name = "SyleMex_CraftingGrid";
            craftingGridObj.SetActive(false);

            Logging<Plugin>.Info("Replace the InventoryGrid with a CraftingPanelGrid");
            // The copied InventoryGrid component is swapped for CraftingPanelGrid on the same
            // cloned hierarchy.
            UnityEngine.Object.Destroy(craftingGridObj.GetComponent<InventoryGrid>());
            _craftingGrid = craftingGridObj.AddComponent<CraftingPanelGrid>();
            // The grid is 5 columns by 7 rows. UpdateGridData positions cells with the same width
            // and only grows the height.
            _craftingGrid.Init(DefaultWidth, DefaultHeight);

            Logging<Plugin>.Info("Setup selected event handlers");
            // Grid clicks go through SelectItem, which toggles when the same variant is clicked
            // again.
            _craftingGrid.OnSelectedItem += SelectItem;

            Logging<Plugin>.Info("Setup scroll event handlers");
            // Each scroll change is stored for the current group, so returning to that group can
            // restore its position.
            _craftingGrid.OnScrollChanged += ScrollChanged;

            Logging<Plugin>.Info("Move the crafting button down and to the left");
            var parent = (RectTransform) instance.m_craftButton.transform.parent;
            parent.anchoredPosition = new Vector2(-280f, -50f);
            parent.sizeDelta = new Vector2(-160f, 70f);

            Logging<Plugin>.Info("Resize the progress bar to fit the new button shape");
            RectTransform progressPanel = instance.m_craftProgressPanel;
            progressPanel.anchoredPosition = Vector2.zero;
            progressPanel.offsetMax = new Vector2(0.0f, progressPanel.offsetMax.y);
            progressPanel.offsetMin = new Vector2(0.0f, progressPanel.offsetMin.y);
            progressPanel.sizeDelta = new Vector2(180f, progressPanel.sizeDelta.y);
            // The bar is set to the same 180 width as its panel to match the narrower button.
            instance.m_craftProgressBar.SetWidth(180f);

            Logging<Plugin>.Info("Move the requirements panel down and align the right margin");
            RectTransform requirementsPanel = (RectTransform) instance.m_crafting.transform.Find("Decription/requirements");
            // Adds a horizontal layout with no spacing if the panel has none, so the requirement
            // slots pack side by side.
            requirementsPanel.gameObject.GetOrAddComponent<HorizontalLayoutGroup>().spacing = 0;
            requirementsPanel.anchoredPosition = new Vector2(0f, -48f);
            // Both anchors sit on the bottom edge and span the full width, so the zero size delta
            // makes the row exactly as wide as the panel.
            requirementsPanel.anchorMax = new Vector2(1, 0);
            requirementsPanel.anchorMin = new Vector2(0, 0);
            requirementsPanel.sizeDelta = new Vector2(0, requirementsPanel.sizeDelta.y);

            // Show transparent panels for each recipe to detect mouse hover.
            foreach (Transform child in requirementsPanel)
                (child.GetComponent<Image>()).enabled = true;

            Logging<Plugin>.Info("Save the original upgrade notice position");
            // Saved so the UpdateRecipe postfix can change only y, and so Shutdown can put the
            // text back.
            _craftTypeTextOrigPos = ((RectTransform)instance.m_itemCraftType.transform).anchoredPosition;

            Logging<Plugin>.Info("Setup crafting group icons");
        }

        /// <summary>
        /// Called from the Awake prefix to place the repair button 185.5 up, keeping its x.
        /// </summary>
        static void SetRepairPanelPosition(InventoryGui gui)
        {
            Logging<Plugin>.Info("Move the repair panel to compensate for the resized crafting panel");
            var rect = (RectTransform) gui.m_repairButton.transform;
            var pos = rect.anchoredPosition;
            pos.y = 185.5f;
            rect.anchoredPosition = pos;
        }

        /// <summary>
        /// Without a current group, this returns false and sets group to an out-of-range -1 value,
        /// which callers must not use.
        /// </summary>
        static bool TryGetCurrentGroup(out CraftGroup group)
        {
            group = _currentGroup ?? (CraftGroup)(-1);
            return _currentGroup is not null;
        }

        /// <summary>
        /// Ignores scroll events while no group is selected.
        /// </summary>
        static void ScrollChanged(float value)
        {
            if (TryGetCurrentGroup(out var group))
            {
                ScrollPositions![group] = value;
            }
        }

        /// <summary>
        /// Puts every group, including Everything, back at 1, the top in Unity's ScrollRect
        /// normalized position.
        /// </summary>
        internal static void ResetScrollCache()
        {
            Logging<Plugin>.Info("Reset scroll position cached values for all groups");
            foreach (CraftGroup group in Enum.GetValues(typeof(CraftGroup)))
                ScrollPositions[group] = DEFAULT_SCROLL_POSITION;
        }

        /// <summary>
        /// Clears the station and group, zeroes the recipe count so the next refresh rebuilds the
        /// group mapping, drops the selection and tooltip, and rewinds every scroll position.
        /// </summary>
        static void Reset()
        {
            _currentStation = null;
            // The default of a nullable group is null, meaning no group is selected.
            _currentGroup = default;
            _lastObjectDBRecipesCount = 0;

            _selectedItem = null;
            ResetInfoPanel_KBM();

            SelectItem(null);
            ResetScrollCache();
        }

        /// <summary>
        /// Used when the no-cost cheat or known items change. InventoryGui then rebuilds the
        /// crafting panel from this cleared state.
        /// </summary>
        static void ForceRefresh()
        {
            Reset();
            InventoryGui.instance.UpdateCraftingPanel();
        }

        static void AssignRecipesToCraftGroups()
        {
            Logging<Plugin>.Info("Assign all recipes to craft groups");

            // The mapping is rebuilt from scratch, so recipes that are no longer present lose
            // their entries.
            RecipeToGroups!.Clear();

            // Recipes without an item prefab are skipped and get no groups.
            foreach (var recipe in ObjectDB.instance.m_recipes.Where(recipe => recipe.m_item))
                AssignRecipeToCraftGroups(recipe);

            // Saved so IsObjectDBRecipesChanged stays false until the recipe count changes.
            _lastObjectDBRecipesCount = ObjectDB.instance.m_recipes.Count;
        }

        /// <summary>
        /// Adds the recipe to Everything and then walks the other groups in enum order. A group
        /// whose own "-" patterns match is skipped. If the prefab name matches any include pattern
        /// of any group, its type is ignored everywhere and only groups whose own patterns match
        /// get it. Otherwise it joins every group listing its item type. With the default patterns,
        /// "PickaxeIron" matches "Pickaxe*", so it lands only in Tools. When nothing matched, Misc
        /// takes the recipe.
        /// </summary>
        static void AssignRecipeToCraftGroups(Recipe recipe)
        {
            string itemPrefabName = recipe.m_item.GetPrefabName()!;
            var type = recipe.m_item.m_itemData.GetItemType();

            var craftGroups = CraftGroups.Keys.Where(g => g is not CraftGroup.Everything);

            // An unknown type is only logged; the recipe still reaches Misc through the fallback
            // below.
            if (!AllKnownTypes.Contains(type))
            {
                Logging<Plugin>.Info($"No known type: {type} for {itemPrefabName}");
            }

            AddRecipeToGroup(CraftGroup.Everything);

            bool found = false;

            foreach (CraftGroup group in craftGroups)
            {
                // Removal wins over both the explicit and the type rule for this group.
                if (ExcludeItemFromCraftGroup(group))
                    continue;

                // The test is made against the union, not this group's set, so a name claimed by
                // any group loses its type-based placement in every group.
                if (MatchPatterns(AllExplicitAssignmentPatterns))
                {
                    if (IsExplicitlyInGroup(group))
                    {
                        AddRecipeToGroup(group);
                        found = true;
                    }
                }
                else if (CraftGroups[group].Types.Contains(type))
                {
                    AddRecipeToGroup(group);
                    found = true;
                }
            }

            // Also applies when explicit patterns matched elsewhere but every matching group
            // excluded the item.
            if (!found)
                AddRecipeToGroup(CraftGroup.Misc);


            // Matches the exact name (with a "-" prefix in exclude mode) or a single leading or
            // trailing wildcard. In include mode, "-" entries never match.
            bool MatchPatterns(HashSet<string> patterns, bool isExclude = false)
            {
                return patterns.Contains(isExclude ? "-" + itemPrefabName : itemPrefabName) ||
                       patterns.Any(pattern =>
                           MatchPrefixWildcard(itemPrefabName, pattern, isExclude) ||
                           MatchSuffixWildcard(itemPrefabName, pattern, isExclude)
                       );
            }

            bool ExcludeItemFromCraftGroup(CraftGroup group)
            {
                // The exclusions come from this group's own set only, so "-*Uncooked" under Magic
                // keeps such items out of Magic alone.
                bool exclude = ExplicitGroupAssignment!.TryGetValue(group, out var exclusionList) && MatchPatterns(exclusionList, true);

                if (exclude)
                    Logging<Plugin>.Info($"Remove item: {itemPrefabName} from group {group}");

                return exclude;
            }

            bool IsExplicitlyInGroup(CraftGroup g)
            {
                bool isExplicit = ExplicitGroupAssignment!.TryGetValue(g, out var assignmentList) && MatchPatterns(assignmentList);

                if (isExplicit)
                    Logging<Plugin>.Info($"Explicit item: {itemPrefabName} in group {g}");

                return isExplicit;
            }

            void AddRecipeToGroup(CraftGroup g)
            {
                Logging<Plugin>.Info($"Add recipe: {itemPrefabName} to group: {g}");
                // Records the group in the recipe's set in RecipeToGroups. Because it is a set, a
                // second add for the same group has no effect.
                RecipeToGroups.AddToList(recipe, g);
            }
        }

        /// <summary>
        /// Handles a leading "*": "*Uncooked" matches names ending in "Uncooked". In exclude mode
        /// the pattern must start with "-", which is stripped first, so "-*Uncooked" matches
        /// "BreadUncooked".
        /// </summary>
        internal static bool MatchPrefixWildcard(string s, string pattern, bool isExclude = false)
        {
            if (isExclude)
            {
                if (!pattern.StartsWith("-"))
                    return false;
                pattern = pattern.Substring(1);
            }

            // A bare "*" leaves an empty suffix, and since every string ends with "", it matches
            // every name.
            return pattern.StartsWith("*") && s.EndsWith(pattern.Substring(1));
        }

        /// <summary>
        /// Handles a trailing "*": "Pickaxe*" matches names starting with "Pickaxe", and in exclude
        /// mode "-Wood*" matches after the "-" is stripped.
        /// </summary>
        internal static bool MatchSuffixWildcard(string s, string pattern, bool isExclude = false)
        {
            if (isExclude)
            {
                if (!pattern.StartsWith("-"))
                    return false;
                pattern = pattern.Substring(1);
            }

            return pattern.EndsWith("*") && s.StartsWith(pattern.Substring(0, pattern.Length - 1));
        }

        static void UpdateGamepad()
        {
            // Works only with a gamepad active, the grid's UI group active, the craft tab open and
            // at least one group listed.
            if (!(ZInput.IsGamepadActive() && _craftingGrid.m_uiGroup.IsActive && InventoryGui.instance.InCraftTab() && ActiveGroups.Count > 0))
                return;

            // With no group selected, the first active group is the starting point.
            CraftGroup group = _currentGroup ?? ActiveGroups.First();
            int currentIndex = ActiveGroupIndex(group);

            // Up and down step one group and clamp at both ends. With groups {Everything, Weapons,
            // Armor} and Armor at index 2, Down gives Min(3, 2) = 2 and stays. If both are pressed
            // at once, Down overrides Up.
            if (ZInput.GetButtonDown("JoyDPadUp"))
                group = ActiveGroups.ElementAt(Mathf.Max(currentIndex - 1, 0));

            if (ZInput.GetButtonDown("JoyDPadDown"))
                group = ActiveGroups.ElementAt(Mathf.Min(currentIndex + 1, ActiveGroups.Count - 1));

            // The grid is rebuilt only when the group really changes.
            if (group != _currentGroup)
                SelectGroup(group);

            // Finds the group's position by walking the sorted set; a group not in the set counts
            // as index 0.
            int ActiveGroupIndex(CraftGroup group)
            {
                int idx = 0;
                foreach (var g in ActiveGroups)
                {
                    if (g == group)
                        return idx;
                    idx++;
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns the cached clone for the recipe and variant, creating it on first use. Every
        /// call resets its stack to the recipe amount, its durability to maximum and its variant,
        /// so the shared object always shows fresh values.
        /// </summary>
        static ItemDrop.ItemData GetRecipeItemClone(Recipe recipe, int variant)
        {
            if (!RecipeItemCloneCache.TryGetValue((recipe, variant), out var result))
            {
                Logging<Plugin>.Info($"Adding recipe item to cache: {recipe.m_item.GetPrefabName()} variant: {variant}");
                result = recipe.m_item.m_itemData.Clone();
                RecipeItemCloneCache.Add((recipe, variant), result);
            }

            result.m_stack = recipe.GetAmount();
            result.m_durability = result.GetMaxDurability();
            result.m_variant = variant;

            return result;
        }

        /// <summary>
        /// Passes 1 as the first argument and discards both out values, keeping only the returned
        /// amount.
        /// </summary>
        static int GetAmount(this Recipe recipe)
        {
            return recipe.GetAmount(1, out _, out _);
        }

        /// <summary>
        /// Empties the grid's inventory, the clone-to-recipe map and the grid cache, then places
        /// one cell per shown variant of each active recipe in row order. Finally it grows the
        /// inventory height to fit.
        /// </summary>
        static void UpdateGridData()
        {
            Logging<Plugin>.Info("Update grid data");

            Inventory inventory = _craftingGrid.GetInventory();

            inventory.m_inventory.Clear();
            ItemRecipeData!.Clear();
            _craftingGrid.ResetCache();

            Stopwatch.Restart();

            var index = 0;

            var hideUncraftableVariants = Configs.CraftPanelHideUncraftableVariants.Value;
            // @formatter:off
            foreach (InventoryGui.RecipeDataPair recipeData in ActiveRecipes)
            {
                Recipe recipe = recipeData.Recipe;

                // Uncraftable recipes show every variant unless the option hides them; the no-cost
                // key or cheat shows all variants anyway.
                var showAll = !hideUncraftableVariants || recipeData.CanCraft || IsNoCraftCost;
                // The variant count is the number of icons, so a recipe whose item has no icons
                // adds no cell when all variants are shown.
                var showVariants = showAll ? recipe.m_item.m_itemData.m_shared.m_icons.Length : 1;

                for (int variant = 0; variant < showVariants; variant++)
                {
                    ItemDrop.ItemData itemData = GetRecipeItemClone(recipe, variant);
                    // Cells fill row by row, DefaultWidth columns: index 12 lands at (2, 2).
                    itemData.m_gridPos = new Vector2i(index % DefaultWidth, index / DefaultWidth);

                    if (Logging<Plugin>.IsEnabled)
                        Logging<Plugin>.Debug($"Item: {itemData.GetPrefabName()} Index: {index} Variant: {variant} GridPos: {itemData.m_gridPos} Icons: {itemData.m_shared.m_icons.Length}");

                    _craftingGrid.AddItem(itemData);
                    // The map is filled at the same time as the grid, so every visible cell can
                    // resolve its recipe.
                    ItemRecipeData.Add(itemData, recipeData);
                    index += 1;
                }
            }
            // @formatter:on

            Stopwatch.Stop();

            Logging<Plugin>.Info($"Time: {Stopwatch.ElapsedMilliseconds}ms, count: {inventory.NrOfItems()}");

            // The height is at least 7 rows: 23 items give ceil(23 / 5) = 5 and stay at 7, while
            // 40 items give 8.
            inventory.m_height = Mathf.Max(DefaultHeight, Mathf.CeilToInt(inventory.NrOfItems() / (float) DefaultWidth));

            Logging<Plugin>.Info($"Inventory size: {inventory.m_width}x{inventory.m_height}");
        }

        static void RestoreScrollPosition()
        {
            Logging<Plugin>.Info("Restore scroll position");

            // Does nothing without a group. A group is present in ScrollPositions once
            // ResetScrollCache has run, which Reset ensures.
            if (TryGetCurrentGroup(out var group))
                _craftingGrid.ScrollRect.verticalNormalizedPosition = ScrollPositions[group];
        }

        /// <summary>
        /// Unsubscribes first, so this is done even when the panel was never built. It then
        /// restores the craft type text, shuts down the copy registrations, destroys the grid and
        /// drops the tooltip.
        /// </summary>
        public static void Shutdown()
        {
            ZenMod<Plugin>.Instance.RegisterInputs -= ResetInfoPanel_KBM;
            if (!_craftingGrid)
                return;

            if (InventoryGui.instance)
                InventoryGui.instance.m_itemCraftType.rectTransform.anchoredPosition = _craftTypeTextOrigPos;

            ActivateOnCopy.Shutdown();
            UnityEngine.Object.Destroy(_craftingGrid!.gameObject);

            ResetInfoPanel_KBM();
        }

        /// <summary>
        /// Returns the requested state so the Update prefix can stop when the grid is hidden. The
        /// grid and vanilla elements are toggled only when the state actually differs, and the info
        /// tooltip follows the requested state on every call.
        /// </summary>
        static bool ShowCraftingGrid(bool show)
        {
            if (_itemInfoTooltip_KBM)
                _itemInfoTooltip_KBM.SetActive(show);

            if (show == _craftingGrid.isActiveAndEnabled) 
                return show;

            Logging<Plugin>.Info($"Show the crafting grid: {show}");
            _craftingGrid.gameObject.SetActive(show);
            ShowVanillaUI(!show);
            return show;
        }

        /// <summary>
        /// Shows or hides the vanilla recipe description, icon, name and right panel background,
        /// along with other mods' UI under the right panel, as the opposite of the grid.
        /// </summary>
        static void ShowVanillaUI(bool isVanilla)
        {
            Logging<Plugin>.Info($"Show vanilla crafting panel UI elements: {isVanilla}");

            InventoryGui gui = InventoryGui.instance;

            gui.m_recipeDecription.gameObject.SetActive(isVanilla);
            gui.m_recipeIcon.gameObject.SetActive(isVanilla);
            gui.m_recipeName.gameObject.SetActive(isVanilla);

            _rightPanel.GetComponent<Image>().enabled = isVanilla;

            OtherModUI.Show(_rightPanel, isVanilla);
        }

        /// <summary>
        /// Destroys every child of the recipe list, whether group buttons or vanilla recipe rows,
        /// and marks the panel clean.
        /// </summary>
        static void ClearLeftPanel()
        {
            Logging<Plugin>.Info("Clear left panel");
            foreach (Transform? child in InventoryGui.instance.m_recipeListRoot)
                UnityEngine.Object.Destroy(child.gameObject);
            _isLeftPanelDirty = false;
        }

        /// <summary>
        /// Builds one button per active group from the vanilla recipe row prefab and marks the left
        /// panel dirty. The dirty flag makes PrefixEarly clear these buttons before the vanilla
        /// list is built in another tab.
        /// </summary>
        static void UpdateCraftingGroupsUI()
        {
            var gui = InventoryGui.instance;

            _isLeftPanelDirty = true;

            // Sizes the list for all buttons before they are placed.
            UpdateGroupListSizeRect(ActiveGroups.Count);

            foreach (var (group, index) in ActiveGroups.WithIndex())
            {
                GameObject gameObject = UnityEngine.Object.Instantiate(gui.m_recipeElementPrefab, gui.m_recipeListRoot);
                gameObject.SetActive(true);
                gameObject.name = group.ToString();
                ((RectTransform)gameObject.transform).anchoredPosition = new Vector2(0f, index * -gui.m_recipeListSpace);
                // Each group's label comes from a localization key, for example
                // $CraftGroup_Weapons.
                gameObject.transform.Find("name").GetComponent<TMP_Text>().text = $"$CraftGroup_{group}".Localize();

                gameObject.transform.Find("icon").GetComponent<Image>().sprite = CraftGroups[group].Icon;
                // The durability and quality parts of the row prefab are hidden, since they don't
                // apply to a group.
                gameObject.transform.Find("Durability").gameObject.SetActive(false);
                Transform qualityLevelTransform = gameObject.transform.Find("QualityLevel");
                qualityLevelTransform.GetComponent<TMP_Text>().text = "";
                qualityLevelTransform.gameObject.SetActive(false);
                gameObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ApplySoundFx();
                    SelectGroup(@group);
                });
                // The button named after the current group shows its selected marker. With no
                // group, the nullable prints as an empty string and no button matches.
                gameObject.transform.Find("selected").gameObject.SetActive(gameObject.name == _currentGroup.ToString());
            }
        }

        /// <summary>
        /// The list is never shorter than its base height: with a base of 490 and a spacing of 32,
        /// 20 groups give 640 and 10 give 490.
        /// </summary>
        static void UpdateGroupListSizeRect(int count)
        {
            var gui = InventoryGui.instance;

            gui.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                Mathf.Max(gui.m_recipeListBaseSize, count * gui.m_recipeListSpace));
        }

        /// <summary>
        /// OrderByDescending on a bool puts true first, so craftable recipes lead. Each later key
        /// only breaks ties left by the keys before it. Null status-effect categories compare lower
        /// than any string, so recipes without an effect come first within a tie.
        /// </summary>
        static IEnumerable<InventoryGui.RecipeDataPair> SortCraftRecipes(this IEnumerable<InventoryGui.RecipeDataPair> recipes)
        {
            Logging<Plugin>.Info("Sort crafting group recipes");
            // @formatter:off
            return recipes
                .OrderByDescending(CraftableSortKey).ThenBy(EquipableAppendedItemSortKey)                     // PRIMARY: Craftable items / Equippable items with secondary effects
                .ThenBy(CraftGroupSortKey).ThenBy(SkillTypeSortKey)                                           // SECONDARY: All items in same category / Skill types.
                .ThenBy(AttackAnimationSortKey).ThenBy(ItemTypeSortKey).ThenBy(AmmoTypeSortKey)               // TERTIARY: Weapon swing / Item type / Ammunition types
                .ThenBy(DamageSortKey).ThenBy(ArmorSortKey).ThenBy(BlockSortKey)                              // QUATERNARY: Damage & Station level / Armor / Guard deflection
                .ThenBy(FoodSortKey)                                                                          // Foods: -> Food type, Effectiveness.
                .ThenBy(data => data.Recipe.m_item.m_itemData.m_shared.m_consumeStatusEffect?.m_category)       // Foods: -> Consumable Status Modifications
                .ThenBy(data => data.Recipe.m_item.m_itemData.m_shared.m_attackStatusEffect?.m_category)        // Foods: -> Attack Status Modifications
                .ThenBy(data => data.Recipe.m_item.m_itemData.m_shared.m_equipStatusEffect?.m_category)         // Foods: -> Equipable Status Modifications & Armor Sets
                .ThenBy(CraftingStationSortKey).ThenBy(NameAmountSortKey)                                     // FINALLY CRAFTING STATION, ITEM NAME & AMOUNT
                .ThenBy(NeutralSortKey);
        }

        /// <summary>
        /// Rebuilds the grid even when the group is unchanged. _isGroupChanged lasts until the end
        /// of the next InventoryGui_Update pass, where UpdateScrollPosition reads it to restore the
        /// scroll position or refocus.
        /// </summary>
        static void SelectGroup(CraftGroup? group)
        {
            Logging<Plugin>.Info($"Selected group: {group}");

            _isGroupChanged = _currentGroup != group;

            _currentGroup = group;

            UpdateGridData();

            // Highlights the left panel button whose name matches. For a null group nothing
            // matches, so every marker is cleared.
            foreach (Transform? child in InventoryGui.instance.m_recipeListRoot)
                child.Find("selected").gameObject.SetActive(child.name == group.ToString());
        }

        /// <summary>
        /// False when no recipe is selected. Otherwise the item must be in ItemRecipeData, and both
        /// its recipe and its variant must match.
        /// </summary>
        internal static bool IsSelectedItem(ItemDrop.ItemData item)
        {
            InventoryGui gui =  InventoryGui.instance;

            if (!gui.m_selectedRecipe.Recipe)
                return false;

            return gui.m_selectedRecipe.Recipe == ItemRecipeData[item].Recipe &&
                   gui.m_selectedVariant == item.m_variant;
        }

        /// <summary>
        /// Grid clicks use the toggling form.
        /// </summary>
        internal static void SelectItem(ItemDrop.ItemData item) => SelectItem(item, true);
        
        internal static void SelectItem(ItemDrop.ItemData? item, bool allowDeselect)
        {
            // With mouse and keyboard, clicking the selected variant again deselects it. A gamepad
            // always selects. Callers pass false to reapply a selection without toggling it.
            if (allowDeselect && !ZInput.IsGamepadActive() && item is not null && IsSelectedVariant(item))
                item = null;
            
            Logging<Plugin>.Info($"Selected Item: {item?.GetPrefabName() ?? "(none)"}");
            
            // A default pair clears InventoryGui's selected recipe, and the variant falls back to
            // 0.
            InventoryGui.instance.m_selectedRecipe = item is null ? default : ItemRecipeData[item];
            InventoryGui.instance.m_selectedVariant = item?.m_variant ?? 0;
            _selectedItem = item;
        }
        
        /// <summary>
        /// The tooltip is rebuilt only when the item, detail mode or multicraft state changes, or
        /// while there is no tooltip object. It is not created before InventoryGui's second shown
        /// frame.
        /// </summary>
        static void UpdateSelectedItemInfo_KBM(ItemDrop.ItemData? item)
        {
            // With no player or no item, the tooltip is removed rather than left showing stale
            // data.
            if (!Player.m_localPlayer || item is null)
            {
                ResetInfoPanel_KBM();
                return;
            }

            // Unity's truth test makes this false for a destroyed tooltip as well as a missing
            // one.
            bool panelReady     = _itemInfoTooltip_KBM;
                
            var state = (item, TooltipSummary.IsDetailMode(), IsMulticraftPressed);

            // Repeated frames with the same item, detail mode and multicraft state skip the
            // rebuild while the tooltip exists.
            if (state == _itemStateLastSelected_KBM && panelReady)
                return;

            // The state is saved before creation is tried, so an unchanged state with no tooltip
            // still retries here.
            _itemStateLastSelected_KBM = state;

            // @formatter:off
            // Create UI if not done before
            if (InventoryGui.instance.m_shownFrames > 1 &&
                !_itemInfoTooltip_KBM)
            {
                // The tooltip is attached to the grid's tooltip anchor, at the configured local
                // position.
                _itemInfoTooltip_KBM = UnityEngine.Object.Instantiate(TooltipFormat.TooltipPrefab, _craftingGrid.m_tooltipAnchor);
                _itemInfoTooltip_KBM.name = "SyleMex_ItemInfoTooltip_KBM";

                _itemInfoTooltip_KBM.transform.localPosition = Configs.CraftPanelInfoPosition.Value;

                var frame = (RectTransform)_itemInfoTooltip_KBM.transform.Find("Bkg");

                if (frame)
                {
                    // A missing Bkg node only logs an error; the tooltip is still used.
                    frame.gameObject.AddOutline(4f, UIColor.ValheimTooltipTitle);
                    // @formatter:off
                    frame.gameObject.GetComponent<Image>().material = Zen.Lib.UI.Materials.LitPanel;
                }
                else
                    Logging<Plugin>.Error("Could not setup tooltip Bkg node");
            }

            
            // Creation can be skipped while InventoryGui has shown one frame or fewer, in which
            // case nothing is updated this pass.
            if (!_itemInfoTooltip_KBM)
                return; // Creation failed

            
            Logging<Plugin>.Info($"Update selected item info UI element: {item.GetName()}");

            var textTransform  = _itemInfoTooltip_KBM.transform.Find("Bkg/Text");

            if (textTransform && textTransform.TryGetComponent(out TMP_Text textField))
            {
                // The body text comes from the grid element at the item's position. It stays
                // unchanged if there is no element there.
                InventoryElement? elm = _craftingGrid.GetElementAt(item.m_gridPos);
                if (elm)
                    textField.text = TooltipState.GetDynamic(elm!.m_tooltip).Localize();
            }
            else
                Logging<Plugin>.Error("Unable to set tooltip body text");

            // The title is the item's localized name, set separately from the body.
            var topicTransform = _itemInfoTooltip_KBM.transform.Find("Bkg/Topic");

            if (topicTransform && topicTransform.TryGetComponent(out TMP_Text topicField))
                topicField.text = item.GetName().Localize();
            else
                Logging<Plugin>.Error("Unable to set tooltip topic text");                       
        }

        /// <summary>
        /// Plays InventoryGui's move-item effect at its position; used for group button clicks.
        /// </summary>
        internal static void ApplySoundFx() =>
            InventoryGui.instance.m_moveItemEffects.Create(InventoryGui.instance.transform.position, Quaternion.identity);

        #region Patches
        
        /// <summary>
        /// The panel is built only if it is enabled when a game starts.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(Game), nameof(Game.Start))]
        internal static void Game_Start()
        {
            if (Configs.CraftPanelEnabled.Value)
                InitPanel();
        }

        /// <summary>
        /// Tears down the grid before InventoryGui is destroyed.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnDestroy))]
        static void InventoryGui_OnDestroy(InventoryGui __instance)
        {
            if (Configs.CraftPanelEnabled.Value)
                Shutdown();
        }

        /// <summary>
        /// In the craft tab, this skips the vanilla row creation and just records the recipe with a
        /// null interface element. The SetRecipe prefix uses that null to tell these entries from
        /// vanilla rows.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.AddRecipeToList))]
        static void InventoryGui_AddRecipeToList(InventoryGui __instance, Recipe recipe, ItemDrop.ItemData item, bool canCraft, ref bool __runOriginal)
        {
            if (!Configs.CraftPanelEnabled.Value)
                return;

            if (!__instance.InCraftTab())
                return;

            __runOriginal = false;

            var recipeData = new InventoryGui.RecipeDataPair(recipe, item, null, canCraft);
            __instance.m_availableRecipes.Add(recipeData);
        }

        /// <summary>
        /// Three hooks on UpdateRecipeList: an early prefix that restores the vanilla list outside
        /// the craft tab, a late prefix that gathers recipes and groups in place of the vanilla
        /// body, and a postfix that redraws the group panel.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList))]
        static class InventoryGuiUpdateRecipeList
        {
            /// <summary>
            /// Runs ahead of other prefixes, so outside the craft tab the group buttons are gone
            /// before the vanilla recipe rows are built.
            /// </summary>
            [HarmonyPrefix, HarmonyPriority(Priority.VeryHigh)]
            static void PrefixEarly(InventoryGui __instance) // This will restore the vanilla left panel
            {
                if (!Configs.CraftPanelEnabled.Value)
                    return;

                if (!__instance.InCraftTab())
                    if (_isLeftPanelDirty)
                        ClearLeftPanel();
            }

            /// <summary>
            /// Runs after other prefixes. In the craft tab it replaces the vanilla body by
            /// collecting data pairs and the groups they cover.
            /// </summary>
            [HarmonyPrefix, HarmonyPriority(Priority.Last)]
            static void PrefixLate(InventoryGui __instance, List<Recipe> recipes, ref bool __runOriginal)
            {
                if (!Configs.CraftPanelEnabled.Value)
                    return;

                if (!__instance.InCraftTab())
                    return;

                // Removes buttons left from the previous pass before the list is rebuilt.
                if (_isLeftPanelDirty)
                    ClearLeftPanel();

                __runOriginal = false;

                // The group mapping is rebuilt only when the recipe count has changed or Reset has
                // zeroed it.
                if (IsObjectDBRecipesChanged)
                    AssignRecipesToCraftGroups();

                // @formatter:off
                bool allRecipes = ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost);
                // Both collections are rebuilt from this call's recipes, so groups with no current
                // recipe disappear.
                ActiveGroups.Clear();
                __instance.m_availableRecipes.Clear();
                foreach (Recipe recipe in recipes)
                {
                    // With the no-craft-cost key every recipe counts as craftable; otherwise the
                    // player's requirements are checked for a single craft.
                    bool canCraft = allRecipes || Player.m_localPlayer.HaveRequirements(recipe, false, 1, 1);

                    // Goes through the patched AddRecipeToList, which only appends a data pair in
                    // the craft tab.
                    InventoryGui.instance.AddRecipeToList(Player.m_localPlayer, recipe, null, canCraft);

                    // Each passed recipe must already be in RecipeToGroups.
                    ActiveGroups.UnionWith(RecipeToGroups[recipe]);
                }


                // Remove the GroupEverything if there is only 1 additional group.
                if (ActiveGroups.Count == 2)
                    ActiveGroups.Remove(CraftGroup.Everything);
            }

            // ReSharper disable once UnusedMember.Local
            [UsedImplicitly]
            static void Postfix(InventoryGui __instance)
            {
                if (!Configs.CraftPanelEnabled.Value)
                    return;

                if (!__instance.InCraftTab())
                    return;

                // Runs after the vanilla body was skipped, redrawing the groups and reselecting
                // one.
                UpdateRecipeList();
            }
        }

        /// <summary>
        /// The ObjectDB recipe count at the last mapping; 0 forces a remap.
        /// </summary>
        static int _lastObjectDBRecipesCount;
        
        /// <summary>
        /// Clears the left panel, picks a group (which refills the grid) and then draws the group
        /// buttons, so the selected marker reflects the new choice.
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

        static void SelectDefaultGroup()
        {
            // With no active groups, selecting null empties the grid.
            if (ActiveGroups.Count == 0)
            {
                SelectGroup(default);
                return;
            }

            // A station change, or having no group yet, jumps to the first active group.
            if (IsStationChanged || (!_currentGroup.HasValue && ActiveGroups.Count > 0))
            {
                SelectGroup(ActiveGroups.First());
                return;
            }

            // Reselecting the same group rebuilds its grid from the fresh recipe data.
            if (_currentGroup.HasValue)
                SelectGroup(_currentGroup);
        }


        /// <summary>
        /// 1 is the top of a Unity ScrollRect's vertical normalized range.
        /// </summary>
        const float DEFAULT_SCROLL_POSITION = 1f;

        /// <summary>
        /// Grid columns, also the divisor that turns an item index into a grid position.
        /// </summary>
        const int DefaultWidth = 5;
        /// <summary>
        /// Minimum number of grid rows.
        /// </summary>
        const int DefaultHeight = 7;

        /// <summary>
        /// The selected group; null means none.
        /// </summary>
        static CraftGroup? _currentGroup;
        /// <summary>
        /// Set by SelectGroup and cleared at the end of each InventoryGui_Update pass.
        /// </summary>
        static bool _isGroupChanged;

        /// <summary>
        /// True while the left panel holds group buttons that must be removed before vanilla rows
        /// are built.
        /// </summary>
        static bool _isLeftPanelDirty;

        /// <summary>
        /// The player's crafting station as of the last InventoryGui_Update pass, used to detect
        /// station changes.
        /// </summary>
        static CraftingStation? _currentStation;

        /// <summary>
        /// The grid item currently selected, passed to the grid and the info tooltip each update.
        /// </summary>
        static ItemDrop.ItemData? _selectedItem;
        static TMP_Text? _craftButtonLabelCache;

        static GameObject? _itemInfoTooltip_KBM;
        /// <summary>
        /// The last item, detail-mode and multicraft combination shown in the tooltip.
        /// </summary>
        static (ItemDrop.ItemData? selected, bool info, bool multi) _itemStateLastSelected_KBM;

        static Vector2 _craftTypeTextOrigPos;
        /// <summary>
        /// Anchored y of the craft type text outside the craft tab.
        /// </summary>
        const float CraftTypeTextVanillaPosY = 20f;
        /// <summary>
        /// Anchored y of the craft type text in the craft tab, below its vanilla position.
        /// </summary>
        const float CraftTypeTextPosY = -150f;

        /// <summary>
        /// Centers the grid on the item only if it is a clone in the current grid, and reports
        /// whether that happened.
        /// </summary>
        static bool FocusOn(ItemDrop.ItemData item)
        {
            if (!InCurrentGroup(item))
                return false;

            _craftingGrid.CenterOn(item);
            return true;
        }

        /// <summary>
        /// Order matters: the scroll logic reads _isGroupChanged and IsStationChanged before both
        /// are refreshed at the end. A change is therefore seen in exactly one pass.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
        static void InventoryGui_Update(InventoryGui __instance)
        {
            if (!Configs.CraftPanelEnabled.Value)
                return;

            // Does nothing until SetupCraftingPanel has built the grid.
            if (!_craftingGrid) return;
            if (!InventoryGui.IsVisible()) return;

            // @formatter:off
            if (!ShowCraftingGrid(__instance.InCraftTab())) return;

            UpdateGamepad();
            _craftingGrid.UpdateGui(_selectedItem);

            UpdateScrollPosition();

            // The info tooltip is kept only for mouse and keyboard; with a gamepad it is left
            // untouched.
            if (!ZInput.IsGamepadActive())
                UpdateSelectedItemInfo_KBM(_selectedItem);

            _isGroupChanged  = false;
            // Saved last so that the next pass's IsStationChanged compares against this pass.
            _currentStation  = Player.m_localPlayer ? Player.m_localPlayer.GetCurrentCraftingStation() : null;
            // @formatter:off
        }

        /// <summary>
        /// After a group or station change, the grid centers on the selected item if it is still
        /// listed. Otherwise the selection is dropped, a station change rewinds all scroll
        /// positions, and the group's saved position is restored.
        /// </summary>
        static void UpdateScrollPosition()
        {
            bool stationChanged = IsStationChanged;

            // FocusOn gives false for a null selection, so a change with nothing selected falls
            // through to restoring the scroll position.
            if (!(_isGroupChanged || stationChanged) || FocusOn(_selectedItem!))
                return;

            SelectItem(null);

            if (stationChanged)
                ResetScrollCache();

            RestoreScrollPosition();
        }

        /// <summary>
        /// Lets an earlier cancel stand. Otherwise vanilla SetRecipe is skipped when the first
        /// available recipe has no interface element, as with the entries added by the
        /// AddRecipeToList prefix. An empty list still runs the original.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetRecipe))]
        static void InventoryGui_SetRecipe(InventoryGui __instance, ref bool __runOriginal)
        {
            if (!Configs.CraftPanelEnabled.Value)
                return;

            if (!__runOriginal)
                return;

            bool hasInterfaceElement = true;
            if (__instance.m_availableRecipes.Count > 0)
                hasInterfaceElement = __instance.m_availableRecipes[0].InterfaceElement;

            __runOriginal = hasInterfaceElement;
        }

        /// <summary>
        /// Toggling no-cost mode changes which recipes are craftable, so everything is rebuilt.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.ToggleNoPlacementCost))]
        static void Player_ToggleNoPlacementCost(Player __instance)
        {
            if (!Configs.CraftPanelEnabled.Value)
                return;

            ForceRefresh();
        }

        /// <summary>
        /// Resetting known items changes which recipes exist, so everything is rebuilt.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.ResetCharacterKnownItems))]
        static void Player_ResetCharacterKnownItems(Player __instance)
        {
            if (!Configs.CraftPanelEnabled.Value)
                return;

            ForceRefresh();
        }

        /// <summary>
        /// Priority.First runs ahead of prefixes at normal priority.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Awake))]
        [HarmonyPriority(Priority.First)]
        static void InventoryGui_Awake(InventoryGui __instance)
        {
            // Registers the three vanilla description elements with ActivateOnCopy, then moves the
            // repair button.
            if (!Configs.CraftPanelEnabled.Value)
                return;

            ActivateOnCopy.Register(__instance.m_recipeDecription);
            ActivateOnCopy.Register(__instance.m_recipeIcon);
            ActivateOnCopy.Register(__instance.m_recipeName);

            SetRepairPanelPosition(__instance);
        }

        /// <summary>
        /// Handles only tooltips for this panel's grid, where the vanilla tooltip is replaced by
        /// the item's crafting tooltip.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.CreateItemTooltip))]
        static void InventoryGrid_CreateItemTooltip(InventoryGrid __instance, ItemDrop.ItemData item, UITooltip tooltip, ref bool __runOriginal)
        {
            if (!Configs.CraftPanelEnabled.Value)
                return;

            if (__instance != _craftingGrid)
                return;

            __runOriginal = false;

            string oneIngredientSpiel = string.Empty;
            // Adds a centered only-one-ingredient notice when the recipe needs just one ingredient
            // and the item's tooltip extra reads back as that key.
            if (ItemRecipeData[item]!.Recipe.m_requireOnlyOneIngredient)
            {
                item.SetTooltipExtra("$inventory_onlyoneingredient");
                if (item.GetTooltipExtra() == "$inventory_onlyoneingredient")
                    oneIngredientSpiel = $"\n\n<color={UIColor.ValheimTooltipTitle}><align=center>$inventory_onlyoneingredient</align></color>".Localize();
            }

            tooltip.Set(item.GetName(), item.GetTooltipCrafting(-1) + oneIngredientSpiel, __instance.m_tooltipAnchor, default);
        }

        /// <summary>
        /// Inserts a MakeTooltip call right after SetupRequirement stores UITooltip.m_text. It
        /// passes local 3, local 0, argument 1 and argument 5, which must hold the tooltip, element
        /// root, requirement and craft multiplier in that order.
        /// </summary>
        [HarmonyTranspiler, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetupRequirement))]
        static IEnumerable<CodeInstruction> InventoryGui_SetupRequirement(IEnumerable<CodeInstruction> codes)
        {
            var match = new[]
            {
                new CodeMatch(OpCodes.Stfld, AccessTools.DeclaredField(typeof(UITooltip), "m_text")),
            };

            var inject = new[]
            {
                new CodeInstruction(OpCodes.Ldloc_3),
                new CodeInstruction(OpCodes.Ldloc_0),
                new CodeInstruction(OpCodes.Ldarg_1),
                new CodeInstruction(OpCodes.Ldarg_S, (byte)5),
                new CodeInstruction(OpCodes.Call,
                    ((Action<UITooltip, Transform, Piece.Requirement, int>) MakeTooltip).Method),
            };

            // MatchEndForward leaves the cursor on the store, and Advance(1) inserts after it, so
            // the vanilla text is set first and MakeTooltip can overwrite it. If no store is
            // found, the patch throws.
            return new CodeMatcher(codes)
                .MatchEndForward(match)
                .ThrowIfInvalid("Unable to match IL sequence")
                .Advance(1)
                .Insert(inject)
                .InstructionEnumeration();

            // Swaps in the mod's tooltip prefab, then rebuilds the content only when TooltipState
            // reports a change and the requirement has an item.
            void MakeTooltip(UITooltip tooltip, Transform elementRoot, Piece.Requirement req, int craftMultiplier)
            {
                if (!Configs.CraftPanelTooltipReq.Value)
                    return;

                tooltip.m_tooltipPrefab = TooltipFormat.TooltipPrefab;

                if (!TooltipState.IsLastStateChanged(tooltip))
                    return;

                if (!req.m_resItem)
                    return;

                ItemDrop.ItemData itemData = req.m_resItem.m_itemData;
                // The requirement amount is scaled by the multiplier: 5 per craft with a
                // multiplier of 3 shows 15.
                int amount = req.m_amount * craftMultiplier;

                var dataObject = new TooltipDataItem(itemData, true, amount);

                // The element root is passed as the anchor; the cast gives null if it is not a
                // RectTransform.
                tooltip.Set(itemData.GetName(), dataObject.Detail(), elementRoot as RectTransform);

                TooltipState.SetData(tooltip, dataObject);
            }
        }

        /// <summary>
        /// Replaces every RequiredCraftingStation call in GetAvailableRecipes with
        /// RequiredCraftingStationOrAnyKnown, which takes the same arguments.
        /// </summary>
        [HarmonyTranspiler, HarmonyPatch(typeof(Player), nameof(Player.GetAvailableRecipes))]
        static IEnumerable<CodeInstruction> Player_GetAvailableRecipes(IEnumerable<CodeInstruction> codes)
        {
            var target = AccessTools.Method(typeof(Player), nameof(Player.RequiredCraftingStation));
            var replacement = ((Func<Player, Recipe, int, bool, bool>)RequiredCraftingStationOrAnyKnown).Method;

            return Transpilers.MethodReplacer(codes, target, replacement);
        }

        /// <summary>
        /// Keeps the vanilla check when the option is off or the player is at a station. Otherwise
        /// a recipe passes if it needs no station or if checkLevel is false; with checkLevel true,
        /// it is compared against m_currentStation's level.
        /// </summary>
        static bool RequiredCraftingStationOrAnyKnown(Player player, Recipe recipe, int qualityLevel, bool checkLevel)
        {
            // normal stations (workbench, forge, stonecutter, etc)
            if (!Configs.CraftPanelShowAnyKnownStation.Value || player.GetCurrentCraftingStation())
                return player.RequiredCraftingStation(recipe, qualityLevel, checkLevel);

            // no station needed
            if (!recipe.GetRequiredStation(qualityLevel))
                return true;

            // any station will do
            if (!checkLevel)
                return true;

            // station level too low
            if (player.m_currentStation.GetLevel(true) < recipe.GetRequiredStationLevel(qualityLevel))
                return false;

            return true;
        }

        /// <summary>
        /// The any-known-station display runs even when the panel itself is disabled. The rest only
        /// applies with the panel enabled.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe))]
        static void InventoryGui_UpdateRecipe(InventoryGui __instance)
        {
            if (Configs.CraftPanelShowAnyKnownStation.Value)
                ShowAnyKnownStation(__instance);

            if (!Configs.CraftPanelEnabled.Value)
                return;

            // The variant button is hidden because each variant already has its own grid cell.
            __instance.m_variantButton.gameObject.SetActive(false);

            // Move the craft type text in case we selected a new item
            float posY = __instance.InCraftTab() ? CraftTypeTextPosY : CraftTypeTextVanillaPosY;
            // Only y is replaced; x keeps the saved original.
            __instance.m_itemCraftType.rectTransform.anchoredPosition = _craftTypeTextOrigPos with {y = posY};

            // Outside the craft tab the button label is left to vanilla.
            if (__instance.InCraftTab())
            {
                // While multicraft is held, the label shows the amount, for example
                // "$inventory_craftbutton x 5" before localization.
                string multiMode = IsMulticraftPressed ? $"$inventory_craftbutton x {__instance.m_multiCraftAmount}" : "$inventory_craftbutton";
                CraftButtonLabel!.text = multiMode.Localize();
            }
        }

        /// <summary>
        /// At a station, vanilla's icon is restored. Without one, the icon shows the selected
        /// recipe's station and is hidden when there is none, and the name line adds the station's
        /// name, or the generic crafting text, below the item name.
        /// </summary>
        static void ShowAnyKnownStation(InventoryGui gui)
        {
            if (Player.m_localPlayer.GetCurrentCraftingStation())
            {
                // Revert back to the vanilla icon
                gui.m_craftingStationIcon.overrideSprite = null;
                gui.m_craftingStationIcon.gameObject.SetActive(true);
                return;
            }

            Recipe? recipe = gui.m_selectedRecipe.Recipe;
            var station = recipe?.m_craftingStation;

            // Change the sprite to the station we found
            gui.m_craftingStationIcon.overrideSprite = station?.m_icon;
            // Unity's truth test on the station hides the icon for recipes without a station.
            gui.m_craftingStationIcon.gameObject.SetActive(station);

            // Add the station name below the item name
            string? recipeItemName = recipe?.m_item.GetName().Localize();
            string? stationDescription = station?.GetHoverName().Localize() ?? "$inventory_crafting".Localize();
            // Without a selected recipe the name text is cleared.
            gui.m_craftingStationName.text = recipeItemName is null ? null : $"{recipeItemName}\n<size=24><color={UIColor.Gray}>{stationDescription}</color></size>";
        }

        /// <summary>
        /// Reapplies the current selection without toggling, so InventoryGui's selected recipe
        /// matches _selectedItem again.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTabCraftPressed))]
        static void InventoryGui_OnTabCraftPressed(InventoryGui __instance)
        {
            SelectItem(_selectedItem, false);
        }

        [HarmonyPostfix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
        static void InventoryGui_Hide(InventoryGui __instance)
        {
            // Drops the tooltip whenever the inventory closes, so it is rebuilt on the next show.
            ResetInfoPanel_KBM();
        }

        [HarmonyPostfix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
        static void InventoryGui_Show(InventoryGui __instance)
        {
            // Only when the slide animation is off does this run the updates at once.
            if (!Configs.NoSlideAnimation.Value)
                return;

            // This will immediately put the crafting panel in the final position
            __instance.UpdateContainer(Player.m_localPlayer);
            __instance.UpdateRecipe(Player.m_localPlayer, Time.deltaTime);
            __instance.UpdateRepair();

            // After a station change the selection is left to UpdateScrollPosition; otherwise the
            // grid recenters on the selected item.
            if (!IsStationChanged)
                FocusOn(_selectedItem!);
        }

        // If Hover is in crafting grid, then move the tooltip to InventoryGui instance
        [HarmonyPostfix, HarmonyPatch(typeof(UITooltip), nameof(UITooltip.OnHoverStart))]
        static void UITooltip_OnHoverStart()
        {
            // Only tooltips parented directly to the grid are moved.
            GameObject? tooltip = UITooltip.m_tooltip;
            if (tooltip && _craftingGrid && tooltip.transform.parent == _craftingGrid.transform)
                tooltip.transform.SetParent(InventoryGui.instance.transform);
        }

        #endregion

        /// <summary>
        /// Uses InventoryGui's multicraft amount only when no upgrade item is selected and AltPlace
        /// or JoyLStick is held; otherwise the multiplier is 1.
        /// </summary>
        private static int GetCraftMultiplier()
        {
            InventoryGui gui = InventoryGui.instance;
            return gui.m_craftUpgradeItem == null && (ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyLStick")) ? gui.m_multiCraftAmount : 1;
        }

        /// <summary>
        /// Stack times multiplier: a stack of 10 with a multicraft amount of 5 gives 50.
        /// </summary>
        public static int GetCraftAmount(this ItemDrop.ItemData item) => item.m_stack * GetCraftMultiplier();
    }
}
