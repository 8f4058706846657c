/*
 * Pulses a back and a front glow sprite. Each one fades in linearly over m_lightFadeDuration, then
 * fades out over twice that time after a delay of twice that time. With the default 0.32 s, the
 * fade-in ends at 0.32 s, the sprite holds until 0.64 s, and the fade-out runs to 1.28 s. Reset
 * sets both sprites fully transparent.
 */
using UnityEngine;
using DG.Tweening;

public class CardSlotGlowEffect : MonoBehaviour {

	//Back light
	public tk2dBaseSprite m_backLight;

	//Front light
	public tk2dBaseSprite m_frontLight;

	public float m_lightFadeDuration = 0.32f;

	public void SetFrontLightColor( POWER_CARD_COLOR color){
		// The sprite name is built from the color's name, as "ui_spark_" + name + "_glow".
		m_frontLight.SetSprite( "ui_spark_" + PowerCardFactory.GetColorName( color) + "_glow");
	}

	public void PlayEffect(){
		DOTweenUtils.FadeIn(m_backLight, m_lightFadeDuration).SetEase( DG.Tweening.Ease.Linear);
		DOTweenUtils.FadeOut(m_backLight, m_lightFadeDuration * 2f).SetEase( DG.Tweening.Ease.Linear).SetDelay( m_lightFadeDuration * 2f);

		DOTweenUtils.FadeIn(m_frontLight, m_lightFadeDuration).SetEase( DG.Tweening.Ease.Linear);
		DOTweenUtils.FadeOut(m_frontLight, m_lightFadeDuration * 2f).SetEase( DG.Tweening.Ease.Linear).SetDelay( m_lightFadeDuration * 2f);
	}

	public void Reset(){
		UIUtils.SetSpriteOpacity( m_backLight, 0f);
		UIUtils.SetSpriteOpacity( m_frontLight, 0f);
	}
}
