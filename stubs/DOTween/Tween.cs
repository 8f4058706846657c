// Stand-in for DOTween (DG.Tweening): tweens, tweeners and sequences that move their values frame by frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum LoopType { Restart, Yoyo, Incremental }
    /// <summary>
    /// Only Fast exists in this stub, while DOTween also offers FastBeyond360, WorldAxisAdd and
    /// LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast }
    /// <summary>
    /// Only these eases exist in this stub, while DOTween also has others, such as the Cubic and
    /// Quint families.
    /// </summary>
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InQuart, OutQuart, InOutQuart, InExpo, InCirc, OutElastic, OutBack, InOutBack, OutBounce, InOutBounce }

    public abstract class Tween
    {
        public float timeScale = 1f;
        internal object m_id, m_target;
        internal float m_duration, m_delay;
        internal int m_loops = 1;
        internal LoopType m_loopType;
        internal Ease m_ease = Ease.OutQuad;
        internal float m_amplitude = 1.70158f, m_period;
        internal bool m_relative, m_autoKill = true, m_independentUpdate, m_speedBased;
        internal TweenCallback m_onStart, m_onPlay, m_onUpdate, m_onComplete, m_onKill;
        internal bool m_active = true, m_playing = true, m_startupDone, m_playedOnce, m_firePlay = true, m_complete;
        internal Sequence m_sequence;
        internal float m_delayElapsed, m_position, m_seqTime;

        internal abstract void Startup();
        internal abstract void Render(int loop, float t);

        internal float FullDuration() { return m_duration <= 0f ? 0f : m_loops < 0 ? float.PositiveInfinity : m_duration * m_loops; }
        internal float SpanInSequence() { return m_delay + (m_duration <= 0f ? 0f : m_duration * Math.Max(1, m_loops)); }

        int LoopOf(float pos)
        {
            if (m_duration <= 0f) return 0;
            int l = (int)(pos / m_duration);
            return m_loops > 0 && l >= m_loops ? m_loops - 1 : l;
        }

        // Sets the tween to a position (after its delay, over all its loops), firing its callbacks on the way.
        internal void GotoPosition(float pos)
        {
            if (!m_startupDone) { m_startupDone = true; Startup(); }
            if (!m_playedOnce) { m_playedOnce = true; Fire(m_onStart); }
            if (m_firePlay) { m_firePlay = false; Fire(m_onPlay); }
            float full = FullDuration();
            pos = Math.Max(0f, Math.Min(pos, full));
            int from = LoopOf(m_position), to = LoopOf(pos);
            for (int l = from; l < to; l++)
            {
                Render(l, m_duration);
                if (m_loopType != LoopType.Yoyo) Render(l + 1, 0f);
            }
            m_position = pos;
            Render(to, m_duration <= 0f ? 0f : pos - to * m_duration);
            if (!m_active) return;
            Fire(m_onUpdate);
            if (!m_active) return;
            if (pos >= full && !m_complete)
            {
                m_complete = true;
                Fire(m_onComplete);
                if (m_autoKill && m_sequence == null) Kill(false);
            }
            else if (pos < full) m_complete = false;
        }

        internal void Advance(float dt)
        {
            if (m_delayElapsed < m_delay)
            {
                m_delayElapsed += dt;
                if (m_delayElapsed < m_delay) return;
                dt = m_delayElapsed - m_delay;
                m_delayElapsed = m_delay;
            }
            GotoPosition(m_position + dt);
        }

        internal void Kill(bool complete)
        {
            if (!m_active || m_sequence != null) return;
            if (complete) Complete();
            if (!m_active) return;
            m_active = false;
            DOTween.s_tweens.Remove(this);
            OnKilled();
        }

        internal virtual void OnKilled() { Fire(m_onKill); }

        internal void Complete()
        {
            if (!m_active || m_sequence != null || m_loops < 0 || m_complete) return;
            m_delayElapsed = m_delay;
            GotoPosition(FullDuration());
        }

        internal void Rewind()
        {
            if (m_startupDone) GotoPosition(0f);
            m_position = 0f;
            m_delayElapsed = 0f;
            m_playedOnce = false;
            m_complete = false;
        }

        internal static void Fire(TweenCallback cb) { if (cb != null) cb(); }
    }

    public abstract class Tweener : Tween { }

    public sealed class Sequence : Tween
    {
        class Item { public float at; public Tween tween; public TweenCallback callback; }
        readonly List<Item> m_items = new List<Item>();
        float m_local, m_lastStart;

        internal Sequence() { m_ease = Ease.Linear; DOTween.Add(this); }

        internal void Insert(float at, Tween t, TweenCallback cb)
        {
            if (t != null)
            {
                DOTween.s_tweens.Remove(t);
                t.m_sequence = this;
                t.m_playing = true;
            }
            int i = m_items.Count;
            while (i > 0 && m_items[i - 1].at > at) i--;
            m_items.Insert(i, new Item { at = at, tween = t, callback = cb });
            if (t != null) m_lastStart = at;
            m_duration = Math.Max(m_duration, at + (t == null ? 0f : t.SpanInSequence()));
        }

        internal void Prepend(float span, Tween t)
        {
            foreach (Item it in m_items) it.at += span;
            m_duration += span;
            Insert(0f, t, null);
        }

        internal override void Startup() { }

        internal override void Render(int loop, float t)
        {
            float p = m_duration > 0f ? t / m_duration : 1f;
            if (m_loopType == LoopType.Yoyo && (loop & 1) == 1) p = 1f - p;
            SetLocal(m_duration * EaseManager.Evaluate(m_ease, p, m_amplitude, m_period));
        }

        void SetLocal(float local)
        {
            bool back = local < m_local;
            float prev = m_local;
            m_local = local;
            for (int n = 0; n < m_items.Count; n++)
            {
                Item it = m_items[back ? m_items.Count - 1 - n : n];
                if (it.tween == null)
                {
                    if (!back && local >= it.at && (prev < it.at || prev == 0f && it.at == 0f)) it.callback();
                    continue;
                }
                Tween tw = it.tween;
                float ct = Math.Max(0f, Math.Min(local - it.at, tw.SpanInSequence()));
                if (ct == tw.m_seqTime) continue;
                tw.m_seqTime = ct;
                if (ct >= tw.m_delay) tw.GotoPosition(ct - tw.m_delay);
                else if (tw.m_startupDone) tw.GotoPosition(0f);
            }
        }

        internal float LastStart { get { return m_lastStart; } }

        internal override void OnKilled()
        {
            foreach (Item it in m_items)
                if (it.tween != null && it.tween.m_active) { it.tween.m_active = false; Fire(it.tween.m_onKill); }
            base.OnKilled();
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    // A tweener of one value, kept as its float components (a float, a vector's axes, a colour's channels, a rect's sides).
    public class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> m_getter;
        readonly DOSetter<T> m_setter;
        readonly Func<T, float[]> m_split;
        readonly Func<float[], T> m_join;
        readonly float[] m_endValue;
        float[] m_start, m_end;
        internal Func<float[], float[], float, float[]> m_path;
        internal bool m_shortestAngles;
        public VectorOptions plugOptions;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, float[]> split, Func<float[], T> join)
        {
            m_getter = getter; m_setter = setter; m_split = split; m_join = join;
            m_endValue = split(endValue);
            m_duration = duration;
            DOTween.Add(this);
        }

        internal override void Startup()
        {
            m_start = m_split(m_getter());
            m_end = (float[])m_endValue.Clone();
            float dist = 0f;
            for (int i = 0; i < m_end.Length; i++)
            {
                if (m_relative) m_end[i] += m_start[i];
                else if (m_shortestAngles) m_end[i] = m_start[i] + ((m_end[i] - m_start[i]) % 360f + 540f) % 360f - 180f;
                dist += (m_end[i] - m_start[i]) * (m_end[i] - m_start[i]);
            }
            if (m_speedBased) m_duration = m_duration > 0f ? (float)Math.Sqrt(dist) / m_duration : 0f;
        }

        internal override void Render(int loop, float t)
        {
            float p = m_duration > 0f ? t / m_duration : 1f;
            if (m_loopType == LoopType.Yoyo && (loop & 1) == 1) p = 1f - p;
            float e = EaseManager.Evaluate(m_ease, p, m_amplitude, m_period);
            float[] v = m_path != null ? m_path(m_start, m_end, e) : new float[m_start.Length];
            for (int i = 0; i < v.Length; i++)
            {
                if (m_path == null) v[i] = m_start[i] + (m_end[i] - m_start[i]) * e;
                if (m_loopType == LoopType.Incremental) v[i] += (m_end[i] - m_start[i]) * loop;
                if (plugOptions.snapping) v[i] = (float)Math.Round(v[i]);
            }
            m_setter(m_join(v));
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// Only snapping exists in this stub, while DOTween's VectorOptions also carries an
    /// axisConstraint.
    /// </summary>
    public struct VectorOptions { public bool snapping; }
}
