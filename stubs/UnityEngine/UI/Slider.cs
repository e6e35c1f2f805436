// Stand-in for the Unity engine: Slider and Scrollbar, values clamped to their range that fire onValueChanged and move their fill and handle anchors.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_FillRect;
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }
        public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); UpdateVisuals(); } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }

        public float normalizedValue
        {
            get { return Mathf.Abs(m_MaxValue - m_MinValue) < 1e-6f ? 0f : Mathf.Clamp01((value - m_MinValue) / (m_MaxValue - m_MinValue)); }
            set { this.value = m_MinValue + (m_MaxValue - m_MinValue) * Mathf.Clamp01(value); }
        }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }

        int Axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }
        bool Reversed { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }

        void UpdateVisuals()
        {
            float n = normalizedValue;
            if (m_FillRect != null)
            {
                // Only the slider's own axis of each anchor is written, and the other axis keeps
                // whatever it held. Unity's Slider instead starts the fill and the handle from
                // anchors 0 and 1 on the other axis. When the fill is a Filled Image, Unity sets
                // its fillAmount rather than moving anchors.
                Vector2 min = m_FillRect.anchorMin, max = m_FillRect.anchorMax;
                if (Reversed) { min[Axis] = 1f - n; max[Axis] = 1f; }
                else { min[Axis] = 0f; max[Axis] = n; }
                m_FillRect.anchorMin = min;
                m_FillRect.anchorMax = max;
            }
            if (m_HandleRect != null)
            {
                Vector2 min = m_HandleRect.anchorMin, max = m_HandleRect.anchorMax;
                min[Axis] = max[Axis] = Reversed ? 1f - n : n;
                m_HandleRect.anchorMin = min;
                m_HandleRect.anchorMax = max;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }

        /// <summary>
        /// With no pointer-down handler, a click does not jump the value. A drag also maps the
        /// pointer straight to the value, ignoring where on the handle it began, whereas Unity
        /// keeps that offset from the press.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            var area = (m_HandleRect != null ? m_HandleRect.parent : m_FillRect != null ? m_FillRect.parent : null) as RectTransform;
            if (area == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out var local)) return;
            var r = area.rect;
            float size = Axis == 0 ? r.width : r.height;
            if (size <= 0f) return;
            float n = Mathf.Clamp01(((Axis == 0 ? local.x - r.xMin : local.y - r.yMin)) / size);
            normalizedValue = Reversed ? 1f - n : n;
        }
    }

    /// <summary>
    /// This scrollbar only holds a clamped value and size. It never moves its handle, takes no
    /// steps and answers no drag or click. Unity's Scrollbar places its handle from value and size,
    /// rounds to numberOfSteps and handles pointer input.
    /// </summary>
    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_Value;
        [SerializeField] float m_Size = 0.2f;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float value { get { return m_Value; } set { Set(value, true); } }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        void Set(float input, bool sendCallback)
        {
            input = Mathf.Clamp01(input);
            if (m_Value == input) return;
            m_Value = input;
            if (sendCallback) m_OnValueChanged.Invoke(input);
        }
    }
}
