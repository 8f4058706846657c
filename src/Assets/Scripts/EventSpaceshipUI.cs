/*
 * Idle animation for a spaceship. It runs a looping up-and-down bob tween, trail particles, and
 * eye blinks in bursts of one or two, each burst starting 2 s after the previous burst ends. Burst
 * length is random, but the blink history stops more than two bursts in a row from sharing a
 * length. OnDisable clears that history, stops the eyes and trail, and pauses the tween.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class EventSpaceshipUI : MonoBehaviour {

    private const int MAX_REPEATED_BLINK_COUNT = 2;

    public tk2dSpriteAnimator m_eyeAnimator;
    public ParticleSystem m_trail;

    private Coroutine m_coroutine;
    /// <summary>
    /// Blinks left in the current burst; decremented by OnEyeAnimCompleted.
    /// </summary>
    private int m_blinkCount;
    private int m_lastBlinkCount;
    /// <summary>
    /// Consecutive bursts that repeated the previous length.
    /// </summary>
    private int m_repeatedBlinkCount;
    private Tweener m_tweener;

    private void Awake() {

        m_lastBlinkCount = -1;
        m_repeatedBlinkCount = 0;
        m_eyeAnimator.AnimationCompleted += OnEyeAnimCompleted;
    }

    private void OnEnable() {

        // The bob tween is built once on the first enable and reused; each later enable restarts
        // it after OnDisable paused it.
        if(m_tweener == null) {
            m_tweener = DOTweenUtils.MoveBackForth(transform, new Vector2(0f, 20f), 3f).SetEase(Ease.Linear);
            m_tweener.Goto(Random.Range(0f, 1f), true);
        }

        m_trail.Play();
        m_tweener.Restart(true);

        RandomizeAnim();
    }

    private void OnDisable() {
        m_lastBlinkCount = -1;
        m_repeatedBlinkCount = 0;
        m_eyeAnimator.StopAndResetFrame();
        m_trail.Stop();

        if(m_coroutine != null) {
            StopCoroutine(m_coroutine);
            m_coroutine = null;
        }

        if(m_tweener != null) {
            m_tweener.Pause();
        }
    }

    private void RandomizeAnim() {

        m_eyeAnimator.StopAndResetFrame();

        // The upper bound of the int Random.Range is excluded, so this yields 0 or 1, giving a
        // burst length of 1 or 2.
        int blinkCount = Random.Range(0, MAX_REPEATED_BLINK_COUNT) + 1;

        // Example: lengths 1, 1, then 1 again. The second raises the repeat count to 1 and the
        // third to 2, which forces a reroll until the length is 2, then clears the count.
        if(blinkCount == m_lastBlinkCount) {

            m_repeatedBlinkCount += 1;
            if(m_repeatedBlinkCount == MAX_REPEATED_BLINK_COUNT) {

                // With only two possible lengths, this loop always ends on the other length.
                do {
                    blinkCount = Random.Range(0, MAX_REPEATED_BLINK_COUNT) + 1;
                } while(blinkCount == m_lastBlinkCount);
                m_repeatedBlinkCount = 0;
            }
        }
        else {
            m_repeatedBlinkCount = 0;
        }

        m_blinkCount = blinkCount;
        m_lastBlinkCount = blinkCount;

        // Schedules the next burst after a 2 s pause.
        StartCoroutine(RunAnimCoroutine(2f));
    }

    private IEnumerator RunAnimCoroutine(float delay) {

        if(delay > 0f) {
            yield return new WaitForSeconds(delay);
        }

        m_eyeAnimator.Play();
    }

    private void OnEyeAnimCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) {

        // Each finished clip uses one blink. At zero a new burst is chosen; otherwise the clip
        // replays at once.
        m_blinkCount -= 1;
            
        if(m_blinkCount == 0) {
            RandomizeAnim();
        }
        else {
            m_eyeAnimator.Play();
        }
    }
}
