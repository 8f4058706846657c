using System;

/// <summary>
/// Serializable settings for a transformation power that targets tiles of m_fromType within its
/// range and holds a target type and a tag.
/// </summary>
[Serializable]
public class TransformPowerAtt : PowerAttBase
{
    public TILE_TYPE m_fromType;
    public TILE_TYPE m_toType;
    public bool m_isMorphing;
    public int m_tag;
    public RangeExtend m_range;

    public TransformPowerAtt()
    {
        // -1 is the default tag when none is assigned.
        m_tag = -1;
        m_powerType = POWER_ATT_TYPE.TRANSFORMATION_POWER;
        m_range = new RangeExtend();
    }

    public override TILE_TYPE GetTargetTileType()
    {
        return m_fromType;
    }

    public override RangeExtend GetTargetRange()
    {
        return m_range;
    }
}
