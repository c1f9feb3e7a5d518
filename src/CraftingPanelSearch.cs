/*
 * Adds a text filter field to the crafting panel by cloning the chat input field when the game
 * starts, then shows or hides it on each inventory update depending on the crafting tab, the
 * configuration and gamepad use. Each edit stores the text lowercased and trimmed in a shared
 * filter string, then asks CraftingPanel to reset its scroll cache, rebuild the recipe list and
 * clear the selection. ApplySearchFilter tests a recipe against that string by item name and, when
 * enabled, armor set name or resource names. Other Harmony patches make Chat.HasFocus report true
 * while the field is focused, move focus in and out with action buttons, and clear the filter when
 * the inventory opens at a changed station.
 */
using System.Linq;
using BepInEx;
using GUIFramework;
using Zen;
using Zen.Lib;
using HarmonyLib;
using TMPro;
using UnityEngine;

// ReSharper disable StringLiteralTypo
// ReSharper disable IdentifierTypo
namespace SyleMex.Section
{
  [HarmonyPatch]
  internal static class CraftingPanelSearch
  {
    /// <summary>
    /// Offset from the top-center anchor set in Init; Show adds the configured position to it on
    /// every update.
    /// </summary>
    private static readonly Vector2 SearchPositionDefault = new (200, -82);

    private const float FieldWidth = 150;
    private const float FieldHeight = 28;

    /// <summary>
    /// Null until Init runs; the Unity truth checks on it also treat a destroyed field as absent.
    /// </summary>
    private static GuiInputField? _search;
    /// <summary>
    /// Always stored lowercased and trimmed by UpdateSearchFilter, so MatchesSearch only lowercases
    /// the recipe side.
    /// </summary>
    private static string _searchText = string.Empty;

    internal static bool MatchesSearch(string text)
    {
      // The lowercased filter must start at a word of the localized text, so "Bronze mace"
      // matches "mac" and "bronze ma" but not "ace".
      return $" {text.Localize().ToLower()}".Contains($" {_searchText}");
    }

    private static bool IsConfigValid
    {
      // ReSharper disable once SimplifyConditionalTernaryExpression
      get => Configs.CraftPanelEnabled.Value && Configs.CraftPanelSearch.Value ? true : false;
    }

    [HarmonyPrefix, HarmonyPatch(typeof(Game), nameof(Game.Start))]
    internal static void Game_Start()
    {
      if (IsConfigValid)
        Init();
    }

    private static void Init()
    {
      // Guards against a second clone if Game.Start runs again while the field still exists.
      if (_search)
      {
        Logging<Plugin>.Warning("Already initialized");
        return;
      }

      // Clone search field from chat for craft panel
      var panelRect = InventoryGui.instance.m_crafting!;
      var go = Object.Instantiate(TextInput.instance.m_inputField!.gameObject, panelRect);

      // Set name for debugging purpose
      go.name = "SyleMex_Search";

      // Setup
      _search = go.GetComponent<GuiInputField>();
      _search.VirtualKeyboardTitle = "$menu_filter";
      var placeholder = _search.transform.Find("Text Area/Placeholder").GetComponent<TMP_Text>();
      placeholder.text = "$menu_filter".Localize();
      // Escape keeps the typed filter instead of reverting to the text from before editing.
      _search.restoreOriginalTextOnEscape = false;
      // The filter must be updated before the list is rebuilt, because ApplySearchFilter reads
      // _searchText.
      _search.onValueChanged.AddListener(_ =>
      {
        UpdateSearchFilter();
        UpdateCraftingPanel();
      });

      // Trim and shrink
      var rectTransform = go.GetComponent<RectTransform>();
      // With both anchors at the top-center, the default offset places the field 200 units right
      // of the panel's center and 82 below its top edge.
      rectTransform.anchorMin = new Vector2(0.5f, 1f);
      rectTransform.anchorMax = new Vector2(0.5f, 1f);
      rectTransform.sizeDelta = new Vector2(FieldWidth, FieldHeight);
      rectTransform.anchoredPosition = SearchPositionDefault;
      rectTransform.pivot = Vector2.one * 0.5f;

      // Reset search filter
      ResetSearchFilter();

      Logging<Plugin>.Info("Initialized");
    }

