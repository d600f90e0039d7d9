// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object, with Unity's
// "destroyed objects compare equal to null" rule, Instantiate (deep copy) and Destroy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private readonly int instanceId;
        private string objectName = "";
        internal bool destroyed;

        public Object()
        {
            instanceId = System.Threading.Interlocked.Increment(ref nextId);
        }

        /// <summary>
        /// Reading or setting the name of a destroyed object still works in this stub, whereas
        /// Unity throws a MissingReferenceException.
        /// </summary>
        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return CompareObjects(this, (Object)other);
        }

        public override string ToString()
        {
            return destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        internal static bool IsAlive(Object o)
        {
            return (object)o != null && !o.destroyed;
        }

        private static bool CompareObjects(Object a, Object b)
        {
            bool aNull = !IsAlive(a);
            bool bNull = !IsAlive(b);
            if (aNull && bNull)
                return true;
            if (aNull || bNull)
                return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b)
        {
            return CompareObjects(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !CompareObjects(a, b);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        // --- Instantiate ---

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)ObjectCloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)ObjectCloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)ObjectCloner.Clone(original, null, true, position, rotation);
        }

        // --- Destroy ---

        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj))
                return;
            PlayerLoop.ScheduleDestroy(obj);
        }

        internal static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj))
                return;
            PlayerLoop.DestroyNow(obj);
        }

        // Called when the object is really destroyed (components and game objects override it).
        internal virtual void OnObjectDestroyed()
        {
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component c)
                go = c.gameObject;
            if (!IsAlive(go))
                return;
            if ((object)go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        // --- Find ---

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in PlayerLoop.FindObjects(typeof(T)))
                return (T)o;
            return null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return new List<Object>(PlayerLoop.FindObjects(type)).ToArray();
        }
    }

    // Attributes the game's scripts put on classes and fields.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type required;

        /// <summary>
        /// Only one required type can be given here; Unity's attribute also has constructors taking
        /// two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            required = requiredComponent;
        }
    }

    /// <summary>
    /// Unity's menuName, fileName and order properties are missing here, so code setting them does
    /// not compile against this stub.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// Only the parameterless form exists in this stub; Unity's Multiline also takes a line count.
    /// </summary>
    public sealed class MultilineAttribute : PropertyAttribute
    {
    }
}
