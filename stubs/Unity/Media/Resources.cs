// Stand-in for the Unity engine: Resources and TextAsset.
// Text assets are read from <AppContext.BaseDirectory>/Resources/<path>.<xml|txt|json|bytes|csv|html|htm|yaml>,
// images from <path>.<png|jpg|jpeg> (size only). Art that is not there (Sprite, AudioClip as 1 s of silence,
// AnimationClip, Material) is a blank placeholder named after the path's last part; a missing TextAsset is
// null. Repeated loads give the same object, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] content;

        internal TextAsset(byte[] bytes)
        {
            content = bytes ?? new byte[0];
        }

        public string text
        {
            get
            {
                int start = content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(content, start, content.Length - start);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".xml", ".txt", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (systemTypeInstance == null)
                throw new ArgumentNullException(nameof(systemTypeInstance));
            path = path.Replace('\\', '/').Trim('/');
            string key = systemTypeInstance.FullName + "|" + path;
            if (loaded.TryGetValue(key, out Object cached) && cached != null)
                return cached;
            // Sprite, AudioClip, AnimationClip and Material still come back as placeholders when
            // nothing is on disk, and other types give null; Unity's Resources.Load gives null for
            // any type when nothing is at the path.
            Object asset = LoadFromDisk(path, systemTypeInstance) ?? AssetPlaceholders.Create(systemTypeInstance, LastPart(path));
            if (asset != null)
                loaded[key] = asset;
            return asset;
        }

        // Only what is on disk: every file of the folder (and its subfolders), or the one asset at path.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            var result = new List<Object>();
            string folder = Path.Combine(Root, path);
            if (Directory.Exists(folder))
            {
                var files = new List<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string file in files)
                {
                    string relative = Path.GetRelativePath(Root, file).Replace('\\', '/');
                    string assetPath = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
                    Object asset = LoadFromDisk(assetPath, systemTypeInstance);
                    if (asset != null && !result.Contains(asset))
                        result.Add(asset);
                }
            }
            else
            {
                Object asset = LoadFromDisk(path, systemTypeInstance);
                if (asset != null)
                    result.Add(asset);
            }
            return result.ToArray();
        }

        static string LastPart(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }

        static Object LoadFromDisk(string path, Type type)
        {
            string key = type.FullName + "|" + path;
            if (loaded.TryGetValue(key, out Object cached) && cached != null)
                return cached;
            Object asset = null;
            string basePath = Path.Combine(Root, path);
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (string ext in textExtensions)
                {
                    if (File.Exists(basePath + ext))
                    {
                        asset = new TextAsset(File.ReadAllBytes(basePath + ext)) { name = LastPart(path) };
                        break;
                    }
                }
            }
            // Any image on disk gives a Sprite here, covering the whole texture with its pivot in
            // the middle, whereas Unity gives a Sprite only for an image imported as one and null
            // for a plain texture.
            if (asset == null && (type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)))
            {
                foreach (string ext in imageExtensions)
                {
                    if (File.Exists(basePath + ext))
                    {
                        var texture = new Texture2D(2, 2) { name = LastPart(path) };
                        texture.LoadImage(File.ReadAllBytes(basePath + ext));
                        asset = type == typeof(Sprite)
                            ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f))
                            : (Object)texture;
                        break;
                    }
                }
            }
            if (asset != null)
                loaded[key] = asset;
            return asset;
        }
    }

    // Blank stand-ins for art the stand-in does not have, named after the asset.
    internal static class AssetPlaceholders
    {
        public static Object Create(Type type, string name)
        {
            if (type == typeof(Sprite))
            {
                var texture = new Texture2D(64, 64) { name = name };
                return Sprite.Create(texture, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            }
            if (type == typeof(AudioClip))
                return AudioClip.Create(name, 44100, 1, 44100, false);
            if (type == typeof(AnimationClip))
            {
                var clip = new AnimationClip { name = name };
                clip.SetLength(1f);
                return clip;
            }
            if (type == typeof(Material))
                return new Material(name);
            return null;
        }

        static GameObject holder;

        // A GameObject that stands for a prefab: it hangs under an inactive holder that is in no scene, so it
        // is not found, shown or run, while it stays active itself, so that its copies (Instantiate) are.
        public static GameObject Template(string name, IEnumerable<string> componentTypes)
        {
            if (holder == null)
            {
                holder = new GameObject("Assets");
                holder.SetActive(false);
                PlayerLoop.Unregister(holder);
            }
            var go = new GameObject(name);
            go.transform.SetParent(holder.transform, false);
            PlayerLoop.Unregister(go);
            if (componentTypes != null)
            {
                foreach (string typeName in componentTypes)
                {
                    Type t = FindComponentType(typeName);
                    if (t == null)
                        Debug.LogWarning("Asset " + name + ": no component type " + typeName);
                    else if (go.GetComponent(t) == null)
                        go.AddComponent(t);
                }
            }
            return go;
        }

        static Type FindComponentType(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(name, false);
                if (t != null && typeof(Component).IsAssignableFrom(t))
                    return t;
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t))
                        return t;
                }
            }
            return null;
        }
    }
}
