// Stand-in for Unity's engine (UnityEngine): time, logging, input, screen, application, device info, player prefs, resources, JSON, WWW and the Android bridge.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Read from the frame clock, so it stands still within a frame, unlike Unity, where
        /// realtimeSinceStartup keeps counting real time while the frame runs.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - s_levelStart; } }
        public static float fixedDeltaTime { get; set; }
        public static float timeScale { get; set; }
        public static int frameCount { get; private set; }
        static float s_levelStart;
        static Time() { timeScale = 1f; fixedDeltaTime = EngineLoop.FrameTime; }
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
        internal static void LevelLoaded() { s_levelStart = time; }
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = s_levelStart = 0f; frameCount = 0; timeScale = 1f; }
    }

    public static class Debug
    {
        static void Write(string prefix, object message)
        {
            string s = message == null ? "Null" : message.ToString();
            Console.WriteLine(prefix + s);
        }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception e) { Write("", e == null ? null : e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace); }
        public static void LogException(Exception e, Object context) { LogException(e); }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    // Holds what the Player sets; button and key edges last one frame.
    public static class Input
    {
        static readonly bool[] s_held = new bool[3], s_down = new bool[3], s_up = new bool[3];
        static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButton(int b) { return s_held[b]; }
        public static bool GetMouseButtonDown(int b) { return s_down[b]; }
        public static bool GetMouseButtonUp(int b) { return s_up[b]; }
        public static bool GetKeyDown(KeyCode k) { return s_keysDown.Contains(k); }
        /// <summary>
        /// A touch is read from mouse button 0, held or just released, unlike Unity, where
        /// touchCount counts real touches and the mouse gives none.
        /// </summary>
        public static int touchCount { get { return s_held[0] || s_up[0] ? 1 : 0; } }

        // Player side: press or release a mouse button (the edge holds for the next frame), press a key for one frame.
        public static void SetMouseButton(int b, bool held)
        {
            if (held && !s_held[b]) s_down[b] = true;
            if (!held && s_held[b]) s_up[b] = true;
            s_held[b] = held;
        }
        public static void PressKey(KeyCode k) { s_keysDown.Add(k); }
        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) s_down[i] = s_up[i] = false;
            s_keysDown.Clear();
        }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static ScreenOrientation orientation { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static int sleepTimeout { get; set; }
        static Screen() { width = 720; height = 1280; orientation = ScreenOrientation.Portrait; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string s_persistent;
        public static string persistentDataPath
        {
            // The folder is created on each read, and the setter lets the Player move it; Unity's
            // property is read-only.
            get { if (s_persistent == null) { s_persistent = Path.Combine(Path.GetTempPath(), "UnityPlayerData"); } Directory.CreateDirectory(s_persistent); return s_persistent; }
            set { s_persistent = value; }
        }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        /// <summary>
        /// Always Android, unlike Unity, which reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// Settable by the Player; in Unity this is read-only and follows the device.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; }
        public static bool isQuitRequested { get; internal set; }
        static Application() { internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
        /// <summary>
        /// Opens nothing, unlike Unity, which hands the URL to the system.
        /// </summary>
        public static void OpenURL(string url) { }
        /// <summary>
        /// Only raises isQuitRequested, unlike Unity, which ends the player.
        /// </summary>
        public static void Quit() { isQuitRequested = true; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Player"; } }
        public static string operatingSystem { get { return "Android OS 8.0.0 / API-26"; } }
    }

    // Kept in PlayerPrefs.json in Application.persistentDataPath, written at the end of each frame that changed it and on Save.
    public static class PlayerPrefs
    {
        class Store { public Dictionary<string, int> ints = new Dictionary<string, int>(); public Dictionary<string, float> floats = new Dictionary<string, float>(); public Dictionary<string, string> strings = new Dictionary<string, string>(); }
        static Store s_store;
        static string s_path;
        static Store Data
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_store == null || s_path != path)
                {
                    s_path = path;
                    s_store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                }
                return s_store;
            }
        }
        static bool s_dirty;
        public static void Save() { File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonConvert.SerializeObject(Data)); s_dirty = false; }
        internal static void Flush() { if (s_dirty) Save(); }
        static void Remove(Store d, string key) { d.ints.Remove(key); d.floats.Remove(key); d.strings.Remove(key); }
        public static void SetInt(string key, int v) { Store d = Data; Remove(d, key); d.ints[key] = v; s_dirty = true; }
        public static void SetFloat(string key, float v) { Store d = Data; Remove(d, key); d.floats[key] = v; s_dirty = true; }
        public static void SetString(string key, string v) { Store d = Data; Remove(d, key); d.strings[key] = v ?? ""; s_dirty = true; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int def) { int v; return Data.ints.TryGetValue(key, out v) ? v : def; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float def) { float v; return Data.floats.TryGetValue(key, out v) ? v : def; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string def) { string v; return Data.strings.TryGetValue(key, out v) ? v : def; }
        public static bool HasKey(string key) { Store d = Data; return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key); }
        public static void DeleteKey(string key) { Remove(Data, key); s_dirty = true; }
        public static void DeleteAll() { s_store = new Store(); s_dirty = true; }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes, string name) { m_bytes = bytes; this.name = name; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return m_bytes; } }
    }

    // Unity's Resources folder: src/Resources copied beside the built assembly; prefabs and art are blank placeholders.
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        // Paths match whatever the case, as on a device.
        static string Dir(string path)
        {
            string dir = Root;
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(dir)) return null;
                dir = Array.Find(Directory.GetDirectories(dir), d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return Directory.Exists(dir) ? dir : null;
        }

        static string FindFile(string path)
        {
            int slash = path.LastIndexOf('/');
            string dir = Dir(slash < 0 ? "" : path.Substring(0, slash)), leaf = path.Substring(slash + 1);
            if (dir == null) return null;
            return Array.Find(Directory.GetFiles(dir), f => !f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), leaf, StringComparison.OrdinalIgnoreCase));
        }

        static TextAsset Text(string file) { return new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file)); }

        /// <summary>
        /// An untyped load returns only files, read as text assets, unlike Unity, which returns
        /// whatever asset lies at the path.
        /// </summary>
        public static Object Load(string path) { string f = FindFile(path); return f == null ? null : Text(f); }
        public static Object Load(string path, Type t)
        {
            if (t == typeof(Object)) return Load(path);
            if (t == typeof(TextAsset)) { string f = FindFile(path); return f == null ? null : Text(f); }
            string key = t.FullName + ":" + path;
            Object o;
            if (s_cache.TryGetValue(key, out o) && o != null) return o;
            string leaf = path.Substring(path.LastIndexOf('/') + 1);
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                GameObject go = new GameObject(leaf, null, true);
                go.m_blank = true;
                o = t == typeof(GameObject) ? (Object)go : go.GetComponent(t) ?? EngineLoop.AddComponent(go, t, true);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(t)) o = ScriptableObject.CreateInstance(t);
            else if (typeof(Object).IsAssignableFrom(t) && !t.IsAbstract) o = (Object)Activator.CreateInstance(t, true);
            else return null;
            if (!(o is Component) && !(o is GameObject)) o.name = path;
            s_cache[key] = o;
            return o;
        }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(TextAsset)); }
        public static Object[] LoadAll(string path, Type t)
        {
            List<Object> l = new List<Object>();
            string dir = Dir(path);
            // Only text assets are listed, and a type that TextAsset cannot be cast to yields an
            // empty array, unlike Unity, which returns the assets of that type.
            if (t.IsAssignableFrom(typeof(TextAsset)) && dir != null)
            {
                string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string f in files) if (!f.EndsWith(".meta")) l.Add(Text(f));
            }
            return l.ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }
        /// <summary>
        /// Frees nothing and returns an operation that is already finished.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Finish(); return op; }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft.Json also reads and writes public properties and dictionaries, unlike Unity's
        /// JsonUtility, which keeps to serialized fields and skips dictionaries.
        /// </summary>
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
        public static string ToJson(object o) { return JsonConvert.SerializeObject(o); }
    }

    // There is no network here: every request is done at once with an error.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        // No network here: a request ends in an error. A file:// URL reads the local file, as Unity's WWW does.
        public WWW(string url)
        {
            this.url = url;
            string path = url.StartsWith("file://") ? url.Substring(7).Split('?')[0] : null;
            if (path != null && File.Exists(path)) m_bytes = File.ReadAllBytes(path);
            else error = path != null ? "Couldn't open file " + path : "Cannot connect to destination host";
        }
        public WWW(string url, byte[] postData) : this(url) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }
        byte[] m_bytes = new byte[0];
        public string url { get; private set; }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public int bytesDownloaded { get { return m_bytes.Length; } }
        public string error { get; private set; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }
        public byte[] bytes { get { return m_bytes; } }
        public Dictionary<string, string> responseHeaders { get { return new Dictionary<string, string>(); } }
        /// <summary>
        /// A new blank 8 by 8 texture on each read, whatever the bytes, unlike Unity, which decodes
        /// the downloaded image.
        /// </summary>
        public Texture2D texture { get { return new Texture2D(8, 8) { name = url }; } }
        /// <summary>
        /// A blank clip with no length, which the AudioSource here plays until stopped; Unity
        /// decodes the downloaded audio.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream) { return new AudioClip { name = url }; }
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType type) { return GetAudioClip(threeD, stream); }
        public override bool keepWaiting { get { return false; } }
        public void Dispose() { }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
    }

    // The Android bridge: no Java side here, every call does nothing and answers the default.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string method, params object[] args) { }
        public T Call<T>(string method, params object[] args) { return default(T); }
        public void CallStatic(string method, params object[] args) { }
        public T CallStatic<T>(string method, params object[] args) { return default(T); }
        public T Get<T>(string field) { return default(T); }
        public void Set<T>(string field, T value) { }
        public T GetStatic<T>(string field) { return default(T); }
        public void SetStatic<T>(string field, T value) { }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }
}
