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

        public static int PropertyToID(string name)
        {
            return name.GetHashCode();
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

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return Get("_MainTex_ST_Offset", Vector2.zero); }
            set { Set("_MainTex_ST_Offset", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return Get("_MainTex_ST_Scale", Vector2.one); }
            set { Set("_MainTex_ST_Scale", value); }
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

        public bool HasProperty(string name)
        {
            return IndexOf(name) >= 0;
        }

        public void SetColor(string name, Color value)
        {
            Set(name, value);
        }

        public Color GetColor(string name)
        {
            return Get(name, Color.white);
        }

        public void SetFloat(string name, float value)
        {
            Set(name, value);
        }

        public float GetFloat(string name)
        {
            return Get(name, 0f);
        }

        public void SetInt(string name, int value)
        {
            Set(name, (float)value);
        }

        public int GetInt(string name)
        {
            return (int)Get(name, 0f);
        }

        public void SetVector(string name, Vector4 value)
        {
            Set(name, value);
        }

        public Vector4 GetVector(string name)
        {
            return Get(name, Vector4.zero);
        }

        public void SetTexture(string name, Texture value)
        {
            Set(name, value);
        }

        public Texture GetTexture(string name)
        {
            return Get<Texture>(name, null);
        }

        public void EnableKeyword(string keyword)
        {
            Set("keyword:" + keyword, true);
        }

        public void DisableKeyword(string keyword)
        {
            int i = IndexOf("keyword:" + keyword);
            if (i >= 0)
                properties.RemoveAt(i);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return IndexOf("keyword:" + keyword) >= 0;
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

        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

        public static bool fog { get; set; }
    }

    // A renderer starts with one material of its own, as one built in the editor does.
    public class Renderer : Component
    {
        Material[] shared = { new Material() };
        bool instanced;

        public bool enabled { get; set; } = true;

        public bool isVisible
        {
            get { return enabled && gameObject.activeInHierarchy; }
        }

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public bool receiveShadows { get; set; } = true;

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

        // The first use makes copies that belong to this renderer, as Unity does.
        public Material material
        {
            get
            {
                Instance();
                return shared.Length > 0 ? shared[0] : null;
            }
            set
            {
                sharedMaterial = value;
                instanced = true;
            }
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

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];

        public int[] triangles { get; set; } = new int[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public int vertexCount
        {
            get { return vertices.Length; }
        }

        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();

        public Mesh sharedMesh
        {
            get { return mesh; }
            set { mesh = value; }
        }
    }
}
