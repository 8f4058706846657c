/*
 * Drops the object from m_initialOffsetY above m_targetPos onto it over m_duration. It then starts
 * a looping light flash and shows the quantum target FX at the parent's local position. The light
 * sequence is built once and kept alive, so later plays restart it.
 */
using UnityEngine;
using DG.Tweening;

public class RobotQuantumEffect : MonoBehaviour {
	public tk2dSprite m_sprite;
	public tk2dSprite m_lightSprite;
	public Vector3 m_targetPos;
	public float m_initialOffsetY = 1000;
	public float m_duration = 0.2f;

	private Sequence m_lightTween;

	void Awake() {
		m_lightTween = null;
		m_lightSprite.gameObject.SetActive(false);
	}

	public void ShowEffect() {
		Vector3 pos = m_targetPos;
		pos.y += m_initialOffsetY;
		transform.localPosition = pos;		

		transform.DOLocalMove(m_targetPos, m_duration).OnComplete(()=>OnTransitionCompleted());		
	}

	public void PlayLightAnim() {
		m_lightSprite.gameObject.SetActive(true);
		if (m_lightTween == null) {
			m_lightTween = DOTweenUtils.FlashSpriteLoop(m_lightSprite, 0, 1, 0.6f, 0.2f);
			m_lightTween.SetAutoKill(false);
		} else {
			m_lightTween.Restart();
		}
	}

	public void StopLightAnim() {
		m_lightSprite.gameObject.SetActive(false);
		// The tween is only created in PlayLightAnim, so this expects that call to have come
		// first.
		m_lightTween.Pause();
	}

	private void OnTransitionCompleted() {
		PlayLightAnim();
		EffectManager.Instance.ShowFX(FX.QUANTUM_TARGET, transform.parent.localPosition);
	}
}
