/*
 * Makes a transform sway and bob with chained relative DOTween steps, where each step's completion
 * callback starts the next one. Each step uses a value from CommonUtils.RandomTwo and reverses it
 * when the step would leave the allowed range. PlayEffect sets the ranges and starts both chains;
 * StopEffect pauses them.
 */
using UnityEngine;
using DG.Tweening;

public class HoverEffect : MonoBehaviour {

	float m_minRot = 0.5f;
	float m_rotDurationPerStep = 1f;

	float m_minMove = 10;
	float m_moveDurationPerStep = 3;

	float m_minClampRot;
	float m_maxClampRot;

	float m_minClampMove;
	float m_maxClampMove;

	Tweener m_rotTweener;
	Tweener m_moveTweener;

	Transform m_trans;

	void Awake() {
		m_trans = transform;
	}

	public void PlayEffect(float minRot, float maxRot ,float rotDuration, float minMove, float maxMove, float moveDuration){
		m_minRot = minRot;
		m_rotDurationPerStep = rotDuration;
		
		m_minMove = minMove;
		m_moveDurationPerStep = moveDuration;

		// The movement range is centred on the local y at the moment of the call. The rotation
		// range is symmetric around 0 degrees.
		m_minClampMove = m_trans.localPosition.y - maxMove;
		m_maxClampMove = m_trans.localPosition.y + maxMove;

		m_minClampRot = -maxRot;
		m_maxClampRot = maxRot;

		RotateObject();
		MoveObject();
	}

	public void StopEffect(){
		m_rotTweener.Pause ();
		m_moveTweener.Pause ();
		
		m_rotTweener = null;
		m_moveTweener = null;
	}

	void RotateObject(){
		//Random Rotation
		float z = CommonUtils.RandomTwo(-m_minRot, m_minRot);

		float currentRot = m_trans.localEulerAngles.z;
		// localEulerAngles.z comes back in 0–360, so values above 180 are turned negative before
		// comparing with the symmetric range; for example, 355 becomes -5.
		if(m_trans.localEulerAngles.z > 180){
			currentRot = m_trans.localEulerAngles.z - 360;
		}

		if(currentRot + z > m_maxClampRot || currentRot + z < m_minClampRot){
			z *= -1;
		}

		Vector3 rot = Vector3.zero;
		rot.z = z;
		// The duration is proportional to the step size, which keeps the speed constant: a
		// 0.5-degree step at 1 s per degree takes 0.5 s.
		m_rotTweener = m_trans.DOLocalRotate(rot, m_rotDurationPerStep * Mathf.Abs(z)).SetRelative().
			SetEase(Ease.InOutSine).OnComplete(()=>OnRotationTweenerCompleted());

	}

	void MoveObject(){
		//Random Move
		float y = CommonUtils.RandomTwo(-m_minMove, m_minMove);
		
		if(m_trans.localPosition.y + y > m_maxClampMove || m_trans.localPosition.y + y < m_minClampMove){
			y *= -1;
		}
		
		// Movement works the same way: the duration is m_moveDurationPerStep times the size of the
		// step.
		m_moveTweener = m_trans.DOLocalMoveY(y, m_moveDurationPerStep * Mathf.Abs(y)).SetRelative().
			SetEase(Ease.InOutSine).OnComplete(()=>OnMovementTweenerCompleted());
	}

	void OnRotationTweenerCompleted()
	{
		RotateObject();
	}
	
	void OnMovementTweenerCompleted()
	{
		MoveObject();
	}
}
