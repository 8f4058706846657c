/*
 * The base class for passive conditions. A subclass is picked by CONDITION_TYPE in
 * CreateCondition, gets its fields through CopyFrom, and answers IsConditionFulfilled. Reset and
 * IsRepeatable are optional hooks.
 */
using UnityEngine;

public abstract class ConditionBase {

    public CONDITION_TYPE m_conditionType;
    public abstract bool IsConditionFulfilled();

    public ConditionBase() {
        
    }

    /// <summary>
    /// Subclass overrides call this first and then cast var to their own type, so var must be of
    /// the same subclass.
    /// </summary>
    public virtual void CopyFrom(ConditionBase var) {
        m_conditionType = var.m_conditionType;
    }

    public virtual void Reset() {

    }

    public virtual bool IsRepeatable() {
        return false;
    }

    /// <summary>
    /// Only the four handled types produce an object. Any other type logs a warning and returns
    /// null.
    /// </summary>
    public static ConditionBase CreateCondition(CONDITION_TYPE type) {
        ConditionBase cond = null;
        switch(type) {
            case CONDITION_TYPE.HIT_WALL:
                cond = new ConditionHitWall();
                break;
            case CONDITION_TYPE.STAT_CONDITION:
                cond = new ConditionStat();
                break;
            case CONDITION_TYPE.TILES_TRAVELLED:
                cond = new ConditionTileTravelled();
                break;
            case CONDITION_TYPE.CARD_PROPERTY:
                cond = new ConditionCardProperty();
                break;
            default:
                Debug.LogWarning(type + " creation is not implemented yet!");
                break;
        }
        return cond;
    }
}
