/*
 * Moves a dot sprite in two back-to-back legs. First it travels along local X linearly while its
 * scale stretches and returns, then along local Y with the same stretch pattern. InitEdgeEffect
 * must be called first, since it stores the targets and creates the tweener list. When the Y leg's
 * final scale tween completes, the effect resets and replays itself while m_isPlaying is true, so
 * it loops until Stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class EdgeEffect : MonoBehaviour {

	public tk2dSprite m_dot;

	float m_durationX = 1f;
	float m_durationY = 1f;

	float m_targetX = 0f;
	float m_targetY = 0f;

	Vector3 m_targetScaleX;
	Vector3 m_targetScaleY;

	bool m_isPlaying = false;
	public bool IsPlaying {
		get { return m_isPlaying;}
	}
	List< Tweener> m_tweenerList;

	public void InitEdgeEffect(float targetX, float targetY, Vector2 scaleX, Vector2 scaleY, float durationX, float durationY){
		m_targetX = targetX;
		m_targetY = targetY;
		m_durationX = durationX;
		m_durationY = durationY;

		m_targetScaleX = new Vector3(scaleX.x, scaleX.y, 1f);
		m_targetScaleY = new Vector3(scaleY.x, scaleY.y, 1f);	

		// Capacity 6 matches the six tweeners each pass adds.
		m_tweenerList = new List<Tweener>(2 * 3);
	}

	public void Play(){
		m_isPlaying = true;
		// PlayCoroutine reactivates the dot on its first step, which runs inside this call before
		// the coroutine's first wait.
		m_dot.gameObject.SetActive(false);
		StartCoroutine( PlayCoroutine());
	}

	public void Stop(){
		m_isPlaying = false;
		Reset();
	}


	/// <summary>
	/// Kill(false) stops the tweens without jumping to their end values. StopAllCoroutines also
	/// cancels a pass that is still waiting between legs. The dot then goes back to the origin at
	/// unit scale.
	/// </summary>
	public void Reset(){
		for( int i = 0; i < m_tweenerList.Count; ++i){
			m_tweenerList[i].Kill(false);
		}
		m_tweenerList.Clear();
		StopAllCoroutines();

		m_dot.transform.localPosition = Vector3.zero;
		m_dot.scale = Vector3.one;
	}

	/// <summary>
	/// Called when the last Y scale tween completes. After a restart, the trailing Clear finds an
	/// empty list, because the new pass adds its tweeners only after the X-leg wait.
	/// </summary>
	void OnDotMovingDone(){
		if (m_isPlaying){
			this.Reset();
			this.Play();
		}
		m_tweenerList.Clear();
	}

	IEnumerator PlayCoroutine(){
		m_dot.gameObject.SetActive(true);

		Tweener moveXTweener = m_dot.transform.DOLocalMoveX(m_targetX, m_durationX).SetEase(Ease.Linear);
		// With a 1 s duration: a start delay of 0.05 s, a stretch of (1 - 0.05) * 0.8 = 0.76 s and
		// a return of 0.19 s, which add up to the full leg.
		float startDelay = m_durationX * 0.05f;
		float scaleDuration = (m_durationX - startDelay) * 0.8f;
		float endDuration = m_durationX - startDelay - scaleDuration;
		Tweener scaleXTweener1 = DOTween.To( ()=>{return m_dot.scale;}, 
		                                   (Vector3 x)=>{m_dot.scale = x;}, m_targetScaleX, scaleDuration).SetDelay( startDelay).SetEase(Ease.Linear);
		
		Tweener scaleXTweener2 = DOTween.To( ()=>{return m_dot.scale;}, 
		                                   (Vector3 x)=>{m_dot.scale = x;}, Vector3.one, endDuration).SetDelay( startDelay + scaleDuration).SetEase(Ease.OutQuad);
		
		 // Waits out the whole X leg before building the Y tweens, so the two legs run in
		 // sequence.
		 yield return new WaitForSeconds(m_durationX);

		float startDelayY = m_durationY * 0.05f;
		float scaleDurationY = (m_durationY - startDelayY) * 0.8f;
		float endDurationY = m_durationY - startDelayY - scaleDurationY;

		// Scale is snapped back to one before the Y stretch begins.
		m_dot.scale = Vector3.one;
		Tweener moveYTweener = m_dot.transform.DOLocalMoveY(m_targetY, m_durationY).SetEase(Ease.OutQuad);
		// The Y stretch starts with no delay, so with 1 s it ends at 0.76 s and the return begins
		// at 0.81 s, leaving the scale held at m_targetScaleY for 0.05 s.
		Tweener scaleYTweener1 = DOTween.To( ()=>{return m_dot.scale;}, 
		                                    (Vector3 x)=>{m_dot.scale = x;}, m_targetScaleY, scaleDurationY).SetEase(Ease.OutQuad);
		Tweener scaleYTweener2 = DOTween.To( ()=>{return m_dot.scale;}, 
		                                   (Vector3 x)=>{m_dot.scale = x;}, Vector3.one, endDurationY).SetDelay( startDelayY + scaleDurationY).SetEase(Ease.OutQuad).OnComplete( ()=>{OnDotMovingDone();});

		// Tweeners are recorded only here, after the X-leg wait, and Reset kills only the ones
		// recorded.
		m_tweenerList.Add(moveXTweener);
		m_tweenerList.Add(scaleXTweener1);
		m_tweenerList.Add(scaleXTweener2);
		m_tweenerList.Add(moveYTweener);
		m_tweenerList.Add(scaleYTweener1);
		m_tweenerList.Add(scaleYTweener2);
	}
}
