/*
 * Keeps exactly one active scene, and each load request only records a pending name.
 * ProcessPendingLoad later destroys the non-persistent roots and runs the registered builder. It
 * then raises sceneUnloaded, activeSceneChanged and sceneLoaded in that order.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum LocalPhysicsMode { None = 0, Physics2D = 1, Physics3D = 2 }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal string m_Name;
        internal int m_BuildIndex;

        internal static Scene DontDestroyOnLoadScene => new Scene { m_Handle = -1, m_Name = "DontDestroyOnLoad", m_BuildIndex = -1 };

        public int handle => m_Handle;
        public string name => m_Name ?? "";
        public string path => string.IsNullOrEmpty(m_Name) ? "" : "Assets/Scenes/" + m_Name + ".unity";
        public int buildIndex => m_BuildIndex;
        public bool isLoaded => m_Handle != 0;
        public bool isDirty => false;
        public bool IsValid() => m_Handle != 0;
        public int rootCount => GetRootGameObjects().Length;

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in Engine.s_GameObjects)
            {
                if (go.m_Destroyed || !ReferenceEquals(go.m_Transform.m_Parent, null)) continue;
                bool ddol = go.m_DontDestroyOnLoad;
                if ((m_Handle == -1) == ddol) list.Add(go);
            }
            return list.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    /// <summary>
    /// Scenes are built by code: the start registers a builder per scene name (RegisterScene, stand-in only).
    /// LoadScene takes effect at the end of the current frame: every root object not marked DontDestroyOnLoad is
    /// destroyed, then the builder runs.
    /// </summary>
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static readonly List<string> s_BuildOrder = new List<string>();
        private static Scene s_Active;
        private static int s_NextHandle = 1;
        private static (string name, AsyncOperation op)? s_Pending;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Stand-in only: registers the code that builds the named scene (its build index is the registration order).</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("scene name is empty", nameof(name));
            if (!s_Builders.ContainsKey(name)) s_BuildOrder.Add(name);
            s_Builders[name] = build;
        }

        /// <summary>
        /// These are fixed at 1 here, while Unity counts the scenes really loaded.
        /// </summary>
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => s_BuildOrder.Count;
        public static int loadedSceneCount => 1;

        public static Scene GetActiveScene() => s_Active;
        /// <summary>
        /// This changes nothing here and is true only for the scene already active, while Unity
        /// makes any loaded scene active.
        /// </summary>
        public static bool SetActiveScene(Scene scene) => scene == s_Active;
        /// <summary>
        /// The index is ignored here, while Unity throws for an index out of range.
        /// </summary>
        public static Scene GetSceneAt(int index) => s_Active;
        public static Scene GetSceneByName(string name) => s_Active.name == name ? s_Active : default;
        public static Scene GetSceneByBuildIndex(int buildIndex) => s_Active.buildIndex == buildIndex ? s_Active : default;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored here: Additive still replaces the whole scene, while Unity keeps the
        /// loaded scenes.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(sceneName);
        /// <summary>
        /// This returns an invalid Scene here, while Unity returns the scene being loaded.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { Request(sceneName); return default; }
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(NameOf(sceneBuildIndex));

        public static AsyncOperation LoadSceneAsync(string sceneName) => Request(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => Request(sceneName);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Request(NameOf(sceneBuildIndex));
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Request(NameOf(sceneBuildIndex));

        /// <summary>
        /// These unload nothing here, while Unity unloads the scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) => new AsyncOperation(true);
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => new AsyncOperation(true);
        public static AsyncOperation UnloadSceneAsync(Scene scene) => new AsyncOperation(true);

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null) return;
            go.Root.m_DontDestroyOnLoad = scene.m_Handle == -1;
        }

        private static string NameOf(int index) => index >= 0 && index < s_BuildOrder.Count ? s_BuildOrder[index] : "#" + index;

        private static AsyncOperation Request(string name)
        {
            if (!s_Builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
                return null;
            }
            var op = new AsyncOperation(false);
            s_Pending = (name, op);
            return op;
        }

        /// <summary>Called by the loop at the end of each frame.</summary>
        internal static void ProcessPendingLoad()
        {
            if (s_Pending == null) return;
            var (name, op) = s_Pending.Value;
            if (!op.allowSceneActivation) { op.m_Progress = 0.9f; return; }
            s_Pending = null;
            Load(name);
            op.m_Done = true;
            op.m_Progress = 1f;
        }

        private static void Load(string name)
        {
            Scene old = s_Active;
            foreach (var go in Engine.SnapshotGameObjects())
            {
                if (go.m_Destroyed || !ReferenceEquals(go.m_Transform.m_Parent, null) || go.m_DontDestroyOnLoad) continue;
                Object.DestroyImmediate(go);
            }
            if (old.IsValid()) SafeInvoke(() => sceneUnloaded?.Invoke(old));
            s_Active = new Scene { m_Handle = s_NextHandle++, m_Name = name, m_BuildIndex = s_BuildOrder.IndexOf(name) };
            Time.MarkLevelLoad();
            SceneBuild.Run(s_Builders[name]);
            SafeInvoke(() => activeSceneChanged?.Invoke(old, s_Active));
            SafeInvoke(() => sceneLoaded?.Invoke(s_Active, LoadSceneMode.Single));
        }

        private static void SafeInvoke(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ResetState()
        {
            s_Builders.Clear();
            s_BuildOrder.Clear();
            s_Active = default;
            s_Pending = null;
        }
    }
}
