/*
 * TileData subtype that adds one public OBSTACLE_TYPE value, m_obstacleType.
 */
using UnityEngine;

public class TileObstacleData : TileData
{
    public OBSTACLE_TYPE m_obstacleType;
}
