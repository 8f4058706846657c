/*
 * Serializable settings for an alien shell power, tagged and limited to alien selection, whose
 * target tile type is always ALIEN.
 */
using System;

[Serializable]
public class AlienShellAtt : PowerAttBase
{
    public POWER_SHELL_TYPE m_alienShellType;
    public int m_percentage;

    public AlienShellAtt()
    {
        m_powerType = POWER_ATT_TYPE.ALIEN_SHELL;
        m_selectionType = POWER_SELECTION_TYPE.ALIEN_ONLY;
    }

    public override TILE_TYPE GetTargetTileType()
    {
        return TILE_TYPE.ALIEN;
    }
}
