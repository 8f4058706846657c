/*
 * Defines a range as a type plus a number, and an extended range that adds a distance type, random
 * selection, self inclusion and a list of affected tile types. The copy constructors copy every
 * field, and the extended copy gets its own tile list. IsTileInAffectedList returns true as soon
 * as it finds the tile's type or ALL_TILES, so an empty list matches no tile.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RangeBasic
{
	public RANGE_TYPE m_rangeType;
	public int m_rangeValue;
	
	public RangeBasic()
	{
		// By default a range covers type ALL with value 1.
		this.m_rangeValue = 1;
		this.m_rangeType = RANGE_TYPE.ALL;
	}
	
	public RangeBasic(RANGE_TYPE type, int range)
	{
		this.m_rangeType = type;
		this.m_rangeValue = range;
	}

	public RangeBasic(RangeBasic range)
	{
		this.m_rangeValue = range.m_rangeValue;
		this.m_rangeType = range.m_rangeType;
	}
	
	public void SetRangeType(RANGE_TYPE type, int range)
	{
		this.m_rangeType = type;
		this.m_rangeValue = range;
	}
}

[System.Serializable]
public class RangeExtend : RangeBasic
{
	public DISTANCE_TYPE m_distanceType;
	public bool m_isRandom;
	public int m_randomRange;
	public bool m_includeSelf;

	public List<TILE_TYPE> m_affectedTileTypeList;

	public RangeExtend()
	{
		this.m_affectedTileTypeList = new List<TILE_TYPE>();

		this.m_distanceType = DISTANCE_TYPE.NONE;
		this.m_isRandom = false;
		this.m_randomRange = 0;
		this.m_includeSelf = true;
	}

	public RangeExtend(RangeExtend range) :
		base(range)
	{
		this.m_affectedTileTypeList = new List<TILE_TYPE>(range.m_affectedTileTypeList);

		this.m_distanceType = range.m_distanceType;
		this.m_isRandom = range.m_isRandom;
		this.m_randomRange = range.m_randomRange;
		this.m_includeSelf = range.m_includeSelf;	
	}

	/// <summary>
	/// A null tile returns false before any type lookup.
	/// </summary>
	public bool IsTileInAffectedList(Tile tile)
	{
		if(tile == null)
			return false;

		return IsTileInAffectedList(tile.TileType);
	}

	public bool IsTileInAffectedList(TILE_TYPE type)
	{
		for(int i=0; i<m_affectedTileTypeList.Count; i++)
		{
			if(m_affectedTileTypeList[i] == TILE_TYPE.ALL_TILES)
				return true;

			if(m_affectedTileTypeList[i] == type)
				return true;
		}

		return false;
	}
}
