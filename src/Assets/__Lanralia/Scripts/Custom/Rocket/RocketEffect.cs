using UnityEngine;
using System.Collections;
using DG.Tweening;

public class RocketEffect : MonoBehaviour {
	public tk2dBaseSprite m_rocketSprite;
	public ParticleSystem m_trailParticle;
	public ParticleSystem m_explosionParticle;
	public ParticleSystem m_leftOverParticle;

	public delegate void RocketEffectDelegate(RocketEffect rocket);
	public event RocketEffectDelegate OnRocketLandedCallback;
	// Show rocket sprite and trail particle
	// Then move from bottom to top, spread smoke particle in mid way
	// stop the top of the screen
	// change rocket direction with rotation z 180
	// wait for a while, and fall down, change smoke particle
	// explode at the bottom of the screen

	void Awake() {
	}

	public void PlayRocketAnimation() {
		StartCoroutine (PlayRocketCoroutine ());
	}

	/// <summary>
	/// The rise takes 2.5 s and the fall 1.2 s. The scale tween runs alongside the rise and is not
	/// awaited.
	/// </summary>
	IEnumerator PlayRocketCoroutine() {
		float scaleDuration = 0.5f;
		DOTween.To(() => m_rocketSprite.scale, x=> m_rocketSprite.scale = x, Vector3.one, scaleDuration).SetEase(Ease.Linear);

		// risin up section
		float moveDuration = 2.5f;
		float targetY = 800;
		// DOMoveY works in world space, so 800 is a world y value.
		m_rocketSprite.transform.DOMoveY(targetY, moveDuration).SetEase (Ease.InExpo);

		float trailDelay = 0.4f;
		float smokeDelay = 0.3f;
		yield return new WaitForSeconds (trailDelay);
		m_trailParticle.Play ();
		AudioManager.Instance.PlayLoopSound (LoopAudio.ROCKET_LAUNCHING);

		yield return new WaitForSeconds (smokeDelay);
		m_leftOverParticle.Play ();	

		// Waits the rest of the rise: 2.5 - 0.4 - 0.3 = 1.8 s. The smoke therefore stops just as
		// the rise tween ends.
		yield return new WaitForSeconds (moveDuration - trailDelay - smokeDelay);
		m_leftOverParticle.Stop ();

		// falling section
		Vector3 pos = m_rocketSprite.transform.position;
		// x is snapped to 0 and the rocket is turned to point down, so the fall heads straight to
		// the world origin.
		pos.x = 0;
		m_rocketSprite.transform.position = pos;

		Vector3 rotation = m_rocketSprite.transform.localEulerAngles;
		rotation.z = 180;
		m_rocketSprite.transform.localEulerAngles = rotation;

		float fallDuration = 1.2f;
		m_rocketSprite.transform.DOMove (Vector3.zero, fallDuration).SetEase (Ease.InQuart);

		yield return new WaitForSeconds (fallDuration);		
		AudioManager.Instance.StopLoopSound (LoopAudio.ROCKET_LAUNCHING);
		AudioManager.Instance.PlaySoundEffect (Audio.ROCKET_EXPLOSION);
		m_rocketSprite.gameObject.SetActive (false);
		m_explosionParticle.Play ();

		if (OnRocketLandedCallback != null) {
			OnRocketLandedCallback(this);
		}
	}
}
