// Stand-in for the Unity engine's UI module (UnityEngine.UI and the canvas types): plain state (not the real engine).
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour { }
}

namespace UnityEngine.UI
{
    public class UIBehaviour : MonoBehaviour { }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite, overrideSprite;
    }

    public class GraphicRaycaster : UIBehaviour { }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new();
    }

    public class Scrollbar : Selectable
    {
        public RectTransform handleRect;
        public UnityEvent<float> onValueChanged = new();
        float m_Value;

        // Like the engine: kept within 0..1, and a change raises onValueChanged.
        public float value
        {
            get => m_Value;
            set
            {
                value = Mathf.Clamp01(value);
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

        public RectTransform content;
        public bool horizontal = true, vertical = true;
        public float scrollSensitivity = 1;
        public Scrollbar verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;
        /// <summary>
        /// A plain field in this stub: setting it moves no content and updates no scrollbar, unlike
        /// Unity's ScrollRect, where this property is computed from the content bounds and setting
        /// it shifts the content.
        /// </summary>
        public float verticalNormalizedPosition = 1;
    }

    public class HorizontalLayoutGroup : UIBehaviour
    {
        public float spacing;
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor = new(0, 0, 0, 0.5f);
        public Vector2 effectDistance = new(1, -1);
    }
}
