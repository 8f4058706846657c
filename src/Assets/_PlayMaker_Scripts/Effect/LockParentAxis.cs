/*
 * After Lock is called, each LateUpdate sets the chosen world-position axes of m_trans to 0 (by
 * default only X), and this continues until Unlock.
 */
using UnityEngine;

public class LockParentAxis : MonoBehaviour {

	public Transform m_trans;
	
	public bool m_lockXAxis = true;
	public bool m_lockYAxis = false;
	public bool m_lockZAxis = false;

	bool m_start = false;

	void LateUpdate () {
		if (m_start) {
			Vector3 trans = m_trans.position;
			if (m_lockXAxis) {
				trans.x = 0;
			}
			if (m_lockYAxis) {
				trans.y = 0;
			}
			if (m_lockZAxis) {
				trans.z = 0;
			}
			m_trans.position = trans;
		}
	}

	public void Lock(){
		m_start = true;
	}

	public void Unlock(){
		m_start = false;
	}	
}
