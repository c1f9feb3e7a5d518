// Stand-in for the Unity engine's TextMesh Pro text: plain state (not the real engine).
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions
{
    TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
    BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
}

[Flags]
public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

public class TMP_FontAsset : UnityEngine.Object { }

public abstract class TMP_Text : MaskableGraphic
{
    public string text = "";
    public TMP_FontAsset font;
    public Material fontSharedMaterial;
    public float fontSize = 36, characterSpacing, lineSpacing;
    public FontStyles fontStyle;
    public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
    public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
    public bool isRightToLeftText;
    public Vector4 margin;

    public void SetText(string sourceText) => text = sourceText;
    /// <summary>
    /// Only a literal {0} is replaced here; TextMesh Pro also reads forms such as {0:2}, giving
    /// decimal places.
    /// </summary>
    public void SetText(string sourceText, float arg0) => text = sourceText.Replace("{0}", arg0.ToString(CultureInfo.InvariantCulture));

    // A plain estimate: half the font size per character outside rich-text tags.
    public float preferredWidth => Regex.Replace(text, "<[^>]*>", "").Length * fontSize / 2;
}

public class TextMeshProUGUI : TMP_Text { }

public class TMP_InputField : Selectable
{
    string m_Text = "";

    // Like the engine: a changed text raises onValueChanged.
    public string text
    {
        get => m_Text;
        set
        {
            if (m_Text == (value ??= "")) return;
            // TextMesh Pro's field cuts the text to characterLimit when that is above zero; this
            // stub keeps the whole text.
            m_Text = value;
            onValueChanged.Invoke(value);
        }
    }

    public TMP_Text textComponent;
    public Graphic placeholder;
    public int characterLimit;
    public bool restoreOriginalTextOnEscape = true;
    public bool isFocused { get; private set; }
    // Like the engine: an inactive or non-interactable field takes no focus.
    public void ActivateInputField() { if (isActiveAndEnabled && interactable) isFocused = true; }
    public void DeactivateInputField() => isFocused = false;
    public UnityEvent<string> onValueChanged = new(), onSubmit = new();
}
