// Stand-in for the Unity engine: shaders, materials, renderers and the scene's render settings.
// Materials keep the properties set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        // A list, not a dictionary, so that Instantiate copies it.
        readonly List<KeyValuePair<string, object>> properties = new List<KeyValuePair<string, object>>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new List<KeyValuePair<string, object>>(source.properties);
            renderQueue = source.renderQueue;
        }

        internal Material() : this(Shader.Find("Standard"))
        {
            name = "Default-Material";
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        int IndexOf(string key)
        {
            for (int i = 0; i < properties.Count; i++)
            {
                if (properties[i].Key == key)
                    return i;
            }
            return -1;
        }

        T Get<T>(string key, T fallback)
        {
            int i = IndexOf(key);
            return i >= 0 && properties[i].Value is T t ? t : fallback;
        }

        void Set(string key, object value)
        {
            int i = IndexOf(key);
            if (i >= 0)
                properties[i] = new KeyValuePair<string, object>(key, value);
            else
                properties.Add(new KeyValuePair<string, object>(key, value));
        }

        public void SetFloat(string name, float value)
        {
            Set(name, value);
        }

        public float GetFloat(string name)
        {
            return Get(name, 0f);
        }

        public void SetTexture(string name, Texture value)
        {
            Set(name, value);
        }

        public Texture GetTexture(string name)
        {
            return Get<Texture>(name, null);
        }
    }

    public static class RenderSettings
    {
        static Material skyboxMaterial;

        public static Material skybox
        {
            get
            {
                if (skyboxMaterial == null)
                    skyboxMaterial = new Material(Shader.Find("Skybox/Panoramic")) { name = "Skybox" };
                return skyboxMaterial;
            }
            set { skyboxMaterial = value; }
        }
    }

    // A renderer starts with one material of its own, as one built in the editor does.
    public class Renderer : Component
    {
        Material[] shared = { new Material() };
        bool instanced;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                if (shared.Length == 0)
                    shared = new Material[1];
                shared[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return (Material[])shared.Clone();
            }
            set
            {
                sharedMaterials = value;
                instanced = true;
            }
        }

        void Instance()
        {
            if (instanced)
                return;
            instanced = true;
            var own = new Material[shared.Length];
            for (int i = 0; i < shared.Length; i++)
            {
                if (shared[i] != null)
                    own[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
            }
            shared = own;
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
