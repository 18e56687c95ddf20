// Stand-in for the Unity engine (not the engine): UnityEngine.SceneManagement (Scene, SceneManager).
// Scenes are not assets here: the host registers a builder per scene name; a load destroys every
// object not kept by DontDestroyOnLoad, runs the builder (scripts get Awake/OnEnable once it is done,
// as in a loaded scene). Inside a frame a load happens at the end of that frame; called by the host
// between frames, LoadScene/LoadSceneAsync load at once (this is how the host enters its first scene).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        SceneManager.SceneData Data => SceneManager.scenes.TryGetValue(m_Handle, out var d) ? d : null;
        public string name => Data?.name;
        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static partial class SceneManager
    {
        internal sealed class SceneData { public string name; }
        internal static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        static readonly List<KeyValuePair<string, Action>> builders = new List<KeyValuePair<string, Action>>();
        internal const int dontDestroyHandle = -1;
        static int nextHandle = 1;
        internal static int activeHandle;
        internal static readonly List<KeyValuePair<object, AsyncOperation>> pendingLoads = new List<KeyValuePair<object, AsyncOperation>>();

        static SceneManager() { ResetAll(); }

        internal static void ResetAll()
        {
            scenes.Clear(); builders.Clear(); pendingLoads.Clear();
            scenes[dontDestroyHandle] = new SceneData { name = "DontDestroyOnLoad" };
            activeHandle = nextHandle++;
            scenes[activeHandle] = new SceneData { name = "Untitled" };
        }

        // Host part: the builder that makes a scene's objects; build index = order of registration.
        public static void RegisterScene(string name, Action build)
        {
            int i = builders.FindIndex(b => b.Key == name);
            if (i >= 0) builders[i] = new KeyValuePair<string, Action>(name, build);
            else builders.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static Scene GetActiveScene() => new Scene(activeHandle);

        public static void LoadScene(string sceneName) { if (Find(sceneName) >= 0) Request(sceneName, null); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { if (Find(sceneName) < 0) return null; var op = new AsyncOperation(); Request(sceneName, op); return op; }

        // The build index of a registered scene; a scene that is not registered logs the error (and nothing is loaded).
        static int Find(object scene)
        {
            string name = (string)scene;
            int index = builders.FindIndex(b => b.Key == name);
            if (index < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return index;
        }

        static void Request(object scene, AsyncOperation op)
        {
            if (Engine.inFrame) { pendingLoads.Add(new KeyValuePair<object, AsyncOperation>(scene, op)); return; }
            Load(scene);
            op?.Complete();
        }

        // Called by the engine at the end of a frame; loads asked for during these loads wait a frame.
        internal static void RunPendingLoads()
        {
            for (int n = pendingLoads.Count; n > 0 && pendingLoads.Count > 0; n--)
            {
                var next = pendingLoads[0];
                if (next.Value != null && !next.Value.allowSceneActivation) return;
                pendingLoads.RemoveAt(0);
                Load(next.Key);
                next.Value?.Complete();
            }
        }

        static void Load(object scene)
        {
            int index = Find(scene);
            if (index < 0) return;
            string name = builders[index].Key; Action build = builders[index].Value;
            Engine.RunRuntimeInitializers(true);
            foreach (var g in Engine.objects.ToArray())
                if (!g.destroyed && !g.InPrefab && g.transform_.parent_ == null && g.sceneHandle != dontDestroyHandle) Engine.DestroyNow(g);
            activeHandle = nextHandle++;
            scenes[activeHandle] = new SceneData { name = name };
            Engine.Batch(() => { if (build != null) build(); });
            Engine.RunRuntimeInitializers(false);
        }
    }
}
