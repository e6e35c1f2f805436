// Stand-in for the Unity engine: scenes and SceneManager. Scenes are built by delegates that the host
// registers with EngineHost.RegisterScene; loading runs the builder at the start of the next frame. As in
// the engine, a coroutine that the new scene's objects start as they wake goes no further than its first
// yield until the frame loop resumes it, even when what it waits for (a file read) is already done.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int m_Handle;

        internal SceneManager.Data data { get { return SceneManager.Find(m_Handle); } }

        public int handle { get { return m_Handle; } }
        public string name { get { return data?.name; } }
        public string path { get { return data?.path; } }
        public int buildIndex { get { return data != null ? data.buildIndex : -1; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public bool IsValid() { return data != null; }

        public GameObject[] GetRootGameObjects()
        {
            int handle = m_Handle;
            return GameObject.s_Live.Where(g => !g.m_Destroyed && !g.m_IsAsset && g.transform.parent == null && g.m_Scene.m_Handle == handle).ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public override bool Equals(object other) { return other is Scene s && s.m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal class Data
        {
            public int handle;
            public string name, path;
            public int buildIndex;
            public bool loaded, building;
        }

        class Registration { public string name, path; public Action builder; public int buildIndex; }

        static readonly List<Registration> s_Registered = new List<Registration>();
        static readonly List<Data> s_Scenes = new List<Data>();
        static int s_NextHandle = 2;
        static Scene s_Active;
        static Scene? s_Building;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Registered.Clear();
            s_Scenes.Add(new Data { handle = 1, name = "DontDestroyOnLoad", path = "", buildIndex = -1, loaded = true });
            // The first active scene is a fixed, unregistered one named Boot with build index -1,
            // where Unity starts in the first scene of its build settings.
            var boot = new Data { handle = s_NextHandle++, name = "Boot", path = "Boot", buildIndex = -1, loaded = true };
            s_Scenes.Add(boot);
            s_Active = new Scene { m_Handle = boot.handle };
            s_Building = null;
        }

        internal static Scene DontDestroyScene { get { return new Scene { m_Handle = 1 }; } }
        /// <summary>Whether a loaded scene's objects are waking: the coroutines they start resume from the frame loop.</summary>
        internal static bool Waking;
        internal static Scene CreationScene { get { return s_Building ?? s_Active; } }
        internal static Data Find(int handle) { return s_Scenes.FirstOrDefault(d => d.handle == handle); }
        internal static bool IsBuilding(Scene scene) { var d = scene.data; return d != null && d.building; }

        internal static void Register(string name, string path, Action builder)
        {
            s_Registered.RemoveAll(r => r.name == name);
            s_Registered.Add(new Registration { name = name, path = path ?? name, builder = builder, buildIndex = s_Registered.Count });
        }

        public static int sceneCount { get { return s_Scenes.Count(d => d.handle != 1); } }
        public static int sceneCountInBuildSettings { get { return s_Registered.Count; } }

        public static Scene GetActiveScene() { return s_Active; }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var previous = s_Active;
            s_Active = scene;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene GetSceneAt(int index) { return new Scene { m_Handle = s_Scenes.Where(d => d.handle != 1).ElementAt(index).handle }; }
        public static Scene GetSceneByName(string name) { return ToScene(s_Scenes.LastOrDefault(d => d.handle != 1 && d.name == name)); }
        public static Scene GetSceneByPath(string scenePath) { return ToScene(s_Scenes.LastOrDefault(d => d.handle != 1 && (d.path == scenePath || d.name == scenePath))); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return ToScene(s_Scenes.LastOrDefault(d => d.handle != 1 && d.buildIndex == buildIndex)); }

        static Scene ToScene(Data data) { return new Scene { m_Handle = data == null ? 0 : data.handle }; }

        static Registration Lookup(string nameOrPath)
        {
            return s_Registered.FirstOrDefault(r => r.name == nameOrPath || r.path == nameOrPath || System.IO.Path.GetFileNameWithoutExtension(r.path) == nameOrPath);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(Lookup(sceneName), sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { Load(s_Registered.FirstOrDefault(r => r.buildIndex == sceneBuildIndex), "#" + sceneBuildIndex, mode); }
        /// <summary>
        /// Async loads finish in one step at the start of the next frame, as the synchronous
        /// LoadScene does, rather than over several frames as Unity's may.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Load(Lookup(sceneName), sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return Load(s_Registered.FirstOrDefault(r => r.buildIndex == sceneBuildIndex), "#" + sceneBuildIndex, mode); }

        static AsyncOperation Load(Registration registration, string asked, LoadSceneMode mode)
        {
            if (registration == null)
            {
                Debug.LogError("Scene '" + asked + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var data = new Data { handle = s_NextHandle++, name = registration.name, path = registration.path, buildIndex = registration.buildIndex };
            s_Scenes.Add(data);
            var operation = new AsyncOperation();
            EngineHost.s_FrameStartActions.Add(() => Build(registration, data, mode, operation));
            return operation;
        }

        static void Build(Registration registration, Data data, LoadSceneMode mode, AsyncOperation operation)
        {
            var scene = new Scene { m_Handle = data.handle };
            if (mode == LoadSceneMode.Single)
            {
                foreach (var other in s_Scenes.ToArray())
                    if (other.handle != 1 && other != data) Unload(other);
            }
            data.building = true;
            s_Building = scene;
            try { registration.builder(); }
            finally { s_Building = null; data.building = false; }
            data.loaded = true;
            if (mode == LoadSceneMode.Single)
            {
                Time.levelLoadTime = Time.time;
                SetActiveScene(scene);
            }
            Waking = true;
            try
            {
                foreach (var root in scene.GetRootGameObjects())
                    if (root.IsLive) EngineHost.Activate(root);
            }
            finally { Waking = false; }
            sceneLoaded?.Invoke(scene, mode);
            operation.Complete();
        }

        static void Unload(Data data)
        {
            var scene = new Scene { m_Handle = data.handle };
            foreach (var root in scene.GetRootGameObjects()) EngineHost.DestroyNow(root);
            s_Scenes.Remove(data);
            data.loaded = false;
            sceneUnloaded?.Invoke(scene);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }
        /// <summary>
        /// No check stops the last loaded scene from being unloaded, which Unity refuses.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = scene.data;
            if (data == null) return null;
            var operation = new AsyncOperation();
            EngineHost.s_FrameStartActions.Add(() => { Unload(data); operation.Complete(); });
            return operation;
        }
        /// <summary>
        /// The unload waits for the next frame, and true comes back as soon as a scene of that name
        /// is found, while Unity's UnloadScene unloads at once and reports whether it did.
        /// </summary>
        public static bool UnloadScene(string sceneName) { var op = UnloadSceneAsync(sceneName); return op != null; }

        /// <summary>
        /// A child object is first detached to the root here, where Unity accepts only root objects
        /// and throws for any other.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { go.transform.SetParent(null); go.MoveToScene(scene); }
    }
}
