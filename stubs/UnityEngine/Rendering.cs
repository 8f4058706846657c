// Stand-in for Unity's engine (UnityEngine): renderers, materials, textures, sprites, cameras, colliders, particle systems and audio keep their values and draw or play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        Material() { color = Color.white; }
        public Material(Material source) { color = source.color; name = source.name; m_props = new Dictionary<string, object>(source.m_props); }
        public Color color { get; set; }
        public void SetFloat(string n, float v) { m_props[n] = v; }
        public float GetFloat(string n) { object v; return m_props.TryGetValue(n, out v) ? (float)v : 0f; }
        public void SetColor(string n, Color v) { m_props[n] = v; }
        public void SetTextureOffset(string n, Vector2 v) { m_props[n + "_ST"] = v; }
    }
    public class Texture : Object { public int width { get; set; } public int height { get; set; } }
    public class Texture2D : Texture
    {
        Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public Vector2 pivot { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // pixelsPerUnit is ignored, unlike Unity, which sizes the sprite in world units by it.
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture == null ? "" : texture.name };
        }
    }
    public class Mesh : Object { }

    public class Renderer : Component
    {
        public bool enabled { get; set; }
        public Material material { get; set; }
        /// <summary>
        /// material and sharedMaterial are one value here, so reading material hands back the
        /// shared instance. In Unity, reading material clones the shared material for this renderer
        /// alone.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; }
        /// <summary>
        /// Visible means enabled on an active object, unlike Unity, where isVisible is true only
        /// while some camera renders the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public Renderer() { enabled = true; sortingLayerName = "Default"; }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; }
        public SpriteRenderer() { color = Color.white; }
    }
    public class TrailRenderer : Renderer { public float time { get; set; } public void Clear() { } }
    public class ParticleSystemRenderer : Renderer { }

    public struct MinMaxCurve
    {
        public float constant { get; set; }
        public MinMaxCurve(float constant) : this() { this.constant = constant; }
        public static implicit operator MinMaxCurve(float v) { return new MinMaxCurve(v); }
    }
    public struct MinMaxGradient
    {
        public Color color { get; set; }
        public MinMaxGradient(Color c) : this() { color = c; }
        public static implicit operator MinMaxGradient(Color c) { return new MinMaxGradient(c); }
    }

    // Keeps its settings and its playing state; emits nothing.
    public class ParticleSystem : Component
    {
        internal class Settings
        {
            public MinMaxCurve startSize = 1f, startRotation = 0f;
            public MinMaxGradient startColor = Color.white;
        }
        readonly Settings m_settings = new Settings();
        bool m_playing;

        public struct MainModule
        {
            readonly Settings s;
            internal MainModule(Settings s) { this.s = s; }
            public MinMaxCurve startSize { get { return s.startSize; } set { s.startSize = value; } }
            public float startSizeMultiplier { get { return s.startSize.constant; } set { s.startSize = value; } }
            public MinMaxCurve startRotation { get { return s.startRotation; } set { s.startRotation = value; } }
            public MinMaxGradient startColor { get { return s.startColor; } set { s.startColor = value; } }
        }
        public MainModule main { get { return new MainModule(m_settings); } }
        public bool isPlaying { get { return m_playing; } }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { Each(withChildren, p => p.m_playing = true); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Each(withChildren, p => p.m_playing = false); }
        public void Clear() { }
        void Each(bool withChildren, Action<ParticleSystem> a)
        {
            if (!withChildren) { a(this); return; }
            foreach (ParticleSystem p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) a(p);
        }
    }

    public enum AudioType { UNKNOWN = 0, OGGVORBIS = 14, WAV = 20 }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public class AudioClip : Object
    {
        public float length { get; set; }
        /// <summary>
        /// Every clip reports Loaded and LoadAudioData loads nothing, unlike Unity, where a clip's
        /// data may still be loading or may fail.
        /// </summary>
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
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
        public bool playOnAwake { get; set; }
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float reverbZoneMix { get; set; }
        public int priority { get; set; }
        public bool isPlaying
        {
            // Elapsed unscaled time is measured against the clip length without pitch, unlike
            // Unity, where pitch changes how long a clip plays.
            get { return m_playing && clip != null && (loop || clip.length <= 0f || Time.unscaledTime - m_start < clip.length); }
        }
        public AudioSource() { volume = 1f; pitch = 1f; playOnAwake = true; priority = 128; }
        public void Play() { m_playing = true; m_start = Time.unscaledTime; }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() { m_playing = false; }
        public void Pause() { m_playing = false; }
    }

    // A camera maps one screen pixel to one world unit, the screen centre to the camera's position.
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                Camera first = null;
                // With no camera tagged MainCamera, the first active camera is returned, unlike
                // Unity, which then gives null.
                foreach (Camera c in allCameras) { if (c.CompareTag("MainCamera")) return c; if (first == null) first = c; }
                return first;
            }
        }
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> l = new List<Camera>();
                foreach (Object o in FindObjectsOfType(typeof(Camera))) if (((Camera)o).isActiveAndEnabled) l.Add((Camera)o);
                return l.ToArray();
            }
        }
        public int cullingMask { get; set; }
        public float orthographicSize { get; set; }
        public Camera() { orthographicSize = Screen.height / 2f; cullingMask = -1; }
        Vector3 Origin { get { return transform.position - new Vector3(Screen.width / 2f, Screen.height / 2f, 0); } }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return p + Origin; }
        public Vector3 WorldToScreenPoint(Vector3 p) { return p - Origin; }
    }

    public class Collider : Component { public bool enabled { get; set; } public Collider() { enabled = true; } }
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public Vector2 size { get; set; }
        public Collider2D() { size = Vector2.one; }
        // The collider's box: its size scaled by the object, round its position.
        public bool OverlapPoint(Vector2 p)
        {
            // Rotation is ignored, so the box stays axis-aligned, unlike Unity's, which turns with
            // the object.
            Vector3 s = transform.lossyScale, c = transform.position + (Vector3)offset;
            return isActiveAndEnabled && Mathf.Abs(p.x - c.x) <= size.x * Mathf.Abs(s.x) / 2 && Mathf.Abs(p.y - c.y) <= size.y * Mathf.Abs(s.y) / 2;
        }
    }
    public class BoxCollider2D : Collider2D { }
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Vector2 point { get; set; }
        public static implicit operator bool(RaycastHit2D h) { return h.collider != null; }
    }
    public struct LayerMask
    {
        int m_mask;
        public int value { get { return m_mask; } set { m_mask = value; } }
        public static implicit operator int(LayerMask m) { return m.m_mask; }
        public static implicit operator LayerMask(int v) { return new LayerMask { m_mask = v }; }
    }
    // Hits the enabled 2D colliders of active objects whose box holds the point (a zero-length cast, as the game uses it).
    public static class Physics2D
    {
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, Mathf.Infinity, -1); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> l = new List<RaycastHit2D>();
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider2D)))
            {
                Collider2D c = (Collider2D)o;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.OverlapPoint(origin)) l.Add(new RaycastHit2D { collider = c, point = origin });
            }
            return l.ToArray();
        }
    }
}
