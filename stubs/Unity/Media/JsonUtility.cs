// Stand-in for the Unity engine: JsonUtility.
// Keeps Unity's rules (public fields and [SerializeField] private fields, no properties, no dictionaries,
// nested types only when [Serializable], enums as numbers, no top-level arrays, null strings/arrays written
// as ""/[]) and hands the reading and writing to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Double,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            // A value of the wrong kind in one field leaves that field as it was, as Unity does.
            Error = (sender, args) => { if (args.ErrorContext.Path != "") args.ErrorContext.Handled = true; }
        });

        public static string ToJson(object obj)
        {
            if (obj == null)
                return "";
            var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(sw))
                serializer.Serialize(writer, obj);
            return sw.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
                return default(T);
            Type type = typeof(T);
            JObject root = ParseObject(json);
            if (type.IsAbstract || type.IsInterface || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return (T)root.ToObject(type, serializer);
        }

        static JObject ParseObject(string json)
        {
            JToken token;
            try
            {
                token = JToken.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (!(token is JObject obj))
                throw new ArgumentException("JSON must represent an object type.");
            return obj;
        }

        // Which fields Unity's serializer takes.
        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                // Base classes first, as Unity writes them.
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    chain.Insert(0, t);
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0)
                            continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                            continue;
                        if (!IsSerializableType(f.FieldType))
                            continue;
                        members.Add(f);
                    }
                }
                return members;
            }

            // Newtonsoft converters named on the game's types are not Unity's: values are written plainly.
            protected override JsonContract CreateContract(Type objectType)
            {
                JsonContract contract = base.CreateContract(objectType);
                contract.Converter = null;
                return contract;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                // Only the fields above, whatever Newtonsoft attributes the type carries.
                contract.MemberSerialization = MemberSerialization.Fields;
                contract.ExtensionDataGetter = null;
                contract.ExtensionDataSetter = null;
                if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                contract.CreatorParameters.Clear();
                contract.OverrideCreator = null;
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                var field = (FieldInfo)member;
                property.PropertyName = field.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                property.Converter = null;
                property.DefaultValueHandling = DefaultValueHandling.Include;
                property.NullValueHandling = NullValueHandling.Include;
                property.ValueProvider = new UnityValueProvider(field);
                return property;
            }
        }

        // Writes null strings as "", null arrays and lists as [] and null nested classes as their defaults.
        sealed class UnityValueProvider : IValueProvider
        {
            readonly FieldInfo field;

            public UnityValueProvider(FieldInfo field)
            {
                this.field = field;
            }

            public void SetValue(object target, object value)
            {
                field.SetValue(target, value);
            }

            public object GetValue(object target)
            {
                object value = field.GetValue(target);
                if (value != null)
                    return value;
                Type t = field.FieldType;
                if (t == typeof(string))
                    return "";
                if (t.IsArray)
                    return Array.CreateInstance(t.GetElementType(), 0);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    return Activator.CreateInstance(t);
                if (t.IsClass && t != field.DeclaringType && t.GetConstructor(Type.EmptyTypes) != null)
                    return Activator.CreateInstance(t);
                return null;
            }
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum)
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsElementType(t.GetGenericArguments()[0]);
            // Fields of engine object or delegate types are left out of the JSON here, whereas
            // Unity's JsonUtility writes a reference to an engine object as an object holding its
            // instance ID.
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t))
                return false;
            if (t.IsAbstract || t.IsInterface || t.IsPointer || t.ContainsGenericParameters)
                return false;
            // Any struct of the UnityEngine namespace counts as serializable here, while Unity's
            // serializer takes only certain engine structs, such as Vector3, Quaternion, Color and
            // Rect.
            if (t.Namespace == "UnityEngine" && t.IsValueType)
                return true;
            if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.") || t.Namespace.StartsWith("Newtonsoft.")))
                return false;
            if (typeof(IEnumerable).IsAssignableFrom(t))
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsElementType(Type t)
        {
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
                return false;
            return IsSerializableType(t);
        }
    }
}
