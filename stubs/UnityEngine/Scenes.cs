// Stand-in for Unity's scene manager (UnityEngine.SceneManagement): scenes are built by the code that the Player registers for each build index.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int m_index;
        internal Scene(int index) { m_index = index; }
        public int buildIndex { get { return m_index; } }
        public string name { get { return SceneManager.NameOf(m_index); } }
    }

    public static class SceneManager
    {
        class Entry { public string name; public Action build; }
        static readonly Dictionary<int, Entry> s_scenes = new Dictionary<int, Entry>();
        static readonly List<AsyncOperation> s_pending = new List<AsyncOperation>();

        // The Player registers, for each build index, the code that builds that scene's root objects.
        public static void Register(int buildIndex, string name, Action buildRoots) { s_scenes[buildIndex] = new Entry { name = name, build = buildRoots }; }

        internal static string NameOf(int index) { Entry e; return s_scenes.TryGetValue(index, out e) ? e.name : ""; }
        internal static void Reset() { s_pending.Clear(); }

        public static Scene GetActiveScene() { return new Scene(EngineLoop.s_activeScene); }
        public static void LoadScene(int index) { LoadScene(index, LoadSceneMode.Single); }
        public static void LoadScene(int index, LoadSceneMode mode) { Queue(index, mode, false); }
        public static AsyncOperation LoadSceneAsync(int index) { return LoadSceneAsync(index, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode) { return Queue(index, mode, true); }
        public static AsyncOperation UnloadSceneAsync(int index)
        {
            AsyncOperation op = new AsyncOperation();
            EngineLoop.DestroyScene(index);
            op.Finish();
            return op;
        }

        static AsyncOperation Queue(int index, LoadSceneMode mode, bool async)
        {
            if (!s_scenes.ContainsKey(index))
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            op.m_frame = async ? Time.frameCount : -1;
            op.m_run = () => Load(index, mode);
            s_pending.Add(op);
            return op;
        }

        // Called once a frame by the loop: a plain load happens at the end of the frame that asked, an async one a frame later.
        internal static void ProcessLoads()
        {
            foreach (AsyncOperation op in s_pending.ToArray())
            {
                if (op.m_frame >= Time.frameCount) continue;
                if (!op.allowSceneActivation) { op.progress = 0.9f; continue; }
                s_pending.Remove(op);
                op.m_run();
                op.Finish();
            }
        }

        // Loads a scene now: a single load destroys every root not kept by DontDestroyOnLoad first.
        public static void Load(int index, LoadSceneMode mode)
        {
            Entry e;
            if (!s_scenes.TryGetValue(index, out e)) return;
            if (mode == LoadSceneMode.Single)
            {
                EngineLoop.DestroyScene(-2);
                EngineLoop.s_activeScene = index;
                Time.LevelLoaded();
            }
            int count = EngineLoop.ObjectCount;
            EngineLoop.BeginLoad(index);
            try { e.build(); }
            catch (Exception ex) { Debug.LogException(ex); }
            finally { EngineLoop.EndLoad(count); }
        }
    }
}
