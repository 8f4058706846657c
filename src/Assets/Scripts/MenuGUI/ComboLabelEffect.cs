/*
 * Shows a combo number as a pop: scale in, hold, scale out. An optional "perfect" sprite pops on
 * the same timing after m_perfectDelay. Awake builds both sequences once and keeps them alive and
 * paused. ShowCombo restarts them and plays a sound. It also starts a coroutine that, once the
 * last sprite has fully grown, plays a particle burst and raises ComboLabelEffectCallback with the
 * combo, spark count and color.
 */
using UnityEngine;
using DG.Tweening;

using System.Collections;

public class ComboLabelEffect : MonoBehaviour {

	public tk2dSprite m_comboSprite;
	public tk2dSprite m_numberSprite;
	public tk2dSprite m_perfectSprite;

	public ParticleSystem m_particle;

	public float m_duration = 0.4f;
	public float m_stayDuration = 0.1f;
	public Ease m_startEase;
	public float m_startAmp = 4f;
	public float m_startPeriod = 0.5f;
	public Ease m_endEase;
	public float m_endAmp = 4f;
	public float m_endPeriod = 0.5f;

	public float m_perfectDelay = 0.2f;

    public delegate void ComboLabelDelegate(int combo, int sparks, POWER_CARD_COLOR sparkColor);
    public event ComboLabelDelegate ComboLabelEffectCallback;

	Sequence m_sequence;
	Sequence m_perfectSequence;

	/// <summary>
	/// Durations, eases and the perfect delay are baked into the sequences here, so inspector
	/// changes made after Awake have no effect.
	/// </summary>
	void Awake(){
		// Zero scale keeps both sprites hidden until a sequence grows them.
		m_comboSprite.transform.localScale = Vector3.zero;
		m_perfectSprite.transform.localScale = Vector3.zero;

		m_sequence = DOTween.Sequence().OnComplete(()=>{OnTweeningDone();});
		// Disabling auto-kill keeps the sequence reusable, so every ShowCombo can Restart it.
		m_sequence.SetAutoKill( false);
		m_sequence.Append( DOTween.To( ()=>{return m_comboSprite.transform.localScale;},
		                              (Vector3 x)=>{m_comboSprite.transform.localScale = x;}, Vector3.one, m_duration).SetEase(m_startEase, m_startAmp, m_startPeriod));
		// With the defaults the pop grows for 0.4 s, holds for 0.1 s and shrinks for 0.4 s, ending
		// at 0.9 s.
		m_sequence.AppendInterval(m_stayDuration);
		m_sequence.Append( DOTween.To( ()=>{return m_comboSprite.transform.localScale;},
		                              (Vector3 x)=>{m_comboSprite.transform.localScale = x;}, Vector3.zero, m_duration).SetEase(m_endEase,m_endAmp,m_endPeriod).OnPlay(()=>{OnTweeningAboutToDisappear();}));

		m_sequence.Pause ();

		m_perfectSequence = DOTween.Sequence();
		m_perfectSequence.SetAutoKill( false);
		// The leading interval offsets the perfect pop; with the defaults it ends at 0.2 + 0.9 =
		// 1.1 s.
		m_perfectSequence.AppendInterval( m_perfectDelay);
		m_perfectSequence.Append( DOTween.To( ()=>{return m_perfectSprite.transform.localScale;},
		                              (Vector3 x)=>{m_perfectSprite.transform.localScale = x;}, Vector3.one, m_duration).SetEase(m_startEase, m_startAmp, m_startPeriod));
		m_perfectSequence.AppendInterval(m_stayDuration);
		m_perfectSequence.Append( DOTween.To( ()=>{return m_perfectSprite.transform.localScale;},
		                              (Vector3 x)=>{m_perfectSprite.transform.localScale = x;}, Vector3.zero, m_duration).SetEase(m_endEase,m_endAmp,m_endPeriod));

		m_perfectSequence.Pause ();

		m_perfectSprite.gameObject.SetActive( false);
	}

	/// <summary>
	/// The object is activated first because Unity can't start a coroutine on an inactive
	/// GameObject.
	/// </summary>
	public void ShowCombo( int value, bool isPerfect, int sparks, POWER_CARD_COLOR sparkColor){
		this.gameObject.SetActive (true);
		// For example, value 3 shows the sprite "ui_number_3".
		m_numberSprite.SetSprite( "ui_number_" + value);
		m_perfectSprite.gameObject.SetActive( isPerfect);

		float extraDelay = 0;
		if (isPerfect){
			extraDelay = m_perfectDelay;
			m_perfectSequence.Restart( true, -1);
		}
		m_sequence.Restart( true, -1);

        // The delay is the grow time plus the perfect offset when perfect, e.g. 0.4 + 0.2 = 0.6 s,
        // which is when the perfect sprite reaches full scale.
        StartCoroutine( ComboLabelEffectCoroutine( value, sparks, sparkColor, m_duration + extraDelay));
        AudioManager.Instance.PlaySoundEffect(Audio.COMBO);
	}

    private IEnumerator ComboLabelEffectCoroutine(int combo, int sparks, POWER_CARD_COLOR sparkColor, float delay)
    {
        // A zero or negative delay runs the particles and callback right away, with no wait.
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        m_particle.gameObject.SetActive(true);
        m_particle.Play();

        // The event is null until something subscribes.
        if (this.ComboLabelEffectCallback != null)
        {
            this.ComboLabelEffectCallback(combo, sparks, sparkColor);
        }
    }

	private void OnTweeningAboutToDisappear(){
		
	}

	/// <summary>
	/// Paused on completion; the next ShowCombo resumes it through Restart.
	/// </summary>
	private void OnTweeningDone(){
		m_sequence.Pause ();
	}


}
