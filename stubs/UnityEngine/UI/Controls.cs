// Stand-in for the Unity engine (UnityEngine.UI controls, Canvas and its scaler): a button, slider
// or scroll view keeps its state and raises its events when the host clicks, slides or drags it.
// Not Unity's source.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The click fires for any pointer button and checks only this object's flags. Unity's
            // Button reacts only to the left button, and its interactable check also honours
            // enclosing CanvasGroups.
            if (IsActive() && interactable) m_OnClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set => m_MinValue = value;
        }

        public float maxValue
        {
            get => m_MaxValue;
            set => m_MaxValue = value;
        }

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>Setting the value clamps it and raises onValueChanged when it changes.</summary>
        public virtual float value
        {
            get => m_Value;
            set
            {
                var clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == m_Value) return;
                m_Value = clamped;
                m_OnValueChanged.Invoke(clamped);
            }
        }
    }

    public class ScrollRect : UIBehaviour, IDragHandler, IScrollHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public bool horizontal
        {
            get => m_Horizontal;
            set => m_Horizontal = value;
        }

        public bool vertical
        {
            get => m_Vertical;
            set => m_Vertical = value;
        }

        public ScrollRectEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        protected RectTransform viewRect => viewport != null ? viewport : (RectTransform)transform;

        [SerializeField] private Scrollbar m_VerticalScrollbar;

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set => m_VerticalScrollbar = value;
        }

        public Vector2 velocity { get; set; }

        public void StopMovement() => velocity = Vector2.zero;

        protected void SetDirty()
        {
        }

        protected virtual void LateUpdate()
        {
        }

        /// <summary>Moves the content by the drag along the allowed axes.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (content == null) return;
            var delta = new Vector2(horizontal ? eventData.delta.x : 0f, vertical ? eventData.delta.y : 0f);
            content.anchoredPosition += delta;
            // The drag moves the content by the raw delta, with no bounds, elasticity or
            // begin-drag step. The event passes anchoredPosition, whereas Unity's onValueChanged
            // passes the 0 to 1 normalizedPosition.
            m_OnValueChanged.Invoke(content.anchoredPosition);
        }

        /// <summary>
        /// Does nothing here, while Unity's ScrollRect moves the content by the scroll-wheel delta.
        /// </summary>
        public virtual void OnScroll(PointerEventData eventData)
        {
        }
    }

    public class Scrollbar : Selectable
    {
    }

    /// <summary>
    /// Only stores its settings; unlike Unity, it never sets the canvas scale factor, so the rects
    /// do not change with it.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize,
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            Expand,
            Shrink,
        }

        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800, 600);

        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;

        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set => m_ReferenceResolution = value;
        }
    }

    public class GraphicRaycaster : UIBehaviour
    {
        public enum BlockingObjects
        {
            None,
            TwoD,
            ThreeD,
            All,
        }

        public bool ignoreReversedGraphics { get; set; }
        public BlockingObjects blockingObjects { get; set; }
    }
}
