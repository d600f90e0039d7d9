// Stand-in for TextMeshPro (TMPro): TMP_InputField (single line).
// Setting text fires onValueChanged and shows the text in textComponent. The console types into it: the typed
// text replaces the old one, as after typing and Enter.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IConsoleControl
    {
        string m_Text = "";

        public TMP_Text textComponent;

        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public int characterLimit { get; set; }

        public bool readOnly { get; set; }

        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);

        public string text
        {
            get { return m_Text; }
            set
            {
                value = (value ?? "").Replace("\n", "").Replace("\t", "");
                if (characterLimit > 0 && value.Length > characterLimit)
                    value = value.Substring(0, characterLimit);
                if (m_Text == value)
                    return;
                m_Text = value;
                if (textComponent != null)
                    textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        // The console types into a field without focusing it first.
        public void ActivateInputField()
        {
        }

        public string Describe()
        {
            return "Input " + ConsoleUI.Quote(m_Text) + (readOnly ? " (read-only)" : "") + State;
        }

        public bool OnConsoleClick()
        {
            return true;
        }

        public bool OnConsoleType(string input)
        {
            if (!isActiveAndEnabled || !IsInteractable() || readOnly)
                return false;
            text = input;
            return true;
        }
    }
}
