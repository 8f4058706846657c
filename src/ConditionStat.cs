/*
 * A condition that compares an alien's current HP or mana with a fixed value, or with a percentage
 * of the player's matching stat, using the configured comparison. SetAlien must be called first.
 */
using UnityEngine;

public class ConditionStat : ConditionBase {

    public UNIT_STAT_TYPE m_statType;
    public COMPARISON_TYPE m_comparisonType;
    public bool m_isPercent;
    public int m_value;

    /// <summary>
    /// Set at run time through SetAlien and not copied by CopyFrom.
    /// </summary>
    private Alien m_alien;

    public ConditionStat() {
        m_conditionType = CONDITION_TYPE.STAT_CONDITION;
    }

    public override void CopyFrom(ConditionBase var) {
        base.CopyFrom(var);
        ConditionStat statVar = (ConditionStat)var;
        m_statType = statVar.m_statType;
        m_comparisonType = statVar.m_comparisonType;
        m_isPercent = statVar.m_isPercent;
        m_value = statVar.m_value;
    }

    public void SetAlien(Alien alien) {
        m_alien = alien;
    }

    /// <summary>
    /// True when this condition watches the given stat with a "smaller" comparison.
    /// </summary>
    public bool IsConditionRequireLowIndicator(UNIT_STAT_TYPE type) {
        if (m_statType == type) {
            if (m_comparisonType == COMPARISON_TYPE.SMALLER_OR_EQUAL_THAN ||
                    m_comparisonType == COMPARISON_TYPE.SMALLER_THAN) {
                return true;
            }
        }
        return false;
    }

    public override bool IsConditionFulfilled() {
        if (m_alien == null) {
            Debug.LogWarning("Alien is NULL. ConditionStat failed to check!");
            return false;
        }

        switch (m_statType) {
            case UNIT_STAT_TYPE.HP:
                int hpValue = m_value;
                if (m_isPercent) {
                    // The player's maximum is truncated to int, scaled by the value, and then
                    // rounded up. For example, 101 HP at 30 gives 30.3, which becomes 31, while
                    // 250 at 30 gives exactly 75.
                    float hpPercentValue = (int)Singleton<UserPlayer>.Instance.UnitStat.m_hp * m_value / 100f;
                    hpValue = Mathf.CeilToInt(hpPercentValue);
                }
                // The alien's current value is read from HP.m_min and then compared.
                return GameUtils.CompareIntValue(m_alien.HP.m_min, hpValue, m_comparisonType);

            case UNIT_STAT_TYPE.MANA:
                int manaValue = m_value;
                if (m_isPercent) {
                    float manaPercentValue = (int)Singleton<UserPlayer>.Instance.UnitStat.m_mana * m_value / 100f;
                    manaValue = Mathf.CeilToInt(manaPercentValue);
                }
                return GameUtils.CompareIntValue(m_alien.m_mana.m_min, manaValue, m_comparisonType);

            // Stat types other than HP and mana log a warning and never fulfil the condition.
            default:
                Debug.LogWarning("ConditionStat not implemented yet");
                return false;
        }
    }
}
