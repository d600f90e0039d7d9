// Stand-in for the Unity engine: the drawable UI components (UnityEngine.UI) and CanvasGroup.
// Nothing is drawn; they keep what is set on them. Texts and filled images describe themselves to the console,
// and a console click on a UI object reaches its pointer-click handlers, as a touch would.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;

        public float alpha
        {
            get { return alphaValue; }
            set { alphaValue = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;

        public bool ignoreParentGroups { get; set; }
    }
}

namespace UnityEngine.UI
{
    // The console's side of the UI.
    internal static class ConsoleUI
    {
        // A console click on a UI object reaches the first pointer-click handler from the object upwards, as a
        // touch on it would. A selectable (button, toggle, input field) does it; on an object without one, the
        // first graphic does, so that the click is made once.
        internal static bool Click(Component self)
        {
            if (self is Graphic)
            {
                foreach (Component c in self.GetComponents<Component>())
                {
                    if (c is Selectable s && s.enabled && c is IConsoleControl)
                        return false;
                }
                foreach (Component c in self.GetComponents<Component>())
                {
                    if (c is Graphic g && g.enabled)
                    {
                        if (!ReferenceEquals(c, self))
                            return false;
                        break;
                    }
                }
            }
            foreach (TMPro.TMP_Text text in self.GetComponents<TMPro.TMP_Text>())
                text.PointAtFirstLink();
            var data = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition,
                button = PointerEventData.InputButton.Left,
                clickCount = 1,
                eligibleForClick = true
            };
            data.pointerPress = ExecuteEvents.GetEventHandler<IPointerClickHandler>(self.gameObject);
            if (data.pointerPress == null)
                return false;
            data.pointerClick = data.pointerPress;
            data.rawPointerPress = self.gameObject;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            return true;
        }

        internal static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, IConsoleControl
    {
        protected Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        // What the console shows for this component (null: nothing).
        public virtual string Describe()
        {
            return null;
        }

        public virtual bool OnConsoleClick()
        {
            return ConsoleUI.Click(this);
        }

        public virtual bool OnConsoleType(string text)
        {
            return false;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        protected string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public override string Describe()
        {
            return "Text " + ConsoleUI.Quote(m_Text);
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        public enum Origin360
        {
            Bottom = 0,
            Right = 1,
            Top = 2,
            Left = 3
        }

        float fill = 1f;

        public Sprite sprite { get; set; }

        public Type type { get; set; }

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        public int fillOrigin { get; set; }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }

        public override string Describe()
        {
            if (type != Type.Filled)
                return null;
            return "Image fill " + fill.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
