/*
 * TileData subtype that adds a single public integer field, m_dmgPercent.
 */
using UnityEngine;

public class TileLavaData : TileData
{
    public int	m_dmgPercent;
}
