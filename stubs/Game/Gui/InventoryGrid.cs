// Stand-in for the game's classes: the inventory grid, its elements and their input handler (not the real game).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select, Split, Move, Drop }

    public GameObject m_elementPrefab;
    public RectTransform m_gridRoot;
    public RectTransform m_tooltipAnchor;
    public Scrollbar m_scrollbar;
    public ScrollRectEnsureVisible m_ensureVisible;
    public UIGroupHandler m_uiGroup;
    public float m_elementSpace = 70f;
    public Color m_foodHealthColor = new(1f, 0.5f, 0.5f);
    public Color m_foodStaminaColor = new(1f, 1f, 0.5f);
    public Color m_foodEitrColor = new(0.6f, 0.6f, 1f);

    public Inventory m_inventory;
    public List<InventoryElement> m_elements = new();
    public int m_width = 4;
    public int m_height = 4;
    public Vector2i m_selected = new(0, 0);

    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onRightClick;
    public Action<Vector2i> m_onMoveToUpperGrid;
    public Action<Vector2i> m_onMoveToLowerGrid;

    InventoryElement m_pressed, m_hovered;
    // The frame a selection last moved to the other grid: that grid doesn't move it again on the same press.
    static int s_handoverFrame = -1;

    public Inventory GetInventory() => m_inventory;

    public int GridWidth { [MethodImpl(MethodImplOptions.NoInlining)] get => m_width; }

    public Vector2i SelectionGridPosition => m_selected;

    public void SetGamepadSelection(Vector2i pos) => m_selected = pos;

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        if (s_handoverFrame != Engine.frame) UpdateGamepad();
        UpdateGui(player, dragItem);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector2 GetWidgetSize() => new(m_width * m_elementSpace, m_height * m_elementSpace);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetView()
    {
        m_gridRoot.anchoredPosition = Vector2.zero;
        if (m_scrollbar) m_scrollbar.value = 1f;
    }

    // Rebuilds the elements when the inventory size changes, then writes each slot from its item.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        RectTransform rect = (RectTransform)transform;
        int width = m_inventory.GetWidth();
        int height = m_inventory.GetHeight();
        bool rebuild = width != m_width || height != m_height || m_elements.Count != width * height;
        if (rebuild)
        {
            foreach (InventoryElement old in m_elements) Destroy(old.gameObject);
            m_elements.Clear();
            m_width = width;
            m_height = height;
            Vector2 widgetSize = GetWidgetSize();
            Vector2 offset = new Vector2(rect.rect.width / 2f, 0f) - new Vector2(widgetSize.x, 0f) * 0.5f;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    GameObject go = Instantiate(m_elementPrefab, m_gridRoot);
                    ((RectTransform)go.transform).anchoredPosition = offset + new Vector2(x * m_elementSpace, y * -m_elementSpace);
                    UIInputHandler input = go.GetComponent<UIInputHandler>();
                    input.m_onRightDown += OnRightDown;
                    input.m_onLeftDown += OnLeftDown;
                    input.m_onLeftClick += OnLeftClick;
                    input.m_onLeftUp += OnLeftRelease;
                    input.m_onPointerEnter += OnPointerEnter;
                    InventoryElement element = go.GetComponent<InventoryElement>();
                    element.Initialize(x, y);
                    m_elements.Add(element);
                }
            }
            m_gridRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height * m_elementSpace);
        }

        bool gamepad = ZInput.IsGamepadActive() && m_uiGroup && m_uiGroup.IsActive;
        foreach (InventoryElement element in m_elements)
        {
            element.m_used = false;
            element.m_selected.SetActive(gamepad && element.Position == m_selected);
        }

        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            InventoryElement element = GetElement(item.m_gridPos.x, item.m_gridPos.y, width);
            if (!element) continue;
            element.m_used = true;
            element.m_icon.enabled = true;
            element.m_icon.sprite = item.GetIcon();
            element.m_icon.color = item == dragItem ? Color.gray : Color.white;
            element.m_durability.ShowDurability(item);
            // m_queued is never set for slots holding an item in this stub; the game enables it
            // while the player has an equip action queued for that item.
            element.m_equiped.enabled = player && item.m_equipped;
            element.m_noteleport.enabled = !item.m_shared.m_teleportable;
            element.m_food.enabled = IsFood(item);
            if (element.m_food.enabled) element.m_food.color = FoodColor(item);
            element.m_amount.enabled = item.m_shared.m_maxStackSize > 1;
            if (element.m_amount.enabled)
                element.m_amount.text = string.Format("{0}/{1}", item.m_stack, item.m_shared.m_maxStackSize);
            element.m_quality.enabled = item.m_shared.m_maxQuality > 1;
            element.m_quality.text = item.m_quality.ToString();
            CreateItemTooltip(item, element.m_tooltip);
        }

        foreach (InventoryElement element in m_elements)
            if (!element.m_used) DisableElement(element);
    }

    static bool IsFood(ItemDrop.ItemData item) => item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable &&
        (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f);

    // The stat that is more than twice each other one picks the colour; otherwise white.
    Color FoodColor(ItemDrop.ItemData item)
    {
        float health = item.m_shared.m_food, stamina = item.m_shared.m_foodStamina, eitr = item.m_shared.m_foodEitr;
        if (eitr / 2f > health && eitr / 2f > stamina) return m_foodEitrColor;
        if (health / 2f > stamina) return m_foodHealthColor;
        if (stamina / 2f > health) return m_foodStaminaColor;
        return Color.white;
    }

    public void DisableElement(InventoryElement element)
    {
        element.m_used = false;
        element.m_icon.enabled = false;
        element.m_amount.enabled = false;
        element.m_quality.enabled = false;
        element.m_equiped.enabled = false;
        element.m_noteleport.enabled = false;
        element.m_food.enabled = false;
        if (element.m_queued) element.m_queued.enabled = false;
        if (element.m_durability) element.m_durability.gameObject.SetActive(false);
        element.m_tooltip.Set("", "");
    }

    // Moves the gamepad selection; past the top or bottom row it hands over to the grid above or below.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGamepad()
    {
        if (!ZInput.IsGamepadActive() || !m_uiGroup || !m_uiGroup.IsActive) return;
        if (ZInput.GetButtonDown("JoyDPadLeft") || ZInput.GetButtonDown("JoyLStickLeft"))
            m_selected.x = Mathf.Max(0, m_selected.x - 1);
        if (ZInput.GetButtonDown("JoyDPadRight") || ZInput.GetButtonDown("JoyLStickRight"))
            m_selected.x = Mathf.Min(m_width - 1, m_selected.x + 1);
        if (ZInput.GetButtonDown("JoyDPadUp") || ZInput.GetButtonDown("JoyLStickUp"))
        {
            if (m_selected.y - 1 < 0) { m_onMoveToUpperGrid?.Invoke(m_selected); s_handoverFrame = Engine.frame; }
            else m_selected.y = m_selected.y - 1;
        }
        if (ZInput.GetButtonDown("JoyDPadDown") || ZInput.GetButtonDown("JoyLStickDown"))
        {
            if (m_selected.y + 1 > m_height - 1) { m_onMoveToLowerGrid?.Invoke(m_selected); s_handoverFrame = Engine.frame; }
            else m_selected.y = m_selected.y + 1;
        }
        if (ZInput.GetButtonDown("JoyButtonA"))
            m_onSelected?.Invoke(this, GetGamepadSelectedItem(), m_selected, Modifier.Select);
    }

    public InventoryElement GetElement(int x, int y, int width)
    {
        int index = y * width + x;
        return x < 0 || x >= width || index < 0 || index >= m_elements.Count ? null : m_elements[index];
    }

    public ItemDrop.ItemData GetGamepadSelectedItem() => m_inventory.GetItemAt(m_selected.x, m_selected.y);

    public RectTransform GetGamepadSelectedElement()
    {
        InventoryElement element = GetElement(m_selected.x, m_selected.y, m_width);
        return element ? (RectTransform)element.transform : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip)
    {
        tooltip.Set(item.m_shared.m_name, item.GetTooltip(-1), m_tooltipAnchor);
    }

    // Puts an item at pos: merges into a matching stack, swaps with another item, or moves into the empty slot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DropItem(Inventory fromInventory, ItemDrop.ItemData item, int amount, Vector2i pos)
    {
        ItemDrop.ItemData target = m_inventory.GetItemAt(pos.x, pos.y);
        if (target == item) return true;
        if (target != null && target.m_shared.m_name == item.m_shared.m_name && target.m_quality == item.m_quality &&
            target.m_shared.m_maxStackSize > 1)
        {
            int moved = Mathf.Min(amount, target.m_shared.m_maxStackSize - target.m_stack);
            target.m_stack += moved;
            item.m_stack -= moved;
            if (item.m_stack <= 0) fromInventory.m_inventory.Remove(item);
        }
        else
        {
            if (target != null)
            {
                m_inventory.m_inventory.Remove(target);
                target.m_gridPos = item.m_gridPos;
                fromInventory.m_inventory.Add(target);
            }
            fromInventory.m_inventory.Remove(item);
            item.m_gridPos = pos;
            m_inventory.m_inventory.Add(item);
        }
        fromInventory.Changed(false, false);
        if (fromInventory != m_inventory) m_inventory.Changed(false, false);
        return true;
    }

    ItemDrop.ItemData ItemAt(UIInputHandler handler) =>
        m_inventory.GetItemAt(handler.GetComponent<InventoryElement>().Position.x, handler.GetComponent<InventoryElement>().Position.y);

    public void OnLeftClick(UIInputHandler handler)
    {
        // Only left Control is read, giving Move; the game also reads right Control and gives
        // Split for Shift.
        Modifier mod = ZInput.GetKey(KeyCode.LeftControl) ? Modifier.Move : Modifier.Select;
        m_onSelected?.Invoke(this, ItemAt(handler), handler.GetComponent<InventoryElement>().Position, mod);
    }

    public void OnRightDown(UIInputHandler handler) =>
        m_onRightClick?.Invoke(this, ItemAt(handler), handler.GetComponent<InventoryElement>().Position);

    public void OnLeftDown(UIInputHandler handler) => m_pressed = handler.GetComponent<InventoryElement>();

    public void OnPointerEnter(UIInputHandler handler) => m_hovered = handler.GetComponent<InventoryElement>();

    // A press on one slot and a release over another drags the item there.
    public void OnLeftRelease(UIInputHandler handler)
    {
        InventoryElement from = m_pressed;
        m_pressed = null;
        if (!from || !m_hovered || m_hovered == from) return;
        ItemDrop.ItemData item = m_inventory.GetItemAt(from.Position.x, from.Position.y);
        if (item != null) DropItem(m_inventory, item, item.m_stack, m_hovered.Position);
    }
}

public partial class InventoryElement : MonoBehaviour
{
    public Image m_icon;
    public TMP_Text m_amount;
    public TMP_Text m_quality;
    public GuiBar m_durability;
    public Image m_equiped;
    public Image m_queued;
    public Image m_noteleport;
    public Image m_food;
    public GameObject m_selected;
    public UITooltip m_tooltip;
    public bool m_used;
    public Vector2i m_pos;

    public Vector2i Position => m_pos;

    public void Initialize(int x, int y) => m_pos = new Vector2i(x, y);
}

public partial class UIInputHandler : MonoBehaviour
{
    public Action<UIInputHandler> m_onLeftClick, m_onLeftDown, m_onLeftUp, m_onRightDown, m_onPointerEnter;

    public void OnPointerEnter() => m_onPointerEnter?.Invoke(this);
    public void OnPointerDown(bool right = false) => (right ? m_onRightDown : m_onLeftDown)?.Invoke(this);
    public void OnPointerUp() => m_onLeftUp?.Invoke(this);
    public void OnPointerClick() => m_onLeftClick?.Invoke(this);
}
