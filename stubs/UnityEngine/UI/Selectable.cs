// Stand-in for the Unity engine: Selectable (interactable state, colour tint and sprite swap), Button and the ColorBlock, Navigation and SpriteState settings.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255),
                    highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255),
                    selectedColor = new Color32(245, 245, 245, 255),
                    disabledColor = new Color32(200, 200, 200, 128),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f,
                };
            }
        }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite;
        public Sprite pressedSprite;
        public Sprite selectedSprite;
        public Sprite disabledSprite;
    }

    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
        public bool wrapAround;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;

        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] SpriteState m_SpriteState;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        bool m_PointerInside;
        bool m_PointerDown;
        bool m_HasSelection;

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public Transition transition { get { return m_Transition; } set { m_Transition = value; ApplyState(true); } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; ApplyState(true); } }
        public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; ApplyState(true); } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; ApplyState(true); } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                var system = EventSystem.current;
                if (!value && system != null && system.currentSelectedGameObject == gameObject) system.SetSelectedGameObject(null);
                ApplyState(false);
            }
        }

        // Parent CanvasGroups can switch interaction off, up to one that ignores its parents.
        bool GroupsAllowInteraction()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        public virtual bool IsInteractable() { return m_Interactable && GroupsAllowInteraction(); }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (m_PointerDown) return SelectionState.Pressed;
                if (m_HasSelection) return SelectionState.Selected;
                if (m_PointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            var system = EventSystem.current;
            m_HasSelection = system != null && system.currentSelectedGameObject == gameObject;
            ApplyState(true);
        }

        protected override void OnDisable()
        {
            m_PointerInside = m_PointerDown = m_HasSelection = false;
            ApplyState(true);
            base.OnDisable();
        }

        void ApplyState(bool instant)
        {
            if (!isActiveAndEnabled) return;
            DoStateTransition(currentSelectionState, instant);
        }

        /// <summary>
        /// The Animation transition does nothing in this stub, where Unity sets the animator
        /// trigger for the new state.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (m_Transition == Transition.ColorTint)
            {
                Color tint;
                switch (state)
                {
                    case SelectionState.Highlighted: tint = m_Colors.highlightedColor; break;
                    case SelectionState.Pressed: tint = m_Colors.pressedColor; break;
                    case SelectionState.Selected: tint = m_Colors.selectedColor; break;
                    case SelectionState.Disabled: tint = m_Colors.disabledColor; break;
                    default: tint = m_Colors.normalColor; break;
                }
                if (m_TargetGraphic != null) m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
            }
            else if (m_Transition == Transition.SpriteSwap)
            {
                Sprite swap;
                switch (state)
                {
                    case SelectionState.Highlighted: swap = m_SpriteState.highlightedSprite; break;
                    case SelectionState.Pressed: swap = m_SpriteState.pressedSprite; break;
                    case SelectionState.Selected: swap = m_SpriteState.selectedSprite; break;
                    case SelectionState.Disabled: swap = m_SpriteState.disabledSprite; break;
                    default: swap = null; break;
                }
                if (image != null) image.overrideSprite = swap;
            }
        }

        public virtual void Select()
        {
            var system = EventSystem.current;
            if (system == null || system.alreadySelecting) return;
            system.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// This stub does nothing with move events, whereas Unity selects the neighbouring
        /// Selectable in the move direction.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData) { }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            var system = EventSystem.current;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && system != null) system.SetSelectedGameObject(gameObject, eventData);
            m_PointerDown = true;
            ApplyState(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_PointerDown = false;
            ApplyState(false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { m_PointerInside = true; ApplyState(false); }
        public virtual void OnPointerExit(PointerEventData eventData) { m_PointerInside = false; ApplyState(false); }
        public virtual void OnSelect(BaseEventData eventData) { m_HasSelection = true; ApplyState(false); }
        public virtual void OnDeselect(BaseEventData eventData) { m_HasSelection = false; ApplyState(false); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        /// <summary>
        /// Unity also shows the Pressed state after a submit and fades back afterwards. This stub
        /// only invokes onClick, with no state change.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }
}
