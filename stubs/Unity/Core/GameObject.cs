// Stand-in for the Unity engine: GameObject, a named node of the scene that holds components.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        private Scene ownScene;

        public GameObject(string name) : this(name, false)
        {
        }

        private GameObject(string name, bool rect)
        {
            this.name = name;
            tag = "Untagged";
            Transform t = rect ? new RectTransform() : new Transform();
            t.Attach(this);
            components.Add(t);
            ownScene = SceneManager.SceneForNewObjects;
            PlayerLoop.Register(this);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, whose tag setter throws when
        /// the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; }

        /// <summary>
        /// Any int is stored as the layer here, while Unity only accepts layers 0 to 31 and logs an
        /// error otherwise.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!active || destroyed)
                    return false;
                Transform parent = transform.parent;
                return (object)parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        internal Scene scene
        {
            get { return transform.root.gameObject.ownScene; }
        }

        internal void MoveToScene(Scene s)
        {
            ownScene = s;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed)
                return;
            bool wasActive = activeInHierarchy;
            active = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive)
                PlayerLoop.HierarchyActivationChanged(this, nowActive);
        }

        // --- components ---

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
                return null;
            if (componentType == typeof(RectTransform))
            {
                if (!(transform is RectTransform))
                    ReplaceTransform(new RectTransform());
                return transform;
            }
            foreach (object attr in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type required = ((RequireComponent)attr).required;
                if (GetComponent(required) == null)
                    AddComponent(required);
            }
            return CreateComponent(componentType);
        }

        // Used by Instantiate: the copy is built inactive, without messages, then activated.
        internal static GameObject CreateInactiveForClone(string name, bool rect)
        {
            GameObject go = new GameObject(name, rect);
            go.active = false;
            return go;
        }

        internal Component CreateComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            components.Add(c);
            PlayerLoop.ComponentAdded(c);
            return c;
        }

        internal void SetActiveSilently(bool value)
        {
            active = value;
        }

        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = transform;
            replacement.Attach(this);
            replacement.TakeOver(old);
            components[0] = replacement;
            old.destroyed = true;
        }

        internal void RemoveComponent(Component c)
        {
            components.Remove(c);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                    return t;
            }
            return default(T);
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                    list.Add(t);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T t in ComponentsInChildren<T>(includeInactive))
                return t;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return new List<T>(ComponentsInChildren<T>(includeInactive)).ToArray();
        }

        // Depth first, the object itself first; inactive objects only when asked.
        internal IEnumerable<T> ComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                yield break;
            foreach (Component c in components.ToArray())
            {
                if (c is T t)
                    yield return t;
            }
            foreach (Transform child in transform.ChildList())
            {
                foreach (T t in child.gameObject.ComponentsInChildren<T>(includeInactive))
                    yield return t;
            }
        }

        // --- static lookups ---

        public static GameObject Find(string name)
        {
            return PlayerLoop.FindActiveGameObject(name);
        }

        internal override void OnObjectDestroyed()
        {
            base.OnObjectDestroyed();
            foreach (Component c in components)
                c.destroyed = true;
            PlayerLoop.Unregister(this);
        }
    }
}
