// Stand-in for 2D Toolkit (tk2d) sprite animation: libraries, clips and the animator, which plays a clip over the engine's frame time, fires its frame events and ends it.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimationFrame
{
    public bool triggerEvent;
    public int eventInt;
}

public class tk2dSpriteAnimationClip
{
    public string name = "";
    public float fps = 10f;
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];

    // No clip data comes with the game, so a clip that no library holds is made plain: ten frames at ten a second, its last one firing an event.
    internal static tk2dSpriteAnimationClip Plain(string name)
    {
        tk2dSpriteAnimationClip c = new tk2dSpriteAnimationClip { name = name, frames = new tk2dSpriteAnimationFrame[10] };
        for (int i = 0; i < c.frames.Length; i++) c.frames[i] = new tk2dSpriteAnimationFrame();
        c.frames[c.frames.Length - 1].triggerEvent = true;
        return c;
    }
}

public class tk2dSpriteAnimation : MonoBehaviour
{
    internal List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();

    internal tk2dSpriteAnimationClip GetClipByName(string name)
    {
        tk2dSpriteAnimationClip c = clips.Find(x => x.name == name);
        if (c == null) clips.Add(c = tk2dSpriteAnimationClip.Plain(name));
        return c;
    }
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    [SerializeField] tk2dSpriteAnimation m_library;
    tk2dSpriteAnimationClip m_plainDefault;
    tk2dSpriteAnimationClip m_clip;
    bool m_playing;
    float m_time;
    int m_frame = -1;
    int m_plays;

    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

    public tk2dSpriteAnimation Library { get { return m_library; } set { m_library = value; } }
    public tk2dBaseSprite Sprite { get { return GetComponent<tk2dBaseSprite>(); } }
    public tk2dSpriteAnimationClip CurrentClip { get { return m_clip; } }
    public bool IsPlaying { get { return m_playing; } }

    // The library's first clip; an animator with no library has a plain one of its own.
    tk2dSpriteAnimationClip DefaultClip
    {
        get
        {
            if (m_library != null) return m_library.clips.Count > 0 ? m_library.clips[0] : m_library.GetClipByName("");
            return m_plainDefault ?? (m_plainDefault = tk2dSpriteAnimationClip.Plain(""));
        }
    }

    public void Play() { Play(m_clip ?? DefaultClip); }
    public void Play(string name)
    {
        if (m_library != null) Play(m_library.GetClipByName(name));
        else Play(m_clip != null && m_clip.name == name ? m_clip : tk2dSpriteAnimationClip.Plain(name));
    }
    public void Play(tk2dSpriteAnimationClip clip)
    {
        if (clip == null) return;
        m_clip = clip;
        m_time = 0f;
        m_frame = -1;
        m_playing = true;
        m_plays++;
        Advance();
    }

    public void Stop() { m_playing = false; m_plays++; }
    public void StopAndResetFrame() { Stop(); m_time = 0f; m_frame = -1; }

    void Update() { if (m_playing) { m_time += Time.deltaTime; Advance(); } }

    // Fires the events of the frames reached, then ends the clip once its length has passed; a handler's Play or Stop ends this pass.
    void Advance()
    {
        tk2dSpriteAnimationClip clip = m_clip;
        int n = clip.frames.Length, play = m_plays;
        int reached = Mathf.Min(n - 1, (int)(m_time * clip.fps));
        while (m_plays == play && m_frame < reached)
        {
            m_frame++;
            if (clip.frames[m_frame].triggerEvent && AnimationEventTriggered != null) AnimationEventTriggered(this, clip, m_frame);
        }
        if (m_plays != play || clip.fps <= 0f || m_time < n / clip.fps) return;
        m_playing = false;
        if (AnimationCompleted != null) AnimationCompleted(this, clip);
    }
}
