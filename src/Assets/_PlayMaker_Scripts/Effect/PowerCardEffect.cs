/*
 * Plays a pop-up of a power card preview over an overlay, animated with DOTween.
 * InitPowerCardResources loads one preview sprite per power slot, or null for an empty slot.
 * ShowEffect(index) fades the overlay in, scales the card up while it drifts upward, then scales
 * it out and fades it and the overlay away, and returns how long this takes. When the upward move
 * finishes, HideEffect switches off both objects and stops the particles.
 */
using UnityEngine;
using DG.Tweening;

public class PowerCardEffect : MonoBehaviour {

	public SpriteRenderer m_spriteRenderer;
	public tk2dSprite m_overlay;
	public ParticleSystem m_particle;

	public float m_scaleUp = 1.7f;
	public float m_scaleUpDuration = 0.3f;
	public float m_moveDuration = 1.3f;

	Sprite[] m_sprites;

	float m_overlayOpacity;

	void Awake () {
		// The overlay's authored alpha is saved so that every show fades back to that same
		// opacity.
		m_overlayOpacity = m_overlay.color.a;
	}

	void OnDestroy(){
		for (int i = 0; i < m_sprites.Length; i++) {
			m_sprites[i] = null;
		}
	}

	/// <summary>
	/// rarities has to be at least as long as powers, because both arrays are read at the same
	/// index.
	/// </summary>
	public void InitPowerCardResources( Power[] powers, POWER_CARD_RARITY[] rarities ){
		m_sprites = new Sprite[powers.Length];
		for(int i = 0; i < powers.Length; i++){
			if(powers[i] != null){
				m_sprites[i] = FileUtils.LoadCardPreviewSprite( powers[i].m_powerInfo.m_powerIndex, rarities[i]);
			} else {
				m_sprites[i] = null;
			}
		}
	}

	public float ShowEffect(int index){
		float showDuration = 0;

		float fadeInDur = 0.1f;
		
		// The card starts 25 units below its parent and moves to +25, so it travels 50 units over
		// m_moveDuration.
		float moveDistance = -25.0f;

		

		if (m_sprites [index] != null) {
			m_spriteRenderer.gameObject.SetActive (true);			
			m_overlay.gameObject.SetActive(true);

			m_spriteRenderer.sprite = m_sprites [index];

			Color co = m_overlay.color;
			co.a = 0.0f;		
			m_overlay.color = co;
			co.a = m_overlayOpacity;
			DOTween.To(()=>m_overlay.color, x=>m_overlay.color=x, co, fadeInDur).SetEase(Ease.OutQuad);

			co = m_spriteRenderer.color;
			co.a=0.0f;
			m_spriteRenderer.color = co;
			m_spriteRenderer.transform.localScale = Vector3.zero;
			m_spriteRenderer.transform.localPosition = new Vector3(0f,moveDistance,0f);
			co.a = 1.0f;
			DOTween.To(()=>m_spriteRenderer.color, x=>m_spriteRenderer.color=x, co, m_scaleUpDuration*0.5f).SetEase(Ease.OutQuad);
			m_spriteRenderer.transform.DOScale( new Vector3(m_scaleUp,m_scaleUp,m_scaleUp), m_scaleUpDuration).SetEase(Ease.OutQuad);

			m_spriteRenderer.transform.DOLocalMoveY(Mathf.Abs(moveDistance), m_moveDuration ).SetEase (Ease.Linear).
				OnComplete (delegate() {
				HideEffect();
			});

			co.a = 0.0f;
			// The exit delays are set so the scale-out and the card fade end just as the move
			// ends: the scale starts at m_moveDuration - m_scaleUpDuration and lasts
			// m_scaleUpDuration. The overlay fade starts at the same time as the card fade but
			// lasts fadeInDur, so with the defaults it runs from 1.15 s to 1.25 s.
			m_spriteRenderer.transform.DOScale (new Vector3(5.0f,5.0f,5.0f), m_scaleUpDuration).SetEase (Ease.InQuad).SetDelay (m_moveDuration - m_scaleUpDuration);
			DOTween.To(()=>m_spriteRenderer.color, x=>m_spriteRenderer.color=x, co, m_scaleUpDuration*0.5f).SetEase(Ease.InQuad).SetDelay (m_moveDuration - m_scaleUpDuration *0.5f);
			co = m_overlay.color;
			co.a = 0.0f;
			DOTween.To(()=>m_overlay.color, x=>m_overlay.color=x, co, fadeInDur).SetEase(Ease.OutQuad).SetDelay (m_moveDuration - m_scaleUpDuration *0.5f);

			m_particle.Play ();

			showDuration = m_moveDuration;
			AudioManager.Instance.PlaySoundEffect (Audio.HUD_POWER_CARD_APPEAR);
		} else {
			Debug.LogWarning ("Power Card Effect is NULL");
		}

		// Returns 0 when the slot has no sprite, which tells callers that nothing was played.
		return showDuration;
	}

	void HideEffect(){
		m_spriteRenderer.gameObject.SetActive (false);		
		m_overlay.gameObject.SetActive(false);
		m_particle.Stop ();
	}
}
