/*
 * Shows "+N" labels with particle bursts, one slot per index. Awake saves each label's starting
 * position and hides it. SetLabel marks a slot to show only when the number is positive. Play
 * resets the labels and starts two coroutines over the marked slots: one fires the particles, and
 * the other reveals each label with a jump-and-fade tween.
 */
using UnityEngine;
using System.Collections;

public class EvolveUpgradeEffect : MonoBehaviour {

	public ParticleSystem[] m_particles;
	public tk2dTextMesh[] m_labels;

	Vector3[] m_defaultPos;

	bool[] m_showEffects;

	void Awake(){
		m_defaultPos = new Vector3[m_labels.Length];
		m_showEffects = new bool[m_labels.Length];

		for( int i = 0; i < m_labels.Length; ++i){
			m_defaultPos[i] = m_labels[i].transform.localPosition;
			m_labels[i].gameObject.SetActive( false);
		}
	}

	public void SetLabel(int number, int index){
		if ( number > 0){
			m_showEffects[index] = true;
			m_labels[index].text = "+" + number.ToString();
		}
		else{
			m_showEffects[index] = false;
		}
	}

	public void Play(float delay){
		Reset ();
		StartCoroutine( PlayParticlesCoroutine(delay));
		StartCoroutine( PlayLabelsCoroutine(delay));
	}

	/// <summary>
	/// Restores each label's position and full alpha, undoing any move or fade left by an earlier
	/// play.
	/// </summary>
	void Reset(){
		for( int i = 0; i < m_labels.Length; ++i){
			m_labels[i].transform.localPosition = m_defaultPos[i];
			Color c = m_labels[i].color;
			c.a = 1f;
			m_labels[i].color = c;

			m_labels[i].gameObject.SetActive( false);
		}
	}

	/// <summary>
	/// Particles fire and then wait, while labels wait and then appear. With a delay of 0.5 s and
	/// slots 0 and 2 marked, particles play at 0 s and 0.5 s, and the labels appear at 0.5 s and
	/// 1.0 s.
	/// </summary>
	IEnumerator PlayParticlesCoroutine(float delay){
		// m_particles needs at least as many entries as m_labels, in the same index order.
		for( int i = 0; i < m_labels.Length; ++i){
			if ( m_showEffects[i]){
				m_particles[i].Play();
				yield return new WaitForSeconds( delay);
			}
		}
	}

	IEnumerator PlayLabelsCoroutine(float delay){
		for( int i = 0; i < m_labels.Length; ++i){
			if ( m_showEffects[i]){
				yield return new WaitForSeconds( delay);
				m_labels[i].gameObject.SetActive( true);
				DOTweenUtils.JumpLabelFadeOut( m_labels[i], 20f, 1f, 0.5f);
			}
		}
	}
}
