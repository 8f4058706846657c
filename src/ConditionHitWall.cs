/*
 * A condition that is fulfilled when the wall set through SetHitWallType has the configured wall
 * type. The wall must be set before each check.
 */
using UnityEngine;

public class ConditionHitWall : ConditionBase {

    public WALL_TYPE m_wallType;
    /// <summary>
    /// Set at run time and not copied by CopyFrom, so each copy needs its own wall assigned.
    /// </summary>
    private WallBase m_wall;

    public ConditionHitWall() {
        m_conditionType = CONDITION_TYPE.HIT_WALL;
    }

    public override void CopyFrom(ConditionBase var) {
        base.CopyFrom(var);
        ConditionHitWall hitWall = (ConditionHitWall)var;
        m_wallType = hitWall.m_wallType;
    }

    public void SetHitWallType(WallBase wall) {
        m_wall = wall;
    }

    public override bool IsConditionFulfilled() {
        // A missing wall logs a warning and counts as not fulfilled.
        if (m_wall == null) {
            Debug.LogWarning("Wall is NULL. ConditionHitWall failed to check!");
            return false;
        }

        return m_wallType == m_wall.WallType;
    }
}
