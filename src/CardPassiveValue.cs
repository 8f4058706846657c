/*
 * Holds a serializable min, max and increment triple.
 */
using UnityEngine;

[System.Serializable]
public class CardPassiveValue {
    public int m_min;
    public int m_max;
    public int m_increment;
}
