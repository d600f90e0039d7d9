// Stand-in for the Unity engine's player loop: the console that replaces a player's touch and screen.
// Commands: show, click <object>, call <object> <Method> [args], type <object> <text>, key <KeyCode>,
// wait <seconds>, quit. An object is named by its name or its hierarchy path ("Canvas/Panel/Ok");
// same-named siblings are told apart by "#n" (as `show` prints them). Quote names with spaces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    internal static class EngineConsole
    {
        internal static void Run(string line)
        {
            List<string> args = Split(line);
            if (args.Count == 0)
                return;
            string command = args[0].ToLowerInvariant();
            args.RemoveAt(0);
            try
            {
                Dispatch(command, args);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void Dispatch(string command, List<string> args)
        {
            switch (command)
            {
                case "show":
                    Show();
                    break;
                case "click":
                    Click(string.Join(" ", args));
                    break;
                case "call":
                    if (args.Count < 2)
                        Print("usage: call <object> <Method> [args]");
                    else
                        Call(args[0], args[1], args.Skip(2).ToList());
                    break;
                case "type":
                    if (args.Count < 1)
                        Print("usage: type <object> <text>");
                    else
                        TypeText(args[0], string.Join(" ", args.Skip(1)));
                    break;
                case "key":
                    Key(string.Join(" ", args));
                    break;
                case "wait":
                    Wait(args.Count > 0 ? args[0] : "1");
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Print("unknown command: " + command + " (show, click, call, type, key, wait, quit)");
                    break;
            }
        }

        private static void Print(string text)
        {
            Console.Out.WriteLine(text);
        }

        // Splits on spaces; "double quotes" keep spaces.
        private static List<string> Split(string line)
        {
            List<string> parts = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool quoted = false;
            bool any = false;
            foreach (char ch in line.Trim())
            {
                if (ch == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(ch) && !quoted)
                {
                    if (any)
                        parts.Add(sb.ToString());
                    sb.Clear();
                    any = false;
                }
                else
                {
                    sb.Append(ch);
                    any = true;
                }
            }
            if (any)
                parts.Add(sb.ToString());
            return parts;
        }

        // --- naming objects ---

        private static string Segment(Transform t)
        {
            Transform parent = t.parent;
            List<Transform> siblings = (object)parent != null
                ? parent.ChildList()
                : PlayerLoop.Roots().Select(g => g.transform).ToList();
            List<Transform> same = siblings.Where(s => s.name == t.name).ToList();
            return same.Count > 1 ? t.name + "#" + (same.IndexOf(t) + 1) : t.name;
        }

        internal static string PathOf(GameObject go)
        {
            string path = Segment(go.transform);
            for (Transform p = go.transform.parent; (object)p != null; p = p.parent)
                path = Segment(p) + "/" + path;
            return path;
        }

        // Active objects named `name`, or at the path `name`; "#n" picks one of same-named siblings.
        private static List<GameObject> Find(string name)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in PlayerLoop.HierarchyOrder())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (PathOf(go) == name || Segment(go.transform) == name || go.name == name)
                    found.Add(go);
            }
            if (found.Count == 0)
            {
                foreach (GameObject go in PlayerLoop.HierarchyOrder())
                {
                    if (go.activeInHierarchy && PathOf(go).EndsWith("/" + name, StringComparison.Ordinal))
                        found.Add(go);
                }
            }
            return found;
        }

        private static IEnumerable<IConsoleControl> Controls(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is IConsoleControl control && (!(c is Behaviour b) || b.enabled))
                    yield return control;
            }
        }

        private static GameObject Pick(string name)
        {
            List<GameObject> found = Find(name);
            if (found.Count == 0)
            {
                Print("no active object '" + name + "'");
                return null;
            }
            GameObject withControls = found.FirstOrDefault(g => Controls(g).Any());
            return withControls ?? found[0];
        }

        // --- commands ---

        private static void Show()
        {
            foreach (GameObject go in PlayerLoop.HierarchyOrder().ToList())
            {
                if (!go.activeInHierarchy)
                    continue;
                List<string> descriptions = new List<string>();
                foreach (IConsoleControl control in Controls(go))
                {
                    string d = control.Describe();
                    if (!string.IsNullOrEmpty(d))
                        descriptions.Add(d);
                }
                Print(descriptions.Count > 0 ? PathOf(go) + ": " + string.Join(", ", descriptions) : PathOf(go));
            }
            foreach (string label in GUI.Buttons)
                Print("GUI button \"" + label + "\"");
        }

        private static void Click(string name)
        {
            if (GUI.Buttons.Contains(name) && Find(name).Count == 0)
            {
                GUI.Click(name);
                Print("clicked GUI button \"" + name + "\"");
                return;
            }
            GameObject go = Pick(name);
            if ((object)go == null)
                return;
            foreach (IConsoleControl control in Controls(go).ToList())
            {
                if (control.OnConsoleClick())
                {
                    Print("clicked " + PathOf(go));
                    return;
                }
            }
            Camera cam = Camera.main;
            Vector3 screen = (object)cam != null ? cam.WorldToScreenPoint(go.transform.position) : new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            Input.QueueTouch(go, screen);
            Print("touched " + PathOf(go));
        }

        private static void TypeText(string name, string text)
        {
            GameObject go = Pick(name);
            if ((object)go == null)
                return;
            foreach (IConsoleControl control in Controls(go).ToList())
            {
                if (control.OnConsoleType(text))
                {
                    Print("typed into " + PathOf(go));
                    return;
                }
            }
            Print(PathOf(go) + " takes no text");
        }

        private static void Key(string name)
        {
            KeyCode key;
            if (!Enum.TryParse(name, true, out key))
            {
                Print("unknown key '" + name + "'");
                return;
            }
            Input.QueueKey(key);
        }

        private static void Wait(string text)
        {
            float seconds;
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                Print("usage: wait <seconds>");
                return;
            }
            if (!Engine.HoldCommands(seconds))
                Engine.RunFor(seconds);
        }

        private static void Call(string name, string methodName, List<string> args)
        {
            GameObject go = Pick(name);
            if ((object)go == null)
                return;
            foreach (Component c in go.components.ToArray())
            {
                foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (m.Name != methodName || m.IsGenericMethodDefinition)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    int required = ps.Count(p => !p.IsOptional);
                    if (args.Count < required || args.Count > ps.Length)
                        continue;
                    object[] values;
                    if (!Convert(ps, args, methodName, out values))
                        continue;
                    object result;
                    try
                    {
                        result = m.Invoke(c, values);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                        return;
                    }
                    Print("called " + c.GetType().Name + "." + methodName + (m.ReturnType != typeof(void) ? " -> " + Format(result) : ""));
                    return;
                }
            }
            Print("no public method " + methodName + " taking " + args.Count + " argument(s) on " + PathOf(go));
        }

        private static bool Convert(ParameterInfo[] ps, List<string> args, string methodName, out object[] values)
        {
            values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type type = ps[i].ParameterType;
                if (typeof(Delegate).IsAssignableFrom(type))
                {
                    values[i] = Callback(type, methodName + "/" + ps[i].Name);
                    if (i < args.Count && args[i] != "-" && args[i] != "null")
                        return false;
                    continue;
                }
                if (i >= args.Count)
                {
                    values[i] = ps[i].DefaultValue;
                    continue;
                }
                object v;
                if (!ConvertArg(args[i], type, out v))
                    return false;
                values[i] = v;
            }
            return true;
        }

        private static bool ConvertArg(string text, Type type, out object value)
        {
            value = null;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (text == "null" && (!type.IsValueType || underlying != null))
                return true;
            if (underlying != null)
                type = underlying;
            try
            {
                if (type == typeof(string) || type == typeof(object))
                    value = text;
                else if (type.IsEnum)
                    value = Enum.Parse(type, text, true);
                else if (type == typeof(bool))
                    value = text == "1" || bool.Parse(text);
                else if (typeof(GameObject) == type)
                    value = Pick(text);
                else if (typeof(Component).IsAssignableFrom(type))
                {
                    GameObject go = Pick(text);
                    value = (object)go != null ? go.GetComponent(type) : null;
                }
                else if (typeof(IConvertible).IsAssignableFrom(type))
                    value = System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                else
                    return false;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            return true;
        }

        // A delegate of any type that prints what it receives.
        private static Delegate Callback(Type delegateType, string label)
        {
            MethodInfo invoke = delegateType.GetMethod("Invoke");
            ParameterExpression[] parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression call = Expression.Call(
                typeof(EngineConsole).GetMethod(nameof(PrintCallback), BindingFlags.Static | BindingFlags.NonPublic),
                Expression.Constant(label),
                Expression.NewArrayInit(typeof(object), parameters.Select(p => (Expression)Expression.Convert(p, typeof(object)))));
            Expression body = invoke.ReturnType == typeof(void)
                ? call
                : Expression.Block(call, Expression.Default(invoke.ReturnType));
            return Expression.Lambda(delegateType, body, parameters).Compile();
        }

        private static void PrintCallback(string label, object[] values)
        {
            Print("callback " + label + "(" + string.Join(", ", values.Select(Format)) + ")");
        }

        private static string Format(object value)
        {
            if (value == null)
                return "null";
            if (value is string s)
                return "\"" + s + "\"";
            if (value is System.Collections.IEnumerable e && !(value is Transform))
                return "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]";
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
