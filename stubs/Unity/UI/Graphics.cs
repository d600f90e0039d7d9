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
            for (Transform t = self.transform; t != null; t = t.parent)
            {
                IPointerClickHandler[] handlers = t.GetComponents<IPointerClickHandler>();
                if (handlers.Length == 0)
                    continue;
                var data = new PointerEventData(EventSystem.current);
                foreach (IPointerClickHandler h in handlers)
                {
                    if (!(h is Behaviour b) || b.isActiveAndEnabled)
                        h.OnPointerClick(data);
                }
                return true;
            }
            return false;
        }

        internal static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour, IConsoleControl
    {
        public Color color { get; set; } = Color.white;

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

    public class Text : Graphic
    {
        string m_Text = "";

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

    public class Image : Graphic
    {
        public enum Type
        {
            Filled = 3
        }

        public enum FillMethod
        {
            Radial360 = 4
        }

        public enum Origin360
        {
            Top = 2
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
