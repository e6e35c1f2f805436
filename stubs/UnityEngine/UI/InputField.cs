// Stand-in for the Unity engine: InputField, holding its text (validated and cut to the character limit) and firing onValueChanged and onEndEdit.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = string.Empty;
        bool m_Focused;

        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; ApplyContentType(); } }
        public InputType inputType { get { return m_InputType; } set { m_InputType = value; } }
        public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
        public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }
        public bool multiLine { get { return m_LineType != LineType.SingleLine; } }
        public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public bool isFocused { get { return m_Focused; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) SetText(m_Text, true);
            }
        }

        public string text { get { return m_Text; } set { SetText(value, true); } }

        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        void ApplyContentType()
        {
            // This switch has no Password case, so Password keeps the previous character
            // validation, where Unity sets it to None. Autocorrected gets InputType.Standard here
            // instead of Unity's AutoCorrect. No content type forces lineType to SingleLine, as
            // Unity does for the numeric, name, email, password and pin types.
            switch (m_ContentType)
            {
                case ContentType.Standard: case ContentType.Autocorrected: case ContentType.Custom: m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.IntegerNumber: case ContentType.Pin: m_CharacterValidation = CharacterValidation.Integer; break;
                case ContentType.DecimalNumber: m_CharacterValidation = CharacterValidation.Decimal; break;
                case ContentType.Alphanumeric: m_CharacterValidation = CharacterValidation.Alphanumeric; break;
                case ContentType.Name: m_CharacterValidation = CharacterValidation.Name; break;
                case ContentType.EmailAddress: m_CharacterValidation = CharacterValidation.EmailAddress; break;
            }
            if (m_ContentType != ContentType.Custom) m_InputType = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? InputType.Password : InputType.Standard;
            UpdateLabel();
        }

        /// <summary>
        /// Unity's Name validation also corrects capital letters, and its EmailAddress validation
        /// refuses a second '@' or two dots in a row. This stub only keeps or drops each character
        /// and never changes its case.
        /// </summary>
        bool Accepts(StringBuilder sofar, char c)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer: return char.IsDigit(c) || (c == '-' && sofar.Length == 0);
                case CharacterValidation.Decimal: return char.IsDigit(c) || (c == '-' && sofar.Length == 0) || (c == '.' && sofar.ToString().IndexOf('.') < 0);
                case CharacterValidation.Alphanumeric: return char.IsLetterOrDigit(c);
                case CharacterValidation.Name: return char.IsLetter(c) || c == ' ' || c == '\'' || c == '-';
                case CharacterValidation.EmailAddress: return char.IsLetterOrDigit(c) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(c) >= 0;
                default: return true;
            }
        }

        void SetText(string value, bool sendCallback)
        {
            value = (value ?? string.Empty).Replace("\0", "");
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            var accepted = new StringBuilder();
            foreach (var c in value)
            {
                if (m_CharacterLimit > 0 && accepted.Length >= m_CharacterLimit) break;
                if (Accepts(accepted, c)) accepted.Append(c);
            }
            value = accepted.ToString();
            if (m_Text == value) { UpdateLabel(); return; }
            m_Text = value;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_InputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        /// <summary>
        /// Here focusing only sets the flag, with no caret or typed input, so text changes only
        /// through text and SetTextWithoutNotify.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_Focused = true;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            m_Focused = false;
            base.OnDisable();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (m_Focused) DeactivateInputField();
            else ActivateInputField();
        }
    }
}
