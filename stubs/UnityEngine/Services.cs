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
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - s_levelStart; } }
        public static float fixedTime { get { return time; } }
        public static float fixedDeltaTime { get; set; }
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; }
        public static float timeScale { get; set; }
        public static int frameCount { get; private set; }
        static float s_levelStart;
        static Time() { timeScale = 1f; fixedDeltaTime = 0.02f; maximumDeltaTime = 0.333f; }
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

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string prefix, object message)
        {
            string s = message == null ? "Null" : message.ToString();
            Console.WriteLine(prefix + s);
            Application.Report(s, type);
        }
        public static void Log(object message) { Write(LogType.Log, "", message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, "Warning: ", message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, "Error: ", message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception e) { Write(LogType.Exception, "", e == null ? null : e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace); }
        public static void LogException(Exception e, Object context) { LogException(e); }
        public static void LogAssertion(object message) { Write(LogType.Assert, "Assertion: ", message); }
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float duration) { }
        public static void DrawRay(Vector3 a, Vector3 d) { }
        public static void DrawRay(Vector3 a, Vector3 d, Color c) { }
        public static void Break() { }
        public static bool isDebugBuild { get { return false; } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2
    }

    // Holds what the Player sets; button and key edges last one frame.
    public static class Input
    {
        static readonly bool[] s_held = new bool[3], s_down = new bool[3], s_up = new bool[3];
        static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>(), s_keysHeld = new HashSet<KeyCode>(), s_keysUp = new HashSet<KeyCode>();
        static Vector3 s_lastMouse;
        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; }
        public static bool touchSupported { get { return true; } }
        public static bool mousePresent { get { return false; } }
        public static bool GetMouseButton(int b) { return s_held[b]; }
        public static bool GetMouseButtonDown(int b) { return s_down[b]; }
        public static bool GetMouseButtonUp(int b) { return s_up[b]; }
        public static bool GetKey(KeyCode k) { return s_keysHeld.Contains(k); }
        public static bool GetKeyDown(KeyCode k) { return s_keysDown.Contains(k); }
        public static bool GetKeyUp(KeyCode k) { return s_keysUp.Contains(k); }
        public static bool anyKey { get { return s_keysHeld.Count > 0 || s_held[0]; } }
        public static bool anyKeyDown { get { return s_keysDown.Count > 0 || s_down[0]; } }
        public static int touchCount { get { return s_held[0] || s_up[0] ? 1 : 0; } }
        public static Touch[] touches { get { return touchCount == 0 ? new Touch[0] : new[] { GetTouch(0) }; } }
        public static Touch GetTouch(int i)
        {
            Vector2 p = mousePosition, d = mousePosition - s_lastMouse;
            TouchPhase ph = s_down[0] ? TouchPhase.Began : s_up[0] ? TouchPhase.Ended : d.sqrMagnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary;
            return new Touch { fingerId = 0, position = p, deltaPosition = d, phase = ph, tapCount = 1 };
        }
        public static float GetAxis(string axis) { return 0f; }

        // Player side: press or release a mouse button (the edge holds for the next frame), press a key for one frame.
        public static void SetMouseButton(int b, bool held)
        {
            if (held && !s_held[b]) s_down[b] = true;
            if (!held && s_held[b]) s_up[b] = true;
            s_held[b] = held;
        }
        public static void PressKey(KeyCode k) { s_keysDown.Add(k); s_keysHeld.Add(k); }
        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) s_down[i] = s_up[i] = false;
            s_keysDown.Clear(); s_keysHeld.Clear(); s_keysUp.Clear();
            s_lastMouse = mousePosition;
        }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public struct Resolution { public int width { get; set; } public int height { get; set; } public int refreshRate { get; set; } }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static float dpi { get { return 320f; } }
        public static ScreenOrientation orientation { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; }
        public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        static Screen() { width = 720; height = 1280; orientation = ScreenOrientation.Portrait; fullScreen = true; }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, Chinese = 6, ChineseSimplified = 40, ChineseTraditional = 41, Spanish = 34, Unknown = 42 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        static string s_persistent;
        public static string persistentDataPath
        {
            get { if (s_persistent == null) { s_persistent = Path.Combine(Path.GetTempPath(), "UnityPlayerData"); } Directory.CreateDirectory(s_persistent); return s_persistent; }
            set { s_persistent = value; }
        }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get { return true; } }
        public static bool runInBackground { get; set; }
        public static string version { get { return "1.0"; } }
        public static string unityVersion { get { return "2017.4.0f1"; } }
        public static string identifier { get { return "com.example.alieninvasion"; } }
        public static string bundleIdentifier { get { return identifier; } }
        public static string productName { get { return "AlienInvasion"; } }
        public static string companyName { get { return "Example"; } }
        public static int targetFrameRate { get; set; }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get; set; }
        public static bool isQuitRequested { get; internal set; }
        static Application() { internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
        public static void OpenURL(string url) { }
        public static void Quit() { isQuitRequested = true; if (quitting != null) quitting(); }
        internal static void Report(string s, LogType type) { if (logMessageReceived != null) logMessageReceived(s, "", type); }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Player"; } }
        public static string deviceName { get { return "Player"; } }
        public static string deviceUniqueIdentifier { get { return "player-device-0001"; } }
        public static string operatingSystem { get { return "Android OS 8.0.0 / API-26"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static int systemMemorySize { get { return 4096; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string graphicsDeviceName { get { return "None"; } }
    }

    public static class Handheld { public static void Vibrate() { } }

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

        static string FindFile(string path)
        {
            string full = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
                if (!f.EndsWith(".meta") && Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)) return f;
            return null;
        }

        static TextAsset Text(string file) { return new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file)); }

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
            string dir = Path.Combine(Root, path);
            if (t.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
            {
                string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string f in files) if (!f.EndsWith(".meta")) l.Add(Text(f));
            }
            return l.ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type t) { ResourceRequest r = new ResourceRequest { asset = Load(path, t) }; r.Finish(); return r; }
        public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Finish(); return op; }
        public static void UnloadAsset(Object o) { }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
        public static object FromJson(string json, Type t) { return JsonConvert.DeserializeObject(json, t); }
        public static void FromJsonOverwrite(string json, object o) { JsonConvert.PopulateObject(json, o); }
        public static string ToJson(object o) { return JsonConvert.SerializeObject(o); }
        public static string ToJson(object o, bool pretty) { return JsonConvert.SerializeObject(o, pretty ? Formatting.Indented : Formatting.None); }
    }

    public class WWWForm
    {
        readonly Dictionary<string, string> m_fields = new Dictionary<string, string>();
        public void AddField(string name, string value) { m_fields[name] = value; }
        public void AddField(string name, int value) { m_fields[name] = value.ToString(); }
        public void AddBinaryData(string name, byte[] data) { }
        public Dictionary<string, string> headers { get { return new Dictionary<string, string>(); } }
        public byte[] data { get { return new byte[0]; } }
    }

    // There is no network here: every request is done at once with an error.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url) { this.url = url; }
        public WWW(string url, byte[] postData) : this(url) { }
        public WWW(string url, WWWForm form) : this(url) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }
        public string url { get; private set; }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public int bytesDownloaded { get { return 0; } }
        public string error { get { return "Cannot connect to destination host"; } }
        public string text { get { return ""; } }
        public byte[] bytes { get { return new byte[0]; } }
        public Dictionary<string, string> responseHeaders { get { return new Dictionary<string, string>(); } }
        public Texture2D texture { get { return new Texture2D(8, 8) { name = url }; } }
        public AudioClip GetAudioClip() { return new AudioClip { name = url }; }
        public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(); }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(); }
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType type) { return GetAudioClip(); }
        public void LoadImageIntoTexture(Texture2D t) { }
        public override bool keepWaiting { get { return false; } }
        public void Dispose() { }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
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
        public IntPtr GetRawObject() { return IntPtr.Zero; }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }
    public class AndroidJavaProxy { public AndroidJavaProxy(string javaInterface) { } }
}
