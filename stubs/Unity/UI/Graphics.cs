// Stand-in for the Unity engine: the drawable UI components (UnityEngine.UI), the canvas ones and CanvasGroup.
// Nothing is drawn; they keep what is set on them. Texts and filled images describe themselves to the console,
// and a console click on a UI object reaches its pointer-click handlers, as a touch would.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public int fontSize
        {
            get { return 14; }
        }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            return new Font(fontname);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        public float planeDistance { get; set; } = 100f;

        public float scaleFactor { get; set; } = 1f;

        public float referencePixelsPerUnit { get; set; } = 100f;

        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public bool pixelPerfect { get; set; }

        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                        root = c;
                }
                return root;
            }
        }

        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;

        public float alpha
        {
            get { return alphaValue; }
            set { alphaValue = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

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
        protected Material m_Material;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public bool raycastTarget { get; set; } = true;

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public virtual Texture mainTexture
        {
            get { return null; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        public int depth
        {
            get { return -1; }
        }

        public virtual void SetAllDirty()
        {
        }

        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetNativeSize()
        {
        }

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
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
        public bool maskable { get; set; } = true;
    }

    public class Text : MaskableGraphic
    {
        protected string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }

        public bool alignByGeometry { get; set; }

        public float lineSpacing { get; set; } = 1f;

        public bool supportRichText { get; set; } = true;

        public bool resizeTextForBestFit { get; set; }

        public int resizeTextMinSize { get; set; } = 10;

        public int resizeTextMaxSize { get; set; } = 40;

        public HorizontalWrapMode horizontalOverflow { get; set; }

        public VerticalWrapMode verticalOverflow { get; set; }

        public float preferredWidth
        {
            get { return m_Text.Length * fontSize * 0.5f; }
        }

        public float preferredHeight
        {
            get { return fontSize * 1.2f * m_Text.Split('\n').Length; }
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

        public enum OriginHorizontal
        {
            Left = 0,
            Right = 1
        }

        public enum OriginVertical
        {
            Bottom = 0,
            Top = 1
        }

        public enum Origin90
        {
            BottomLeft = 0,
            TopLeft = 1,
            TopRight = 2,
            BottomRight = 3
        }

        public enum Origin180
        {
            Bottom = 0,
            Left = 1,
            Top = 2,
            Right = 3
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

        public Sprite overrideSprite { get; set; }

        public Type type { get; set; }

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        public int fillOrigin { get; set; }

        public bool fillClockwise { get; set; } = true;

        public bool fillCenter { get; set; } = true;

        public bool preserveAspect { get; set; }

        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        public float alphaHitTestMinimumThreshold { get; set; }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }

        public override Texture mainTexture
        {
            get { return (overrideSprite ?? sprite)?.texture; }
        }

        public bool hasBorder
        {
            get { return false; }
        }

        public override string Describe()
        {
            if (type != Type.Filled)
                return null;
            return "Image fill " + fill.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture
        {
            get { return texture; }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        public ScaleMode uiScaleMode { get; set; }

        public float scaleFactor { get; set; } = 1f;

        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public ScreenMatchMode screenMatchMode { get; set; }

        public float matchWidthOrHeight { get; set; }

        public float referencePixelsPerUnit { get; set; } = 100f;
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects
        {
            None = 0,
            TwoD = 1,
            ThreeD = 2,
            All = 3
        }

        public bool ignoreReversedGraphics { get; set; } = true;

        public BlockingObjects blockingObjects { get; set; }

        public override void Raycast(PointerEventData eventData, System.Collections.Generic.List<RaycastResult> resultAppendList)
        {
        }
    }
}
