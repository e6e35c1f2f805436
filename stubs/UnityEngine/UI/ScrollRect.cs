// Stand-in for the Unity engine: ScrollRect, moving its content so the normalised position asked for is shown (drags move it directly, with no inertia).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        /// <summary>
        /// Nothing in this stub sets a non-zero velocity, and a value set from outside moves
        /// nothing. In Unity, drags update it and it decays over time.
        /// </summary>
        Vector2 m_Velocity;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        RectTransform ViewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

        // The content's extent along one axis, in the view's local space.
        bool ContentRange(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            contentMin = contentSize = viewMin = viewSize = 0f;
            var view = ViewRect;
            if (m_Content == null || view == null) return false;
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            float min = float.MaxValue, max = float.MinValue;
            foreach (var corner in corners)
            {
                var local = view.InverseTransformPoint(corner);
                float v = axis == 0 ? local.x : local.y;
                min = Mathf.Min(min, v);
                max = Mathf.Max(max, v);
            }
            var viewRect = view.rect;
            contentMin = min;
            contentSize = max - min;
            viewMin = axis == 0 ? viewRect.xMin : viewRect.yMin;
            viewSize = axis == 0 ? viewRect.width : viewRect.height;
            return true;
        }

        float GetNormalized(int axis)
        {
            if (!ContentRange(axis, out var contentMin, out var contentSize, out var viewMin, out var viewSize)) return 0f;
            if (contentSize <= viewSize) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        void SetNormalized(float value, int axis)
        {
            if (!ContentRange(axis, out var contentMin, out var contentSize, out var viewMin, out var viewSize)) return;
            var before = normalizedPosition;
            float offset = viewMin - value * (contentSize - viewSize) - contentMin;
            var view = ViewRect;
            var localShift = new Vector3(axis == 0 ? offset : 0f, axis == 1 ? offset : 0f, 0f);
            var worldShift = view.TransformVector(localShift);
            m_Content.position = m_Content.position + worldShift;
            var after = normalizedPosition;
            if (after != before) m_OnValueChanged.Invoke(after);
        }

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        public virtual void StopMovement() { m_Velocity = Vector2.zero; }

        protected override void OnDisable()
        {
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { m_Velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            MoveContent(eventData.delta);
        }

        public virtual void OnScroll(PointerEventData eventData) { MoveContent(eventData.scrollDelta * -m_ScrollSensitivity); }

        /// <summary>
        /// Unity adds the offset to the content's anchoredPosition and can hold the content inside
        /// its movement bounds. This stub adds it straight to the world position with no bounds.
        /// For scrolling, this stub negates both axes, while Unity flips only y.
        /// </summary>
        void MoveContent(Vector2 delta)
        {
            if (m_Content == null || !IsActive()) return;
            var move = new Vector3(m_Horizontal ? delta.x : 0f, m_Vertical ? delta.y : 0f, 0f);
            if (move == Vector3.zero) return;
            var before = normalizedPosition;
            m_Content.position = m_Content.position + move;
            var after = normalizedPosition;
            if (after != before) m_OnValueChanged.Invoke(after);
        }
    }
}
