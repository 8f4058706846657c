/*
 * Holds an alien's passive as a list of per-star values plus an optional activation condition. One
 * SetStarLevel call moves every value to the same star index. The copy constructor rebuilds each
 * value and recreates the condition through ConditionBase.CreateCondition, then copies its fields.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AlienPassive {
    public List<AlienPassiveValue> m_valueList;
    public bool m_hasCondition;
    public ConditionBase m_condition;

    public AlienPassive() {
        m_valueList = new List<AlienPassiveValue>();
        m_condition = null;
    }

    public AlienPassive(AlienPassive var) {
        m_hasCondition = var.m_hasCondition;
        m_valueList = new List<AlienPassiveValue>(var.m_valueList.Count);
        for (int i = 0; i < var.m_valueList.Count; i++) {
            m_valueList.Add(new AlienPassiveValue(var.m_valueList[i]));
        }

        if (var.m_hasCondition) {
            // The factory builds the subclass that matches the stored type, and CopyFrom then
            // copies the subclass fields. This needs the type to be one that CreateCondition can
            // build.
            m_condition = ConditionBase.CreateCondition(var.m_condition.m_conditionType);
            m_condition.CopyFrom(var.m_condition);
        } else {
            m_condition = null;
        }
    }

    public void SetStarLevel(int level) {
        for (int i = 0; i < m_valueList.Count; i++) {
            m_valueList[i].SetStarLevel(level);
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so edits to it change the passive.
    /// </summary>
    public System.Collections.Generic.List<AlienPassiveValue> GetAlienPassiveValues() {
        return m_valueList;
    }
}
