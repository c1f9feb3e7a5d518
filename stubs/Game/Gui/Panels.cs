// Stand-in for the game's classes: menu, messages, dialogs, key hints, UI groups, scrolling, trader store, chat and text input (not the real game).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GUIFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Menu : MonoBehaviour
{
    public static Menu m_instance;
    public static Menu instance => m_instance;

    public Transform m_root;

    public void Awake() => m_instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show() => m_root.gameObject.SetActive(true);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide() => m_root.gameObject.SetActive(false);

    public static bool IsVisible() => m_instance && m_instance.m_root.gameObject.activeSelf;
}

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public class BiomeMessage
    {
        public string m_text;
        public bool m_playStinger;
    }

    public static MessageHud m_instance;
    public static MessageHud instance => m_instance;

    public TMP_Text m_messageText;
    public TMP_Text m_messageCenterText;
    public GameObject m_biomeFoundRoot;
    public TMP_Text m_biomeFoundName;
    public float m_messageTime = 4f;
    public float m_biomeMessageTime = 3f;
    public Queue<BiomeMessage> m_biomeFoundQueue = new();
    float m_messageTimer, m_centerTimer, m_biomeTimer;

    public void Awake() => m_instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        // The icon argument is ignored here, and a top-left message replaces the one before it,
        // while the game queues top-left messages and shows each with its icon.
        text = Localization.instance.Localize(text) + (amount > 1 ? " x" + amount : "");
        if (type == MessageType.Center)
        {
            m_messageCenterText.text = text;
            m_centerTimer = m_messageTime;
        }
        else
        {
            m_messageText.text = text;
            m_messageTimer = m_messageTime;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowBiomeFoundMsg(string text, bool playStinger) =>
        m_biomeFoundQueue.Enqueue(new BiomeMessage { m_text = text, m_playStinger = playStinger });

    // Messages fade after their time; queued biome names show one after another.
    public void Update()
    {
        float dt = Time.deltaTime;
        if ((m_messageTimer -= dt) <= 0f) m_messageText.text = "";
        if ((m_centerTimer -= dt) <= 0f) m_messageCenterText.text = "";
        if (m_biomeFoundRoot.activeSelf && (m_biomeTimer -= dt) <= 0f) m_biomeFoundRoot.SetActive(false);
        if (m_biomeFoundRoot.activeSelf || m_biomeFoundQueue.Count == 0) return;
        m_biomeFoundName.text = Localization.instance.Localize(m_biomeFoundQueue.Dequeue().m_text);
        m_biomeFoundRoot.SetActive(true);
        m_biomeTimer = m_biomeMessageTime;
    }
}

public partial class SkillsDialog : MonoBehaviour
{
    public ScrollRect m_scrollRect;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Player player) => gameObject.SetActive(true);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClose() => gameObject.SetActive(false);

    // The d-pad scrolls the list.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        float step = (ZInput.GetButton("JoyDPadUp") ? 1f : 0f) - (ZInput.GetButton("JoyDPadDown") ? 1f : 0f);
        m_scrollRect.verticalNormalizedPosition = Mathf.Clamp01(m_scrollRect.verticalNormalizedPosition + step * Time.deltaTime);
    }
}

public partial class TextsDialog : MonoBehaviour { }

public partial class VariantDialog : MonoBehaviour { }

public partial class KeyHints : MonoBehaviour
{
    public static KeyHints m_instance;
    public static KeyHints instance => m_instance;

    public GameObject m_inventoryHints;
    public GameObject m_skillsHints;

    public void Awake() => m_instance = this;

    public void Update() => UpdateHints();

    // Gamepad hints for the open inventory, or for the skills panel while it is open.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHints()
    {
        InventoryGui gui = InventoryGui.instance;
        bool gamepad = ZInput.IsGamepadActive();
        bool inventory = gui && InventoryGui.IsVisible();
        bool skills = inventory && gui.IsSkillsPanelOpen;
        m_inventoryHints.SetActive(gamepad && inventory && !skills);
        m_skillsHints.SetActive(gamepad && skills);
    }
}

public partial class UIGroupHandler : MonoBehaviour
{
    public int m_groupPriority;
    public GameObject m_enableWhenActiveAndGamepad;
    public bool m_active;

    public bool IsActive => m_active;

    public void SetActive(bool active)
    {
        m_active = active;
        Update();
    }

    public void Update()
    {
        if (m_enableWhenActiveAndGamepad) m_enableWhenActiveAndGamepad.SetActive(m_active && ZInput.IsGamepadActive());
    }
}

public partial class ScrollRectEnsureVisible : MonoBehaviour
{
    public ScrollRect mScrollRect;
    public RectTransform mContent;

    public void Awake() => Initialize();

    public void Initialize()
    {
        mScrollRect = GetComponent<ScrollRect>();
        mContent = mScrollRect ? mScrollRect.content : null;
    }

    // Scrolls along each axis the view scrolls on, so the item sits in the middle of the view.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CenterOnItem(RectTransform target)
    {
        if (!mScrollRect) Initialize();
        if (!target || !mContent) return;
        Rect view = ((RectTransform)mScrollRect.transform).rect;
        Vector3 item = target.localPosition;
        if (mScrollRect.vertical)
        {
            float scroll = mContent.rect.height - view.height;
            mScrollRect.verticalNormalizedPosition = scroll <= 0f ? 1f : 1f - Mathf.Clamp01((-item.y - view.height / 2f) / scroll);
        }
        if (mScrollRect.horizontal)
            mContent.anchoredPosition = new Vector2(-item.x, mContent.anchoredPosition.y);
    }
}

public partial class StoreGui : MonoBehaviour
{
    public static StoreGui m_instance;
    public static StoreGui instance => m_instance;

