/*
 * Adds a text filter to the inventory crafting panel by cloning the game's text-input field under
 * the crafting panel when the game starts. Each edit stores a lowercased, trimmed copy in
 * _searchText and asks CraftingPanel to rebuild its recipe list, whose entries can be tested with
 * ApplySearchFilter. Harmony patches show or hide the field on every inventory update and move
 * keyboard focus into and out of it. While the field is focused, Chat.HasFocus reports true, so
 * other game code treats keyboard input as taken. Init must succeed before the other members run,
 * because they read _search.
 */
using BepInEx.Configuration;
using GUIFramework;
using HarmonyLib;
using JetBrains.Annotations;
using System.Linq;
using TMPro;
using UnityEngine;
using Zen.Lib;
using static Zen.Logging<SyleMex.Plugin>;
using static BepInEx.Utility;
// ReSharper disable InconsistentNaming

namespace SyleMex.Section;

[HarmonyPatch]
internal static class CraftingPanelSearch
{
  private const    float FieldWidth  = 150.0f;
  private const    float FieldHeight = 28.0f;
  private static readonly Vector2 SearchPositionDefault = new(200.0f, -82.0f);
  private static           GuiInputField _search   = null!;
  private static           string        _searchText = string.Empty;

  private static bool IsConfigValid => Configs.CraftPanelEnabled.Value;

  [HarmonyPrefix]
  [HarmonyPatch(typeof(Game), "Start")]
  internal static void Game_Start()
  {
    if (!IsConfigValid) return;

    Init();
  }

  private static void Init()
  {
    // Unity's bool conversion is false for a destroyed object, so Init can run again after
    // Shutdown has destroyed the field.
    if (_search)
    {
      Warning("Already initialized");
      return;
    }

    var panel = InventoryGui.instance.m_crafting;

    // Cloning the existing input field copies its look and behaviour; the clone is parented to the
    // crafting panel, so it shows and hides with it.
    var go = Object.Instantiate(TextInput.instance.m_inputField.gameObject, panel);
    go.name    = "SyleMex_Search";
    _search    = go.GetComponent<GuiInputField>();
    _search.VirtualKeyboardTitle = "$menu_filter";

    _search.transform.Find("Text Area/Placeholder").GetComponent<TMP_Text>().text = "$menu_filter".Localize();
    // Escape leaves the typed filter in place instead of restoring the earlier text.
    _search.restoreOriginalTextOnEscape = false;

    var rect = go.GetComponent<RectTransform>();
    // Anchored at the top centre of the panel with a centred pivot; Show later adds the configured
    // offset to SearchPositionDefault.
    rect.anchorMin        = new(0.5f, 1.0f);
    rect.anchorMax        = new(0.5f, 1.0f);
    rect.sizeDelta        = new(FieldWidth, FieldHeight);
    rect.anchoredPosition = SearchPositionDefault;
    rect.pivot            = Vector2.one * 0.5f;

    _search.onValueChanged.AddListener(_ =>
    {
      UpdateSearchFilter();
      UpdateCraftingPanel();
    });

    // Runs after the listener is attached, so the field and _searchText both start empty.
    ResetSearchFilter();

    Info("Initialized");
  }

  internal static void Shutdown()
  {
    if (_search)
      Object.Destroy(_search.gameObject);
  }

  private static void Show(bool show)
  {
    // Hidden when the craft tab is not shown, when the search option is off, or when a gamepad is
    // active.
    _search.gameObject.SetActive(show && Configs.CraftPanelSearch.Value && !ZInput.IsGamepadActive());

    // Recomputed on every call, so a changed position setting takes effect while the inventory is
    // open.
    var pos = SearchPositionDefault + Configs.CraftPanelSearchPosition.Value;
    _search.transform.AsRect().anchoredPosition = pos;
  }

  private static void UpdateSearchFilter()
  {
    Info($"Update search filter: '{_search.text}'");
    // IsMatch relies on this copy already being lowercased and trimmed, so only the recipe text is
    // lowercased there.
    _searchText = _search.text.ToLower().Trim();
  }

  private static void ResetSearchFilter()
  {
    Info("Resetting search filter");
    _search.text = string.Empty;
    UpdateSearchFilter();
  }

  internal static bool ApplySearchFilter(InventoryGui.RecipeDataPair recipeDataPair)
  {
    // An empty or blank filter accepts every recipe.
    if (_searchText.IsNullOrWhiteSpace()) return true;

    var recipe = recipeDataPair.Recipe;

    // Item Name
    {
      var item  = recipe.m_item;
      var name  = item.GetName();
      if (IsMatch(name))
        return true;
    }

    // Armor Set Status Effect
    if (Configs.CraftPanelSearchArmorSets.Value)
    {
      var item   = recipe.m_item;
      // A missing set effect becomes an empty string, which never matches a non-empty filter.
      var setFx  = item.m_itemData.m_shared.m_setStatusEffect?.m_name ?? string.Empty;
      if (IsMatch(setFx))
        return true;
    }

    // Resources
    if (Configs.CraftPanelSearchResources.Value &&
        recipe.m_resources.Any(req =>
          req.m_amount > 0 &&
          IsMatch(req.m_resItem.GetName())))
      return true;

    return false;
  }

  /// <summary>
  /// Matches from word starts: "iron" and "iron sw" find "Iron sword" but "sword" does not find "Broadsword".
  /// </summary>
  internal static bool IsMatch(string text) =>
    $" {text.Localize().ToLower()}".Contains($" {_searchText}");

  private static void UpdateCraftingPanel()
  {
    if (!IsConfigValid) return;

    CraftingPanel.ApplySoundFx();
    CraftingPanel.ResetScrollCache();
    CraftingPanel.UpdateRecipeList();
    CraftingPanel.SelectItem(null);
  }


  [HarmonyPrefix]
  [HarmonyPatch(typeof(InventoryGui), "Update")]
  private static void InventoryGui_Update(InventoryGui __instance)
  {
    // While the inventory is hidden, the field keeps whatever visibility it had last.
    if (!IsConfigValid || !_search) return;

    if (!InventoryGui.IsVisible()) return;

    Show(__instance.InCraftTab());
  }


  [HarmonyPostfix]
  [HarmonyPatch(typeof(Chat), "HasFocus")]
  private static void Chat_HasFocus(ref bool __result)
  {
    if (!IsConfigValid) return;

    if (!_search) return;

    // Overwrites the original result only to add focus; it never clears a true result.
    if (_search.isFocused)
      __result = true;
  }


  [HarmonyPostfix]
  [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
  private static void InventoryGui_UpdateRecipe()
  {
    if (!IsConfigValid || !_search) return;

    if (_search.isFocused)
    {
      // Any of these buttons ends editing while the field is focused; otherwise the Chat button
      // focuses the field, but only when no console, text input, map text or menu is open.
      if (ZInput.GetButtonDown("Chat") || ZInput.GetButtonDown("Block") || ZInput.GetButtonDown("Console") || ZInput.GetButtonDown("Escape") || ZInput.GetButtonDown("Inventory"))
        _search.DeactivateInputField();
    }
    else if (Player.m_localPlayer)
      if (!Console.IsVisible() && !TextInput.IsVisible() && !Minimap.InTextInput() && !Menu.IsVisible() && ZInput.GetButtonDown("Chat"))
        _search.ActivateInputField();
  }
}
