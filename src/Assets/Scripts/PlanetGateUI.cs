/*
 * Planet gate visuals. SetIsGateReady switches between locked and unlocked sprites and field
 * color, and hides the thruster particles. UnlockGate runs a timed sequence: the plates close in
 * staggered pairs, the fields and laser shrink to zero width, the gate rotates, the thrusters fire
 * and lift it, then it flies off. OnPlanetGateUIAnimationEnded is raised when the final tween
 * completes. Each step waits with WaitForSeconds for the matching tween duration, and the plate
 * arrays are indexed together by the right-plate count.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class PlanetGateUI : MonoBehaviour {

    public delegate void PlanetGateUIDelegate(PlanetGateUI gate);
    public PlanetGateUIDelegate OnPlanetGateUIAnimationEnded;

    public tk2dBaseSprite m_gate;

    public tk2dBaseSprite[] m_rightPlates;
    public tk2dBaseSprite[] m_leftPlates;

    public ParticleSystem[] m_trailParticles;

    public tk2dSlicedSprite m_laser;
    public tk2dSlicedSprite m_energyField;
    public tk2dTiledSprite m_netField;
    public Color m_lockedFieldColor;
    public Color m_unlockedFieldColor;

    
    public void SetIsGateReady(bool isReady) {

        if(isReady) {
            m_gate.SetSprite("planet_gate_unlock");
            m_laser.SetSprite("planet_gate_unlock_light");
            m_energyField.color = m_unlockedFieldColor;
        }
        else {
            m_gate.SetSprite("planet_gate_lock");
            m_laser.SetSprite("planet_gate_lock_light");
            m_energyField.color = m_lockedFieldColor;
        }

        for(int i = 0; i < m_trailParticles.Length; i++) {
            m_trailParticles[i].gameObject.SetActive(false);
        }
    }

    public void UnlockGate() {
        StartCoroutine(PlayUnlockGateAnimation());
    }

    private IEnumerator PlayUnlockGateAnimation() {

        // Open Gate -------------------------------

        float duration = 0.3f;
        float totalDelay = 0f;
        for(int i = 0; i < m_rightPlates.Length; i++) {

            // Pair i starts after i * 0.15 s. Targets are ±26 for i = 0, ±16 for i = 1 and ±6 for
            // i = 2, with the left plates moving to the positive side.
            float delay = i * duration * 0.5f;
            float gatePos = 26f + (i * -10f);
            // Only the left plate carries callbacks, so the close sound plays once per pair, when
            // its tween starts after the delay.
            m_leftPlates[i].transform.DOLocalMoveX(gatePos, duration).SetDelay(delay).OnComplete(() => OnGatePlateClosed()).OnStart(() => OnGatePlateTweenStarted());

            gatePos = -26f + (i * 10);
            m_rightPlates[i].transform.DOLocalMoveX(gatePos, duration).SetDelay(delay);

            // After the loop this holds the last pair's delay plus 0.3 s. With 3 pairs that is 0.3
            // + 0.3 = 0.6 s; with no plates the wait is 0.
            totalDelay = delay + duration;
        }

        yield return new WaitForSeconds(totalDelay);


        // Close the field ------------------------

        AudioManager.Instance.PlaySoundEffect(Audio.GATE_FIELD_CLOSE);

        float fieldDuration = 0.5f;

        Vector2 netDimension = m_netField.dimensions;
        // Only the width is zeroed; the height stays the same.
        netDimension.x = 0f;
        DOTween.To(() => { return m_netField.dimensions; }, x => { 
                m_netField.dimensions = x;
            }, netDimension, fieldDuration);

        // The energy field reuses the net field's target size, so it ends with zero width and the
        // net field's height.
        DOTween.To(() => { return m_energyField.dimensions; }, x => { 
                m_energyField.dimensions = x;
            }, netDimension, fieldDuration);

        Vector2 laserDimension = m_laser.dimensions;
        laserDimension.x = 0f;
        DOTween.To(() => { return m_laser.dimensions; }, x => { 
                m_laser.dimensions = x;
            }, laserDimension, fieldDuration);

        yield return new WaitForSeconds(fieldDuration);

        // Rotate Gate -------------------------------

        float rotDuration = 0.5f;

        AudioManager.Instance.PlaySoundEffect(Audio.GATE_ROTATE);
        // Rotates to -180 degrees on Z over 0.5 s.
        m_gate.transform.DOLocalRotate(new Vector3(0f, 0f, -180f), rotDuration, RotateMode.Fast);

        yield return new WaitForSeconds(rotDuration);

        // Charge up.  -------------------------------

        float chargeDuration = 0.5f;

        for(int i = 0; i < m_trailParticles.Length; i++) {
            m_trailParticles[i].gameObject.SetActive(true);
            m_trailParticles[i].Play();
        }
        AudioManager.Instance.PlaySoundEffect(Audio.GATE_THRUST);
        // Relative lift of 10 units over 0.5 s while the thrusters play.
        m_gate.transform.DOLocalMoveY(10f, chargeDuration).SetRelative().SetEase(Ease.Linear);

        yield return new WaitForSeconds(chargeDuration);

        // Off -------------------------------

        float offDuration = 1f;

        AudioManager.Instance.PlaySoundEffect(Audio.GATE_FLY);
        // Moves to local Y = 3000 (not relative), easing in so it speeds up. Its completion raises
        // the end event.
        m_gate.transform.DOLocalMoveY(3000f, offDuration).SetEase(Ease.InQuad).OnComplete(() => OnTweenEnded());
    }

    private void OnTweenEnded() {
        if(OnPlanetGateUIAnimationEnded != null) {
            OnPlanetGateUIAnimationEnded(this);
        }
    }

    private void OnGatePlateClosed() {
    }

    private void OnGatePlateTweenStarted() {
        AudioManager.Instance.PlaySoundEffect(Audio.GATE_PLATE_CLOSE);
    }
}
