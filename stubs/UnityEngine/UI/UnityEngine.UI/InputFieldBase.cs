// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// What InputField and TMPro's TMP_InputField share (a stand-in's own base, not a Unity type); they
    /// differ only in the type of their text component.
    /// An editable text field. Setting text to a new value raises onValueChanged (the value is
    /// cleaned by the content type and characterLimit) and shows it in textComponent (asterisks for
    /// a password); the placeholder shows while the text is empty. ActivateInputField, Select and a
    /// click focus the field; while focused, the characters of Input.inputString are typed at the
    /// caret (backspace deletes, Return ends a single-line edit, Escape cancels it); leaving the field
    /// raises onEndEdit.
    /// </summary>
    public abstract class InputFieldBase<TText> : Selectable, IPointerClickHandler where TText : Graphic
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public enum InputType
        {
            Standard,
            AutoCorrect,
            Password
        }

        public enum CharacterValidation
        {
            None,
            Integer,
            Decimal,
            Alphanumeric,
            Name,
            EmailAddress
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected TText m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] protected string m_Text = string.Empty;

        private bool m_AllowInput;
        private bool m_WasCanceled;
        private string m_OriginalText = string.Empty;
        private int m_CaretPosition;
        private int m_CaretSelectPosition;

        protected InputFieldBase()
        {
        }

        public TText textComponent
        {
            get { return m_TextComponent; }
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set
            {
                m_Placeholder = value;
                UpdateLabel();
            }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        /// <summary>Raised when Return ends a single-line edit.</summary>
        public SubmitEvent onSubmit
        {
            get { return m_OnSubmit; }
            set { m_OnSubmit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>Setting the content type sets the line type, input type and validation that go with it.</summary>
        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                EnforceContentType();
            }
        }

        public InputType inputType
        {
            get { return m_InputType; }
            set
            {
                m_InputType = value;
                SetToCustom();
            }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                SetText(m_Text, true);
            }
        }

        public bool readOnly
        {
            get { return m_ReadOnly; }
            set { m_ReadOnly = value; }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        /// <summary>True when the last edit ended with Escape.</summary>
        public bool wasCanceled
        {
            get { return m_WasCanceled; }
        }

        public int caretPosition
        {
            get { return m_CaretSelectPosition; }
            set
            {
                selectionAnchorPosition = value;
                selectionFocusPosition = value;
            }
        }

        private int selectionAnchorPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        private int selectionFocusPosition
        {
            get { return m_CaretSelectPosition; }
            set { m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public void MoveTextEnd(bool shift)
        {
            int position = m_Text.Length;
            if (shift)
            {
                selectionFocusPosition = position;
            }
            else
            {
                selectionAnchorPosition = position;
                selectionFocusPosition = position;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EnforceContentType();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        private int ValidationRule()
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer:
                    return TextEditing.Integer;
                case CharacterValidation.Decimal:
                    return TextEditing.Decimal;
                case CharacterValidation.Alphanumeric:
                    return TextEditing.Alphanumeric;
                case CharacterValidation.Name:
                    return TextEditing.Name;
                case CharacterValidation.EmailAddress:
                    return TextEditing.EmailAddress;
            }
            return TextEditing.None;
        }

        private void SetText(string value, bool sendCallback)
        {
            string next = TextEditing.Clean(value, m_LineType == LineType.SingleLine, ValidationRule(), m_CharacterLimit);
            if (m_Text == next)
            {
                return;
            }
            m_Text = next;
            m_CaretPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            m_CaretSelectPosition = Mathf.Clamp(m_CaretSelectPosition, 0, m_Text.Length);
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
            UpdateLabel();
        }

        /// <summary>Shows the text (or asterisks) in the text component and the placeholder while empty.</summary>
        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                // Unity also draws a caret and selection highlight while the field is focused.
                // This stub draws neither, so the caret positions here only steer where typing and
                // backspace act.
                ShowText(m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text);
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }

        private void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard:
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.Autocorrected:
                    m_InputType = InputType.AutoCorrect;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.IntegerNumber:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Integer;
                    break;
                case ContentType.DecimalNumber:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Decimal;
                    break;
                case ContentType.Alphanumeric:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Alphanumeric;
                    break;
                case ContentType.Name:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Name;
                    break;
                case ContentType.EmailAddress:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.EmailAddress;
                    break;
                case ContentType.Password:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Password;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.Pin:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Password;
                    m_CharacterValidation = CharacterValidation.Integer;
                    break;
            }
            UpdateLabel();
        }

        private void SetToCustomIfContentTypeIsNot(params ContentType[] allowedContentTypes)
        {
            if (m_ContentType == ContentType.Custom)
            {
                return;
            }
            foreach (ContentType allowed in allowedContentTypes)
            {
                if (m_ContentType == allowed)
                {
                    return;
                }
            }
            m_ContentType = ContentType.Custom;
        }

        private void SetToCustom()
        {
            if (m_ContentType != ContentType.Custom)
            {
                m_ContentType = ContentType.Custom;
            }
            UpdateLabel();
        }

        /// <summary>Focuses the field at once: it becomes the selection and the caret goes to the end with the text selected.</summary>
        public void ActivateInputField()
        {
            // Unity also returns early when the text component or its font is null, and it does
            // not activate inside this call: it sets a flag and the field activates in its next
            // LateUpdate. This stub needs no text component and activates within the call, so
            // OnSelect and OnPointerClick also focus the field in the same frame.
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (m_AllowInput)
            {
                return;
            }
            EventSystem es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting)
            {
                es.SetSelectedGameObject(gameObject);
            }
            m_AllowInput = true;
            m_OriginalText = m_Text;
            m_WasCanceled = false;
            m_CaretPosition = 0;
            m_CaretSelectPosition = m_Text.Length;
            UpdateLabel();
        }

        /// <summary>Ends the edit: a cancelled edit puts the old text back; onEndEdit is raised.</summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            if (m_WasCanceled)
            {
                text = m_OriginalText;
            }
            m_OnEndEdit.Invoke(m_Text);
            m_CaretPosition = m_CaretSelectPosition = 0;
            UpdateLabel();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            ActivateInputField();
        }

        /// <summary>Types the frame's characters into a focused field.</summary>
        protected virtual void LateUpdate()
        {
            // Unity reads keys from the IMGUI event queue in OnUpdateSelected and also handles
            // arrows, Home, End, Delete and copy, cut and paste shortcuts. This stub reads only
            // Escape and Input.inputString here, so the caret can't be moved by keys and only
            // backspace deletes.
            if (!m_AllowInput || !IsActive())
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                m_WasCanceled = true;
                DeactivateInputField();
                return;
            }
            string typed = Input.inputString;
            if (string.IsNullOrEmpty(typed))
            {
                return;
            }
            foreach (char c in typed)
            {
                if (!m_AllowInput)
                {
                    break;
                }
                if (c == '\n' || c == '\r')
                {
                    if (m_LineType != LineType.MultiLineNewline)
                    {
                        m_OnSubmit.Invoke(m_Text);
                        DeactivateInputField();
                        break;
                    }
                }
                if (m_ReadOnly)
                {
                    continue;
                }
                if (c == '\b')
                {
                    Backspace();
                }
                else
                {
                    Append(c == '\r' ? '\n' : c);
                }
            }
        }

        private void DeleteSelection()
        {
            int start = Math.Min(m_CaretPosition, m_CaretSelectPosition);
            int end = Math.Max(m_CaretPosition, m_CaretSelectPosition);
            if (start == end)
            {
                return;
            }
            m_Text = m_Text.Substring(0, start) + m_Text.Substring(end);
            m_CaretPosition = m_CaretSelectPosition = start;
        }

        private void Backspace()
        {
            if (m_CaretPosition != m_CaretSelectPosition)
            {
                DeleteSelection();
            }
            else if (m_CaretPosition > 0)
            {
                m_Text = m_Text.Remove(m_CaretPosition - 1, 1);
                m_CaretPosition = m_CaretSelectPosition = m_CaretPosition - 1;
            }
            else
            {
                return;
            }
            m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        private void Append(char input)
        {
            int start = Math.Min(m_CaretPosition, m_CaretSelectPosition);
            int end = Math.Max(m_CaretPosition, m_CaretSelectPosition);
            string rest = m_Text.Substring(0, start) + m_Text.Substring(end);
            if (m_CharacterLimit > 0 && rest.Length >= m_CharacterLimit)
            {
                return;
            }
            // In Unity, a set onValidateInput handler gets each typed character first, and the
            // characterValidation rule applies only when no handler is set. This stub has only the
            // rule, passed through TextEditing.Validate.
            char c = TextEditing.Validate(rest, start, input, ValidationRule());
            if (c == '\0' || (c == '\n' && m_LineType == LineType.SingleLine))
            {
                return;
            }
            m_Text = rest.Insert(start, c.ToString());
            m_CaretPosition = m_CaretSelectPosition = start + 1;
            m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        /// <summary>Shows the field's text in its text component.</summary>
        protected abstract void ShowText(string shown);
    }
}