    public GameObject m_rootPanel;
    public Trader m_trader;
    public RectTransform m_listRoot;
    public GameObject m_listElement;
    public RectTransform m_tooltipAnchor;
    public float m_itemSpacing = 64f;
    public float m_itemlistBaseSize;
    public string m_coinPrefab = "Coins";
    public string m_coinName = "$item_coins";
    public List<GameObject> m_itemList = new();
    public Trader.TradeItem m_selectedItem;

    public void Awake() => m_instance = this;

    public void Show(Trader trader)
    {
        m_trader = trader;
        m_rootPanel.SetActive(true);
        FillList();
    }

    public void Hide()
    {
        m_trader = null;
        m_rootPanel.SetActive(false);
    }

    public static bool IsVisible() => m_instance && m_instance.m_rootPanel.activeSelf;

    public void SelectItem(int index)
    {
        List<Trader.TradeItem> items = m_trader.GetAvailableItems();
        m_selectedItem = index >= 0 && index < items.Count ? items[index] : null;
        FillList();
    }

    // One entry per item the trader sells: icon, name with stack, price with the coin icon (red when the player can't pay),
    // the selection mark and the tooltip.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FillList()
    {
        int coins = Player.m_localPlayer.GetInventory().CountItems(m_coinName);
        List<Trader.TradeItem> items = m_trader.GetAvailableItems();
        int selected = items.IndexOf(m_selectedItem);
        GameObject coinPrefab = ObjectDB.instance.GetItemPrefab(m_coinPrefab);
        Sprite coinIcon = coinPrefab ? coinPrefab.GetComponent<ItemDrop>().m_itemData.GetIcon() : null;
        float height = items.Count * m_itemSpacing;
        m_itemList.ForEach(Destroy);
        m_itemList.Clear();
        m_listRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(m_itemlistBaseSize, height));
        for (int i = 0; i < items.Count; i++)
        {
            Trader.TradeItem tradeItem = items[i];
            GameObject element = Instantiate(m_listElement, m_listRoot);
            element.SetActive(true);
            ((RectTransform)element.transform).anchoredPosition = new Vector2(0f, i * -m_itemSpacing);
            ItemDrop.ItemData item = tradeItem.m_prefab ? tradeItem.m_prefab.m_itemData : null;
            string name = item != null ? item.m_shared.m_name : "";
            element.transform.Find("icon").GetComponent<Image>().sprite = item?.GetIcon();
            element.transform.Find("name").GetComponent<TMP_Text>().text =
                Localization.instance.Localize(name) + (tradeItem.m_stack > 1 ? " x" + tradeItem.m_stack : "");
            TMP_Text price = element.transform.Find("price").GetComponent<TMP_Text>();
            price.text = tradeItem.m_price.ToString();
            price.color = tradeItem.m_price > coins ? Color.red : Color.white;
            element.transform.Find("coin").GetComponent<Image>().sprite = coinIcon;
            element.transform.Find("selected").gameObject.SetActive(i == selected);
            element.GetComponent<UITooltip>().Set(name, item != null ? item.GetTooltip(tradeItem.m_stack) : tradeItem.m_tooltip, m_tooltipAnchor);
            m_itemList.Add(element);
        }
    }
}

public partial class Chat : MonoBehaviour
{
    public static Chat m_instance;
    public static Chat instance => m_instance;

    public GuiInputField m_input;
    public TMP_Text m_output;
    public int m_maxBufferLength = 15;
    public List<string> m_chatBuffer = new();

    public void Awake()
    {
        m_instance = this;
        m_input.onSubmit.AddListener(SendInput);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HasFocus() => m_input && m_input.isFocused;

    // "/s text" shouts, "/w text" whispers, anything else is said normally.
    public void SendInput(string text)
    {
        Talker.Type type = text.StartsWith("/s ") ? Talker.Type.Shout : text.StartsWith("/w ") ? Talker.Type.Whisper : Talker.Type.Normal;
        if (type != Talker.Type.Normal) text = text.Substring(3);
        m_input.text = "";
        // The line is only added to this client's buffer in this stub, while the game sends chat
        // over the network so other players see it.
        if (text.Trim().Length > 0) AddString(Game.instance.m_playerProfile.m_playerName, text, type);
    }

    // Shouts show in upper case and whispers in lower case.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddString(string user, string text, Talker.Type type)
    {
        string color = type == Talker.Type.Shout ? "yellow" : type == Talker.Type.Whisper ? "#ffffffa0" : "white";
        if (type == Talker.Type.Shout) text = text.ToUpper();
        if (type == Talker.Type.Whisper) text = text.ToLowerInvariant();
        m_chatBuffer.Add($"<color=orange>{user}</color>: <color={color}>{text}</color>");
        while (m_chatBuffer.Count > m_maxBufferLength) m_chatBuffer.RemoveAt(0);
        m_output.text = string.Join("\n", m_chatBuffer);
    }
}

public partial class TextInput : MonoBehaviour
{
    public static TextInput m_instance;
    public static TextInput instance => m_instance;

    public GameObject m_panel;
    public TMP_Text m_topic;
    public GuiInputField m_inputField;

    public void Awake() => m_instance = this;

    public static bool IsVisible() => m_instance && m_instance.m_panel.activeSelf;

    public void RequestText(string topic, int charLimit)
    {
        m_topic.text = Localization.instance.Localize(topic);
        m_inputField.characterLimit = charLimit;
        m_inputField.text = "";
        m_panel.SetActive(true);
    }

    public void Hide() => m_panel.SetActive(false);
}

namespace GUIFramework
{
    public partial class GuiInputField : TMP_InputField
    {
        public string VirtualKeyboardTitle { get; set; } = "";
    }
}
