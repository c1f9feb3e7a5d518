// Stand-in for the game's classes: the hotbar showing the first inventory row (not the real game).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class HotkeyBar : MonoBehaviour
{
    public class ElementData
    {
        public bool m_used;
        public GameObject m_go;
        public Image m_icon;
        public TMP_Text m_amount;
        public GuiBar m_durability;
        public GameObject m_equiped;
        public GameObject m_queued;
        public GameObject m_selection;
    }

    public GameObject m_elementPrefab;
    public float m_elementSpace = 70f;
    public int m_selected;
    public List<ElementData> m_elements = new();
    public List<ItemDrop.ItemData> m_items = new();

    public void Update()
    {
        // Only the icons are refreshed in this stub; the game's Update also moves m_selected and
        // uses the selected item on the gamepad hotbar buttons.
        Player player = Player.m_localPlayer;
        if (player) UpdateIcons(player);
    }

    // One element per column of the inventory's first row; element i shows the item at (i, 0).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateIcons(Player player)
    {
        Inventory inventory = player.GetInventory();
        int width = inventory.GetWidth();
        if (m_elements.Count != width)
        {
            foreach (ElementData old in m_elements) Destroy(old.m_go);
            m_elements.Clear();
            for (int i = 0; i < width; i++)
            {
                GameObject go = Instantiate(m_elementPrefab, transform);
                ((RectTransform)go.transform).anchoredPosition = new Vector2(i * m_elementSpace, 0f);
                go.transform.Find("binding").GetComponent<TMP_Text>().text = (i + 1).ToString();
                m_elements.Add(new ElementData
                {
                    m_go = go,
                    m_icon = go.transform.Find("icon").GetComponent<Image>(),
                    m_amount = go.transform.Find("amount").GetComponent<TMP_Text>(),
                    m_durability = go.transform.Find("durability").GetComponent<GuiBar>(),
                    m_equiped = go.transform.Find("equiped").gameObject,
                    m_queued = go.transform.Find("queued").gameObject,
                    m_selection = go.transform.Find("selected").gameObject,
                });
            }
        }

        m_items.Clear();
        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            if (item.m_gridPos.y == 0 && item.m_gridPos.x < width) m_items.Add(item);

        foreach (ElementData element in m_elements)
            element.m_used = false;
        bool gamepad = ZInput.IsGamepadActive();
        for (int i = 0; i < m_elements.Count; i++)
            m_elements[i].m_selection.SetActive(gamepad && i == m_selected);

        foreach (ItemDrop.ItemData item in m_items)
        {
            ElementData element = m_elements[item.m_gridPos.x];
            element.m_used = true;
            element.m_icon.gameObject.SetActive(true);
            element.m_icon.sprite = item.GetIcon();
            element.m_durability.ShowDurability(item);
            element.m_equiped.SetActive(item.m_equipped);
            // Always off in this stub; the game shows it while the player has an equip action
            // queued for the item.
            element.m_queued.SetActive(false);
            element.m_amount.gameObject.SetActive(item.m_shared.m_maxStackSize > 1);
            if (item.m_shared.m_maxStackSize > 1)
                element.m_amount.text = string.Format("{0}/{1}", item.m_stack, item.m_shared.m_maxStackSize);
        }

        foreach (ElementData element in m_elements)
        {
            if (element.m_used) continue;
            element.m_icon.gameObject.SetActive(false);
            element.m_durability.gameObject.SetActive(false);
            element.m_equiped.SetActive(false);
            element.m_queued.SetActive(false);
            element.m_amount.gameObject.SetActive(false);
        }
    }
}
