// Stand-in for DOTween (DG.Tweening): the tween manager, its eases and the hidden object whose Update advances the tweens.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal static readonly List<Tween> s_tweens = new List<Tween>();
        static DOTweenComponent s_driver;

        internal static void Add(Tween t)
        {
            s_tweens.Add(t);
            if (s_driver == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_driver = go.AddComponent<DOTweenComponent>();
            }
        }

        internal static void Update()
        {
            foreach (Tween t in s_tweens.ToArray())
            {
                if (!t.m_active || !t.m_playing || t.m_complete) continue;
                UnityEngine.Object target = t.m_target as UnityEngine.Object;
                if (!ReferenceEquals(target, null) && target == null) { t.Kill(false); continue; }
                try { t.Advance((t.m_independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale); }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: a tween was killed after an error: " + e);
                    t.Kill(false);
                }
            }
        }

        static TweenerCore<T> Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, float[]> split, Func<float[], T> join)
        {
            return new TweenerCore<T>(getter, setter, endValue, duration, split, join);
        }

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, v => new[] { v }, a => a[0]);
        }

        public static TweenerCore<Vector2> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, v => new[] { v.x, v.y }, a => new Vector2(a[0], a[1]));
        }

        public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, v => new[] { v.x, v.y, v.z }, a => new Vector3(a[0], a[1], a[2]));
        }

        public static TweenerCore<Color> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, v => new[] { v.r, v.g, v.b, v.a }, a => new Color(a[0], a[1], a[2], a[3]));
        }

        public static TweenerCore<Rect> To(DOGetter<Rect> getter, DOSetter<Rect> setter, Rect endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, v => new[] { v.x, v.y, v.width, v.height }, a => new Rect(a[0], a[1], a[2], a[3]));
        }

        public static Sequence Sequence() { return new Sequence(); }

        static bool Matches(Tween t, object targetOrId)
        {
            return targetOrId != null && (ReferenceEquals(t.m_target, targetOrId) || Equals(t.m_id, targetOrId));
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in s_tweens.ToArray())
                if (t.m_active && Matches(t, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (Tween t in s_tweens.ToArray())
                if (t.m_active) { t.Kill(complete); n++; }
            return n;
        }

        /// <summary>
        /// withCallbacks is ignored in this stub, so completing always fires callbacks along the
        /// way, unlike DOTween, where it decides whether a Sequence's internal callbacks fire.
        /// </summary>
        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            int n = 0;
            foreach (Tween t in s_tweens.ToArray())
                if (t.m_active && Matches(t, targetOrId) && !t.m_complete) { t.Complete(); n++; }
            return n;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (Tween t in s_tweens)
                if (t.m_active && Matches(t, targetOrId) && (!alsoCheckIfIsPlaying || t.IsPlaying())) return true;
            return false;
        }
    }

    static class EaseManager
    {
        const float PI = (float)Math.PI;

        internal static float Evaluate(Ease ease, float t, float amplitude, float period)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * PI / 2f);
                case Ease.OutSine: return (float)Math.Sin(t * PI / 2f);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1f - (1f - t) * (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - 8f * (1f - t) * (1f - t) * (1f - t) * (1f - t);
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case Ease.OutElastic:
                    {
                        if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                        float p = period > 0f ? period : 0.3f, a = amplitude, s;
                        if (a < 1f) { a = 1f; s = p / 4f; }
                        else s = p / (2f * PI) * (float)Math.Asin(1f / a);
                        return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * (2f * PI) / p) + 1f;
                    }
                case Ease.OutBack: { float u = t - 1f; return u * u * ((amplitude + 1f) * u + amplitude) + 1f; }
                case Ease.InOutBack:
                    {
                        float s = amplitude * 1.525f, u = t * 2f;
                        if (u < 1f) return 0.5f * (u * u * ((s + 1f) * u - s));
                        u -= 2f;
                        return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
                    }
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - Bounce(1f - t * 2f)) * 0.5f : Bounce(t * 2f - 1f) * 0.5f + 0.5f;
                default: return -t * (t - 2f);
            }
        }

        static float Bounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}

namespace DG.Tweening.Core
{
    // The hidden object that advances every tween once a frame.
    public class DOTweenComponent : MonoBehaviour
    {
        void Update() { DOTween.Update(); }
    }
}
