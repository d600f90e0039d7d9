// Stand-in for TextMeshPro (TMPro): TMP_InputField.
// Setting text fires onValueChanged and shows the text in textComponent. The console types into it:
// the typed text replaces the old one (as far as the content type allows), then onEndEdit and onSubmit run,
// as after typing and Enter.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler, IConsoleControl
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

        public enum CharacterValidation
        {
            None,
            Digit,
            Integer,
            Decimal,
            Alphanumeric,
            Name,
            Regex,
            EmailAddress,
            CustomValidator
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        string m_Text = "";
        bool focused;

        public TMP_Text textComponent;

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit = new SubmitEvent();

        public SubmitEvent onSubmit = new SubmitEvent();

        public SelectionEvent onSelect = new SelectionEvent();

        public SelectionEvent onDeselect = new SelectionEvent();

        public OnValidateInput onValidateInput;

        public int characterLimit { get; set; }

        public ContentType contentType { get; set; }

        public LineType lineType { get; set; }

        public CharacterValidation characterValidation { get; set; }

        public bool readOnly { get; set; }

        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);

        public int caretPosition { get; set; }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (lineType == LineType.SingleLine)
                value = value.Replace("\n", "").Replace("\t", "");
            if (characterLimit > 0 && value.Length > characterLimit)
                value = value.Substring(0, characterLimit);
            if (m_Text == value)
                return;
            m_Text = value;
            if (textComponent != null)
                textComponent.text = value;
            caretPosition = value.Length;
            if (sendCallback)
                onValueChanged.Invoke(value);
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            focused = true;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!focused)
                return;
            focused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;
            if (!focused)
                ActivateInputField();
        }

        public string Describe()
        {
            return "Input " + ConsoleUI.Quote(m_Text) + (readOnly ? " (read-only)" : "") + State;
        }

        public bool OnConsoleClick()
        {
            return ConsoleUI.Click(this);
        }

        public bool OnConsoleType(string input)
        {
            if (!IsActive() || !IsInteractable() || readOnly)
                return false;
            Select();
            ActivateInputField();
            input = TextFilter.Keep(input,
                contentType == ContentType.IntegerNumber || contentType == ContentType.Pin || characterValidation == CharacterValidation.Integer || characterValidation == CharacterValidation.Digit,
                contentType == ContentType.DecimalNumber || characterValidation == CharacterValidation.Decimal,
                contentType == ContentType.Alphanumeric || characterValidation == CharacterValidation.Alphanumeric);
            if (onValidateInput != null)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char c in input)
                {
                    char kept = onValidateInput(sb.ToString(), sb.Length, c);
                    if (kept != '\0')
                        sb.Append(kept);
                }
                input = sb.ToString();
            }
            text = input;
            focused = false;
            onEndEdit.Invoke(m_Text);
            onSubmit.Invoke(m_Text);
            return true;
        }
    }
}
