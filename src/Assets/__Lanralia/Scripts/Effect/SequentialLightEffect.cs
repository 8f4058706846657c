/*
 * Plays a trail of lights that fade in and out one after another along m_offset. Awake fills a
 * pool of lights, each a sprite with its own paused, reusable fade sequence. The show coroutine
 * pops a light every m_delayToNext, places it at the offset times its index, queues it and
 * schedules its return once its sequence ends. After m_maxCount lights the coroutine starts over
 * from index 0, so the trail repeats until StopEffect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class SequenceLight {
	public tk2dBaseSprite Sprite;
	public Sequence Tweener;

	public float Init() {
		Sprite.gameObject.SetActive (true);	
		Tweener.Restart (true, -1);

		// Returns the full sequence length so the caller knows when to recycle the light; with the
		// default 0.3 fade this is 0.6 seconds.
		return Tweener.Duration (true);
	}

	public void Reset() {
		UIUtils.SetSpriteOpacity (Sprite, 0);
		Sprite.gameObject.SetActive (false);
		Tweener.Pause ();
	}
}

public class SequentialLightEffect : MonoBehaviour
{	
	public GameObject m_lightPrefab;

	public Vector3 m_offset;
	public int m_poolCount = 30;
	public int m_maxCount = 100;
	public float m_fadeDuration = 0.3f;
	public float m_delayToNext = 0.1f;
	public bool m_flipX;
	public bool m_playOnAwake;

	private Stack<SequenceLight> m_lightPool;
	private Queue<SequenceLight> m_lightQueue;	

	void Awake() {		
		m_lightQueue = new Queue<SequenceLight>(m_poolCount);
		m_lightPool = new Stack<SequenceLight>(m_poolCount);
		Transform parent = transform;
		for (int i = 0; i < m_poolCount; i++) {
			SequenceLight light = new SequenceLight();
			GameObject go = (GameObject) Instantiate(m_lightPrefab, Vector3.zero, Quaternion.identity);
			go.transform.parent = parent;
		
			tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
			sprite.FlipX = m_flipX;
			Sequence s = CreateTween(sprite, m_fadeDuration);
			s.Pause();
			light.Sprite = sprite;
			light.Tweener = s;
			m_lightPool.Push(light);
			go.SetActive(false);
		}
	}

	void Start() {
		if (m_playOnAwake) {
			PlayEffect();
		}
	}

	public void SetLightSprite(string name) {
		// Only pooled lights change; lights now queued keep their sprite.
		foreach (SequenceLight light in m_lightPool) {
			light.Sprite.SetSprite(name);
		}
	}

	public void PlayEffect() {
		StartCoroutine (ShowSpriteCoroutine ());
	}

	public void StopEffect() {
		while(m_lightQueue.Count > 0) {
			SequenceLight light = m_lightQueue.Dequeue();
			light.Reset();
			m_lightPool.Push(light);
		}
		// Stopping the coroutines also cancels pending OnTweenEnded calls, which would otherwise
		// run against the emptied queue.
		StopAllCoroutines ();
	}


	void ShowLightEffect(int count) {
		SequenceLight light = m_lightPool.Pop ();
		light.Init ();
		Vector3 pos = Vector3.zero;
		// Unlike the coroutine, this schedules no return, so the light stays queued until
		// StopEffect.
		pos += m_offset * count;
		light.Sprite.transform.localPosition = pos;			
		m_lightQueue.Enqueue (light);
	}

	Sequence CreateTween(tk2dBaseSprite sprite, float duration) {
		Sequence seq = DOTween.Sequence ();
		seq.SetAutoKill(false);	
		Color to = sprite.color;
		to.a = 0;
		// Color is a struct, so changing to afterwards leaves the tween already appended
		// untouched.
		sprite.color = to;
		to.a = 1;	
		seq.Append(DOTween.To (()=>sprite.color, x=> sprite.color = x, to, duration).SetEase (Ease.Linear));
		to.a = 0;		
		seq.Append(DOTween.To (()=>sprite.color, x=> sprite.color = x, to, duration).SetEase (Ease.Linear));
	
		return seq;
	}

	IEnumerator ShowSpriteCoroutine() {
		for (int i = 0; i < m_maxCount; i++) {
			// With the defaults, each light lives 0.6 seconds and a new one starts every 0.1
			// seconds, so about six or seven are lit at once. If the pool runs dry, the run logs
			// and ends.
			if (m_lightPool.Count > 0) {
				SequenceLight light = m_lightPool.Pop ();
				float tweenerDuration = light.Init ();
				Vector3 pos = Vector3.zero;
				pos += m_offset * i;
				light.Sprite.transform.localPosition = pos;			
				m_lightQueue.Enqueue (light);
				StartCoroutine (OnTweenEnded(light, tweenerDuration));
			} else {
				Debug.LogWarning("Not enough of sprite in pool!");
				yield break;
			}
			
			yield return new WaitForSeconds(m_delayToNext);
		}

		PlayEffect ();
	}
	
	IEnumerator OnTweenEnded(SequenceLight light, float delay) {
		yield return new WaitForSeconds (delay);
		// Every light lives the same length, so the oldest queued entry is the one expiring. The
		// dequeued item is discarded and the passed light is recycled.
		if(m_lightQueue.Count > 0) {
			m_lightQueue.Dequeue();
			light.Reset();
			m_lightPool.Push(light);
		} else {
			Debug.LogWarning ("Over Dequeue in Light Queue");
		}
	}
}
