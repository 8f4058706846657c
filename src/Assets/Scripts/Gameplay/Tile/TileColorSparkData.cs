/*
 * TileData subtype that adds one public POWER_CARD_COLOR value, m_sparkColor.
 */
using UnityEngine;

public class TileColorSparkData : TileData
{
    public POWER_CARD_COLOR m_sparkColor;
}