    internal static void Shutdown()
    {
      if (_search)
        Object.Destroy(_search.gameObject);
    }

    private static void Show(bool show)
    {
      // Hidden while a gamepad is active, even in the crafting tab.
      _search!.gameObject.SetActive(show && IsConfigValid && !ZInput.IsGamepadActive());
      _search.transform.GetComponent<RectTransform>().anchoredPosition = SearchPositionDefault + Configs.CraftPanelSearchPosition.Value;
    }

    private static void UpdateSearchFilter()
    {
      Logging<Plugin>.Info($"Update search filter: '{_search!.text}'");
      _searchText = _search.text.ToLower().Trim();
    }

    private static void ResetSearchFilter()
    {
      Logging<Plugin>.Info("Resetting search filter");
      _search!.text = string.Empty;
      UpdateSearchFilter();
    }

    internal static bool ApplySearchFilter(InventoryGui.RecipeDataPair recipeDataPair)
    {
      // An empty or whitespace filter lets every recipe through.
      if (_searchText.IsNullOrWhiteSpace()) return true;

      var recipe = recipeDataPair.Recipe;

      bool IsItemFiltered() => MatchesSearch(recipe.m_item.GetName());
      bool IsArmorSetFiltered() => Configs.CraftPanelSearchArmorSets.Value && MatchesSearch(recipe.m_item.m_itemData.m_shared.m_setStatusEffect?.m_name ?? string.Empty);
      // Requirements with an amount of zero are skipped, so they never make a recipe match.
      bool IsResourceFiltered() => Configs.CraftPanelSearchResources.Value && recipe.m_resources.Any(req => req.m_amount > 0 && MatchesSearch(req.m_resItem.GetName()));

      return IsItemFiltered() || IsArmorSetFiltered() || IsResourceFiltered();
    }

    private static void UpdateCraftingPanel()
    {
      CraftingPanel.ResetScrollCache();
      CraftingPanel.UpdateRecipeList();
      CraftingPanel.SelectItem(null);
    }

    [HarmonyPrefix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
    private static void InventoryGui_Update(InventoryGui __instance)
    {
      if (!IsConfigValid || !_search) return;
      if (!InventoryGui.IsVisible()) return;

      // Display search only in crafting station menu
      Show(__instance.InCraftTab());
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Chat), nameof(Chat.HasFocus))]
    private static void Chat_HasFocus(ref bool __result)
    {
      if (!IsConfigValid) return;
      if (!_search) return;
      // Reporting true while the search is focused makes Chat.HasFocus answer as though chat had
      // focus.
      if (_search?.isFocused ?? false) __result = true;
    }

    [HarmonyPostfix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe))]
    private static void InventoryGui_UpdateRecipe()
    {
      if (!IsConfigValid || !_search) return;

      // Disable input focus when "Chat", "Block", "Console" "Escape" or "Inventory" action button is pressed
      if (_search?.isFocused ?? false)
      {
        // Any of these buttons releases focus, so the field stops taking input.
        if (ZInput.GetButtonDown("Chat") || ZInput.GetButtonDown("Block") || ZInput.GetButtonDown("Console") || ZInput.GetButtonDown("Escape") ||
            ZInput.GetButtonDown("Inventory"))
          _search.DeactivateInputField();
      }
        // or focus search when the "Chat" action button is pressed and no other text input is open
      else if (Player.m_localPlayer && !Console.IsVisible() && !TextInput.IsVisible() && !Minimap.InTextInput() && !Menu.IsVisible() && ZInput.GetButtonDown("Chat"))
        _search!.ActivateInputField();
    }

    [HarmonyPostfix, HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    private static void InventoryGui_Show()
    {
      if (!IsConfigValid || !_search) return;
      // Reopening the inventory at the same station keeps the filter; only a changed station
      // clears it.
      if (CraftingPanel.IsStationChanged)
      {
        ResetSearchFilter();
      }
    }
  }
}
