// Stand-in for Unity's engine (UnityEngine): renderers, materials, textures, sprites, cameras, colliders, particle systems and audio keep their values and draw or play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object { public static Shader Find(string name) { return new Shader { name = name }; } }
    public class Material : Object
    {
        Material() { color = Color.white; }
        public Material(Shader shader) : this() { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name; }
        public Shader shader { get; set; }
        public Color color { get; set; }
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; }
        public int renderQueue { get; set; }
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        public void SetFloat(string n, float v) { m_props[n] = v; }
        public float GetFloat(string n) { object v; return m_props.TryGetValue(n, out v) ? (float)v : 0f; }
        public void SetColor(string n, Color v) { m_props[n] = v; }
        public Color GetColor(string n) { object v; return m_props.TryGetValue(n, out v) ? (Color)v : Color.white; }
        public void SetTexture(string n, Texture v) { m_props[n] = v; }
        public void SetTextureOffset(string n, Vector2 v) { m_props[n + "_ST"] = v; }
        public Vector2 GetTextureOffset(string n) { object v; return m_props.TryGetValue(n + "_ST", out v) ? (Vector2)v : Vector2.zero; }
        public bool HasProperty(string n) { return true; }
    }
    public class Texture : Object { public int width { get; set; } public int height { get; set; } public FilterMode filterMode { get; set; } public TextureWrapMode wrapMode { get; set; } }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public class Texture2D : Texture
    {
        Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
        public byte[] EncodeToPNG() { return new byte[0]; }
        public void SetPixel(int x, int y, Color c) { }
        public Color GetPixel(int x, int y) { return Color.clear; }
        public void Apply() { }
    }
    public class RenderTexture : Texture { public RenderTexture(int w, int h, int depth) { width = w; height = h; } }
    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public Bounds bounds { get; set; }
        public Vector2 pivot { get; set; }
        public float pixelsPerUnit { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture == null ? "" : texture.name, bounds = new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)) };
        }
    }
    public class Font : Object { }
    public class Mesh : Object { public Vector3[] vertices { get; set; } public Color[] colors { get; set; } public Bounds bounds { get; set; } }
    public class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get; set; } }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        public bool enabled { get; set; }
        public Material material { get { return m_materials.Length > 0 ? m_materials[0] : null; } set { m_materials = new[] { value }; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; }
        public int sortingLayerID { get; set; }
        public Bounds bounds { get; set; }
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public Renderer() { enabled = true; sortingLayerName = "Default"; }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; }
        public SpriteRenderer() { color = Color.white; }
    }
    public class TrailRenderer : Renderer
    {
        public float time { get; set; }
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public bool emitting { get; set; }
        public void Clear() { }
    }
    public class LineRenderer : Renderer
    {
        public int positionCount { get; set; }
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public void SetPosition(int i, Vector3 p) { }
        public void SetPositions(Vector3[] p) { }
    }
    public class ParticleSystemRenderer : Renderer { }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    public struct MinMaxCurve
    {
        public ParticleSystemCurveMode mode { get; set; }
        public float constant { get; set; }
        public float constantMin { get; set; }
        public float constantMax { get; set; }
        public float curveMultiplier { get; set; }
        public MinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constantMax = constant; curveMultiplier = 1f; }
        public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; constant = max; }
        public static implicit operator MinMaxCurve(float v) { return new MinMaxCurve(v); }
    }
    public struct MinMaxGradient
    {
        public ParticleSystemGradientMode mode { get; set; }
        public Color color { get; set; }
        public Color colorMin { get; set; }
        public Color colorMax { get; set; }
        public MinMaxGradient(Color c) : this() { color = colorMin = colorMax = c; }
        public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; color = max; }
        public static implicit operator MinMaxGradient(Color c) { return new MinMaxGradient(c); }
    }

    // Keeps its settings and its playing state; emits nothing.
    public class ParticleSystem : Component
    {
        internal class Settings
        {
            public float duration = 5f, startDelay, simulationSpeed = 1f, rateOverTime = 10f;
            public bool loop = true, playOnAwake = true, emissionEnabled = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace space;
            public int maxParticles = 1000;
        }
        internal readonly Settings m_settings = new Settings();
        bool m_playing, m_paused;
        float m_started;

        public struct MainModule
        {
            readonly Settings s;
            internal MainModule(Settings s) { this.s = s; }
            public float duration { get { return s.duration; } set { s.duration = value; } }
            public bool loop { get { return s.loop; } set { s.loop = value; } }
            public bool playOnAwake { get { return s.playOnAwake; } set { s.playOnAwake = value; } }
            public MinMaxCurve startDelay { get { return s.startDelay; } set { s.startDelay = value.constant; } }
            public MinMaxCurve startLifetime { get { return s.startLifetime; } set { s.startLifetime = value; } }
            public float startLifetimeMultiplier { get { return s.startLifetime.constant; } set { MinMaxCurve c = s.startLifetime; c.constant = value; s.startLifetime = c; } }
            public MinMaxCurve startSpeed { get { return s.startSpeed; } set { s.startSpeed = value; } }
            public float startSpeedMultiplier { get { return s.startSpeed.constant; } set { MinMaxCurve c = s.startSpeed; c.constant = value; s.startSpeed = c; } }
            public MinMaxCurve startSize { get { return s.startSize; } set { s.startSize = value; } }
            public float startSizeMultiplier { get { return s.startSize.constant; } set { MinMaxCurve c = s.startSize; c.constant = value; s.startSize = c; } }
            public MinMaxCurve startRotation { get { return s.startRotation; } set { s.startRotation = value; } }
            public MinMaxGradient startColor { get { return s.startColor; } set { s.startColor = value; } }
            public float simulationSpeed { get { return s.simulationSpeed; } set { s.simulationSpeed = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return s.space; } set { s.space = value; } }
            public int maxParticles { get { return s.maxParticles; } set { s.maxParticles = value; } }
        }
        public struct EmissionModule
        {
            readonly Settings s;
            internal EmissionModule(Settings s) { this.s = s; }
            public bool enabled { get { return s.emissionEnabled; } set { s.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return s.rateOverTime; } set { s.rateOverTime = value.constant; } }
            public float rateOverTimeMultiplier { get { return s.rateOverTime; } set { s.rateOverTime = value; } }
        }
        public MainModule main { get { return new MainModule(m_settings); } }
        public EmissionModule emission { get { return new EmissionModule(m_settings); } }
        public float duration { get { return m_settings.duration; } }
        public bool loop { get { return m_settings.loop; } set { m_settings.loop = value; } }
        public Color startColor { get { return m_settings.startColor.color; } set { m_settings.startColor = value; } }
        public float startSize { get { return m_settings.startSize.constant; } set { m_settings.startSize = value; } }
        public float startLifetime { get { return m_settings.startLifetime.constant; } set { m_settings.startLifetime = value; } }
        public float playbackSpeed { get { return m_settings.simulationSpeed; } set { m_settings.simulationSpeed = value; } }
        public float time { get { return m_playing ? Time.time - m_started : 0f; } }
        public int particleCount { get { return 0; } }
        public bool isPlaying { get { return m_playing && !m_paused && (m_settings.loop || Time.time - m_started < m_settings.duration + m_settings.startLifetime.constant); } }
        public bool isPaused { get { return m_paused; } }
        public bool isStopped { get { return !isPlaying && !m_paused; } }
        public bool isEmitting { get { return isPlaying; } }
        public bool IsAlive() { return isPlaying; }
        public bool IsAlive(bool withChildren) { return isPlaying; }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { Each(withChildren, p => { p.m_playing = true; p.m_paused = false; p.m_started = Time.time; }); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Each(withChildren, p => { p.m_playing = false; p.m_paused = false; }); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior behavior) { Stop(withChildren); }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { Each(withChildren, p => p.m_paused = true); }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { }
        public void Emit(int count) { }
        void Each(bool withChildren, Action<ParticleSystem> a)
        {
            if (!withChildren) { a(this); return; }
            foreach (ParticleSystem p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) a(p);
        }
    }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21 }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public class AudioClip : Object
    {
        public float length { get; set; }
        public int samples { get; set; }
        public int channels { get; set; }
        public int frequency { get; set; }
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
        public bool preloadAudioData { get { return true; } }
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }
    }
    // Keeps its clip, volume and playing state; a clip without length plays until stopped.
    public class AudioSource : Behaviour
    {
        float m_start;
        bool m_playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; }
        public float pitch { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float reverbZoneMix { get; set; }
        public int priority { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float time { get { return m_playing ? Time.unscaledTime - m_start : 0f; } set { m_start = Time.unscaledTime - value; } }
        public bool isPlaying
        {
            get { return m_playing && clip != null && (loop || clip.length <= 0f || Time.unscaledTime - m_start < clip.length); }
        }
        public AudioSource() { volume = 1f; pitch = 1f; playOnAwake = true; priority = 128; }
        public void Play() { m_playing = true; m_start = Time.unscaledTime; }
        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay) { Play(); }
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() { m_playing = false; }
        public void Pause() { m_playing = false; }
        public void UnPause() { m_playing = true; }
        public static void PlayClipAtPoint(AudioClip c, Vector3 p) { }
        public static void PlayClipAtPoint(AudioClip c, Vector3 p, float volume) { }
    }
    public class AudioListener : Behaviour { public static float volume { get; set; } public static bool pause { get; set; } }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    // A camera maps one screen pixel to one world unit, the screen centre to the camera's position.
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in allCameras) { if (c.CompareTag("MainCamera")) return c; if (first == null) first = c; }
                return first;
            }
        }
        public static Camera current { get { return main; } }
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> l = new List<Camera>();
                foreach (Object o in Object.FindObjectsOfType(typeof(Camera))) if (((Camera)o).isActiveAndEnabled) l.Add((Camera)o);
                return l.ToArray();
            }
        }
        public static int allCamerasCount { get { return allCameras.Length; } }
        public float orthographicSize { get; set; }
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; }
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public Rect rect { get; set; }
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } set { } }
        public RenderTexture targetTexture { get; set; }
        public Camera() { orthographic = true; orthographicSize = Screen.height / 2f; cullingMask = -1; rect = new Rect(0, 0, 1, 1); nearClipPlane = 0.3f; farClipPlane = 1000f; fieldOfView = 60f; }
        Vector3 Origin { get { return transform.position - new Vector3(Screen.width / 2f, Screen.height / 2f, 0); } }
        public Vector3 ScreenToWorldPoint(Vector3 p) { Vector3 o = Origin; return new Vector3(p.x + o.x, p.y + o.y, p.z + o.z); }
        public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 o = Origin; return new Vector3(p.x - o.x, p.y - o.y, p.z - o.z); }
        public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z)); }
        public Vector3 WorldToViewportPoint(Vector3 p) { Vector3 s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
        public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * Screen.width, p.y * Screen.height, p.z); }
        public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(p), Vector3.forward); }
        public void Render() { }
    }
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float d) { return origin + direction * d; }
    }

    public class Light : Behaviour { public Color color { get; set; } public float intensity { get; set; } public float range { get; set; } }

    public class Collider : Component { public bool enabled { get; set; } public Bounds bounds { get; set; } public Collider() { enabled = true; } }
    public class BoxCollider : Collider { public Vector3 size { get; set; } public Vector3 center { get; set; } }
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position + (Vector3)offset, Vector3.zero); } }
        public bool OverlapPoint(Vector2 p) { return enabled && gameObject.activeInHierarchy && bounds.Contains(p); }
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; }
        public BoxCollider2D() { size = Vector2.one; }
        public override Bounds bounds { get { Vector3 s = transform.lossyScale; return new Bounds(transform.position + (Vector3)offset, new Vector3(size.x * Mathf.Abs(s.x), size.y * Mathf.Abs(s.y), 1)); } }
    }
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; }
        public CircleCollider2D() { radius = 0.5f; }
        public override Bounds bounds { get { float r = radius * Mathf.Abs(transform.lossyScale.x); return new Bounds(transform.position + (Vector3)offset, new Vector3(r * 2, r * 2, 1)); } }
    }
    public class Rigidbody2D : Component { public Vector2 velocity { get; set; } public bool isKinematic { get; set; } public float gravityScale { get; set; } }
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Vector2 point { get; set; }
        public float distance { get; set; }
        public static implicit operator bool(RaycastHit2D h) { return h.collider != null; }
    }
    public struct LayerMask
    {
        int m_mask;
        public int value { get { return m_mask; } set { m_mask = value; } }
        public static implicit operator int(LayerMask m) { return m.m_mask; }
        public static implicit operator LayerMask(int v) { return new LayerMask { m_mask = v }; }
        public static int GetMask(params string[] names) { int m = 0; foreach (string n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
        public static int NameToLayer(string name) { return name == "Default" ? 0 : name == "UI" ? 5 : -1; }
        public static string LayerToName(int layer) { return layer == 0 ? "Default" : layer == 5 ? "UI" : ""; }
    }
    // Hits the enabled 2D colliders of active objects whose bounds hold the point (a zero-length cast, as the game uses it).
    public static class Physics2D
    {
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, Mathf.Infinity, -1); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) { return RaycastAll(origin, direction, distance, -1); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> l = new List<RaycastHit2D>();
            foreach (Collider2D c in OverlapPointAll(origin, layerMask)) l.Add(new RaycastHit2D { collider = c, point = origin });
            return l.ToArray();
        }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, Mathf.Infinity, -1); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, -1); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D[] all = RaycastAll(origin, direction, distance, layerMask);
            return all.Length > 0 ? all[0] : new RaycastHit2D();
        }
        public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, -1); }
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) { Collider2D[] a = OverlapPointAll(point, layerMask); return a.Length > 0 ? a[0] : null; }
        public static Collider2D[] OverlapPointAll(Vector2 point) { return OverlapPointAll(point, -1); }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
        {
            List<Collider2D> l = new List<Collider2D>();
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider2D)))
            {
                Collider2D c = (Collider2D)o;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.OverlapPoint(point)) l.Add(c);
            }
            return l.ToArray();
        }
    }
}
