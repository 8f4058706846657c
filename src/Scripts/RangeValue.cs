/*
 * Holds an inclusive int range to draw random values from.
 */
using UnityEngine;

[System.Serializable]
public class RangeValue
{
    public int m_min;
    public int m_max;

    public RangeValue()
    {
        m_min = 0;
        m_max = 0;
    }

    public RangeValue(int min, int max)
    {
        m_min = min;
        m_max = max;
    }

    public int GetRandomValue()
    {
        // The +1 makes m_max reachable, so 2..4 gives 2, 3 or 4.
        return Random.Range(m_min, m_max + 1);
    }
}
