/*
 * Counts an integer shown on a tk2dTextMesh from its current value to a target over m_duration
 * seconds, and shows it as "value / max" when a max is set. UpdateValue starts a count; Update
 * moves it forward each frame and raises the update event, then the done event once the count
 * finishes. SetValue shows a value at once and cancels any running count.
 */
using UnityEngine;


public class NumberLabelEffect : MonoBehaviour {

	public delegate void NumberLabelEffectDelegate(NumberLabelEffect label);
	
	public float m_duration = 0.12f;
	
	public tk2dTextMesh m_label;

	float m_time;
	bool m_update;
	int m_current;
	int m_start;
	int m_target;

	// If this is set, the label shows "NUM / MAX"
	int m_max;

	public event NumberLabelEffectDelegate OnNumberLabelEffectDoneCallback;
	public event NumberLabelEffectDelegate OnNumberLabelEffectUpdateCallback;
	
	void Awake () {
		m_label = GetComponent<tk2dTextMesh> ();
		if (m_label == null) {
			Debug.LogWarning("tk2dTextMesh not found in NumberLabelEffect!");
		}
	}

	void Update () {
		if (m_update) {
			m_time += Time.deltaTime / m_duration;
			if(m_time > 1f){ m_time = 1f; }
			
			// The int cast truncates: counting from 0 to 10 at m_time 0.55 gives Lerp 5.5, which
			// shows as 5.
			m_current = (int)Mathf.Lerp( m_start, m_target, m_time );

			UpdateTextLabel();
			
			if(OnNumberLabelEffectUpdateCallback != null){
				OnNumberLabelEffectUpdateCallback(this);
			}
			
			// The exact comparison works because m_time is clamped by assigning exactly 1 above.
			if(m_time == 1f){
				m_update = false;
				
				if(OnNumberLabelEffectDoneCallback != null){
					OnNumberLabelEffectDoneCallback(this);
				}
			}
		}
	}

	public bool IsUpdating{
		get{ return m_update; }
	}

	/// <summary>
	/// The count starts from the value currently shown, so a call made mid-count carries on from
	/// there. Negative targets are clamped to 0.
	/// </summary>
	public void UpdateValue(int value){
		m_update = true;
		m_time = 0f;
		m_start = m_current;
		if(value < 0) { value = 0; }
		m_target = value;
	}
	
	public void SetValue(int value){
		// A max of 0 turns off the "NUM / MAX" format.
		SetValue (value, 0);
	}

	public void SetValue(int min, int max){
		m_update = false;
		
		m_max = max;
		m_current = min;

		UpdateTextLabel ();
	}

	public void SetColor(Color color){
		m_label.color = color;
	}
	
	/// <summary>
	/// This only moves the timer to the end; the label reaches the target and the done event fires
	/// on the next Update.
	/// </summary>
	public void Complete(){
		if(m_update){
			m_time = 1f;
		}
	}

	void UpdateTextLabel(){
		if (m_max > 0) {
			m_label.text = m_current + " / " + m_max;
		} else {
			m_label.text = m_current.ToString ();
		}
	}
	
	public int GetValue(){
		return m_current;
	}
}
