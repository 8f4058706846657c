// Stand-in for DOTween (DG.Tweening): the settings, controls and Transform/Camera shortcuts that the game calls on tweens.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_ease = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.m_ease = ease; t.m_amplitude = overshoot; return t; }
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween { t.m_ease = ease; t.m_amplitude = amplitude; t.m_period = period; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.m_delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.m_loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.m_loopType = loopType; return t.SetLoops(loops); }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.m_independentUpdate = isIndependentUpdate; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.m_id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.m_target = target; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.m_relative = isRelative; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.m_autoKill = autoKillOnCompletion; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { t.m_speedBased = isSpeedBased; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.m_onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.m_onPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.m_onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.m_onKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.Insert(s.m_duration, t, null); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.Insert(s.LastStart, t, null); return s; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s.Insert(atPosition, t, null); return s; }
        public static Sequence Prepend(this Sequence s, Tween t) { s.Prepend(t.SpanInSequence(), t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.m_duration += interval; return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.Insert(s.m_duration, null, callback); return s; }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { s.Insert(atPosition, null, callback); return s; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) { t.Kill(complete); }
        public static void Complete(this Tween t) { t.Complete(); }
        /// <summary>
        /// withCallbacks is ignored in this stub; in DOTween it decides whether a Sequence's
        /// internal callbacks fire on completion.
        /// </summary>
        public static void Complete(this Tween t, bool withCallbacks) { t.Complete(); }
        public static T Pause<T>(this T t) where T : Tween { t.m_playing = false; return t; }
        public static T Play<T>(this T t) where T : Tween
        {
            if (!t.m_playing && !t.m_complete) t.m_firePlay = true;
            t.m_playing = true;
            return t;
        }
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (!t.m_active || t.m_sequence != null) return;
            if (changeDelayTo >= 0f) t.m_delay = changeDelayTo;
            t.Rewind();
            if (!includeDelay) t.m_delayElapsed = t.m_delay;
            t.m_playing = true;
            t.m_firePlay = true;
        }
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (!t.m_active || t.m_sequence != null) return;
            t.m_delayElapsed = t.m_delay;
            t.GotoPosition(to);
            t.m_playing = andPlay && t.m_active;
        }
        public static bool IsPlaying(this Tween t) { return t.m_active && t.m_playing && !t.m_complete; }
        public static float Duration(this Tween t, bool includeLoops = true) { return includeLoops ? t.FullDuration() : t.m_duration; }
        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            float d = includeLoops ? t.FullDuration() : t.m_duration;
            if (d <= 0f || float.IsInfinity(d)) return t.m_complete ? 1f : 0f;
            return (includeLoops ? t.m_position : t.m_position - (int)(t.m_position / t.m_duration) * t.m_duration) / d;
        }
    }

    public static class ShortcutExtensions
    {
        static TweenerCore<Vector3> Vec(Component target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping)
        {
            TweenerCore<Vector3> t = DOTween.To(getter, setter, endValue, duration);
            t.m_target = target;
            t.plugOptions.snapping = snapping;
            return t;
        }

        static TweenerCore<float> Axis(Component target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, bool snapping)
        {
            TweenerCore<float> t = DOTween.To(getter, setter, endValue, duration);
            t.m_target = target;
            t.plugOptions.snapping = snapping;
            return t;
        }

        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vec(target, () => target.position, x => target.position = x, endValue, duration, snapping);
        }

        public static TweenerCore<float> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.position.y, y => { Vector3 p = target.position; p.y = y; target.position = p; }, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vec(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, snapping);
        }

        public static TweenerCore<float> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.localPosition.x, x => { Vector3 p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration, snapping);
        }

        public static TweenerCore<float> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vec(target, () => target.localScale, x => target.localScale = x, endValue, duration, false);
        }

        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>
        /// The mode argument is ignored here and the tween always turns by the shortest angle,
        /// unlike DOTween, where modes such as FastBeyond360 or LocalAxisAdd change how the
        /// rotation runs.
        /// </summary>
        public static TweenerCore<Vector3> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            TweenerCore<Vector3> t = Vec(target, () => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration, false);
            t.m_shortestAngles = true;
            return t;
        }

        // A path of offsets from the start value: the tween passes each offset in turn and ends on the last one.
        static Func<float[], float[], float, float[]> Path(Vector3[] offsets)
        {
            return (start, end, p) =>
            {
                float f = Mathf.Clamp01(p) * offsets.Length;
                int i = Math.Min((int)f, offsets.Length - 1);
                Vector3 from = i == 0 ? Vector3.zero : offsets[i - 1];
                Vector3 o = from + (offsets[i] - from) * (f - i);
                return new[] { start[0] + o.x, start[1] + o.y, start[2] + o.z };
            };
        }

        static Vector3[] ShakeOffsets(float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            Vector3[] offsets = new Vector3[n];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < n - 1; i++)
            {
                float k = fadeOut ? 1f - (float)i / n : 1f;
                angle = angle + 180f + UnityEngine.Random.Range(-randomness, randomness);
                float r = angle * Mathf.Deg2Rad;
                offsets[i] = new Vector3(strength.x * Mathf.Cos(r), strength.y * Mathf.Sin(r), strength.z * Mathf.Sin(r)) * k;
            }
            return offsets;
        }

        static Vector3[] PunchOffsets(Vector3 punch, float duration, int vibrato, float elasticity)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            Vector3[] offsets = new Vector3[n];
            for (int i = 0; i < n - 1; i++)
                offsets[i] = punch * ((i % 2 == 0 ? 1f : -Mathf.Clamp01(elasticity)) * (1f - (float)i / n));
            return offsets;
        }

        static TweenerCore<Vector3> PathTween(Component target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] offsets, float duration, bool snapping)
        {
            TweenerCore<Vector3> t = Vec(target, getter, setter, Vector3.zero, duration, snapping).SetEase(Ease.Linear);
            t.m_path = Path(offsets);
            return t;
        }

        public static TweenerCore<Vector3> DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return PathTween(target, () => target.localPosition, x => target.localPosition = x, ShakeOffsets(duration, strength, vibrato, randomness, fadeOut), duration, snapping);
        }

        public static TweenerCore<Vector3> DOShakePosition(this Camera target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Transform tr = target.transform;
            return PathTween(target, () => tr.localPosition, x => tr.localPosition = x, ShakeOffsets(duration, strength, vibrato, randomness, fadeOut), duration, false);
        }

        public static TweenerCore<Vector3> DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return PathTween(target, () => target.localPosition, x => target.localPosition = x, PunchOffsets(punch, duration, vibrato, elasticity), duration, snapping);
        }

        public static TweenerCore<Vector3> DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return PathTween(target, () => target.localEulerAngles, x => target.localEulerAngles = x, PunchOffsets(punch, duration, vibrato, elasticity), duration, false);
        }

        /// <summary>
        /// In DOTween this returns a Sequence; this stub returns a single Vector3 tween. Each hop
        /// adds jumpPower times 4f(1-f) to y, so at half a hop (f = 0.5) the lift is exactly
        /// jumpPower, and it is back to zero at the end.
        /// </summary>
        public static TweenerCore<Vector3> DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            TweenerCore<Vector3> t = Vec(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, snapping).SetEase(Ease.Linear);
            int jumps = Math.Max(1, numJumps);
            t.m_path = (start, end, p) =>
            {
                float f = p * jumps - (float)Math.Floor(p * jumps);
                if (p >= 1f) f = 0f;
                float[] v = new float[3];
                for (int i = 0; i < 3; i++) v[i] = start[i] + (end[i] - start[i]) * p;
                v[1] += jumpPower * 4f * f * (1f - f);
                return v;
            };
            return t;
        }

        static void ForTarget(object target, Action<Tween> action)
        {
            foreach (Tween t in DOTween.s_tweens.ToArray())
                if (t.m_active && ReferenceEquals(t.m_target, target)) action(t);
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
        public static int DOComplete(this Component target, bool withCallbacks = false) { return DOTween.Complete(target, withCallbacks); }
        /// <summary>
        /// DOTween's DOPause and DOPlay return how many tweens they affected; these return nothing.
        /// </summary>
        public static void DOPause(this Component target) { ForTarget(target, t => t.Pause()); }
        public static void DOPlay(this Component target) { ForTarget(target, t => t.Play()); }
    }
}
