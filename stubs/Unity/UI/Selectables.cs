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
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        bool m_Interactable = true;
        bool hasSelection;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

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
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        ToggleGroup m_Group;
        bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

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

        public bool AnyTogglesOn()
        {
            foreach (Toggle t in m_Toggles)
            {
                if (t != null && t.isOn)
                    return true;
            }
            return false;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        Vector2 m_Position = new Vector2(0f, 1f);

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
}
