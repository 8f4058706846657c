/*
 * Plays the sprite animation while the component is enabled and stops it when disabled;
 * SetAlienName swaps the eye sprite to "HL_eye_" plus the given name.
 */
using UnityEngine;

public class AlienPowerSelectEffect : MonoBehaviour {

	public tk2dSpriteAnimator m_animation;
	public tk2dSprite m_eyeSprite;

	void OnEnable(){
		m_animation.Play ();
	}

	void OnDisable(){
		m_animation.Stop ();
	}

	public void SetAlienName(string name){
		m_eyeSprite.SetSprite ("HL_eye_" + name);
	}
}
