/*
 * Restyles item slots in inventory grids and the hotkey bar: it tints the equipped marker,
 * recolors durability bars by remaining fraction, draws quality as symbol strings and colors the
 * food icon by food type. Setup subscribes the two update handlers to the grid and hotkey-bar
 * events and rebuilds the symbol table whenever its config string changes. The table is indexed
 * directly by quality, with a numeric fallback past its end. Grid slots get both the icon and the
 * quality treatment, hotkey-bar slots only the icon treatment.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zen.Lib;
using Zen.Lib.Events;
using static Zen.Logging<SyleMex.Plugin>;
using static Zen.Lib.StringExt;

namespace SyleMex.Section;
#nullable disable

[HarmonyPatch]
internal static class ItemIcon
{
    /// <summary>
    /// Color.clear means not captured yet; the first equipped image seen supplies the color that is
    /// restored when no override color is configured.
    /// </summary>
    private static Color _itemEquippedColorOriginal = Color.clear;

    private const float ItemQualitySymbolSizeDots = 14f;
    private const float ItemQualitySymbolSizeEtc = 12f;
    private const float ItemQualityLineSpacing = -35f;
    private const float ItemQualityCharacterSpacing = 8f;

    private const int MaxDots = 4;
    private const char Dot = '*';

    /// <summary>
    /// Last character of the symbol source string; it is shown after the number when quality runs
    /// past the table.
    /// </summary>
    private static char _maxQualitySymbol;
    private static string[] _itemQualitySymbols = CreateQualityStars(out _maxQualitySymbol);

    internal static void Setup()
    {
        Configs.ExtraQualityLevelSym.SettingChanged += OnQualitySymLevelChanged;

        HotkeyBarUI.UpdateElement += UpdateHotkeyBarElement;
        InventoryUI.UpdateGridElement += UpdateGridElement;
    }

    /// <summary>
    /// Slots pick up the new strings on their next update, because UpdateItemQuality compares the
    /// current text.
    /// </summary>
    private static void OnQualitySymLevelChanged(object sender, EventArgs e)
    {
        Message("Refreshing the item quality symbols");
        _itemQualitySymbols = CreateQualityStars(out _maxQualitySymbol);
    }

    /// <returns>String of dots and all configurable item quality symbols.</returns>
    private static string[] CreateQualityStars(out char maxQualitySym)
    {
        // Index equals quality. With extra symbols "AB" the source is "*AB": index 0 is empty, 1–4
        // are "*" to "****", 5–8 are "A" to "A***", 9–12 are "B" to "B***", giving 13 entries and
        // max level 12, with 'B' as the overflow symbol.
        string symbols = Dot + Configs.ExtraQualityLevelSym.Value;
        maxQualitySym = symbols[^1];

        // The leading empty string makes index 0 mean no symbol.
        List<string> result = new() { string.Empty };
        foreach (char symbol in symbols)
        {
            for (int dots = 0; dots < MaxDots; dots++)
            {
                result.Add(symbol + new string(Dot, dots));
            }
        }

        foreach ((string star, int i) in result.WithIndex())
        {
            Info($"{i:D2}: {star}");
        }

        Message($"Max item quality level: {result.Count - 1} (overflow is allowed)");
        return result.ToArray();
    }

    /// <summary>
    /// Shared by grid and hotkey slots. An equipColor of Color.clear restores the captured original
    /// tint. Durability: a full bar whose color is exactly red gets the broken color and other
    /// visible full bars are hidden; 0.8 gives the good color, 0.6 worn, 0.3 at risk and 0 broken.
    /// </summary>
    internal static void UpdateItemIcon(GuiBar durability, Image icon, Image equipped, Color equipColor)
    {
        if (equipped)
        {
            if (_itemEquippedColorOriginal == Color.clear)
            {
                _itemEquippedColorOriginal = equipped.color;
            }

            if (equipColor != Color.clear)
            {
                equipped.color = equipColor;
            }
            else if (_itemEquippedColorOriginal != Color.clear)
            {
                equipped.color = _itemEquippedColorOriginal;
            }
        }

        if (!durability || !Configs.DurabilityColorApply.Value)
        {
            return;
        }

        float percent = durability.GetSmoothValue();
        // The bar image is taken from m_bar when missing, before any of the SetColor calls below.
        if (!durability.m_barImage && durability.m_bar)
        {
            durability.m_barImage = durability.m_bar.GetComponent<Image>();
        }

        if (percent >= 1f)
        {
            if (durability.GetColor() == Color.red)
            {
                durability.SetColor(Configs.DurabilityBroken.Value);
            }
            else if (durability.GetColor() != Color.clear)
            {
                durability.gameObject.SetActive(false);
            }
        }
        else if (percent >= 0.75f)
        {
            durability.SetColor(Configs.DurabilityGood.Value);
        }
        else if (percent >= 0.5f)
        {
            durability.SetColor(Configs.DurabilityWorn.Value);
        }
        else if (percent > 0f)
        {
            durability.SetColor(Configs.DurabilityAtRisk.Value);
        }
        else
        {
            durability.SetColor(Configs.DurabilityBroken.Value);
        }
    }

    /// <summary>
    /// A negative quality hides the text. Past the table's end the text is the number plus the
    /// overflow symbol, e.g. 15 with max symbol 'B' gives "15B".
    /// </summary>
    private static void UpdateItemQuality(TMP_Text uiElement, int quality)
    {
        if (!Configs.ShowQualityAsSymbols.Value)
        {
            return;
        }

        uiElement.enabled = quality >= 0;
        if (!uiElement.enabled)
        {
            return;
        }

        string overflow = $"{quality}{_maxQualitySymbol}";
        string newText = quality < _itemQualitySymbols.Length ? _itemQualitySymbols[quality] : overflow;
        // Layout and color are applied only when the text changes, so a slot with unchanged text
        // skips all of the work below.
        if (uiElement.text == newText)
        {
            return;
        }

        uiElement.text = newText;
        uiElement.textWrappingMode = TextWrappingModes.PreserveWhitespaceNoWrap;
        uiElement.color = Configs.ItemQualitySymbolColor.Value;
        uiElement.lineSpacing = ItemQualityLineSpacing;
        uiElement.characterSpacing = ItemQualityCharacterSpacing;

        // Both layouts anchor to the slot's top-right corner.
        uiElement.rectTransform.pivot = new Vector2(1, 1);
        uiElement.rectTransform.anchorMin = new Vector2(1, 1);
        uiElement.rectTransform.anchorMax = new Vector2(1, 1);

        // Horizontal layout when rotation is off or the quality runs past the table; table strings
        // render right to left, the numeric overflow left to right.
        if (!Configs.Rotate90Degrees.Value || !Configs.ShowQualityAsSymbols.Value || quality >= _itemQualitySymbols.Length)
        {
            uiElement.fontSize = ItemQualitySymbolSizeDots;
            uiElement.isRightToLeftText = quality < _itemQualitySymbols.Length;
            uiElement.rectTransform.localRotation = Quaternion.Euler(0, 0, 0);

            uiElement.rectTransform.anchoredPosition = new Vector2(-4, 2);
            return;
        }

        uiElement.isRightToLeftText = false;
        // Rotated layout: qualities 1–4 are pure dots and use the larger size, higher ones carry
        // an extra symbol and use the smaller one.
        uiElement.fontSize = quality <= MaxDots ? ItemQualitySymbolSizeDots : ItemQualitySymbolSizeEtc;
        uiElement.rectTransform.localRotation = Quaternion.Euler(0, 0, -90);

        // After the -90° turn the text runs downward, so its preferred width sets how far below
        // the corner it sits.
        uiElement.rectTransform.anchoredPosition = new Vector2(1, -uiElement.preferredWidth - 4);
    }

    /// <summary>
    /// Crafting panel grids are left untouched. In the equipment slot grid, and for any quality
    /// below 2, the quality text is hidden, so quality 1 never shows a lone dot.
    /// </summary>
    private static void UpdateItemIconAndQuality(this InventoryElement element, ItemDrop.ItemData item, InventoryGrid grid)
    {
        if (grid is CraftingPanelGrid)
        {
            return;
        }

        bool isInInventory = grid.name != "EquipmentSlotGrid";
        int quality = item.m_quality >= 2 && isInInventory ? item.m_quality : -1;

        UpdateItemIcon(element.m_durability, element.m_icon, element.m_equiped, Configs.ItemActivatedColor.Value);
        UpdateItemQuality(element.m_quality, quality);
    }

    private static void UpdateFoodForkColor(this InventoryElement element, ItemDrop.ItemData itemData)
    {
        if (!element.m_food.enabled)
        {
            return;
        }

        if (Configs.ColoredFoodBySimpleMajority.Value)
        {
            element.m_food.color = GetFoodForkColor(itemData);
        }
    }

    /// <summary>
    /// Colors come from the player grid's own food colors, so InventoryGui.instance must exist;
    /// unrecognized food types get white.
    /// </summary>
    internal static Color GetFoodForkColor(this ItemDrop.ItemData itemData)
    {
        InventoryGrid grid = InventoryGui.instance.m_playerGrid;
        return FoodPanel.GetFoodType(itemData) switch
        {
            FoodPanel.FoodType.Health => grid.m_foodHealthColor,
            FoodPanel.FoodType.Stamina => grid.m_foodStaminaColor,
            FoodPanel.FoodType.Eitr => grid.m_foodEitrColor,
            _ => Color.white
        };
    }

    /// <summary>
    /// Empty slots arrive with a null item and are skipped.
    /// </summary>
    private static void UpdateGridElement(InventoryGrid grid, InventoryElement element, ItemDrop.ItemData itemData)
    {
        if (itemData == null)
        {
            return;
        }

        UpdateItemIconAndQuality(element, itemData, grid);
        UpdateFoodForkColor(element, itemData);
    }

    /// <summary>
    /// Hotkey-bar slots get only the icon and durability styling, with their own activated color;
    /// the equipped marker is read as an Image component.
    /// </summary>
    private static void UpdateHotkeyBarElement(HotkeyBar bar, HotkeyBar.ElementData element, ItemDrop.ItemData item)
    {
        if (!element.m_used || item == null)
        {
            // not in use or don't need update
            return;
        }

        Image equipped = element.m_equiped.GetComponent<Image>();
        UpdateItemIcon(element.m_durability, element.m_icon, equipped, Configs.ItemActivatedHotbarColor.Value);
    }
}
