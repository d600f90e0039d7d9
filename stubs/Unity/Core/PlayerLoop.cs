// Stand-in for the Unity engine: the player loop (object registry, Awake/OnEnable/Start/Update/LateUpdate,
// OnDisable/OnDestroy, Destroy at the end of the frame, Invoke) and messages found by name through reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly List<AsyncOperation> asyncOperations = new List<AsyncOperation>();
        private static readonly object asyncLock = new object();

        // --- registry ---

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            objects.Remove(go);
        }

        internal static List<GameObject> Roots()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                if ((object)go.transform.parent == null)
                    roots.Add(go);
            }
            return roots;
        }

        // Game objects in hierarchy order (roots in creation order, children depth first).
        internal static IEnumerable<GameObject> HierarchyOrder()
        {
            foreach (GameObject root in Roots())
            {
                foreach (Transform t in root.transform.Descendants(true))
                    yield return t.gameObject;
            }
        }

        internal static void SetRootSiblingIndex(GameObject go, int index)
        {
            List<GameObject> roots = Roots();
            roots.Remove(go);
            index = Math.Max(0, Math.Min(index, roots.Count));
            roots.Insert(index, go);
            List<GameObject> rest = objects.FindAll(o => (object)o.transform.parent != null);
            objects.Clear();
            objects.AddRange(roots);
            objects.AddRange(rest);
        }

        // Active objects and components of the type.
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in HierarchyOrder())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    yield return go;
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c))
                        yield return c;
                }
            }
        }

        internal static GameObject FindActiveGameObject(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in Roots())
                {
                    if (root.name != rootName || !root.activeInHierarchy)
                        continue;
                    Transform t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
                    if ((object)t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in HierarchyOrder())
            {
                if (go.name == name && go.activeInHierarchy)
                    return go;
            }
            return null;
        }

        // --- lifecycle ---

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb == null)
                return;
            behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy && !SceneManagement.SceneManager.Building)
                Activate(mb);
        }

        // After a scene was built: Awake and OnEnable of everything active that has not had them.
        internal static void ActivateScene()
        {
            foreach (GameObject go in new List<GameObject>(HierarchyOrder()))
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy)
                        Activate(mb);
                }
            }
        }

        // Awake (once) and OnEnable when the behaviour is enabled.
        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.enabled && !mb.enableSent && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enableSent = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (mb.enableSent)
            {
                mb.enableSent = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            foreach (Transform t in new List<Transform>(go.transform.Descendants(true)))
            {
                GameObject g = t.gameObject;
                if (g.destroyed)
                    continue;
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb == null || mb.destroyed)
                        continue;
                    if (nowActive)
                    {
                        if (g.activeInHierarchy && !SceneManagement.SceneManager.Building)
                            Activate(mb);
                    }
                    else
                    {
                        Deactivate(mb);
                        Coroutines.StopAll(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if ((object)mb == null || mb.destroyed || !mb.awoken || !mb.gameObject.activeInHierarchy)
                return;
            if (mb.enabled)
                Activate(mb);
            else
                Deactivate(mb);
        }

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.started || mb.destroyed || !mb.isActiveAndEnabled)
                        continue;
                    mb.started = true;
                    any = true;
                    Messages.Send(mb, "Start");
                }
            }
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                    Messages.Send(mb, message);
            }
        }

        internal static void SendMessageToObject(GameObject go, string methodName)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                    Messages.Send(mb, methodName);
            }
        }

        // --- destroy ---

        internal static void ScheduleDestroy(Object obj)
        {
            pendingDestroys.Add(obj);
        }

        private static void RunPendingDestroys()
        {
            if (pendingDestroys.Count == 0)
                return;
            foreach (Object o in pendingDestroys.ToArray())
            {
                pendingDestroys.Remove(o);
                if (Object.IsAlive(o))
                    DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if ((object)c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null)
                {
                    Deactivate(mb);
                    if (mb.awoken)
                        Messages.Send(mb, "OnDestroy");
                    ForgetBehaviour(mb);
                }
                c.gameObject.RemoveComponent(c);
                c.OnObjectDestroyed();
                return;
            }
            if (obj is ScriptableObject)
            {
                Messages.Send(obj, "OnDisable");
                Messages.Send(obj, "OnDestroy");
            }
            obj.OnObjectDestroyed();
        }

        private static void ForgetBehaviour(MonoBehaviour mb)
        {
            Coroutines.StopAll(mb);
            Invokes.Cancel(mb, null);
            behaviours.Remove(mb);
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed)
                return;
            List<Transform> all = new List<Transform>(go.transform.Descendants(true));
            foreach (Transform t in all)
            {
                foreach (Component c in t.gameObject.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed)
                        Deactivate(mb);
                }
            }
            foreach (Transform t in all)
            {
                foreach (Component c in t.gameObject.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken)
                        Messages.Send(mb, "OnDestroy");
                }
            }
            go.transform.DetachFromParent();
            all.Reverse();
            foreach (Transform t in all)
            {
                foreach (Component c in t.gameObject.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                        ForgetBehaviour(mb);
                    if (!(c is Transform))
                        c.OnObjectDestroyed();
                }
                t.OnObjectDestroyed();
                t.gameObject.OnObjectDestroyed();
            }
        }

        internal static void DestroyAll()
        {
            foreach (GameObject root in Roots())
                DestroyGameObject(root);
            pendingDestroys.Clear();
            objects.Clear();
            behaviours.Clear();
        }

        // --- async operations ---

        internal static void TrackAsync(AsyncOperation op)
        {
            lock (asyncLock)
                asyncOperations.Add(op);
        }

        private static void PollAsync()
        {
            AsyncOperation[] ops;
            lock (asyncLock)
                ops = asyncOperations.ToArray();
            foreach (AsyncOperation op in ops)
            {
                if (op.RaiseCompletedIfDone())
                {
                    lock (asyncLock)
                        asyncOperations.Remove(op);
                }
            }
        }

        // --- the frame ---

        internal static event Action<float> Frame;
        private static bool quitMessagesSent;

        // Callbacks posted from other threads (async sends) run on the loop thread, as in the engine.
        private sealed class LoopContext : System.Threading.SynchronizationContext
        {
            internal readonly System.Collections.Concurrent.ConcurrentQueue<Action> Posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();
            public override void Post(System.Threading.SendOrPostCallback d, object state) => Posted.Enqueue(() => d(state));
        }
        private static readonly LoopContext loopContext = new LoopContext();

        internal static void Step(float dt)
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(loopContext);
            while (loopContext.Posted.TryDequeue(out Action posted))
                posted();
            Time.Advance(dt);
            Input.BeginFrame();
            SceneManagement.SceneManager.RunPendingLoads();
            RunStarts();
            Input.SendMouseMessages();
            CallAll("Update");
            Invokes.Tick();
            PollAsync();
            Coroutines.Tick(false);
            Action<float> frame = Frame;
            if (frame != null)
            {
                foreach (Action<float> handler in frame.GetInvocationList())
                {
                    try
                    {
                        handler(dt);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            CallAll("LateUpdate");
            GUI.BeginFrame();
            CallAll("OnGUI");
            GUI.EndFrame();
            Coroutines.Tick(true);
            RunPendingDestroys();
            if (Application.quitRequested && !quitMessagesSent)
                SendQuitMessages();
        }

        internal static void SendQuitMessages()
        {
            if (quitMessagesSent)
                return;
            quitMessagesSent = true;
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.awoken)
                    Messages.Send(mb, "OnApplicationQuit");
            }
            PlayerPrefs.Save();
        }

        internal static void Reset()
        {
            DestroyAll();
            Coroutines.Clear();
            Invokes.Clear();
            lock (asyncLock)
                asyncOperations.Clear();
            quitMessagesSent = false;
        }

        internal static void AddFrameHandler(Action<float> handler)
        {
            Frame += handler;
        }

        internal static void RemoveFrameHandler(Action<float> handler)
        {
            Frame -= handler;
        }
    }

    // Unity messages (Awake, Start, Update, OnMouseDown...) are methods found by name, private ones too.
    internal static class Messages
    {
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        // A message has no parameter.
        internal static MethodInfo Find(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo found;
            lock (cache)
            {
                if (cache.TryGetValue(key, out found))
                    return found;
            }
            found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Methods with parameters are skipped, so a message that Unity passes an
                    // argument to, such as OnApplicationPause(bool) or
                    // OnCollisionEnter(Collision), is never delivered in this stub.
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == 0)
                        found = m;
                }
                if (found != null)
                    break;
            }
            lock (cache)
                cache[key] = found;
            return found;
        }

        // Calls the message if the object has it; an exception is logged as Unity does.
        internal static void Send(object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m != null)
                Call(target, m);
        }

        private static void Call(object target, MethodInfo m)
        {
            object result;
            try
            {
                result = m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                mb.StartCoroutine(routine);
        }

        // MonoBehaviour.Invoke: a method without parameters, found by name.
        internal static void Invoke(MonoBehaviour target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            Call(target, m);
        }
    }

    // MonoBehaviour.Invoke.
    internal static class Invokes
    {
        private sealed class Entry
        {
            internal MonoBehaviour target;
            internal string method;
            internal float due;
        }

        private static readonly List<Entry> entries = new List<Entry>();

        internal static void Add(MonoBehaviour target, string method, float delay)
        {
            entries.Add(new Entry { target = target, method = method, due = Time.time + delay });
        }

        internal static void Cancel(MonoBehaviour target, string method)
        {
            entries.RemoveAll(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
        }

        internal static void Clear()
        {
            entries.Clear();
        }

        internal static void Tick()
        {
            foreach (Entry e in entries.ToArray())
            {
                if (e.due > Time.time || !entries.Contains(e))
                    continue;
                entries.Remove(e);
                if (Object.IsAlive(e.target))
                    Messages.Invoke(e.target, e.method);
            }
        }
    }
}
