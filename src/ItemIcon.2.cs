/*
 * Restyles item slots in inventory grids and the hotbar: the equipped highlight color, the
 * durability bar color by wear, and quality shown as symbols. A static table of quality strings is
 * built from a dot plus the configured symbols and rebuilt when that setting changes.
 * UpdateItemQuality indexes that table by quality; values past its end show the number followed by
 * the last symbol. The InventoryGrid.UpdateGui postfix updates colors and quality per item, while
 * the HotkeyBar.UpdateIcons postfix updates colors only.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zen;
using Zen.Lib;
using SyleMex.Lib;

namespace SyleMex.Section
{
    [HarmonyPatch]
    internal static class ItemIcon
    {
        private const float ItemQualitySymbolSizeDots = 14f;
        private const float ItemQualitySymbolSizeEtc = 12f;
        private const float ItemQualityLineSpacing = -35f;
        private const float ItemQualityCharacterSpacing = 8f;

        /// <summary>
        /// Clear means not yet captured: the first equipped color seen, from grid or hotbar, is
        /// kept here and restores the highlight whenever the configured color is clear.
        /// </summary>
        private static Color _itemEquippedColorOriginal = Color.clear;

        private const int MaxDots = 4;
        private const char Dot = '*';

        private static char _maxQualitySymbol;
        private static string[] _itemQualitySymbols;

        #region Item Cosmetics

        /// <summary>
        /// The table is built on first use of the class and rebuilt whenever ExtraQualityLevelSym
        /// changes, refreshing _maxQualitySymbol with it.
        /// </summary>
        static ItemIcon()
        {
            _itemQualitySymbols = CreateQualityStars(out _maxQualitySymbol);
            Configs.ExtraQualityLevelSym.SettingChanged += OnQualitySymLevelChanged;
        }

        private static void OnQualitySymLevelChanged(object sender, EventArgs e)
        {
            Logging<Plugin>.Message("Refreshing the item quality symbols");
            _itemQualitySymbols = CreateQualityStars(out _maxQualitySymbol);
        }

        /// <summary>
        /// Calculate and save string values of the stars
        /// to reduce amount of garbage for each render frame on screen, and ease maintenance.
        /// x-axis = number of asterisk, y-axis = symbol set. 0th has always nothing.
        /// </summary>
        [RequireNoForeignCallers]
        private static string[] CreateQualityStars(out char maxQualitySym)
        {
            string symbolList = $"{Dot}{Configs.ExtraQualityLevelSym.Value}";
            // The last symbol is what overflow text appends after the quality number.
            maxQualitySym = symbolList[^1];

            List<string> starList = new() {string.Empty};

            // Index 0 is empty, then each symbol gets MaxDots entries: the symbol followed by 0 to
            // 3 dots. With one configured character X, the table is "", "*", "**", "***", "****",
            // "X", "X*", "X**", "X***", covering qualities up to 8.
            foreach (char symbol in symbolList)
            for (int i = 0; i < MaxDots; i++)
                starList.Add(symbol + new string(Dot, i));

            foreach ((string item, int index) in starList.WithIndex())
                Logging<Plugin>.Info($"{index:D2}: {item}");

            Logging<Plugin>.Message($"Max item quality level: {starList.Count - 1} (overflow is allowed)");

            return starList.ToArray();
        }

        #endregion

        /// <summary>Update icon symbols (e.g., quality) and theme (counter, durability, equip).</summary>
        [RequireNoForeignCallers]
        internal static void UpdateItemIcon(GuiBar durability, Image icon, Image equipped, Color equipColor)
        {
            if (equipped)
            {
                // Special color for equipped item, if defined (even "none" (white)).
                if (_itemEquippedColorOriginal == Color.clear) _itemEquippedColorOriginal = equipped.color;
                if (equipColor != Color.clear)
                    equipped.color = equipColor;
                else if (_itemEquippedColorOriginal != Color.clear)
                    equipped.color = _itemEquippedColorOriginal;
            }

            // Durability color cosmetic patch.
            if (durability && Configs.DurabilityColorApply.Value)
            {
                float value = durability.GetSmoothValue();

                // The bar's Image is looked up from m_bar when not assigned.
                if (!durability.m_barImage && durability.m_bar) durability.m_barImage = durability.m_bar.GetComponent<Image>();

                // Remove condition bar if completely fixed.
                if (value >= 1.0f)
                {
                    // A full bar that is red gets the broken color; any other visible color hides
                    // the bar, so repaired items show no bar.
                    if (durability.GetColor() == Color.red)
                        durability.SetColor(Configs.DurabilityBroken.Value);
                    else if (durability.GetColor() != Color.clear)
                        durability.gameObject.SetActive(false);
                }
                else
                {
                    // Thresholds on the smoothed fraction, e.g. 0.8 is good, 0.6 worn, 0.3 at
                    // risk, and 0 or below broken.
                    if (value >= 0.75f)
                        durability.SetColor(Configs.DurabilityGood.Value);
                    else if (value >= 0.5f)
                        durability.SetColor(Configs.DurabilityWorn.Value);
                    else if (value > 0f)
                        durability.SetColor(Configs.DurabilityAtRisk.Value);
                    else if (value <= 0f)
                        durability.SetColor(Configs.DurabilityBroken.Value);
                }
            }
        }

        [RequireNoForeignCallers]
        private static void UpdateItemQuality(TMP_Text uiElement, int quality)
        {
            if (!Configs.ShowQualityAsSymbols.Value) return;

            uiElement.enabled = quality >= 0;
            if (!uiElement.enabled) return;

            string overflow = $"{quality}{_maxQualitySymbol}";
            // With the nine-entry table above, quality 3 gives "***" and quality 12 gives "12X".
            string newText = quality < _itemQualitySymbols.Length ? _itemQualitySymbols[quality] : overflow;

            // Because of this early return, color, spacing and placement are reapplied only when
            // the text changes.
            if (uiElement.text == newText) return; // Already updated.

            uiElement.text = newText;
            uiElement.textWrappingMode = TextWrappingModes.PreserveWhitespaceNoWrap;

            uiElement.color = Configs.ItemQualitySymbolColor.Value;

            uiElement.lineSpacing = ItemQualityLineSpacing;
            uiElement.characterSpacing = ItemQualityCharacterSpacing;

            uiElement.rectTransform.pivot = new Vector2(1f, 1f);
            uiElement.rectTransform.anchorMin = new Vector2(1f, 1f);
            uiElement.rectTransform.anchorMax = new Vector2(1f, 1f);

            // cancel textmeshpro rotation 90deg, and not geometry rotation.
            if (!(Configs.Rotate90Degrees.Value && Configs.ShowQualityAsSymbols.Value && quality < _itemQualitySymbols.Length))
            {
                // Not showing it rotated, or quality should be "overflowed".
                uiElement.fontSize = ItemQualitySymbolSizeDots;

                // Table strings are laid out right to left, reversing their character order;
                // overflow text keeps normal order so the number reads correctly.
                uiElement.isRightToLeftText = quality < _itemQualitySymbols.Length;

                uiElement.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);

                // This does the offset for textmesh default [0,0] positioning.
                uiElement.rectTransform.anchoredPosition = new Vector2(-4f, 2f);
            }
            else
            {
                uiElement.isRightToLeftText = false;
                // The rotated branch is taken only for table strings with Rotate90Degrees on;
                // qualities up to MaxDots get the larger font, and the element is shifted down by
                // its preferred width plus 4.
                uiElement.fontSize = quality <= MaxDots ? ItemQualitySymbolSizeDots : ItemQualitySymbolSizeEtc;
                uiElement.rectTransform.localRotation = Quaternion.Euler(0, 0, -90);
                uiElement.rectTransform.anchoredPosition = new Vector2(1f, -uiElement.preferredWidth - 4f);
            }
        }

        #region Patches

        [HarmonyPostfix]
        [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
        private static void InventoryGrid_UpdateGui(InventoryGrid __instance)
        {
            // Crafting panel grids are left untouched.
            if (__instance is CraftingPanelGrid) return;

            Inventory inv = __instance.GetInventory();
            int width = inv.GetWidth();

            foreach (ItemDrop.ItemData item in inv.GetAllItems())
            {
                // Row-major slot index: with width 8, grid position (3, 2) maps to 2*8+3 = 19;
                // indexes outside m_elements are skipped.
                int index = item.m_gridPos.y * width + item.m_gridPos.x;

                if (index < 0 || __instance.m_elements.Count <= index) continue;

                InventoryGrid.Element uiElement = __instance.m_elements[index];

                // Qualities 0 and 1, and every item in the grid named EquipmentSlotGrid, map to
                // -1, which hides the quality text.
                int quality = item.m_quality < 2 || __instance.name == "EquipmentSlotGrid" ? -1 : item.m_quality;

                UpdateItemIcon(uiElement.m_durability, uiElement.m_icon, uiElement.m_equiped, Configs.ItemActivatedColor.Value);
                UpdateItemQuality(uiElement.m_quality, quality);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(HotkeyBar), nameof(HotkeyBar.UpdateIcons))]
        [HarmonyPriority(Priority.Last)]
        private static void HotkeyBar_UpdateIcons_DurabilityAndScale(HotkeyBar __instance, Player player)
        {
            // Priority.Last runs this after other postfixes on UpdateIcons; it updates colors
            // only, not quality text.
            if (!player || player.IsDead()) return;

            foreach (HotkeyBar.ElementData hotkey in __instance.m_elements)
            {
                var imgEquipped = hotkey.m_equiped.GetComponent<Image>();
                UpdateItemIcon(hotkey.m_durability, hotkey.m_icon, imgEquipped, Configs.ItemActivatedHotbarColor.Value);
            }
        }

        #endregion
    }
}
