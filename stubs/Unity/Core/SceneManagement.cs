// Stand-in for the Unity engine: scenes. A scene is built by the builder the start registered with
// Engine.RegisterScene; loading a scene (Single) destroys every object not marked DontDestroyOnLoad.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int handle;

        internal Scene(int handle)
        {
            this.handle = handle;
        }

        public bool isLoaded
        {
            get { return SceneManager.IsLoaded(handle); }
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in PlayerLoop.Roots())
            {
                if (go.scene.handle == handle)
                    roots.Add(go);
            }
            return roots.ToArray();
        }
        public bool Equals(Scene other) { return handle == other.handle; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        private sealed class SceneData
        {
            internal string name;
            internal bool loaded;
        }

        private sealed class PendingLoad
        {
            internal string name;
            internal LoadSceneMode mode;
            internal AsyncOperation operation;
        }

        private sealed class SceneLoadOperation : AsyncOperation
        {
            internal void Finish()
            {
                SetDone();
            }

            internal void Hold()
            {
                SetProgress(0.9f);
            }
        }

        private static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        private static readonly List<PendingLoad> pending = new List<PendingLoad>();
        private static int nextHandle;
        private static int activeHandle;
        private static int buildingHandle;
        private const int DontDestroyHandle = -1;

        static SceneManager()
        {
            Reset();
        }

        internal static void Reset()
        {
            scenes.Clear();
            pending.Clear();
            scenes[DontDestroyHandle] = new SceneData { name = "DontDestroyOnLoad", loaded = true };
            nextHandle = 1;
            activeHandle = NewScene("");
            buildingHandle = 0;
        }

        private static int NewScene(string name)
        {
            int handle = nextHandle++;
            scenes[handle] = new SceneData { name = name, loaded = true };
            return handle;
        }

        internal static Scene SceneForNewObjects
        {
            get { return new Scene(buildingHandle != 0 ? buildingHandle : activeHandle); }
        }

        internal static Scene DontDestroyScene
        {
            get { return new Scene(DontDestroyHandle); }
        }

        // While a builder runs, Awake/OnEnable wait until the whole scene is built (as after deserialization).
        internal static bool Building
        {
            get { return buildingHandle != 0; }
        }

        internal static bool IsLoaded(int handle)
        {
            SceneData d;
            return scenes.TryGetValue(handle, out d) && d.loaded;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (KeyValuePair<int, SceneData> s in scenes)
            {
                if (s.Key != DontDestroyHandle && s.Value.loaded && s.Value.name == name)
                    return new Scene(s.Key);
            }
            return new Scene(0);
        }

        public static Scene[] GetAllScenes()
        {
            List<Scene> list = new List<Scene>();
            foreach (KeyValuePair<int, SceneData> s in scenes)
            {
                if (s.Key != DontDestroyHandle && s.Value.loaded)
                    list.Add(new Scene(s.Key));
            }
            return list.ToArray();
        }

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.SceneNames.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been registered.");
                return null;
            }
            return LoadSceneAsync(Engine.SceneNames[sceneBuildIndex], mode);
        }

        // The scene is loaded at the start of a following frame, as in Unity.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Engine.SceneNames.Contains(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered (Engine.RegisterScene).");
                return null;
            }
            SceneLoadOperation op = new SceneLoadOperation();
            pending.Add(new PendingLoad { name = sceneName, mode = mode, operation = op });
            return op;
        }

        internal static void RunPendingLoads()
        {
            while (pending.Count > 0)
            {
                PendingLoad p = pending[0];
                SceneLoadOperation op = (SceneLoadOperation)p.operation;
                if (!op.allowSceneActivation)
                {
                    op.Hold();
                    return;
                }
                pending.RemoveAt(0);
                Load(p.name, p.mode);
                op.Finish();
                op.RaiseCompletedIfDone();
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in PlayerLoop.Roots())
                {
                    if (root.scene.handle != DontDestroyHandle && Object.IsAlive(root))
                        PlayerLoop.DestroyNow(root);
                }
                foreach (KeyValuePair<int, SceneData> s in scenes)
                {
                    if (s.Key != DontDestroyHandle)
                        s.Value.loaded = false;
                }
            }
            int handle = NewScene(name);
            if (mode == LoadSceneMode.Single)
                activeHandle = handle;
            buildingHandle = handle;
            try
            {
                Engine.BuilderOf(name)();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                buildingHandle = 0;
            }
            PlayerLoop.ActivateScene();
        }
    }
}
