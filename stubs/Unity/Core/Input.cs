// Stand-in for the Unity engine: Input, fed by the console (click on a 3D object, key), and the
// immediate-mode GUI.Button that OnGUI draws (the console can click it by its label).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Space = 32,
        KeypadEnter = 271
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
                PlayerLoop.SendMessageToObject(target, "OnMouseDown");
            if (current.mouseUp)
                PlayerLoop.SendMessageToObject(target, "OnMouseUp");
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
