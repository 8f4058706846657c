/*
 * Drives several EdgeEffect children along with a looping flash on one shared glow sprite. Awake
 * configures each EdgeEffect from the inspector values, deactivates it and allocates one Sequence
 * slot per effect. Play starts each effect that isn't running and creates its glow loop on first
 * use. Hide stops and deactivates the effects and zeroes the glow alpha. Stop only stops the
 * effects and pauses the loops.
 */
using UnityEngine;
using DG.Tweening;


public class ButtonEdgeEffect : MonoBehaviour {

	public EdgeEffect[] m_efts;
	public tk2dBaseSprite m_glow;

	public Vector2 m_strecthScale = Vector2.one;
	public Vector2 m_otherScale = Vector2.one;
	public float m_duration = 1f;
	public float m_otherDuration = 1f;

	public float m_targetX = 0f;
	public float m_targetY = 0f;

	Sequence[] m_tweeners;


	void Awake(){
		for( int i = 0; i < m_efts.Length; ++i){
			m_efts[i].InitEdgeEffect(m_targetX, m_targetY, m_strecthScale, m_otherScale, m_duration, m_otherDuration);
			m_efts[i].gameObject.SetActive(false);
		}

		// Allocated after the loop, but every slot stays null until Play fills it.
		m_tweeners = new Sequence[m_efts.Length];
	}
	

	public void Play(){
		for( int i = 0; i < m_efts.Length; ++i){
			if ( !m_efts[i].IsPlaying){
				m_efts[i].gameObject.SetActive(true);
				m_efts[i].Play();

				if ( m_tweeners[i] == null){
					m_tweeners[i] = DOTweenUtils.FlashSpriteLoop( m_glow, 0f, 0.35f, 0.5f);
				}

				// Restart(true, -1) replays from the beginning including the delay; -1 tells
				// DOTween to keep the current delay.
				m_tweeners[i].Restart( true, -1f);
			}
		}
	}

	public void Hide(){
		for( int i = 0; i < m_efts.Length; ++i){
			m_efts[i].Stop();
			m_efts[i].gameObject.SetActive(false);
			if ( m_tweeners[i] != null){
				m_tweeners[i].Pause();
			}
			// Alpha is forced to 0 so the paused flash doesn't leave the glow visible mid-fade.
			Color c = m_glow.color;
			c.a = 0f;
			m_glow.color = c;
		}
	}

	public void Stop(){
		for( int i = 0; i < m_efts.Length; ++i){
			m_efts[i].Stop();
			if ( m_tweeners[i] != null){
				m_tweeners[i].Pause();
			}
		}
	}
	
}
