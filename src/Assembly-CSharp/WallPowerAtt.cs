/*
 * Serializable settings for a wall power, tagged and limited to wall selection.
 */
using System;

[Serializable]
public class WallPowerAtt : PowerAttBase
{
    public WALL_POWER_TYPE m_wallType;

    public WallPowerAtt()
    {
        m_powerType = POWER_ATT_TYPE.WALL_POWER;
        m_selectionType = POWER_SELECTION_TYPE.WALL_ONLY;
    }
}
