// Stand-in for the Unity engine: the interactive UI components (UnityEngine.UI).
// The console clicks buttons and toggles and types into input fields through IConsoleControl; the components
// then behave as after a touch or typing: onClick, a toggle switch, onValueChanged/onEndEdit/onSubmit.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        Color m_NormalColor;
        Color m_HighlightedColor;
        Color m_PressedColor;
        Color m_SelectedColor;
        Color m_DisabledColor;
        float m_ColorMultiplier;
        float m_FadeDuration;

        public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }

        public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }

        public Color pressedColor { get { return m_PressedColor; } set { m_PressedColor = value; } }

        public Color selectedColor { get { return m_SelectedColor; } set { m_SelectedColor = value; } }

        public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }

        public float colorMultiplier { get { return m_ColorMultiplier; } set { m_ColorMultiplier = value; } }

        public float fadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    m_NormalColor = new Color32(255, 255, 255, 255),
                    m_HighlightedColor = new Color32(245, 245, 245, 255),
                    m_PressedColor = new Color32(200, 200, 200, 255),
                    m_SelectedColor = new Color32(245, 245, 245, 255),
                    m_DisabledColor = new Color32(200, 200, 200, 128),
                    m_ColorMultiplier = 1f,
                    m_FadeDuration = 0.1f
                };
            }
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor
                && selectedColor == other.selectedColor && disabledColor == other.disabledColor
                && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
        }

        public override bool Equals(object obj)
        {
            return obj is ColorBlock other && Equals(other);
        }

        public override int GetHashCode()
        {
            return normalColor.GetHashCode();
        }

        public static bool operator ==(ColorBlock a, ColorBlock b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ColorBlock a, ColorBlock b)
        {
            return !a.Equals(b);
        }
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        bool m_Interactable = true;
        bool hasSelection;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public Transition transition { get; set; } = Transition.ColorTint;

        public Graphic targetGraphic { get; set; }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        public Animator animator
        {
            get { return GetComponent<Animator>(); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                    return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        // Interactable, and no CanvasGroup above it forbids it.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled)
                        continue;
                    if (!g.interactable)
                        return false;
                    if (g.ignoreParentGroups)
                        return true;
                }
            }
            return true;
        }

        protected bool IsHighlighted()
        {
            return false;
        }

        protected bool IsPressed()
        {
            return false;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
        }

        internal bool HasSelection
        {
            get { return hasSelection; }
        }

        internal string State
        {
            get { return IsInteractable() ? "" : " (not interactable)"; }
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler, IConsoleControl
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        void Press()
        {
            if (!IsActive() || !IsInteractable())
                return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }

        public string Describe()
        {
            return "Button" + State;
        }

        public bool OnConsoleClick()
        {
            return ConsoleUI.Click(this);
        }

        public bool OnConsoleType(string text)
        {
            return false;
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler, IConsoleControl
    {
        public enum ToggleTransition
        {
            None,
            Fade
        }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        ToggleGroup m_Group;
        bool m_IsOn;

        public ToggleTransition toggleTransition = ToggleTransition.Fade;

        public Graphic graphic;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null)
                    m_Group.UnregisterToggle(this);
                m_Group = value;
                if (value != null)
                {
                    value.RegisterToggle(this);
                    if (m_IsOn && IsActive())
                        value.NotifyToggleOn(this);
                }
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        // A group that may not be left with all toggles off keeps this one on.
        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback)
                onValueChanged.Invoke(m_IsOn);
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
                return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }

        public string Describe()
        {
            return "Toggle " + (m_IsOn ? "on" : "off") + State;
        }

        public bool OnConsoleClick()
        {
            return ConsoleUI.Click(this);
        }

        public bool OnConsoleType(string text)
        {
            return false;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
                m_Toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (!m_Toggles.Contains(toggle))
                throw new ArgumentException("Toggle " + toggle + " is not part of ToggleGroup " + this);
            foreach (Toggle other in m_Toggles.ToArray())
            {
                if (other == toggle || other == null)
                    continue;
                if (sendCallback)
                    other.isOn = false;
                else
                    other.SetIsOnWithoutNotify(false);
            }
        }

        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
                m_Toggles[0].isOn = true;
        }

        public bool AnyTogglesOn()
        {
            foreach (Toggle t in m_Toggles)
            {
                if (t != null && t.isOn)
                    return true;
            }
            return false;
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            var on = new List<Toggle>();
            foreach (Toggle t in m_Toggles)
            {
                if (t != null && t.isOn)
                    on.Add(t);
            }
            return on;
        }

        public Toggle GetFirstActiveToggle()
        {
            foreach (Toggle t in ActiveToggles())
                return t;
            return null;
        }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = allowSwitchOff;
            allowSwitchOff = true;
            foreach (Toggle t in m_Toggles.ToArray())
            {
                if (t == null)
                    continue;
                if (sendCallback)
                    t.isOn = false;
                else
                    t.SetIsOnWithoutNotify(false);
            }
            allowSwitchOff = old;
        }
    }

    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        float m_MinValue;
        float m_MaxValue = 1f;
        float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public RectTransform fillRect { get; set; }

        public RectTransform handleRect { get; set; }

        public Direction direction { get; set; }

        public bool wholeNumbers { get; set; }

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public virtual float value
        {
            get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (wholeNumbers)
                v = Mathf.Round(v);
            if (m_Value == v)
                return;
            m_Value = v;
            if (sendCallback)
                onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        float m_Value;
        float m_Size = 0.2f;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public RectTransform handleRect { get; set; }

        public Direction direction { get; set; }

        public int numberOfSteps { get; set; }

        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp01(input);
            if (numberOfSteps > 1)
                v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
            if (m_Value == v)
                return;
            m_Value = v;
            if (sendCallback)
                onValueChanged.Invoke(v);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        Vector2 m_Position = new Vector2(0f, 1f);

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        public float elasticity { get; set; } = 0.1f;

        public bool inertia { get; set; } = true;

        public float decelerationRate { get; set; } = 0.135f;

        public float scrollSensitivity { get; set; } = 1f;

        public Scrollbar horizontalScrollbar { get; set; }

        public Scrollbar verticalScrollbar { get; set; }

        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }

        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }

        public Vector2 velocity { get; set; }

        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return m_Position; }
            set
            {
                Vector2 v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v == m_Position)
                    return;
                m_Position = v;
                onValueChanged.Invoke(v);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_Position.x; }
            set { normalizedPosition = new Vector2(value, m_Position.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_Position.y; }
            set { normalizedPosition = new Vector2(m_Position.x, value); }
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }
    }

    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler, IConsoleControl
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

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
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

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class EndEditEvent : UnityEvent<string>
        {
        }

        string m_Text = "";
        bool focused;

        public Text textComponent;

        public Graphic placeholder;

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit = new SubmitEvent();

        public SubmitEvent onSubmit = new SubmitEvent();

        public int characterLimit { get; set; }

        public ContentType contentType { get; set; }

        public LineType lineType { get; set; }

        public InputType inputType { get; set; }

        public CharacterValidation characterValidation { get; set; }

        public bool readOnly { get; set; }

        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);

        public bool customCaretColor { get; set; }

        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);

        public int caretPosition { get; set; }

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

        public void DeactivateInputField()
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

        public void ForceLabelUpdate()
        {
            if (textComponent != null)
                textComponent.text = m_Text;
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

        // Typing replaces the text (as far as the content type allows) and ends the edit with Enter.
        public bool OnConsoleType(string input)
        {
            if (!IsActive() || !IsInteractable() || readOnly)
                return false;
            Select();
            ActivateInputField();
            text = TextFilter.Keep(input, contentType == ContentType.IntegerNumber || contentType == ContentType.Pin, contentType == ContentType.DecimalNumber, contentType == ContentType.Alphanumeric);
            focused = false;
            onEndEdit.Invoke(m_Text);
            onSubmit.Invoke(m_Text);
            return true;
        }
    }

    // What typed characters an input field's content type lets in.
    internal static class TextFilter
    {
        internal static string Keep(string input, bool integer, bool decimalNumber, bool alphanumeric)
        {
            input = input ?? "";
            if (!integer && !decimalNumber && !alphanumeric)
                return input;
            var sb = new System.Text.StringBuilder();
            foreach (char c in input)
            {
                if (char.IsDigit(c))
                    sb.Append(c);
                else if ((integer || decimalNumber) && c == '-' && sb.Length == 0)
                    sb.Append(c);
                else if (decimalNumber && (c == '.' || c == ',') && sb.ToString().IndexOfAny(new[] { '.', ',' }) < 0)
                    sb.Append(c);
                else if (alphanumeric && char.IsLetter(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(Sprite image)
            {
                this.image = image;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }

            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        int m_Value;

        public List<OptionData> options = new List<OptionData>();

        public DropdownEvent onValueChanged = new DropdownEvent();

        public Text captionText;

        public Image captionImage;

        public Text itemText;

        public Image itemImage;

        public RectTransform template { get; set; }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        void Set(int input, bool sendCallback)
        {
            int v = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
            if (v == m_Value)
                return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback)
                onValueChanged.Invoke(v);
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = options.Count > 0 && m_Value < options.Count ? options[m_Value].text ?? "" : "";
            if (captionImage != null)
                captionImage.sprite = options.Count > 0 && m_Value < options.Count ? options[m_Value].image : null;
        }

        public void AddOptions(List<OptionData> newOptions)
        {
            options.AddRange(newOptions);
            RefreshShownValue();
        }

        public void AddOptions(List<string> newOptions)
        {
            foreach (string s in newOptions)
                options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> newOptions)
        {
            foreach (Sprite s in newOptions)
                options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void Show()
        {
        }

        public void Hide()
        {
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
