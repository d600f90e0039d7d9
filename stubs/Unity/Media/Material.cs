// Stand-in for the Unity engine: materials, renderers and the scene's render settings.
// Materials keep the properties set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // A list, not a dictionary, so that Instantiate copies it.
        readonly List<KeyValuePair<string, float>> properties = new List<KeyValuePair<string, float>>();

        internal Material(string name)
        {
            this.name = name;
        }

        internal Material(Material source)
        {
            name = source.name;
            properties = new List<KeyValuePair<string, float>>(source.properties);
            mainTexture = source.mainTexture;
        }

        public Texture mainTexture { get; set; }

        int IndexOf(string key)
        {
            for (int i = 0; i < properties.Count; i++)
            {
                if (properties[i].Key == key)
                    return i;
            }
            return -1;
        }

        public void SetFloat(string name, float value)
        {
            int i = IndexOf(name);
            if (i >= 0)
                properties[i] = new KeyValuePair<string, float>(name, value);
            else
                properties.Add(new KeyValuePair<string, float>(name, value));
        }

        public float GetFloat(string name)
        {
            int i = IndexOf(name);
            return i >= 0 ? properties[i].Value : 0f;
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
                    skyboxMaterial = new Material("Skybox");
                return skyboxMaterial;
            }
        }
    }

    // A renderer starts with one material of its own, as one built in the editor does.
    public class Renderer : Component
    {
        Material[] shared = { new Material("Default-Material") };
        bool instanced;

        public Material sharedMaterial
        {
            get { return shared[0]; }
            set { shared[0] = value; }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return (Material[])shared.Clone();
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
