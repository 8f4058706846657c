/*
 * Drives one planet button: its jumping alien animators and its shield sprites. ShowAliensJump
 * gives each animator a randomly chosen alien library and starts it after a random 2–4 s delay.
 * Awake hooks every animator's completion event, so each finished jump schedules another one after
 * a fresh delay, repeating for as long as the animators keep playing. The shield methods do
 * nothing unless a shield light sprite is assigned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class PlanetUI : MonoBehaviour
{
    /// <summary>
    /// Bounds for the float Random.Range that spaces out jumps, used both for the first jump and
    /// for every restart.
    /// </summary>
    private const float m_minJumpDelay = 2f; // 2s
    private const float m_maxJumpDelay = 4f; // 4s

    public ZONE_TYPE m_zone;
    public ZONE_DIFFICULTY_TYPE m_difficulty;
    public tk2dSpriteAnimator[] m_alienAnims;
    public tk2dSprite m_shieldSprite;
    public tk2dSprite m_shieldLightSprite;

    /// <summary>
    /// Looked up on this GameObject in Awake and returned by GetButton.
    /// </summary>
    protected tk2dUIItem m_button;

    private void Awake()
    {
        m_button = GetComponent<tk2dUIItem>();

        for(int i = 0; i < m_alienAnims.Length; i++)
        {
            // Subscribed once per animator for the object's lifetime, so every clip completion on
            // any of them reaches OnAnimationCompleted.
            m_alienAnims[i].AnimationCompleted += new System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip>(OnAnimationCompleted);
        }
    }

    public tk2dUIItem GetButton()
    {
        return m_button;
    }

    public void ShowAliensJump(List<string> animNames)
    {
        // With no names there is no library to pick from, so the animators keep whatever active
        // state and clip they already had.
        if(animNames.Count == 0)
        {
            return;
        }

        for (int i = 0; i < m_alienAnims.Length; i++)
        {
            m_alienAnims[i].gameObject.SetActive(true);
            // The int overload excludes the upper bound, so three names give index 0, 1 or 2 and
            // never run past the list.
            int nameIndex = Random.Range(0, animNames.Count);
            float delay = Random.Range(m_minJumpDelay, m_maxJumpDelay);

            m_alienAnims[i].Library = Singleton<GameSpriteManager>.Instance.GetAlienJumpAnimation(animNames[nameIndex]);
            // Playing and then stopping with a reset frame holds the animator on the clip's first
            // frame until the delayed coroutine plays it.
            m_alienAnims[i].Play("planet_anim");
            m_alienAnims[i].StopAndResetFrame();
            StartCoroutine(PlayJumpAnimationCoroutine(m_alienAnims[i], delay));
        }
    }

    public void HideAliensJump()
    {
        for (int i = 0; i < m_alienAnims.Length; i++)
        {
            m_alienAnims[i].gameObject.SetActive(false);
        }
    }

    public void ShowShield()
    {
        if(m_shieldLightSprite == null)
        {
            return;
        }

        m_shieldLightSprite.gameObject.SetActive(true);

        // Random start angle from 0 to 359 degrees so separate shields begin at different
        // orientations before the continuous rotation starts.
        int randAngle = Random.Range(0, 360);
        Vector3 angle = m_shieldSprite.transform.localEulerAngles;
        angle.z = randAngle;
        m_shieldSprite.transform.localEulerAngles = angle;

        DOTweenUtils.CreateRotation(m_shieldSprite, -10f, 1f);
    }

    public void BreakShield()
    {
        if (m_shieldLightSprite == null)
        {
            return;
        }

        // Over 0.3 s the light scales up to 5 while fading out with OutQuad easing.
        float duration = 0.3f;
        m_shieldLightSprite.transform.DOScale(5f, duration);
        DOTweenUtils.FadeOut(m_shieldLightSprite, duration, true, 0f, Ease.OutQuad);
    }

    public void HideShield()
    {
        if(m_shieldLightSprite == null)
        {
            return;
        }
        
        m_shieldLightSprite.gameObject.SetActive(false);
    }

    IEnumerator PlayJumpAnimationCoroutine(tk2dSpriteAnimator anim, float delay)
    {
        yield return new WaitForSeconds(delay);
        anim.Play("planet_anim");
    }

    /// <summary>
    /// Reached only through OnAnimationCompleted; calls Play without naming a clip.
    /// </summary>
    IEnumerator RestartAlienJumpCoroutine(tk2dSpriteAnimator anim, float delay)
    {
        yield return new WaitForSeconds(delay);
        anim.Play();
    }

    private void OnAnimationCompleted(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
        // A new delay is drawn for every completion, e.g. 2.7 s and then 3.4 s, so the aliens
        // drift out of step with each other.
        float delay = Random.Range(m_minJumpDelay, m_maxJumpDelay);
        StartCoroutine(RestartAlienJumpCoroutine(arg1, delay));
    }
}
