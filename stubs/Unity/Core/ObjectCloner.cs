// Stand-in for the Unity engine: Object.Instantiate. Copies a template GameObject with its children
// and components. As Unity's serializer does, the serialized fields of the game's scripts (public or
// [SerializeField], not [NonSerialized]) are copied; arrays, lists and [Serializable] classes are
// copied deeply; references to objects inside the template point to their copies. The engine's own
// components (this assembly) have all their fields copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject;
            if ((object)sourceGo == null && original is Component comp)
                sourceGo = comp.gameObject;
            if ((object)sourceGo == null)
                return CloneAsset(original);

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CreateHierarchy(sourceGo, map);
            copy.name = sourceGo.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component src && !(pair.Key is Transform))
                    CopyFields(src, (Component)pair.Value, map);
            }
            CopyTransforms(sourceGo.transform, copy.transform, map);

            Transform t = copy.transform;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if ((object)parent != null)
            {
                t.localPosition = sourceGo.transform.localPosition;
                t.localRotation = sourceGo.transform.localRotation;
                t.localScale = sourceGo.transform.localScale;
                if (worldPositionStays)
                {
                    Vector3 worldPos = sourceGo.transform.position;
                    Quaternion worldRot = sourceGo.transform.rotation;
                    t.SetParent(parent, false);
                    t.position = worldPos;
                    t.rotation = worldRot;
                }
                else
                {
                    t.SetParent(parent, false);
                }
            }
            else
            {
                t.localPosition = sourceGo.transform.position;
                t.localRotation = sourceGo.transform.rotation;
                t.localScale = sourceGo.transform.LossyScale;
            }

            // Now that the copy is complete, it wakes up like a new object.
            copy.SetActive(sourceGo.activeSelf);
            if (original is GameObject)
                return copy;
            return (Object)map[original];
        }

        private static Object CloneAsset(Object original)
        {
            Object copy;
            try
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
            }
            catch (MissingMethodException)
            {
                copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            map[original] = copy;
            for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                CopyDeclaredFields(t, original, copy, map);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static GameObject CreateHierarchy(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = GameObject.CreateInactiveForClone(source.name, source.transform is RectTransform);
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                    continue;
                Component cc = copy.CreateComponent(c.GetType());
                map[c] = cc;
            }
            foreach (Transform child in source.transform.ChildList())
            {
                GameObject childCopy = CreateHierarchy(child.gameObject, map);
                childCopy.transform.SetParentForClone(copy.transform);
                childCopy.SetActiveSilently(child.gameObject.activeSelf);
            }
            return copy;
        }

        private static void CopyTransforms(Transform source, Transform copy, Dictionary<object, object> map)
        {
            copy.localPosition = source.localPosition;
            copy.localRotation = source.localRotation;
            copy.localScale = source.localScale;
            if (source is RectTransform)
            {
                foreach (FieldInfo f in typeof(RectTransform).GetFields(InstanceFields))
                    f.SetValue(copy, f.GetValue(source));
            }
            List<Transform> sourceChildren = source.ChildList();
            List<Transform> copyChildren = copy.ChildList();
            for (int i = 0; i < sourceChildren.Count; i++)
                CopyTransforms(sourceChildren[i], copyChildren[i], map);
        }

        private static bool IsEngineType(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        private static void CopyFields(Component source, Component copy, Dictionary<object, object> map)
        {
            if (source is Behaviour b)
                ((Behaviour)copy).SetEnabledSilently(b.enabled);
            for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                CopyDeclaredFields(t, source, copy, map);
        }

        private static void CopyDeclaredFields(Type t, object source, object copy, Dictionary<object, object> map)
        {
            bool engine = IsEngineType(t);
            foreach (FieldInfo f in t.GetFields(InstanceFields))
            {
                if (!engine && !IsSerialized(f))
                    continue;
                f.SetValue(copy, CopyValue(f.GetValue(source), map));
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0)
                return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                return false;
            return true;
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
                return null;
            Type type = value.GetType();
            // A delegate field is handed to the clone as the same delegate, while Unity does not
            // serialize delegates, so its clone keeps whatever the field's initializer gives.
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate || type.IsValueType)
                return value;
            object mapped;
            // Through this map, two fields sharing one object still share one copy, and a null
            // field stays null; Unity's serializer, without SerializeReference, gives each field
            // its own copy and fills null fields of serializable classes with new instances.
            if (map.TryGetValue(value, out mapped))
                return mapped;
            if (value is Object)
                return value;
            if (value is Array array)
            {
                Array a = (Array)array.Clone();
                map[value] = a;
                Type element = type.GetElementType();
                if (!element.IsPrimitive && !element.IsEnum && element != typeof(string))
                {
                    for (int i = 0; i < a.Length; i++)
                        a.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return a;
            }
            // Nested lists and arrays are copied deeply here, though Unity does not serialize a
            // list or array whose elements are themselves lists or arrays.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (object item in (IList)value)
                    list.Add(CopyValue(item, map));
                return list;
            }
            bool engine = IsEngineType(type);
            // Other types from System namespaces, such as Dictionary, are passed on as the same
            // instance, so the clone shares them with the template; Unity does not serialize them,
            // and its clone gets a value from the field's initializer instead.
            if (!engine && ((type.Attributes & TypeAttributes.Serializable) == 0 || type.Namespace != null && type.Namespace.StartsWith("System")))
                return value;
            object copy;
            try
            {
                copy = Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                copy = RuntimeHelpers.GetUninitializedObject(type);
            }
            map[value] = copy;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                CopyDeclaredFields(t, value, copy, map);
            return copy;
        }
    }
}
