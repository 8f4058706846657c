/*
 * A serializable pair of ints in which m_min is the changing amount and m_max its cap. Each method
 * clamps in its own way, and m_negative lets the subtract methods take m_min below zero.
 */
using UnityEngine;

[System.Serializable]
public class MinMax
{
	public int m_min;
	public int m_max;
	public bool m_negative;

	public MinMax ()
	{
		m_min = 0;
		m_max = 0;
		m_negative = false;
	}

	public MinMax (MinMax minMax)
	{
		m_min = minMax.m_min;
		m_max = minMax.m_max;
		// m_negative is not copied, so the copy clamps at zero.
		m_negative = false;
	}

	public MinMax (int value)
	{
		m_min = m_max = value;
		m_negative = false;
	}

	public MinMax (int min, int max)
	{
		m_min = min;
		m_max = max;
		m_negative = false;
	}

    public int GetMin (bool includeNeg)
    {
        int r = m_min;
        if (!includeNeg)
            r = Mathf.Max(0, r);

        return r;
    }

	public int GetMax ()
	{
		return m_max;
	}

	public float GetPercent ()
	{
		// Negative amounts count as 0, so 3 of 4 gives 0.75 and GetPercentInt gives 75. An m_max
		// of 0 divides by zero in float.
		int min = Mathf.Max(0, m_min);
		return (float)min / (float)m_max;
	}

	public int GetPercentInt ()
	{
		return (int)(GetPercent() * 100f);
	}

	public void Substract (int value)
	{
		m_min -= value;

		if (!m_negative && m_min < 0)
		{
			m_min = 0;
		}
	}

	public void Set (int value)
	{
		m_min = value;
		m_max = value;
	}

	public void Set (int min, int max)
	{
		m_min = min;
		m_max = max;
	}

	public void SetMin (int value)
	{
		m_min = value;
		if (m_min > m_max)
		{
			m_min = m_max;
		}
	}

	public void SetMax (int max)
	{
		m_max = max;
	}

	public void Add (int value)
	{
		m_min += value;
		if (m_min > m_max)
		{
			m_min = m_max;
		}
	}


	public int AddOver (int value)
	{
		// Returns the overflow once the cap is reached: 8 of 10 plus 5 sets 10 and returns 3,
		// landing exactly on 10 returns 0, and staying below returns -1.
		m_min += value;
		if (m_min >= m_max)
		{
			int over = m_min - m_max;
			m_min = m_max;

			return over;
		}

		return -1;
	}

	public void SubstractMax (int value, bool affectMin = false)
	{
		// The cap never drops below 0, and m_min is pulled down to a lower cap.
		m_max -= value;

		if (m_max < 0)
			m_max = 0;

		if (affectMin)
		{
			m_min -= value;
			if (!m_negative && m_min < 0)
			{
				m_min = 0;
			}
		}

		if (m_min > m_max)
		{
			m_min = m_max;
		}
	}


	public void AddMax(int value, bool affectMin = false)
	{
		m_max += value;
		if (affectMin)
		{
			m_min += value;
		}
	}

	public bool IsMax ()
	{
		return m_min == m_max;
	}

	public bool IsExceeded ()
	{
		return m_min >= m_max;
	}

	public bool IsZero ()
	{
		return m_min <= 0;
	}

	public void Reset ()
	{
		m_min = m_max;
	}

}
