/*
 * Serializable settings for a modification power; target tile and range come from its fields, and
 * it reports a second tile type.
 */
using System;

[Serializable]
public class ModifyPowerAtt : PowerAttBase
{
    public TILE_TYPE m_tileType;
    public RangeExtend m_range;
    public WEAPON_TYPE m_weaponType;
    public POTION_TYPE m_potionType;
    public int m_value;

    public ModifyPowerAtt()
    {
        m_powerType = POWER_ATT_TYPE.MODIFICATION_POWER;
        m_range = new RangeExtend();
    }

    public override TILE_TYPE GetTargetTileType()
    {
        return m_tileType;
    }

    /// <summary>
    /// Always true for this power type, unlike the false default in PowerAttBase.
    /// </summary>
    public override bool HasSecondTileType()
    {
        return true;
    }

    public override RangeExtend GetTargetRange()
    {
        return m_range;
    }
}
