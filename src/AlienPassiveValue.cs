/*
 * Describes one passive effect, its kind, the stat it touches, its target, and a value for each
 * star level. The current star index picks which entry GetValue returns.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AlienPassiveValue {

    public ALIEN_PASSIVE_TYPE m_passiveType;
    public UNIT_STAT_TYPE m_statType;
    public bool m_targetAll;
    public MONSTER_TYPE m_targetType;
    /// <summary>
    /// Indexed by star level, so an entry is needed for every star the alien can reach.
    /// </summary>
    public List<int> m_valueList;

    /// <summary>
    /// Private and not serialized. It is 0 until SetStarLevel is called, but the copy constructor
    /// does carry it over.
    /// </summary>
    private int m_starLevel;

    public AlienPassiveValue() {
        m_starLevel = 0;
        m_valueList = new List<int>();
    }

    public AlienPassiveValue(AlienPassiveValue var) {
        m_passiveType = var.m_passiveType;
        m_statType = var.m_statType;
        m_targetAll = var.m_targetAll;
        m_targetType = var.m_targetType;
        m_valueList = new List<int>(var.m_valueList);
        m_starLevel = var.GetStarLevel();
    }

    public string GetString(int levelIndex) {
        return m_valueList[levelIndex].ToString();
    }

    public void SetStarLevel(int level) {
        m_starLevel = level;
    }

    public int GetValue() {
        // Throws if the star level is outside m_valueList.
        return m_valueList[m_starLevel];
    }

    public int GetStarLevel() {
        return m_starLevel;
    }

    /// <summary>
    /// True only for ALIEN_STAT passives.
    /// </summary>
    public bool IsApplyAfterFinalStat() {
        return m_passiveType == ALIEN_PASSIVE_TYPE.ALIEN_STAT;
    }
}
