/*
 * Serializable settings for a robot power that targets MONSTER tiles within its own range, holding
 * a stat value and a percentage.
 */
using System;

[Serializable]
public class RobotPowerAtt : PowerAttBase
{
    public ROBOT_POWER_TYPE m_robotType;
    public UnitStatValue m_unitStatValue;
    public int m_percentage;
    public RangeExtend m_range;

    public RobotPowerAtt()
    {
        m_powerType = POWER_ATT_TYPE.ROBOT_POWER;
        m_unitStatValue = new UnitStatValue();
        m_range = new RangeExtend();
    }

    public override TILE_TYPE GetTargetTileType()
    {
        return TILE_TYPE.MONSTER;
    }

    public override RangeExtend GetTargetRange()
    {
        return m_range;
    }
}
