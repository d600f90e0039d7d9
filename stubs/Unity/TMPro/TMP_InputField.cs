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

        public enum InputType
        {
            Standard,
            AutoCorrect,
            Password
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

        [Serializable]
        public class TextSelectionEvent : UnityEvent<string, int, int>
        {
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        string m_Text = "";
        bool focused;

        public TMP_Text textComponent;

        public Graphic placeholder;

        public RectTransform textViewport;

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit = new SubmitEvent();

        public SubmitEvent onSubmit = new SubmitEvent();

        public SelectionEvent onSelect = new SelectionEvent();

        public SelectionEvent onDeselect = new SelectionEvent();

        public TextSelectionEvent onTextSelection = new TextSelectionEvent();

        public TextSelectionEvent onEndTextSelection = new TextSelectionEvent();

        public OnValidateInput onValidateInput;

        public int characterLimit { get; set; }

        public ContentType contentType { get; set; }

        public InputType inputType { get; set; }

        public LineType lineType { get; set; }

        public CharacterValidation characterValidation { get; set; }

        public bool readOnly { get; set; }

        public bool richText { get; set; } = true;

        public bool isRichTextEditingAllowed { get; set; }

        public bool shouldHideMobileInput { get; set; }

        public bool shouldHideSoftKeyboard { get; set; }

        public bool onFocusSelectAll { get; set; } = true;

        public bool resetOnDeActivation { get; set; } = true;

        public bool restoreOriginalTextOnEscape { get; set; } = true;

        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);

        public bool customCaretColor { get; set; }

        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);

        public int caretWidth { get; set; } = 1;

        public float caretBlinkRate { get; set; } = 0.85f;

        public float pointSize { get; set; } = 36f;

        public TMP_FontAsset fontAsset { get; set; }

        public int caretPosition { get; set; }

        public int stringPosition
        {
            get { return caretPosition; }
            set { caretPosition = value; }
        }

        public int selectionAnchorPosition { get; set; }

        public int selectionFocusPosition { get; set; }

        public bool multiLine
        {
            get { return lineType != LineType.SingleLine; }
        }

        public bool isFocused
        {
            get { return focused; }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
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

        public void MoveTextEnd(bool shift)
        {
            caretPosition = m_Text.Length;
        }

        public void MoveTextStart(bool shift)
        {
            caretPosition = 0;
        }

        public void MoveToEndOfLine(bool shift, bool ctrl)
        {
            caretPosition = m_Text.Length;
        }

        public void MoveToStartOfLine(bool shift, bool ctrl)
        {
            caretPosition = 0;
        }

        public void ForceLabelUpdate()
        {
            if (textComponent != null)
                textComponent.text = m_Text;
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
