/*
 * Moves sprites inward along a spiral. Each RotationWarp places one transform in polar coordinates
 * and adds fixed degree and radius rates scaled by frame time. RotationWarpEffect builds one warp
 * per sprite and steps them all each frame between PlayAnimation and StopAnimation. Only the last
 * warp reports reaching the centre; that stops the animation and raises OnRotationWarpEnded. Reset
 * puts the sprites back at their start but does not resume play.
 */
using UnityEngine;

public class RotationWarp {
	public delegate void RotationWarpDelegate(RotationWarp obj);
	public event RotationWarpDelegate OnRotationReachesEnd;

	private Transform m_target;
	private float m_startRadius;
	private float m_startDegree;
	private float m_degPerSec;
	private float m_radiusPerSec;

	private Vector3 m_pos;
	private float m_degree;
	private float m_radius;

	public RotationWarp(Transform target, float degree, float radius, float degPerSec, float radPerSec) {
		m_target = target;
		m_startDegree = degree;
		m_startRadius = radius;
		m_degPerSec   = degPerSec;
		m_radiusPerSec = radPerSec;

		m_degree = m_startDegree;
		m_radius = m_startRadius; 

		SetPosition(degree, radius);
	}

	public void Update(float dt) {
		// With the defaults of radius 200, -360 degrees and -100 per second, the radius reaches
		// zero after two seconds and two full turns. The position is set before the check, so the
		// last frame can land slightly past the centre.
		m_degree += m_degPerSec * dt;
		m_radius += m_radiusPerSec * dt;

		SetPosition(m_degree, m_radius);
		if (m_radius <= 0) {
			// This fires on every update while the radius is at or below zero, and the effect
			// stops play on the first one.
			if (OnRotationReachesEnd != null) OnRotationReachesEnd(this);
		}
	}

	public void Reset() {
		m_degree = m_startDegree;
		m_radius = m_startRadius;
		SetPosition(m_startDegree, m_startRadius);
	}

	private void SetPosition(float degree, float radius) {
		m_pos.x = Mathf.Cos(degree * Mathf.Deg2Rad)*radius;
		m_pos.y = Mathf.Sin(degree * Mathf.Deg2Rad)*radius;		
		m_target.localPosition = m_pos;
	}
}

public class RotationWarpEffect : MonoBehaviour {
	public tk2dBaseSprite[] m_sprites;
	public float[] m_startDegrees;
	public float m_radius = 200.0f;
	public float m_degPerSec = -360;
	public float m_radiusPerSec = -100;

	private RotationWarp[] m_rotations;

	private bool m_startUpdate;
	public delegate void RotationWarpEffectDelegate(RotationWarpEffect obj);
    public event RotationWarpEffectDelegate OnRotationWarpEnded;

	void Awake() {
		m_rotations = new RotationWarp[m_sprites.Length];
		for (int i = 0; i < m_rotations.Length; i++) {
			// m_startDegrees is read at the same index, so it needs at least as many entries as
			// m_sprites. All warps share the radius and rates, so they all reach the centre in the
			// same frame. The last one is also stepped last, so every sprite has moved before play
			// stops.
			m_rotations[i] = new RotationWarp(m_sprites[i].transform, m_startDegrees[i], m_radius, m_degPerSec, m_radiusPerSec);
			if (i == m_rotations.Length - 1) {
				m_rotations[i].OnRotationReachesEnd += OnRotationReachesEnd;
			}
		}
	}

	void Update () {
		if (m_startUpdate) {
			for (int i = 0; i < m_rotations.Length; i++) {
				m_rotations[i].Update(Time.deltaTime);
			}
		}
	}

	public void Reset() {
		for (int i = 0; i < m_rotations.Length; i++) {
			m_rotations[i].Reset();
		}
	}

	public void Show() {
		for (int i = 0; i < m_sprites.Length; i++) {
			m_sprites[i].gameObject.SetActive(true);
		}
	}
	
	public void Hide() {
		for (int i = 0; i < m_sprites.Length; i++) {
			m_sprites[i].gameObject.SetActive(false);
		}
	}

	public void PlayAnimation() {
		m_startUpdate = true;
	}

	public void StopAnimation() {
		m_startUpdate = false;
	}

	public bool IsPlaying {
		get {return m_startUpdate;}
	}

    void OnRotationReachesEnd(RotationWarp obj)
    {
        StopAnimation();
        if (OnRotationWarpEnded != null)
        {
            OnRotationWarpEnded(this);
        }
    }
}
