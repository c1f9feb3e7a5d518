/*
 * Shows crafting entries as an inventory-style grid of slots. It builds one set of slot
 * GameObjects for each inventory size under its own cloned root, and switches between these sets
 * when the size changes instead of rebuilding them. Each UpdateGui call runs gamepad navigation,
 * makes sure the slot set for the current size is active, redraws only the slots whose render
 * state changed, and then stores any newly built set. Items must be added through AddItem, because
 * drawing reads a position index that only AddItem fills. Init must run before UpdateGui or
 * CenterOn, since it creates the inventory, scrollbar, selection handler and ensure-visible helper
 * those paths use.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zen;
using Zen.Lib;

namespace SyleMex.Section
{
    /// <summary>
    /// Swaps m_gridRoot, m_elements, m_width and m_height between cached sets, so base-class code
    /// that reads those fields always sees the set for the current inventory size.
    /// </summary>
    internal class CraftingPanelGrid : InventoryGrid
    {
        // optimization logic to "cache" the build grid elements for each panel.

        // cache state
        private readonly Dictionary<(int, int), CacheData> _cache = new();
        // optimization to track and apply changes.
        private readonly Dictionary<Vector2i, ItemDrop.ItemData> _gridInvPosIndex = new();
        /// <summary>
        /// Starts as (0, 0), so the first UpdateGui with a non-zero size always resizes the scroll
        /// content.
        /// </summary>
        private (int, int) _prevCacheKey;

        // renderkey tracking
        private readonly Stopwatch _stopwatch = new();
        /// <summary>
        /// Last RenderKey drawn per element; an element with no entry is always redrawn when an
        /// item next appears in it.
        /// </summary>
        private readonly Dictionary<Element, RenderKey> RenderStateKeys = new();
        /// <summary>
        /// Template root found in InitGridRoot: emptied, kept inactive and cloned once per grid
        /// size by CreateCache.
        /// </summary>
        private RectTransform _originalGridRoot;
        /// <summary>
        /// Added in Init; CenterOn uses it, so it needs Init to have run.
        /// </summary>
        private ScrollRectEnsureVisible _scrollRectEnsureVisible;

        public CraftingPanelGrid()
        {
        }

        public ScrollRect ScrollRect { get; private set; }
        public event Action<ItemDrop.ItemData> OnSelectedItem;
        public event Action<float> OnScrollChanged;

        /// <summary>
        /// Order matters here: InitGridRoot must set m_gridRoot before it is given to
        /// ScrollRect.content, and the inventory built from width and height becomes the first
        /// cache key read by GetKey.
        /// </summary>
        internal void Init(int width, int height)
        {
            InventoryGui instance = InventoryGui.instance;

            Logging<Plugin>.Info("Add Canvas and GraphicRaycaster optimization for large grids");
            // A nested Canvas lets Unity rebuild this grid's graphics apart from the parent
            // canvas, and the GraphicRaycaster keeps pointer clicks reaching the slots under it.
            this.gameObject.AddComponent<Canvas>();
            this.gameObject.AddComponent<GraphicRaycaster>();

            Logging<Plugin>.Info("Set the default grid root");
            InitGridRoot();

            Logging<Plugin>.Info("Set the element prefab");
            m_elementPrefab = instance.m_playerGrid.m_elementPrefab;

            Logging<Plugin>.Info("Set the element space");
            m_elementSpace = instance.m_playerGrid.m_elementSpace;

            Logging<Plugin>.Info("Setup the position defaults");
            RectTransform thisRect = (RectTransform)transform;
            thisRect.anchoredPosition = Vector2.zero;
            thisRect.anchorMax = Vector2.one;
            thisRect.anchorMin = Vector2.zero;
            // With anchors stretched to the parent, equal offsets on both corners shift the whole
            // rect down 5 units without changing its size.
            thisRect.offsetMax = new Vector2(0f, -5f);
            thisRect.offsetMin = new Vector2(0f, -5f);
            thisRect.sizeDelta = Vector2.zero;
            thisRect.pivot = Vector2.one * 0.5f;

            Logging<Plugin>.Info("Setup the tooltip anchor");
            // The anchor is parented to the crafting panel, not to this object, which is why
            // OnDestroy has to destroy it explicitly.
            m_tooltipAnchor = Instantiate(instance.m_playerGrid.m_tooltipAnchor, instance.m_crafting.transform, false);
            m_tooltipAnchor.name = "TooltipAnchor_SyleMex";
            m_tooltipAnchor.anchoredPosition = new Vector2(-1000f, -70f);

            Logging<Plugin>.Info("Setup the UIGroupHandler");
            m_uiGroup = instance.m_crafting.GetComponent<UIGroupHandler>();
            
            Logging<Plugin>.Info("Setup the inventory for the grid");
            m_inventory = new Inventory("$hud_crafting", null, width, height);

            Logging<Plugin>.Info("Clone the scrollbar");
            // The cloned scrollbar is anchored to the right edge of this grid, 8 units wide
            // (offsets -4 to +4), spanning the full height.
            GameObject newScrollBarGo = Instantiate(instance.ContainerGrid.m_scrollbar.gameObject, transform, false);
            newScrollBarGo.name = "ScrollBar";
            RectTransform newScrollBar = (RectTransform)newScrollBarGo.transform;
            newScrollBar.anchoredPosition = new Vector2(0f, 0f);
            newScrollBar.anchorMax = new Vector2(1f, 1f);
            newScrollBar.anchorMin = new Vector2(1f, 0f);
            newScrollBar.offsetMax = new Vector2(4f, 0f);
            newScrollBar.offsetMin = new Vector2(-4f, 0f);

            Logging<Plugin>.Info("Add event handler for SelectedItem");
            // Forwards every base-class selection, from mouse or gamepad, to OnSelectedItem
            // subscribers.
            m_onSelected += InvokeOnSelectedItem;

            Logging<Plugin>.Info("Fixup the scrollbar");
            m_scrollbar = newScrollBarGo.GetComponent<Scrollbar>();
            m_scrollbar.handleRect = (RectTransform)newScrollBarGo.transform.Find("Sliding Area/Handle");
            // Subscribers receive the scrollbar's normalized value, from 0 to 1.
            m_scrollbar.onValueChanged.AddListener(v => OnScrollChanged?.Invoke(v));

            Logging<Plugin>.Info("Reassign the ScrollRect area to point to this crafting grid");
            // Expects a ScrollRect on this same GameObject; its content starts as the inactive
            // template root until SetRoot points it at a cache root.
            ScrollRect = GetComponent<ScrollRect>();
            ScrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            ScrollRect.content = m_gridRoot;
            ScrollRect.verticalScrollbar = m_scrollbar;
            // The configured sensitivity is scaled by 1000, so a setting of 0.5 gives 500.
            ScrollRect.scrollSensitivity = Configs.CraftPanelScrollSensitivity.Value * 1000f;
            _scrollRectEnsureVisible = ScrollRect.gameObject.AddComponent<ScrollRectEnsureVisible>();
        }

        /// <summary>
        /// Destroys the scrollbar and tooltip anchor cloned in Init, then every cached root
        /// together with its slot objects.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(m_scrollbar.gameObject);
            Destroy(m_tooltipAnchor.gameObject);

            foreach (CacheData item in _cache.Values) Destroy(item.Root.gameObject);
        }

        /// <summary>
        /// Plays the move-item effect at the grid's position only for mouse and keyboard input, not
        /// for gamepad.
        /// </summary>
        private void InvokeOnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, Modifier modifier)
        {
            OnSelectedItem?.Invoke(item);
            if (!ZInput.IsGamepadActive())
                InventoryGui.instance.m_moveItemEffects.Create(transform.position, Quaternion.identity, null, 1f, -1);
        }

        /// <summary>
        /// Empties the "Root" child and hides it so it serves only as a clean template; visible
        /// slots always live in clones.
        /// </summary>
        private void InitGridRoot()
        {
            _originalGridRoot = (RectTransform)transform.Find("Root");
            m_gridRoot = _originalGridRoot;

            foreach (Transform child in _originalGridRoot) Destroy(child.gameObject);
            _originalGridRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// The cache key is the current inventory's width and height, e.g. a 5x12 inventory gives
        /// (5, 12).
        /// </summary>
        private (int, int) GetKey()
        {
            Inventory inv = GetInventory();
            return (inv.m_width, inv.m_height);
        }

        /// <summary>
        /// Checks by reference that the active element list is this cache's own list, so a
        /// same-sized but different list still counts as a mismatch and triggers a switch.
        /// </summary>
        private bool IsSame(CacheData cache)
        {
            return ReferenceEquals(m_elements, cache.Elements) && m_inventory.m_width == cache.Width &&
                m_inventory.m_height == cache.Height;
        }

        /// <summary>
        /// Builds an empty slot set for a new size and makes it active; it is not stored in _cache
        /// here, that happens in UpdateGuiAfter on the same UpdateGui call.
        /// </summary>
        private void CreateCache((int, int) key)
        {
            m_width = key.Item1;
            m_height = key.Item2;
            m_elements = new List<Element>();

            RectTransform newRoot = Instantiate(_originalGridRoot, transform, false);
            newRoot.name = $"RootCache_SyleMex_{m_width}x{m_height}";
            // Sibling index 1 places the new root right after the first child, which fixes its
            // draw order among the grid's children.
            newRoot.SetSiblingIndex(1);
            SetRoot(newRoot);

            Logging<Plugin>.Info($"Created cache root: {newRoot.name}");
        }

        /// <summary>
        /// Creates the slots row by row, so m_elements is in row-major order with index y * m_width
        /// + x.
        /// </summary>
        private void CreateGridElements()
        {
            Logging<Plugin>.Info(
                    $"Size: {m_width}x{m_height}, InventorySize: {m_inventory.m_width}x{m_inventory.m_height}");

            RectTransform thisRect = (RectTransform)transform;
            Vector2 widgetSize = GetWidgetSize();
            // The horizontal start is half the grid's width minus half a slot; e.g. width 600 and
            // slot width 64 give x = 300 - 32 = 268.
            Vector2 offset = new Vector2(thisRect.rect.width / 2f, 0f) - new Vector2(widgetSize.x, 0f) * 0.5f;

            for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
            {
                // Rows grow downward; with a spacing of 70, slot (2, 1) sits at offset + (140,
                // -70).
                Vector2 elementOffset = new Vector2(x * m_elementSpace, y * -m_elementSpace);
                GameObject elementObject = Instantiate(m_elementPrefab, m_gridRoot);
                ((RectTransform)elementObject.transform).anchoredPosition = offset + elementOffset;

                UIInputHandler inputHandler = elementObject.GetComponent<UIInputHandler>();
                inputHandler.m_onRightDown += OnRightClick;
                inputHandler.m_onLeftDown += OnLeftClick;

                Element element = new Element
                {
                    m_pos = new Vector2i(x, y),
                    m_go = elementObject,
                    m_icon = elementObject.transform.Find("icon").GetComponent<Image>(),
                    m_amount = elementObject.transform.Find("amount").GetComponent<TMP_Text>(),
                    m_quality = elementObject.transform.Find("quality").GetComponent<TMP_Text>(),
                    m_equiped = elementObject.transform.Find("equiped").GetComponent<Image>(),
                    m_noteleport = elementObject.transform.Find("noteleport").GetComponent<Image>(),
                    m_food = elementObject.transform.Find("foodicon").GetComponent<Image>(),
                    m_selected = elementObject.transform.Find("selected").gameObject,
                    m_tooltip = elementObject.GetComponent<UITooltip>()
                };

                m_elements.Add(element);
                // New slots start hidden and unused, and UpdateGuiOptimized fills them once an
                // item is indexed at their position.
                element.m_selected.SetActive(false);
                this.DisableElement(element);

                // Removes all gameobjects that offer no value
                // https://stackoverflow.com/a/65774181
                foreach (Transform child in elementObject.transform)
                    switch (child.name)
                    {
                        case "icon":
                        case "amount":
                        case "quality":
                        case "equiped":
                        case "noteleport":
                        case "foodicon":
                        case "selected":
                            break;
                        default:
                            Destroy(child.gameObject);
                            break;
                    }
            }
        }

        /// <summary>
        /// Hides the old root before activating the new one, so only one slot set is ever visible;
        /// without a ScrollRect only the swap is done.
        /// </summary>
        private void SetRoot(RectTransform root)
        {
            m_gridRoot.gameObject.SetActive(false);

            m_gridRoot = root;
            m_gridRoot.gameObject.SetActive(true);

            if (!TryGetComponent(out ScrollRect scrollRect)) return;

            scrollRect.content = m_gridRoot;

            if (!scrollRect.TryGetComponent(out ScrollRectEnsureVisible rectEnsuredVisible)) return;

            // Re-initializes the ensure-visible helper because its scroll content has just
            // changed.
            rectEnsuredVisible.Initialize();
        }

        /// <summary>
        /// Restores a stored slot set and its size, making it the set that base-class code reads.
        /// </summary>
        private void SwitchCache(CacheData cache)
        {
            Logging<Plugin>.Info(
                    $"{name} {cache.Width}x{cache.Height} CacheID: {cache.ID:0000}");

            SetRoot(cache.Root);
            m_elements = cache.Elements;
            m_width = cache.Width;
            m_height = cache.Height;
        }

        // reset the scroll size to match the grid to avoid log flooding from scroll errors.
        // UnityEngine.UI.ScrollRect.SetContentAnchoredPosition
        // UnityEngine.UI.ScrollRect.HandleScrollUpdate
        private void ResetScrollSize()
        {
            // The content height is rows times spacing; e.g. 10 rows with a spacing of 70 give
            // 700.
            m_gridRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_height * m_elementSpace);
        }

        // Identical copy of Inventory grid except that we update faster with only constant values needed.
        // This was a massive performance improved with other code changes.
        private void UpdateGamepad()
        {
            // Skipped unless a gamepad is active and this grid's UI group has focus.
            if (!ZInput.IsGamepadActive() || !m_uiGroup.IsActive)
                return;

            Vector2i selected = m_selected;

            if (ZInput.GetButtonDown("JoyLStickLeft"))
                m_selected.x -= 1;
            if (ZInput.GetButtonDown("JoyLStickRight"))
                m_selected.x += 1;
            if (ZInput.GetButtonDown("JoyLStickUp"))
                m_selected.y -= 1;
            if (ZInput.GetButtonDown("JoyLStickDown"))
                m_selected.y += 1;

            // Each press moves one step and is clamped to the grid; pressing left at x = 0 gives
            // -1, which clamps back to 0, so nothing changes and no event fires.
            m_selected.x = Mathf.Clamp(m_selected.x, 0, m_width - 1);
            m_selected.y = Mathf.Clamp(m_selected.y, 0, m_height - 1);
            if (selected == m_selected) return;

            // A real move raises m_onSelected with Modifier.Select and scrolls the new slot into
            // view.
            m_onSelected(this, GetGamepadSelectedItem(), m_selected, Modifier.Select);
            CenterOn(m_selected);
        }

        /// <summary>
        /// The index key is the item's m_gridPos at the moment it is added; a second item at the
        /// same position replaces the first in the index, while both stay in the inventory list.
        /// </summary>
        public void AddItem(ItemDrop.ItemData item)
        {
            GetInventory().m_inventory.Add(item);
            _gridInvPosIndex[item.m_gridPos] = item;
        }

        public void UpdateGui()
        {
            // The steps run in order: gamepad input, selecting or building the slot set for the
            // current size, redrawing changed slots, then storing a newly built set. A pass longer
            // than 3 ms is logged.
            _stopwatch.Restart();
            UpdateGamepad();
            UpdateGuiBefore();
            UpdateGuiOptimized();
            UpdateGuiAfter();
            _stopwatch.Stop();
            if (_stopwatch.ElapsedMilliseconds > 3)
                Logging<Plugin>.Info($"Time: {_stopwatch.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// Either builds a set for an unseen size, switches to the stored set when the active one
        /// differs, or keeps the current set unchanged.
        /// </summary>
        private void UpdateGuiBefore()
        {
            (int, int) key = GetKey();
            if (!_cache.TryGetValue(key, out CacheData cache))
            {
                CreateCache(key);
                CreateGridElements();
            }
            else if (!IsSame(cache)) SwitchCache(cache);

            // The scroll content is resized only when the size key changes, not on every call.
            if (key != _prevCacheKey) ResetScrollSize();
            _prevCacheKey = key;
        }

        /// <summary>
        /// Records the set made by CreateCache in this call; sizes already stored are left
        /// untouched.
        /// </summary>
        private void UpdateGuiAfter()
        {
            (int, int) key = GetKey();
            if (_cache.ContainsKey(key)) return;
            
            Logging<Plugin>.Info($"Update cache key: {key}");
            _cache[key] = new CacheData(this);
        }

        /// <summary>
        /// Clears the position index and the render keys but keeps every cached slot set, so on the
        /// next UpdateGui every slot without a newly added item is disabled.
        /// </summary>
        public void ResetCache()
        {
            Logging<Plugin>.Info("Reset item grid position lookup index");
            _gridInvPosIndex.Clear();
            Logging<Plugin>.Info("Remove all render keys");
            RenderStateKeys.Clear();
        }

        /// <summary>
        /// Builds a key from the item, its icon, selection, craftability, hover state and craft
        /// amount. It returns false when the key equals the stored one by record equality;
        /// otherwise it stores the new key and returns true.
        /// </summary>
        private bool IsRenderStateChanged(Element element, ItemDrop.ItemData item, out RenderKey renderKey)
        {
            var canCraft = CraftingPanel.CanCraft(item);
            var isSelected = CraftingPanel.IsSelectedItem(item);
            bool isHovered = IsHovering(element);
            var craftAmount = CraftingPanel.GetCraftAmount(item);

            renderKey = new RenderKey(Item: item, Icon: item.GetIcon(), Selected: isSelected, CanCraft: canCraft,
                    Hovered: isHovered, Amount: craftAmount);
            
            if (RenderStateKeys.TryGetValue(element, out RenderKey currentKey) && currentKey == renderKey)
                return false;
            
            RenderStateKeys[element] = renderKey;
            return true;
        }

        // Basically copy the Inventory.UpdateGui with extra logic to determine
        // if we should update the elements based on visual changes.
        //
        // We also rely on having `_gridInvPosIndex` which is faster than
        // directly check the underlying Inventory.
        // 
        // Any time items are added to this inventory grid, we must update that index.
        private void UpdateGuiOptimized()
        {
            // Clamping keeps the selection inside the grid after a switch to a smaller size.
            m_selected.x = Mathf.Clamp(m_selected.x, 0, m_width - 1);
            m_selected.y = Mathf.Clamp(m_selected.y, 0, m_height - 1);

            foreach (Element e in m_elements)
            {
                // The selection highlight is changed only while a gamepad is active.
                if (ZInput.IsGamepadActive())
                {
                    bool shouldBeActive = m_uiGroup.IsActive && e.m_pos == m_selected;
                    e.m_selected.SetActive(shouldBeActive);
                }

                _gridInvPosIndex.TryGetValue(e.m_pos, out ItemDrop.ItemData item);
                if (item == null)
                {
                    // An empty slot drops its render key so any later item forces a redraw; it is
                    // disabled only if it was in use.
                    RenderStateKeys.Remove(e);
                    if (e.m_used) this.DisableElement(e);
                    continue;
                }

                // skip update if nothing has changed with the render key
                if (!IsRenderStateChanged(e, item, out RenderKey renderKey)) continue;

                Logging<Plugin>.Debug(
                        $"Rebuilding grid element for item: {item.GetName()}");

                e.m_used = true;
                e.m_icon.enabled = true;
                e.m_icon.sprite = renderKey.Icon;
                e.m_equiped.enabled = false;
                e.m_noteleport.enabled = !item.m_shared.m_teleportable && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.TeleportAll);

                if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
                {
                    // Shows the food marker only for consumables that give health, stamina or
                    // eitr.
                    if (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f ||
                            item.m_shared.m_foodEitr > 0f)
                    {
                        e.m_food.enabled = true;
                        // Picks the marker colour from the stronger stat: e.g. food 10, stamina 10
                        // and eitr 30 pass this check (10 < 15) and give eitr colour; food 40 with
                        // stamina 10 gives health colour; food 10 with stamina 40 gives stamina
                        // colour; otherwise it is white.
                        if (item.m_shared.m_food < item.m_shared.m_foodEitr / 2f &&
                                item.m_shared.m_foodStamina < item.m_shared.m_foodEitr / 2f)
                        {
                            e.m_food.color = m_foodEitrColor;
                        }
                        else if (item.m_shared.m_foodStamina < item.m_shared.m_food / 2f)
                        {
                            e.m_food.color = m_foodHealthColor;
                        }
                        else if (item.m_shared.m_food < item.m_shared.m_foodStamina / 2f)
                        {
                            e.m_food.color = m_foodStaminaColor;
                        }
                        else
                        {
                            e.m_food.color = Color.white;
                        }
                    }
                    else
                    {
                        e.m_food.enabled = false;
                    }
                }
                else
                {
                    e.m_food.enabled = false;
                }

                // Tooltips are enabled by the hover setting, or always while using a gamepad.
                e.m_tooltip.enabled = Configs.CraftPanelTooltipHover.Value || ZInput.IsGamepadActive();
                // The tooltip is rebuilt only for the focused slot, and only when its render key
                // changed.
                if (this.IsFocusedElement(e)) CreateItemTooltip(item, e.m_tooltip);

                UpdateElement(e, item, renderKey);
            }
        }

        /// <summary>
        /// With a gamepad, hovering means being the selected slot; with a mouse, the pointer is
        /// converted into the slot's local space and tested against its rect.
        /// </summary>
        private bool IsHovering(Element element)
        {
            if (ZInput.IsGamepadActive())
                return element.m_go.transform == GetGamepadSelectedElement();
            
            var rt = (RectTransform)element.m_go.transform;
            return rt.rect.Contains(rt.InverseTransformPoint(ZInput.mousePosition));
        }

        private static readonly Color BlackAndWhite = Hud.s_colorRedBlueZeroAlpha;

        /// <summary>
        /// Slots that are craftable or hovered use full white. Other slots are dimmed: the icon
        /// uses the configured brightness (e.g. 0.4 gives (0.4, 0.4, 0.4, 1)) or BlackAndWhite when
        /// the setting is 0 or below, the amount text uses 0.6 and the food marker 0.7, all with
        /// alpha 1.
        /// </summary>
        private void UpdateElement(Element element, ItemDrop.ItemData item, RenderKey renderKey)
        {
            var canCraft = renderKey.CanCraft;
            var isHoverableOrCraftable = canCraft || renderKey.Hovered;

            // Increase grid contrast
            var defaultLightColor = Color.white;
            Color bwBrightness = Configs.CraftPanelUncraftableBrightness.Value <= 0
                ? BlackAndWhite
                : (Color.white * Configs.CraftPanelUncraftableBrightness.Value).With(alpha: 1f);
            
            Color iconColor = isHoverableOrCraftable ? defaultLightColor : bwBrightness;
            Color foodColor = isHoverableOrCraftable ? defaultLightColor : (defaultLightColor * 0.7f).With(alpha: 1f);
            Color amountColor = isHoverableOrCraftable ? defaultLightColor : (defaultLightColor * 0.6f).With(alpha: 1f);

            // icon
            element.m_equiped.enabled = renderKey.Selected;
            element.m_icon.color = iconColor;
            element.m_amount.color = amountColor;
            // The dim is multiplied onto the food colour chosen just before in UpdateGuiOptimized,
            // so the stat colour keeps its hue.
            element.m_food.color *= foodColor;
            element.m_noteleport.enabled = false;

            // Stackable items show the craft amount, e.g. 3 gives "x3"; other items get empty
            // text, which hides the amount label.
            if (item.m_shared.m_maxStackSize > 1) element.m_amount.SetText("x{0}", (float)renderKey.Amount);
            else element.m_amount.SetText(string.Empty);

            element.m_amount.enabled = element.m_amount.text != string.Empty;
            element.m_quality.enabled = false;

            // Uncraftable icon
            bool modIconActive = !Utility.IsNullOrWhiteSpace(Configs.CraftPanelUncraftableSymbol.Value) &&
                Configs.CraftPanelUncraftableSymbolPosition.Value != UncraftableSymbolPosition.None;
            // The symbol is drawn only when a non-blank symbol is set and the position is not
            // None, so None never reaches the switch below.
            if (!canCraft && modIconActive)
            {
                UIColor symbolColor = Configs.CraftPanelUncraftableSymbolColor.Value;
                var uncraftableSymbol = Configs.CraftPanelUncraftableSymbol.Value;
                // Wraps the symbol in a TextMeshPro colour tag built from the configured colour's
                // string form.
                element.m_quality.text = $"<color={symbolColor}>{uncraftableSymbol}</color>";
                element.m_quality.enabled = true;

                switch (Configs.CraftPanelUncraftableSymbolPosition.Value)
                {
                    // Center stretches the label over the whole slot with a 32 pt centred symbol;
                    // TopLeft anchors it to the slot's left edge with an 18 pt top-aligned symbol.
                    case UncraftableSymbolPosition.Center:
                        element.m_quality.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                        element.m_quality.rectTransform.anchorMin = new Vector2(0f, 0f);
                        element.m_quality.rectTransform.anchorMax = new Vector2(1f, 1f);
                        element.m_quality.rectTransform.offsetMin = new Vector2(0f, 0f);
                        element.m_quality.rectTransform.offsetMax = new Vector2(0f, 0f);
                        element.m_quality.fontSize = 32f;
                        element.m_quality.alignment = TextAlignmentOptions.Center;
                        break;
                    case UncraftableSymbolPosition.TopLeft:
                        element.m_quality.rectTransform.pivot =
                            element.m_quality.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                        element.m_quality.rectTransform.anchorMin = new Vector2(0f, 0f);
                        element.m_quality.rectTransform.anchorMax = new Vector2(0f, 1f);
                        element.m_quality.rectTransform.offsetMin = new Vector2(15f, 0f);
                        element.m_quality.rectTransform.offsetMax = new Vector2(0f, -3f);
                        element.m_quality.fontSize = 18f;
                        element.m_quality.alignment = TextAlignmentOptions.Top;
                        break;
                    // Any position other than Center or TopLeft throws here.
                    default: throw new ArgumentOutOfRangeException();
                }
            }

            // Component ItemIcon does all <color=#ffffff> tag interpreting.
            ItemIcon.UpdateItemIcon(entry: null, element.m_icon, element.m_equiped, Configs.ItemActivatedColor.Value);
        }

        /// <summary>
        /// Returns null for positions outside the current size; otherwise it returns the transform
        /// of the slot at (x, y), looked up using m_width.
        /// </summary>
        private RectTransform GetElementAt(Vector2i pos)
        {
            if (pos.x < 0 || pos.x >= m_width || pos.y < 0 || pos.y >= m_height) return null;

            // This method may be the slow down for item search (when user types)
            return (RectTransform)GetElement(pos.x, pos.y, m_width).m_go.transform;
        }

        /// <summary>
        /// A snapshot of the slot set active when it was built.
        /// </summary>
        private class CacheData
        {
            public readonly int ID;
            public readonly RectTransform Root;
            public readonly List<Element> Elements;
            public readonly int Width;
            public readonly int Height;

            public CacheData(CraftingPanelGrid grid)
            {
                // The ID is taken before the new entry is inserted, so the first stored set gets 0
                // and the second gets 1, which logs as "0001".
                ID = grid._cache.Count;
                Root = grid.m_gridRoot;
                Elements = grid.m_elements;
                Width = grid.m_width;
                Height = grid.m_height;
            }
        }

        // cache renderkey and detect changes.
        // This is a significant performance gain if used correctly
        private readonly record struct RenderKey(
            ItemDrop.ItemData Item,
            Sprite Icon,
            bool Selected,
            bool CanCraft,
            bool Hovered,
            int Amount);

        /// <summary>
        /// Scrolls so the slot at pos is centred; a position outside the grid hands null to the
        /// helper.
        /// </summary>
        public void CenterOn(Vector2i pos)
        {
            _scrollRectEnsureVisible.CenterOnItem(GetElementAt(pos));
        }

        public void CenterOn(ItemDrop.ItemData item)
        {
            // A null item is ignored; otherwise the item's m_gridPos decides which slot is
            // centred.
            if (item != null) CenterOn(item.m_gridPos);
        }
    }
}
