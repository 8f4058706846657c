/*
 * TileData subtype carrying one public SUPREME_SPARK_TYPE value, m_supremeType.
 */
using UnityEngine;

public class TileSupremeSparkData : TileData {
	public SUPREME_SPARK_TYPE m_supremeType;
}
