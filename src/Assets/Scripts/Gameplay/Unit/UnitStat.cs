/*
 * Serializable record of two USER_TYPE values, a UNIT_STAT_TYPE and an integer percentage, so
 * Unity can store it inside other serialized fields.
 */
using UnityEngine;

[System.Serializable]
public class UnitStatValue
{
    public USER_TYPE m_targetUser;
    public USER_TYPE m_referenceUser;
    public UNIT_STAT_TYPE m_referenceType;
    public int m_percentage;
}
