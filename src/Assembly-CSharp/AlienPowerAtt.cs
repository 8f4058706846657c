/*
 * Serializable settings for an alien power: the constructor tags its type, limits selection to
 * aliens, defaults the trigger tile to all tiles and creates fresh range and stat objects, while
 * the target tile is fixed to ALIEN whatever m_triggerTileType holds.
 */
using System;

[Serializable]
public class AlienPowerAtt : PowerAttBase
{
    public ALIEN_POWER_TYPE m_alienPowerType;
    public TRIGGER_STATE m_triggerState;
    public TILE_TYPE m_triggerTileType;
    public UnitStatValue m_unitStatValue;
    public RangeExtend m_range;

    public AlienPowerAtt()
    {
        m_powerType = POWER_ATT_TYPE.ALIEN_POWER;
        m_range = new RangeExtend();
        m_unitStatValue = new UnitStatValue();
        m_triggerTileType = TILE_TYPE.ALL_TILES;
        m_selectionType = POWER_SELECTION_TYPE.ALIEN_ONLY;
    }

    public override TILE_TYPE GetTargetTileType()
    {
        return TILE_TYPE.ALIEN;
    }
}
