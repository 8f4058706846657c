/*
 * Fades a row of sprites in and out one after another, looping. PlayAnim builds one DOTween
 * sequence per sprite on first use. Each sequence keeps existing after completion, so later calls
 * restart it instead of rebuilding. When the last sprite's sequence completes, all sequences
 * restart. PauseAnim, StopAnim and SetVisible pause the loop; PlayAnim(true) kills the sequences
 * and builds new ones.
 */
using DG.Tweening;
using UnityEngine;

public class PowerIndicatorUI : MonoBehaviour
{
    public tk2dSprite[] m_sprites;
    
    public bool m_playOnAwake;
    public float m_fadeDuration = 0.3f;
    public float m_nextDelay = 0.15f;

    /// <summary>
    /// Null before the first PlayAnim and after DestroyAnim; non-null means the sequences are
    /// reused.
    /// </summary>
    private Sequence[] m_sequences;

    public void Start()
    {
        if (m_playOnAwake)
        {
            PlayAnim();
        }
    }

    public void PlayAnim(bool reset = false)
    {
        gameObject.SetActive(true);

        if (reset)
        {
            DestroyAnim();
        }

        if (m_sequences != null)
        {
            RestartAnim();
            return;
        }

        m_sequences = new Sequence[m_sprites.Length];
        for (int i = 0; i < m_sprites.Length; ++i)
        {
            Sequence s = DOTween.Sequence();
            // Disabling auto-kill keeps the sequence after it completes so Restart can replay it.
            s.SetAutoKill(false);

            // The last sprite has the longest delay, so its sequence finishes last. With three
            // sprites and defaults it ends at 0.3 + 0.6 = 0.9 s, and its completion drives the
            // loop.
            if (i == m_sprites.Length - 1)
            {
                s.OnComplete(() => OnAnimCompleted());
            }


            var sprite = m_sprites[i];
            // The sprite is made transparent now; tmp is then reused as the fade target.
            Color tmp = sprite.color;
            tmp.a = 0;
            sprite.color = tmp;
            tmp.a = 1;

            // The delay staggers the sprites: sprite i starts fading in after i × 0.15 s by
            // default.
            s.Append(DOTween.To(() => sprite.color,
                                        x => sprite.color = x,
                                        tmp,
                                        m_fadeDuration)
                                        .SetEase(Ease.Linear)
                                        .SetDelay(i * m_nextDelay));

            // Second step fades the same sprite back to transparent.
            tmp.a = 0;
            s.Append(DOTween.To(() => sprite.color,
                                        x => sprite.color = x,
                                        tmp,
                                        m_fadeDuration)
                                        .SetEase(Ease.Linear));

            m_sequences[i] = s;
        }
    }

    private void RestartAnim()
    {
        if (m_sequences == null)
        {
            return;
        }
        for (int i = 0; i < m_sequences.Length; ++i)
        {
            if (m_sequences[i] != null)
            {
                // Passing true includes delays, so the stagger repeats on every loop.
                m_sequences[i].Restart(true);
                m_sequences[i].Play();
            }
        }
    }

    private void DestroyAnim()
    {
        if (m_sequences == null)
        {
            return;
        }

        for (int i = 0; i < m_sequences.Length; ++i)
        {
            if (m_sequences[i] != null)
            {
                m_sequences[i].Kill();
            }
        }
        m_sequences = null;
    }

    public void PauseAnim()
    {
        if (m_sequences == null)
        {
            return;
        }
        for (int i = 0; i < m_sequences.Length; ++i)
        {
            m_sequences[i].Pause();
        }
    }

    public void StopAnim()
    {
        PauseAnim();
        gameObject.SetActive(false);
    }

    public void SetVisible(bool value)
    {
        PauseAnim();

        // Sequences are paused first so they cannot overwrite the alpha snapped here.
        float alpha = 1;
        if (!value)
        {
            alpha = 0f;
        }

        for (int i = 0; i < m_sprites.Length; ++i)
        {
            Color tmp = m_sprites[i].color;
            tmp.a = alpha;
            m_sprites[i].color = tmp;
        }
    }

    private void OnAnimCompleted()
    {
        // Restarting from the completion callback makes the animation repeat until paused or
        // killed.
        RestartAnim();
    }
}
