/*
 * Draws a scrollable crafting grid on top of the game's InventoryGrid, building one set of slot
 * elements per grid size and reusing it. Each UpdateGui call first sets the selection from the
 * given item and applies gamepad stick moves. UpdateGuiBefore then picks or creates the root for
 * the inventory's current width and height, UpdateGuiOptimized redraws only slots whose RenderKey
 * changed, and UpdateGuiAfter records a newly built root in _cache. AddItem puts items in the
 * inventory and in the position index the renderer reads, and ResetCache clears that index and the
 * render keys. Init must run first to set up the inventory, the template root, the scrollbar and
 * the ScrollRect.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using Zen;
using Zen.Lib;
using static ItemDrop;


namespace SyleMex.Section;

internal class CraftingPanelGrid : InventoryGrid
{
    /// <summary>
    /// Icon tint for uncraftable slots when CraftPanelUncraftableBrightness is zero or below, taken
    /// from the HUD's shared color.
    /// </summary>
    private static readonly Color BlackAndWhite = Hud.s_colorRedBlueZeroAlpha;
    /// <summary>
    /// Holds one entry per grid size seen, with its root, element list and size, so that size can
    /// be shown again without rebuilding its slots. Only UpdateGuiAfter adds entries.
    /// </summary>
    private readonly Dictionary<CacheKey, CacheData> _cache = [];
    /// <summary>
    /// Maps a grid position to the item AddItem placed there, and UpdateGuiOptimized reads it to
    /// find each slot's item. A second item at the same position replaces the first in this index.
    /// </summary>
    private readonly Dictionary<Vector2i, ItemData> _gridInvPosIndex = [];
    /// <summary>
    /// Last RenderKey drawn for each slot element. A slot is redrawn only when its new key differs
    /// or no key is stored.
    /// </summary>
    private readonly Dictionary<InventoryElement, RenderKey> _renderStateKeys = [];
    /// <summary>
    /// Size key of the previous UpdateGui call. It starts as (0, 0), so the first call with a
    /// non-empty size resets the scroll height.
    /// </summary>
    private CacheKey _prevCacheKey;
    /// <summary>
    /// The prefab's "Root" child, emptied and hidden, and used only as the template that every
    /// cache root is cloned from.
    /// </summary>
    private RectTransform _originalGridRoot;
    /// <summary>
    /// True only when the option is on and its color is not fully transparent. It is checked both
    /// when slots are built and when they are drawn.
    /// </summary>
    private static bool IsUntouchedItemIndicatorEnabled => Configs.CraftPanelUntouchedItemIndicator.Value && Configs.CraftPanelUntouchedItemIndicatorColor.Value.a > 0f;

    public ScrollRect ScrollRect => m_ensureVisible.mScrollRect;

    public event Action<ItemData> OnSelectedItem;
    public event Action<float> OnScrollChanged;


    /// <summary>
    /// Order matters here: InitGridRoot sets m_gridRoot before the ScrollRect content points at it,
    /// and the scrollbar is found before it is given to the ScrollRect.
    /// </summary>
    internal void Init(int width, int height)
    {
        InventoryGui gui = InventoryGui.instance;
        Logging<Plugin>.Info("Add Canvas and GraphicRaycaster optimization for large grids");
        // A nested Canvas keeps rebuilds of these slots to this canvas, and the GraphicRaycaster
        // lets its graphics receive pointer events.
        gameObject.AddComponent<Canvas>();
        gameObject.AddComponent<GraphicRaycaster>();

        Logging<Plugin>.Info("Set the default grid root");
        InitGridRoot();

        Logging<Plugin>.Info("Set the element prefab");
        m_elementPrefab = gui.m_playerGrid.m_elementPrefab;

        Logging<Plugin>.Info("Set the element space");
        m_elementSpace = gui.m_playerGrid.m_elementSpace;

        Logging<Plugin>.Info("Setup the position defaults");
        // Stretches to fill the parent, with both offsets moving the rect 5 units down.
        RectTransform rt = (RectTransform)transform;
        rt.anchoredPosition = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.anchorMin = Vector2.zero;
        rt.offsetMax = new Vector2(0f, -5f);
        rt.offsetMin = new Vector2(0f, -5f);
        rt.sizeDelta = Vector2.zero;
        rt.pivot = Vector2.one * 0.5f;

        Logging<Plugin>.Info("Setup the tooltip anchor");
        // The anchor is parented to the crafting panel rather than to this grid, so OnDestroy
        // destroys it separately.
        m_tooltipAnchor = Instantiate(gui.m_playerGrid.m_tooltipAnchor, gui.m_crafting, false);
        m_tooltipAnchor.name = "SyleMex_CraftingPanelGrid_TooltipAnchor";
        m_tooltipAnchor.anchoredPosition = new Vector2(-1000f, -70f);

        Logging<Plugin>.Info("Setup the UIGroupHandler");
        m_uiGroup = gui.m_crafting.GetComponent<UIGroupHandler>();

        Logging<Plugin>.Info("Setup the inventory for the grid");
        // The width and height of this inventory decide which cache root UpdateGuiBefore picks.
        m_inventory = new Inventory("$hud_crafting", null, width, height);

        Logging<Plugin>.Info("Clone the scrollbar");
        GameObject scrollBarClone = Instantiate(gui.ContainerGrid.m_scrollbar.gameObject, transform, false);
        scrollBarClone.name = "ScrollBar";
        RectTransform scrollBarCloneRT = (RectTransform)scrollBarClone.transform;
        // The anchors pin the bar to the right edge over the full height, and offsets of -4 and 4
        // make it 8 units wide, centered on that edge.
        scrollBarCloneRT.anchoredPosition = new Vector2(0f, 0f);
        scrollBarCloneRT.anchorMax = new Vector2(1f, 1f);
        scrollBarCloneRT.anchorMin = new Vector2(1f, 0f);
        scrollBarCloneRT.offsetMax = new Vector2(4f, 0f);
        scrollBarCloneRT.offsetMin = new Vector2(-4f, 0f);

        Logging<Plugin>.Info("Add event handler for SelectedItem");
        // Every selection, whether from clicks or from UpdateGamepad, goes through m_onSelected
        // into InvokeOnSelectedItem.
        this.m_onSelected += this.InvokeOnSelectedItem;

        Logging<Plugin>.Info("Fixup the scrollbar");
        m_scrollbar = scrollBarClone.GetComponent<Scrollbar>();
        m_scrollbar.handleRect = (RectTransform)scrollBarClone.transform.Find("Sliding Area/Handle");
        m_scrollbar.onValueChanged.AddListener(v => this.OnScrollChanged?.Invoke(v));

        Logging<Plugin>.Info("Reassign the ScrollRect area to point to this crafting grid");
        ScrollRect scrollRect = GetComponent<ScrollRect>();
        scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
        scrollRect.content = m_gridRoot;
        scrollRect.verticalScrollbar = m_scrollbar;
        // The setting is scaled by 1000, so a value of 0.05 gives a sensitivity of 50.
        scrollRect.scrollSensitivity = Configs.CraftPanelScrollSensitivity.Value * 1000f;

        m_ensureVisible = GetComponent<ScrollRectEnsureVisible>();
        m_ensureVisible.Initialize();
    }

    /// <summary>
    /// Destroys the cloned scrollbar, the tooltip anchor and each root held in _cache.
    /// </summary>
    private void OnDestroy()
    {
        Destroy(m_scrollbar.gameObject);
        Destroy(m_tooltipAnchor.gameObject);

        foreach (CacheData cache in _cache.Values)
        {
            Destroy(cache.Root.gameObject);
        }
    }

    private void InvokeOnSelectedItem(InventoryGrid grid, ItemData item, Vector2i pos,Modifier modifier)
    {
        // Moving the tooltip anchor to the last sibling draws it above the other children of the
        // crafting panel.
        m_tooltipAnchor.SetAsLastSibling();
        this.OnSelectedItem?.Invoke(item);

        // This is disabled for controller support. Isn't needed.
        if (!ZInput.IsGamepadActive())
        {
            InventoryGui.instance.m_moveItemEffects.Create(transform.position, Quaternion.identity);
        }
    }

    /// <summary>
    /// The template root is emptied and hidden. SetRoot later hides whichever root is current, so
    /// only the active cache root is shown.
    /// </summary>
    private void InitGridRoot()
    {
        _originalGridRoot = (RectTransform)transform.Find("Root");
        m_gridRoot = _originalGridRoot;
        
        // Destroy the templated grid items to make room for our own dynamic ones
        foreach (Transform child in _originalGridRoot)
        {
            Destroy(child.gameObject);
        }
        
        _originalGridRoot.gameObject.SetActive(false);
    }

    private CacheKey GetKey()
    {
        Inventory inv = GetInventory();
        return new CacheKey(inv.m_width, inv.m_height);
    }

    /// <summary>
    /// A cache counts as current only if its element list is the very same list object, not just a
    /// list with equal content, and its size matches the inventory.
    /// </summary>
    private bool IsSame(CacheData cache)
    {
        return ReferenceEquals(m_elements, cache.Elements)
               && m_inventory.m_width == cache.Width
               && m_inventory.m_height == cache.Height;
    }

    /// <summary>
    /// Creates a new root and a new element list for the size. m_elements must be a new list so
    /// that the CacheData made from it later owns it alone.
    /// </summary>
    private void CreateCache(CacheKey key)
    {
        m_width = key.Width;
        m_height = key.Height;
        m_elements = [];

        RectTransform root = Instantiate(_originalGridRoot, transform, false);
        root.name = $"RootCache_SyleMex_{m_width}x{m_height}";
        root.SetSiblingIndex(1);
        SetRoot(root);
        
        Logging<Plugin>.Info($"Created cache root: {root.name}");
    }

    private void CreateGridElements()
    {
        Logging<Plugin>.Info($"Size: {m_width}x{m_height}, InventorySize: {m_inventory.m_width}x{m_inventory.m_height}");
        
        RectTransform rt = (RectTransform)transform;
        Vector2 widgetSize = GetWidgetSize();
        // Centers the first column: a 500-wide rect and a 64-wide widget give x = 250 - 32 = 218.
        // Each column then adds x * m_elementSpace, and each row moves down by m_elementSpace.
        Vector2 offset = new Vector2(rt.rect.width / 2f, 0f) - new Vector2(widgetSize.x, 0f) * 0.5f;

        Sprite exclamationSprite = AssetIO.LoadSpriteFromResource(Plugin.Instance, "exclamation.png");

        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                Vector2 elementOffset = new Vector2(x * m_elementSpace, y * -m_elementSpace);
                GameObject elementObject = Instantiate(m_elementPrefab, m_gridRoot);
                ((RectTransform)elementObject.transform).anchoredPosition = offset + elementOffset;
                UIInputHandler inputHandler = elementObject.GetComponent<UIInputHandler>();
                // Input goes to the base InventoryGrid handlers, which feed the same m_onSelected
                // event.
                inputHandler.m_onRightDown += base.OnRightDown;
                inputHandler.m_onLeftDown += base.OnLeftDown;
                inputHandler.m_onLeftClick += base.OnLeftClick;
                inputHandler.m_onLeftUp += base.OnLeftRelease;
                inputHandler.m_onPointerEnter += base.OnPointerEnter;
                InventoryElement element = elementObject.GetComponent<InventoryElement>();
                element.Initialize(x, y);
                
                if (IsUntouchedItemIndicatorEnabled)
                {
                    // The no-teleport image is reused as the untouched-item marker, with the
                    // exclamation sprite, pinned to the top-left corner. This happens only when a
                    // slot is built, so turning the option on later leaves slots already cached
                    // unchanged.
                    element.m_noteleport.sprite = exclamationSprite;
                    RectTransform noteleportRect = element.m_noteleport.rectTransform;
                    noteleportRect.anchorMin  = new Vector2(0f, 1f);
                    noteleportRect.anchorMax  = new Vector2(0f, 1f);
                    noteleportRect.pivot      = new Vector2(0f, 1f);
                    noteleportRect.anchoredPosition = new Vector2(-8.5f, -1f);
                }

                m_elements.Add(element);
                element.m_selected.SetActive(false);
                // Slots start disabled, and UpdateGuiOptimized fills the ones that hold items.
                this.DisableElement(element);
                foreach (Transform child in elementObject.transform)
                {
                    // Only the children the drawing code uses are kept, and every other child of
                    // the prefab is destroyed.
                    bool keep = child.name switch
                    {
                        "icon"       => true,
                        "amount"     => true,
                        "quality"    => true,
                        "equiped"    => true,
                        "noteleport" => true,
                        "foodicon"   => true,
                        "selected"   => true,
                        _            => false
                    };

                    if (!keep)
                    {
                        Destroy(child.gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The previous root is hidden before the new one is shown. If the ScrollRect or
    /// ScrollRectEnsureVisible is missing, the error is logged and the root switch still stands.
    /// </summary>
    private void SetRoot(RectTransform root)
    {
        m_gridRoot.gameObject.SetActive(false);
        m_gridRoot = root;
        m_gridRoot.gameObject.SetActive(true);

        if (!TryGetComponent(out ScrollRect scrollRect))
        {
            Logging<Plugin>.Error(nameof(ScrollRect)+ " component missing");
            return;
        }

        scrollRect.content = m_gridRoot;

        if (!scrollRect.TryGetComponent(out ScrollRectEnsureVisible ensureVisible))
        {
            Logging<Plugin>.Error(nameof(ScrollRectEnsureVisible) + " component missing");
            return;
        }

        ensureVisible.Initialize();
    }

    /// <summary>
    /// Restores a cached root together with its own elements and size, so later lookups that use
    /// m_width index into the right list.
    /// </summary>
    private void SwitchCache(CacheData cache)
    {
        Logging<Plugin>.Info($"{name} {cache.Width}x{cache.Height} CacheID: {cache.ID:0000}");
        SetRoot(cache.Root);
        m_elements = cache.Elements;
        m_width = cache.Width;
        m_height = cache.Height;
    }

    private void ResetScrollSize()
    {
        // There doesn't seem to be a more canonical way to trigger this for the scrollbar. 
        // This triggers UpdateScrollSize() and RectTransform.Axis.Vertical was used so the ScrollRect auto hides the scrollbar when not needed
        m_gridRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,  m_height * m_elementSpace);
    }

    /// <summary>
    /// Moves the selection from stick presses and clamps it into the grid. It runs before
    /// UpdateGuiBefore, so m_width and m_height are those of the root from the previous call.
    /// </summary>
    private void UpdateGamepad()
    {
        // Don't use the vanilla logic as it's the same buggy grid logic
        if (!ZInput.IsGamepadActive() || !m_uiGroup.IsActive)
        {
            return;
        }
        
        Vector2i initialSelected = m_selected;
        if (ZInput.GetButtonDown("JoyLStickLeft"))
        {
            m_selected.x--;
        }

        if (ZInput.GetButtonDown("JoyLStickRight"))
        {
            m_selected.x++;
        }

        if (ZInput.GetButtonDown("JoyLStickUp"))
        {
            m_selected.y--;
        }

        if (ZInput.GetButtonDown("JoyLStickDown"))
        {
            m_selected.y++;
        }

        // Clamping also moves an empty selection. With no selected item, (-1, -1) becomes (0, 0),
        // which differs from the start, so cell (0, 0) gets selected.
        m_selected.x = Mathf.Clamp(m_selected.x, 0, m_width - 1);
        m_selected.y = Mathf.Clamp(m_selected.y, 0, m_height - 1);

        if (initialSelected == m_selected)
        {
            return;
        }

        // Fires the selection handler with the item under the new cell, then scrolls that cell to
        // the middle of the view.
        m_onSelected(this, GetGamepadSelectedItem(), m_selected, Modifier.Select);
        CenterOn(m_selected);
    }

    /// <summary>
    /// The item's m_gridPos must already be set, because the item is indexed at that position when
    /// it is added.
    /// </summary>
    public void AddItem(ItemData item)
    {
        GetInventory().m_inventory.Add(item);
        _gridInvPosIndex[item.m_gridPos] = item;
    }

    /// <summary>
    /// A size never seen before builds a new root and its slots, and a known size whose cache is
    /// not current switches to that cache. The scroll height is reset only when the size differs
    /// from the previous call.
    /// </summary>
    private void UpdateGuiBefore()
    {
        CacheKey currKey = GetKey();
        if (!_cache.TryGetValue(currKey, out CacheData cache))
        {
            CreateCache(currKey);
            CreateGridElements();
        }
        else if (!IsSame(cache))
        {
            SwitchCache(cache);
        }

        if (currKey != this._prevCacheKey)
        {
            ResetScrollSize();
        }

        _prevCacheKey = currKey;
    }

    /// <summary>
    /// The order of steps matters: the selection is set before gamepad moves change it, the root
    /// must match the inventory size before slots are drawn, and a new size is recorded in the
    /// cache only after its first draw.
    /// </summary>
    public void UpdateGui(ItemData selectedItem)
    {
        // A null item gives (-1, -1), which means no cell is selected before clamping.
        m_selected = selectedItem?.m_gridPos ?? new Vector2i(-1, -1);
        UpdateGamepad();
        UpdateGuiBefore();
        UpdateGuiOptimized();
        UpdateGuiAfter();
    }

    private void UpdateGuiAfter()
    {
        // We do it in UpdateGui() instead of in CreateCache()/CreateGridElements() since it's easier to know the true size of grid.
        // Also, we only want to do this for grids we use, which is why we wait to run into the first use case to do this initialization for efficiency
        CacheKey key = GetKey();
        if (_cache.ContainsKey(key))
        {
            return;
        }

        Logging<Plugin>.Info($"Update cache key: {key}");
        // CacheData copies m_gridRoot, m_elements and the size as CreateCache left them, so this
        // must run after UpdateGuiBefore.
        _cache[key] = new CacheData(this);
    }

    /// <summary>
    /// Clears the lookups but keeps the cached roots and slot elements. With the render keys gone,
    /// every filled slot is redrawn on the next update.
    /// </summary>
    public void ResetCache()
    {
        Logging<Plugin>.Info("Reset item grid position lookup index");
        _gridInvPosIndex.Clear();
        Logging<Plugin>.Info("Remove all render keys");
        _renderStateKeys.Clear();
    }

    /// <summary>
    /// Builds a key from every value that affects how the slot looks. The record struct compares
    /// each field, so a change in icon, selection, craftability, hover or amount returns true and
    /// stores the new key.
    /// </summary>
    private bool IsRenderStateChanged(InventoryElement element, ItemData item, out RenderKey newKey)
    {
        newKey = new RenderKey(item, item.GetIcon(), CraftingPanel.IsSelectedItem(item), CraftingPanel.CanCraft(item), IsHovering(element), item.GetCraftAmount());
        if (_renderStateKeys.TryGetValue(element, out RenderKey currentKey) && currentKey == newKey)
        {
            return false;
        }

        _renderStateKeys[element] = newKey;
        return true;
    }

    private void UpdateGuiOptimized()
    {
        // Clamped again because UpdateGuiBefore may have switched to a smaller grid after
        // UpdateGamepad ran.
        m_selected.x = Mathf.Clamp(m_selected.x, 0, m_width - 1);
        m_selected.y = Mathf.Clamp(m_selected.y, 0, m_height - 1);
        
        foreach (InventoryElement element in m_elements)
        {
            // Apply "selected" glowing highlight
            if (ZInput.IsGamepadActive())
            {
                // The highlight follows the gamepad cursor only while the crafting panel's UI
                // group is active. With a mouse, highlights are always off.
                bool shouldBeActive = m_uiGroup.IsActive && element.Position == m_selected;
                element.m_selected.SetActive(shouldBeActive);
            }
            else
            {
                element.m_selected.SetActive(false);
            }

            if (!_gridInvPosIndex.TryGetValue(element.Position, out ItemData item))
            {
                // Dropping the key forces a redraw when an item later takes this slot.
                _renderStateKeys.Remove(element);
                
                if (element.m_used)
                {
                    this.DisableElement(element);
                }
                
                continue;
            }

            // Skip recreating elements if we don't need to .. this is where the optimization happens
            // It seems since vanilla triggers an unconditional destroy and recreate of the elements for each tick, that causes it to be CPU bound
            if (IsRenderStateChanged(element, item, out RenderKey newRenderState))
            {
                Logging<Plugin>.Info($"Rebuilding grid element for item: {item.GetName()}");
                element.m_used = true;
                element.m_icon.enabled = true;
                element.m_icon.sprite = newRenderState.Icon;
                element.m_equiped.enabled = false;
                
                // The fork icon shows only for consumables that give health, stamina or eitr.
                if (item.m_shared.m_itemType == ItemData.ItemType.Consumable && (item.m_shared.m_food > 0 || item.m_shared.m_foodStamina > 0 || item.m_shared.m_foodEitr > 0))
                {
                    element.m_food.enabled = true;
                    element.m_food.color = ItemIcon.GetFoodForkColor(item);
                }
                else
                {
                    element.m_food.enabled = false;
                }
                
                element.m_tooltip.enabled = Configs.CraftPanelTooltipHover.Value || ZInput.IsGamepadActive(); // Optional tooltip on hover

                // Tooltip contents are refreshed only when the slot is redrawn.
                CreateItemTooltip(item, element.m_tooltip);
                UpdateElement(element, item, newRenderState);
                Logging<Plugin>.Info($"Updated: {item.GetName()}");
            }
        }
    }
    
    /// <summary>
    /// With a gamepad, a slot counts as hovered when it is the selected element. With a mouse, the
    /// pointer is converted into the slot's local space and tested against its rect.
    /// </summary>
    private bool IsHovering(InventoryElement element)
    {
        // This is how Vanilla component determines "Hover" state: m_elements[i].m_go.transform.Find("selected").gameObject
        // Faster to just do this check manually
        if (ZInput.IsGamepadActive())
        {
            return element.transform == GetGamepadSelectedElement();
        }

        RectTransform elementRT = (RectTransform)element.transform;
        return elementRT.rect.Contains(elementRT.InverseTransformPoint(ZInput.pointerPosition));
    }

    /// <summary>
    /// Draws one slot from its RenderKey. A slot is highlighted when it can be crafted or is
    /// hovered, and slots that are not highlighted get dimmed icon, amount and food colors.
    /// </summary>
    private static void UpdateElement(InventoryElement element, ItemData item, RenderKey renderKey)
    {
        bool canCraft = renderKey.CanCraft;
        bool isHighlighted = canCraft || renderKey.Hovered;

        Color defaultLightColor = Color.white;
        // With a brightness of 0.4, an uncraftable icon is tinted (0.4, 0.4, 0.4, 1). At 0 or
        // below it uses BlackAndWhite instead.
        Color iconColor = isHighlighted ? defaultLightColor : (Configs.CraftPanelUncraftableBrightness.Value > 0f ? (Color.white * Configs.CraftPanelUncraftableBrightness.Value) with { a = 1f } : BlackAndWhite);
        Color foodColor = isHighlighted ? defaultLightColor : (defaultLightColor * 0.7f) with { a = 1f };
        Color amountColor = isHighlighted ? defaultLightColor : (defaultLightColor * 0.6f) with { a = 1f };

        element.m_equiped.enabled = renderKey.Selected;
        element.m_icon.color = iconColor;
        element.m_amount.color = amountColor;
        // This multiplies the fork color the caller has just set, so the dimming is applied once
        // per redraw and does not build up.
        element.m_food.color *= foodColor;

        // Black and white background for items that can't be crafted
        // This is done in the vanilla game by disabling any prerequisites items in the requirementList
        // But For this we can just set the color

        element.m_noteleport.enabled = IsUntouchedItemIndicatorEnabled && Player.m_localPlayer && !Player.m_localPlayer.IsKnownMaterial(item.GetName());
        if (element.m_noteleport.enabled)
        {
            var indicatorColor = Configs.CraftPanelUntouchedItemIndicatorColor.Value;
            // On a dimmed slot the marker keeps its color but with alpha 0.5.
            element.m_noteleport.color = (!isHighlighted && Configs.CraftPanelUncraftableBrightness.Value < 1f) ? indicatorColor with { a = 0.5f } : indicatorColor;
        }

        // Only stackable items show a count, so an amount of 5 shows as "x5". Other items get
        // empty text, which then turns the label off.
        if (item.m_shared.m_maxStackSize > 1)
        {
            element.m_amount.SetText("x{0}", renderKey.Amount);
        }
        else
        {
            element.m_amount.SetText(string.Empty);
        }

        element.m_amount.enabled = element.m_amount.text != string.Empty;

        element.m_quality.enabled = false;
        // The quality label is reused for the uncraftable symbol. It shows only when the item
        // can't be crafted, the symbol is not blank and a position is chosen, and it stays hidden
        // otherwise.
        if (!canCraft && !BepInEx.Utility.IsNullOrWhiteSpace(Configs.CraftPanelUncraftableSymbol.Value) && Configs.CraftPanelUncraftableSymbolPosition.Value != UncraftableSymbolPosition.None)
        {
            UIColor symbolColor = Configs.CraftPanelUncraftableSymbolColor.Value;
            string symbol = Configs.CraftPanelUncraftableSymbol.Value;
            element.m_quality.text = $"<color={symbolColor}>{symbol}</color>"; 
            element.m_quality.enabled = true;

            switch (Configs.CraftPanelUncraftableSymbolPosition.Value)
            {
                case UncraftableSymbolPosition.TopLeft:
                    element.m_quality.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                    element.m_quality.rectTransform.anchorMin = new Vector2(0, 0);
                    element.m_quality.rectTransform.anchorMax = new Vector2(0, 1);
                    element.m_quality.rectTransform.offsetMin = new Vector2(15, 0);
                    element.m_quality.rectTransform.offsetMax = new Vector2(0, -3);
                    element.m_quality.fontSize = 18;
                    element.m_quality.alignment = TMPro.TextAlignmentOptions.Top;
                    break;
                case UncraftableSymbolPosition.Center:
                    element.m_quality.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                    element.m_quality.rectTransform.anchorMin = new Vector2(0, 0);
                    element.m_quality.rectTransform.anchorMax = new Vector2(1, 1);
                    element.m_quality.rectTransform.offsetMin = new Vector2(0, 0);
                    element.m_quality.rectTransform.offsetMax = new Vector2(0, 0);
                    element.m_quality.fontSize = 32;
                    element.m_quality.alignment = TMPro.TextAlignmentOptions.Center;
                    break;
                // Any position other than TopLeft or Center throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        ItemIcon.UpdateItemIcon(default, element.m_icon, element.m_equiped, Configs.ItemActivatedColor.Value);
    }

    /// <summary>
    /// Returns null for positions outside the current grid size. Otherwise it looks up the slot
    /// using the current m_width.
    /// </summary>
    public InventoryElement GetElementAt(Vector2i pos)
    {
        if (pos.x < 0 || pos.x >= m_width || pos.y < 0 || pos.y >= m_height)
        {
            return null;
        }
        return GetElement(pos.x, pos.y, m_width);
    }
    
    public RectTransform GetElementTransformAt(Vector2i pos)
    {
        InventoryElement element = GetElement(pos.x, pos.y, m_width);
        // Unity's bool conversion gives null for a missing or destroyed element.
        return element ? element.transform as RectTransform : null;
    }

    public void CenterOn(Vector2i pos)
    {
        m_ensureVisible.CenterOnItem(GetElementTransformAt(pos));
    }

    public void CenterOn(ItemData item)
    {
        // Null items are ignored.
        if (item != null)
        {
            CenterOn(item.m_gridPos);
        }
    }

    /// <summary>
    /// Value equality on width and height lets this serve as the dictionary key and lets
    /// UpdateGuiBefore compare it with _prevCacheKey.
    /// </summary>
    private record struct CacheKey(int Width, int Height);

    /// <summary>
    /// Holds every input to how a slot looks. Two keys are equal only when all six fields match.
    /// </summary>
    private readonly record struct RenderKey(ItemData Item, Sprite Icon, bool Selected, bool CanCraft, bool Hovered, int Amount);



    /// <summary>
    /// Captures the grid's current root, element list and size at the moment it is built.
    /// </summary>
    private class CacheData
    {
        public readonly int ID;
        public readonly RectTransform Root;
        public readonly List<InventoryElement> Elements;
        public readonly int Width;
        public readonly int Height;

        public CacheData(CraftingPanelGrid grid)
        {
            // IDs follow the order of insertion: the first cached size gets 0, the next gets 1,
            // and so on.
            ID = grid._cache.Count;
            Root = grid.m_gridRoot;
            Elements = grid.m_elements;
            Width = grid.m_width;
            Height = grid.m_height;
        }
    }
}
