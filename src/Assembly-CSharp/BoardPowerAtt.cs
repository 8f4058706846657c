/*
 * Serializable settings for a board power whose target tile type and range come from its own
 * fields, with the tile type defaulting to all tiles.
 */
using System;

[Serializable]
public class BoardPowerAtt : PowerAttBase
{
    public BOARD_POWER_TYPE m_boardType;
    public TILE_TYPE m_tileType;
    public bool m_affectHP;
    public UnitStatValue m_unitStatValue;
    public RangeExtend m_range;

    public BoardPowerAtt()
    {
        m_powerType = POWER_ATT_TYPE.BOARD_POWER;
        m_tileType = TILE_TYPE.ALL_TILES;
        m_range = new RangeExtend();
        m_unitStatValue = new UnitStatValue();
    }

    public override TILE_TYPE GetTargetTileType()
    {
        return m_tileType;
    }

    public override RangeExtend GetTargetRange()
    {
        return m_range;
    }
    
    /// <summary>
    /// Only the DEJAVU board type reports board recording as disabled;
    /// Power.GetIsBoardRecordDisabled reaches this through its m_powerAtt.
    /// </summary>
    public override bool GetIsBoardRecordDisabled()
    {
        return m_boardType == BOARD_POWER_TYPE.DEJAVU;
    }
}
