// Plain stand-in for Unity's UnityEngine.UI (not the real engine): the UI components the game
// touches, as plain MonoBehaviours holding their values. Nothing is drawn or laid out.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The components only store the values they are given, apart from the Slider's clamp; Unity's
    /// graphic setters also mark the graphic for redraw.
    /// </summary>
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private Material m_Material;

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public Material material { get { return m_Material; } set { m_Material = value; } }
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value; } }
    }

    public class Button : MonoBehaviour
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        /// <summary>The host's tap invokes it.</summary>
        public ButtonClickedEvent onClick
        {
            get { return m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); }
        }
    }

    public class Slider : MonoBehaviour
    {
        [SerializeField] private float m_Value;
        [SerializeField] private RectTransform m_FillRect;

        /// <summary>
        /// Clamps to 0..1 and raises nothing, while Unity's Slider clamps to minValue..maxValue and
        /// invokes onValueChanged.
        /// </summary>
        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
        public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; } }
    }

    /// <summary>Vertical scrolling only: the content's anchored y runs from 0 (top, normalized
    /// position 1) to content height minus the scroll view's height (bottom, 0).</summary>
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private RectTransform m_Content;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }

        private float Range
        {
            get
            {
                RectTransform view = GetComponent<RectTransform>();
                return m_Content == null || view == null ? 0f : Mathf.Max(0f, m_Content.sizeDelta.y - view.sizeDelta.y);
            }
        }

        public float verticalNormalizedPosition
        {
            get { return Range > 0f ? 1f - m_Content.anchoredPosition.y / Range : 1f; }
            set { SetContentY((1f - value) * Range); }
        }

        private void SetContentY(float y)
        {
            if (m_Content != null)
            {
                m_Content.anchoredPosition = new Vector2(m_Content.anchoredPosition.x, Mathf.Clamp(y, 0f, Range));
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (isActiveAndEnabled && m_Content != null)
            {
                // The content stops hard at 0 and Range, while Unity's ScrollRect by default
                // overshoots elastically and keeps moving by inertia after the drag.
                SetContentY(m_Content.anchoredPosition.y + eventData.delta.y);
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
    }

    public class ContentSizeFitter : MonoBehaviour
    {
    }

    public class ToggleGroup : MonoBehaviour
    {
    }
}
