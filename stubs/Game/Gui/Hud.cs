// Stand-in for the game's classes: the HUD (food, status effects, crosshair, piece health, ship) and its bars (not the real game).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Hud : MonoBehaviour
{
    public static Hud m_instance;
    public static Hud instance => m_instance;
    public static readonly Color s_colorRedBlueZeroAlpha = new(1f, 0f, 1f, 0f);

    public GameObject m_rootObject;
    public TMP_Text m_hoverName;
    public Image m_crosshair;
    public RectTransform m_pieceHealthRoot;
    public GuiBar m_pieceHealthBar;
    public Image[] m_foodIcons;
    public GameObject m_shipHudRoot;
    public GameObject m_shipControlsRoot;
    public GameObject m_fullSail;
    public GameObject m_halfSail;
    public GameObject m_buildHud;
    public RectTransform m_pieceListRoot;
    public List<StatusEffect> m_tempStatusEffects = new();

    public void Awake() => m_instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (!player) return;
        UpdateFood(player);
        UpdateStatusEffects(player);
        // Draw percentage is fixed at zero here and ignored by this stub; the game passes the
        // player's attack draw percentage and draws the bow charge from it.
        UpdateCrosshair(player, 0f);
        UpdateShipHud(player, Time.deltaTime);
    }

    // One icon per eaten food, in eating order; the rest hide.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFood(Player player)
    {
        List<Player.Food> foods = player.GetFoods();
        for (int i = 0; i < m_foodIcons.Length; i++)
        {
            bool eaten = i < foods.Count;
            m_foodIcons[i].gameObject.SetActive(eaten);
            if (eaten) m_foodIcons[i].sprite = foods[i].m_item.GetIcon();
        }
    }

    public void UpdateStatusEffects(Player player)
    {
        m_tempStatusEffects.Clear();
        // Only collects the effects in this stub; the game also builds an icon with name and time
        // for each.
        player.GetSEMan().GetHUDStatusEffects(m_tempStatusEffects);
    }

    // Shows the hovered piece's name and, when it can break, its health bar.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCrosshair(Player player, float bowDrawPercentage)
    {
        Piece piece = player.GetHoveringPiece();
        m_hoverName.text = piece ? Localization.instance.Localize(piece.m_name) : "";
        WearNTear wearNTear = piece ? piece.GetComponent<WearNTear>() : null;
        m_pieceHealthRoot.gameObject.SetActive(wearNTear);
        if (wearNTear) m_pieceHealthBar.SetValue(wearNTear.GetHealthPercentage());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateShipHud(Player player, float dt)
    {
        Ship ship = player.GetControlledShip();
        m_shipHudRoot.SetActive(ship);
        if (!ship) return;
        Ship.Speed speed = ship.GetSpeedSetting();
        m_fullSail.SetActive(speed == Ship.Speed.Full);
        m_halfSail.SetActive(speed == Ship.Speed.Half);
    }
}

public partial class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
    public Image m_barImage;
    public float m_value = 1f;
    public float m_width;
    Color m_originalColor;
    bool m_ready;

    public void Awake() => Init();

    void Init()
    {
        if (m_ready || !m_bar) return;
        m_ready = true;
        if (m_width <= 0f) m_width = m_bar.sizeDelta.x;
        if (!m_barImage) m_barImage = m_bar.GetComponent<Image>();
        if (m_barImage) m_originalColor = m_barImage.color;
    }

    public void SetValue(float value)
    {
        Init();
        m_value = Mathf.Clamp01(value);
        m_bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_width * m_value);
    }

    /// <summary>
    /// Returns the set value at once in this stub; the game's bar eases a separate smoothed value
    /// toward it over frames.
    /// </summary>
    public float GetSmoothValue() => m_value;

    // An item's durability: hidden while whole, full and red when broken.
    public void ShowDurability(ItemDrop.ItemData item)
    {
        float maxDurability = item.GetMaxDurability();
        bool worn = item.m_shared.m_useDurability && item.m_durability < maxDurability;
        gameObject.SetActive(worn);
        if (worn && item.m_durability <= 0f)
        {
            SetValue(1f);
            SetColor(Color.red);
        }
        else if (worn)
        {
            SetValue(item.m_durability / maxDurability);
            ResetColor();
        }
    }

    public void SetWidth(float width)
    {
        Init();
        m_width = width;
        SetValue(m_value);
    }

    public Color GetColor()
    {
        Init();
        return m_barImage ? m_barImage.color : Color.clear;
    }

    public void SetColor(Color color)
    {
        Init();
        if (m_barImage) m_barImage.color = color;
    }

    public void ResetColor() => SetColor(m_originalColor);
}
