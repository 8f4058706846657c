/*
 * Counts down the gap between two DateTimes in whole-second steps driven by unscaled frame time,
 * calling subscribers on each step until the remaining time drops below one second.
 */
using UnityEngine;
using System;

public class CountdownTimer : MonoBehaviour
{
	private TimeSpan? m_timeSpan;
	private DateTime m_target;

	private float m_time;
	private bool m_isStopped;

	public delegate void CountdownTimerDelegate (CountdownTimer timer);
	public event CountdownTimerDelegate CountdownTimerCallback;

	//--------------------------static helper functions-------
	public static string ToStringTimeSpan (System.TimeSpan span)
	{
		// Uses total hours, so 26 h 5 min 3 s formats as 26:05:03 instead of wrapping into days.
		return ((int)span.TotalHours).ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
	}
	
	//---------------------------------INTERFACE------------
	public TimeSpan TimeSpan {get{return m_timeSpan.Value;}}

	public override string ToString ()
	{
		if (m_timeSpan != null)
		{
			return ((int)m_timeSpan.Value.TotalHours).ToString("00") + ":" +
					m_timeSpan.Value.Minutes.ToString("00") + ":" +
					m_timeSpan.Value.Seconds.ToString("00");
		}

		else
		{
			return "00:00:00";
		}
	}


	//------------------------------------------------

	void Awake ()
	{
		// Passing false keeps any callbacks subscribed before Awake.
		Reset(false);
	}


	public void Reset (bool resetCallback = true)
	{
		m_time = 0f;
		m_isStopped = true;
		m_timeSpan = null;
		if (resetCallback == true) {
			CountdownTimerCallback = null;
		}
	}

	
	//-------------------------counter likes an addition operation-------------
	public void Update ()
	{
		if (!m_isStopped)
		{
			m_time += Time.unscaledDeltaTime;
		
			// The loop catches up after long frames: a 2.3 s frame gives two ticks and leaves 0.3
			// s for later.
			while (m_time >= 1f)
			{
				m_timeSpan = m_timeSpan.Value.Subtract(TimeSpan.FromSeconds(1));

				// The final tick clamps to zero and stops, and the callback still runs for it.
				if (m_timeSpan.Value.TotalSeconds < 1)
				{	
					m_isStopped = true;
					m_timeSpan = TimeSpan.FromSeconds(0);
					
				}

				if (CountdownTimerCallback != null) {
					CountdownTimerCallback(this);
				}

				m_time--;
			}
		}
	}

	//------------------------------------------------

	public TimeSpan InitTimer( DateTime current, DateTime target)
	{
		m_timeSpan = target.Subtract(current);
		m_time = 0f;

		// A span of one second or less, including a target in the past, starts already ended at
		// zero.
		if (m_timeSpan.Value.TotalSeconds > 1)
		{
			m_isStopped = false;
		}

		else
		{
			m_timeSpan = TimeSpan.FromSeconds(0);
			m_isStopped = true;
		}

        Debug.Log("Initialized countdown timer");

		return m_timeSpan.Value;
	}

	public bool IsTimerEnded ()
	{
		return m_isStopped;
	}
	
}
