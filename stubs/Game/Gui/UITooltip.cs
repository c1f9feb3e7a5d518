// Stand-in for the game's classes: the hover tooltip shown after a short delay (not the real game).
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class UITooltip : MonoBehaviour
{
    public static UITooltip m_current;
    public static GameObject m_tooltip;

    public GameObject m_tooltipPrefab;
    public RectTransform m_anchor;
    public Vector2 m_fixedPosition;
    public string m_topic = "";
    public string m_text = "";
    public float m_showTimer;

    public void Set(string topic, string text, RectTransform anchor = null, Vector2 anchorPosition = default)
    {
        m_topic = topic;
        m_text = text;
        m_anchor = anchor;
        m_fixedPosition = anchorPosition;
        if (m_current == this && m_tooltip) UpdateTextElements();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHoverStart(GameObject go)
    {
        if (m_current && m_current != this) HideTooltip();
        m_current = this;
        m_showTimer = 0f;
    }

    public void OnHoverEnd()
    {
        if (m_current == this) HideTooltip();
    }

    // The hovered tooltip appears once it has been hovered for half a second, on the nearest canvas.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
        if (m_current != this || m_tooltip || string.IsNullOrEmpty(m_topic + m_text)) return;
        m_showTimer += Time.deltaTime;
        if (m_showTimer <= 0.5f) return;
        Canvas canvas = GetComponentInParent<Canvas>();
        m_tooltip = Instantiate(m_tooltipPrefab, canvas ? canvas.transform : transform.root);
        RectTransform anchor = m_anchor ? m_anchor : (RectTransform)transform;
        m_tooltip.transform.position = anchor.position + (Vector3)m_fixedPosition;
        UpdateTextElements();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTextElements()
    {
        if (!m_tooltip) return;
        Transform topic = m_tooltip.transform.Find("Bkg/Topic");
        if (topic) topic.GetComponent<TMP_Text>().text = Localization.instance.Localize(m_topic);
        Transform text = m_tooltip.transform.Find("Bkg/Text");
        if (text) text.GetComponent<TMP_Text>().text = Localization.instance.Localize(m_text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDisable()
    {
        if (m_current == this) HideTooltip();
    }

    public static void HideTooltip()
    {
        if (m_tooltip) Destroy(m_tooltip);
        m_tooltip = null;
        m_current = null;
    }
}
