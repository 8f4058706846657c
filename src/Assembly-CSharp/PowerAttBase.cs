/*
 * Serializable base for power attributes: common type, effect, sprite and selection fields, a back
 * link to the owning Power, and virtual targeting queries that subclasses override.
 */
using System;

[Serializable]
public abstract class PowerAttBase
{
    public POWER_ATT_TYPE m_powerType;
    public FX m_fxType;
    public string m_spriteName;
    public POWER_SELECTION_TYPE m_selectionType;

    /// <summary>
    /// Back link to the owning Power, null until SetPowerSource is called.
    /// </summary>
    protected Power m_powerSource;

    public PowerAttBase()
    {
        m_powerSource = null;
    }

    public string GetSpriteName()
    {
        return m_spriteName;
    }

    public FX GetFX()
    {
        return m_fxType;
    }

    public Power GetPowerSource()
    {
        return m_powerSource;
    }

    public void SetFX(FX type)
    {
        m_fxType = type;
    }

    public void SetSpriteName(string name)
    {
        m_spriteName = name;
    }

    public void SetPowerSource(Power power)
    {
        m_powerSource = power;
    }

    /// <summary>
    /// Default targeting is all tiles, a single tile type, no range and board recording enabled;
    /// subclasses override only what differs.
    /// </summary>
    public virtual TILE_TYPE GetTargetTileType()
    {
        return TILE_TYPE.ALL_TILES;
    }

    public virtual bool HasSecondTileType()
    {
        return false;
    }

    public virtual RangeExtend GetTargetRange()
    {
        return null;
    }

    public virtual bool GetIsBoardRecordDisabled()
    {
        return false;
    }
}
