// Stand-in for the Unity engine: the interactive UI components (UnityEngine.UI).
// The console clicks buttons and toggles and types into input fields through IConsoleControl; the components
// then behave as after a touch or typing: onClick, a toggle switch, onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color pressedColor { get; set; }
    }

    // Nothing here reads the selection (there is no keyboard navigation), so Select does nothing.
    public class Selectable : MonoBehaviour
    {
        public ColorBlock colors { get; set; }

        public bool interactable { get; set; } = true;

        /// <summary>
        /// Only the interactable flag counts in this stub. Unity's Selectable.IsInteractable also
        /// gives false when a parent CanvasGroup disallows interaction.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return interactable;
        }

        public virtual void Select()
        {
        }

        internal string State
        {
            get { return IsInteractable() ? "" : " (not interactable)"; }
        }
    }

    public class Button : Selectable, IPointerClickHandler, IConsoleControl
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable())
                onClick.Invoke();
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

    public class Toggle : Selectable, IPointerClickHandler, IConsoleControl
    {
        bool m_IsOn;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            if (sendCallback)
                onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable())
                isOn = !isOn;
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

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        public Vector2 normalizedPosition { get; set; } = new Vector2(0f, 1f);
    }
}
