// Stand-in for the Unity engine: AssetBundle and Caching.
//
// BUNDLE FORMAT of this stand-in (what the server stand-in serves for a bundle URL): one UTF-8 JSON document
//
//   {"assets":[
//       {"name":"DedSoroban","type":"GameObject","components":["Animator"]},
//       {"name":"Hello","type":"AnimationClip","length":2.5},
//       {"name":"StaticEnvironment","type":"GameObject"}
//   ]}
//
// - "name": the asset's name; LoadAsset matches it without regard to case, also against the last part of a
//   path ("assets/prefabs/dedsoroban.prefab" finds "DedSoroban").
// - "type": the UnityEngine type's simple name: GameObject or AnimationClip.
// - "length" (optional, seconds, default 1): for AnimationClip.
// - "components" (optional, GameObject only): names of component types (simple or full names, searched in the
//   loaded assemblies) added to the placeholder object.
// Loading an asset gives a blank placeholder of that type named after it; a name that is not listed, or a
// type that does not fit, gives null. Bytes that are not such a document are not a bundle (LoadFromMemory
// gives null; a bundle download then ends with a data processing error).
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        sealed class Entry
        {
            public string name;
            public string type;
            public float length = 1f;
            public List<string> components = new List<string>();
            public Object asset;
        }

        static readonly List<AssetBundle> loadedBundles = new List<AssetBundle>();
        readonly List<Entry> entries = new List<Entry>();

        AssetBundle()
        {
        }

        internal static AssetBundle LoadFromMemory(byte[] binary)
        {
            AssetBundle bundle = Parse(binary);
            if (bundle == null)
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
            return bundle;
        }

        static AssetBundle Parse(byte[] binary)
        {
            if (binary == null || binary.Length == 0)
                return null;
            JObject doc;
            try
            {
                int start = binary.Length >= 3 && binary[0] == 0xEF && binary[1] == 0xBB && binary[2] == 0xBF ? 3 : 0;
                doc = JObject.Parse(Encoding.UTF8.GetString(binary, start, binary.Length - start));
            }
            catch (Exception)
            {
                return null;
            }
            if (!(doc["assets"] is JArray assets))
                return null;
            var bundle = new AssetBundle();
            foreach (JToken item in assets)
            {
                if (!(item is JObject o) || o["name"] == null || o["type"] == null)
                    continue;
                var entry = new Entry { name = (string)o["name"], type = (string)o["type"] };
                if (o["length"] != null && o["length"].Type != JTokenType.Null)
                    entry.length = (float)o["length"];
                if (o["components"] is JArray comps)
                {
                    foreach (JToken c in comps)
                        entry.components.Add((string)c);
                }
                bundle.entries.Add(entry);
            }
            loadedBundles.Add(bundle);
            return bundle;
        }

        static Type TypeOf(Entry e)
        {
            switch (e.type)
            {
                case "GameObject": return typeof(GameObject);
                case "AnimationClip": return typeof(AnimationClip);
                default: return null;
            }
        }

        // Made on first load and kept, so each load gives the same object.
        Object AssetOf(Entry e)
        {
            if (e.asset != null)
                return e.asset;
            Type type = TypeOf(e);
            if (type == null)
                return null;
            if (type == typeof(GameObject))
                e.asset = AssetPlaceholders.Template(e.name, e.components);
            else
                e.asset = AssetPlaceholders.Create(type, e.name);
            if (e.asset is AnimationClip clip)
                clip.SetLength(e.length);
            return e.asset;
        }

        static bool NameMatches(Entry e, string name)
        {
            if (name == null)
                return false;
            if (string.Equals(e.name, name, StringComparison.OrdinalIgnoreCase))
                return true;
            string last = name.Replace('\\', '/');
            int slash = last.LastIndexOf('/');
            if (slash >= 0)
                last = last.Substring(slash + 1);
            int dot = last.LastIndexOf('.');
            if (dot > 0)
                last = last.Substring(0, dot);
            return string.Equals(e.name, last, StringComparison.OrdinalIgnoreCase);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (name == null)
                throw new NullReferenceException("The input asset name cannot be null.");
            if (name.Length == 0)
                throw new ArgumentException("The input asset name cannot be empty.");
            foreach (Entry e in entries)
            {
                if (!NameMatches(e, name))
                    continue;
                Object asset = AssetOf(e);
                if (asset is T t)
                    return t;
            }
            return null;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Entry e in entries)
            {
                if (AssetOf(e) is T t)
                    list.Add(t);
            }
            return list.ToArray();
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle bundle in loadedBundles)
            {
                foreach (Entry e in bundle.entries)
                {
                    if (unloadAllObjects && e.asset != null)
                        DestroyImmediate(e.asset);
                    e.asset = null;
                }
            }
            loadedBundles.Clear();
        }
    }

    // Bundles are not cached by this stand-in: the cache is always ready and empty.
    public static class Caching
    {
        public static bool ready
        {
            get { return true; }
        }

        public static bool ClearCache()
        {
            return true;
        }
    }
}
