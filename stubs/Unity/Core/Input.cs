// Stand-in for the Unity engine: Input, fed by the console (click on a 3D object, key), and the
// immediate-mode GUI.Button that OnGUI draws (the console can click it by its label).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public static class Input
    {
        // What one frame of input holds: a key pressed, or a press/release of the mouse on a target.
        private sealed class InputFrame
        {
            internal KeyCode keyDown;
            internal bool mouseDown;
            internal bool mouseUp;
            internal GameObject target;
            internal Vector3 position;
        }

        private static readonly Queue<InputFrame> queued = new Queue<InputFrame>();
        private static InputFrame current = new InputFrame();
        private static Vector3 mouse;

        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return current.keyDown == key && key != KeyCode.None;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && current.mouseDown;
        }

        // The object a console click touches in this frame (Physics.Raycast hits it).
        internal static GameObject TouchTarget
        {
            get { return Object.IsAlive(current.target) ? current.target : null; }
        }

        // A key press is one frame, then a frame without it (the release).
        internal static void QueueKey(KeyCode key)
        {
            queued.Enqueue(new InputFrame { keyDown = key });
            queued.Enqueue(new InputFrame());
        }

        // A touch: the press in one frame, the release in the next, at the object's screen position.
        internal static void QueueTouch(GameObject target, Vector3 screenPosition)
        {
            queued.Enqueue(new InputFrame { mouseDown = true, target = target, position = screenPosition });
            queued.Enqueue(new InputFrame { mouseUp = true, target = target, position = screenPosition });
        }

        internal static void BeginFrame()
        {
            current = queued.Count > 0 ? queued.Dequeue() : new InputFrame();
            if (current.mouseDown)
                mouse = current.position;
        }

        // OnMouseDown / OnMouseUp on the touched object, before Update.
        internal static void SendMouseMessages()
        {
            GameObject target = TouchTarget;
            if ((object)target == null || !target.activeInHierarchy)
                return;
            if (current.mouseDown)
                PlayerLoop.SendMessageToObject(target, "OnMouseDown", null);
            if (current.mouseUp)
                PlayerLoop.SendMessageToObject(target, "OnMouseUp", null);
        }

        internal static void Reset()
        {
            queued.Clear();
            current = new InputFrame();
            mouse = Vector3.zero;
        }
    }

    public static class GUI
    {
        private static readonly List<string> drawn = new List<string>();
        private static string clicked;

        public static bool Button(Rect position, string text)
        {
            drawn.Add(text);
            if (clicked != null && clicked == text)
            {
                clicked = null;
                return true;
            }
            return false;
        }

        internal static void BeginFrame()
        {
            drawn.Clear();
        }

        internal static void EndFrame()
        {
            clicked = null;
        }

        // Labels of the buttons drawn by OnGUI in the last frame.
        internal static List<string> Buttons
        {
            get { return new List<string>(drawn); }
        }

        internal static void Click(string text)
        {
            clicked = text;
        }
    }
}
