/*
 * A condition that counts tiles as IncreaseTravelledCount is called and compares that count with a
 * target. Reset clears the count, and the repeatable flag allows the condition to trigger again.
 */
using UnityEngine;

public class ConditionTileTravelled : ConditionBase {

    public int m_tilesTravelled;
    public COMPARISON_TYPE m_comparisonType;
    public bool m_repeatable;
    public TILE_TYPE m_tileType;

    /// <summary>
    /// A run-time counter. CopyFrom does not copy it, so a copied condition starts from 0.
    /// </summary>
    private int m_travelledCount;

    public ConditionTileTravelled() {
        m_conditionType = CONDITION_TYPE.TILES_TRAVELLED;
    }

    public override bool IsRepeatable() {
        return m_repeatable;
    }

    public override void CopyFrom(ConditionBase var) {
        base.CopyFrom(var);
        ConditionTileTravelled tileVar = (ConditionTileTravelled)var;
        m_tilesTravelled = tileVar.m_tilesTravelled;
        m_comparisonType = tileVar.m_comparisonType;
        m_repeatable = tileVar.m_repeatable;
        m_tileType = tileVar.m_tileType;
    }

    public void IncreaseTravelledCount() {
        m_travelledCount++;
    }

    public override bool IsConditionFulfilled() {
        // For example, with a target of 5 and a "greater or equal" comparison, the fifth call to
        // IncreaseTravelledCount makes this true.
        return GameUtils.CompareIntValue(m_travelledCount, m_tilesTravelled, m_comparisonType);
    }

    public int GetTravelledCount() {
        return m_travelledCount;
    }

    public override void Reset() {
        m_travelledCount = 0;
    }
}
