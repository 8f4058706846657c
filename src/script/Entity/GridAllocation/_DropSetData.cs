/*
 * Describes tile drops and the sets that group them. DropData names a tile type with a count and
 * an optional tag and flag. DropSetData keeps a list of DropData entries with helpers to total,
 * copy, print and clear them. InitDefaultDropsetData builds a set with one entry of each basic
 * tile type. DropTile carries the same type, tag and flag without a count.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class DropTile
{
    public TILE_TYPE TileType;
    public int Tag;
    public bool TagBool;

    public DropTile()
    {
        TileType = TILE_TYPE.TILE;
        Tag = -1;
        TagBool = false;
    }

    public DropTile(TILE_TYPE type, int tag, bool tagBool)
    {
        TileType = type;
        Tag = tag;
        TagBool = tagBool;
    }
}

[System.Serializable]
public class DropData
{
	public TILE_TYPE m_type;
	public int m_count;
	public int m_tag;
	public bool m_tagBool;
	
	public DropData()
	{
		m_count = 1;
		m_type = TILE_TYPE.TILE;
		m_tag = -1;
		m_tagBool = false;
	}
	
	/// <summary>
	/// All fields are value types, so later edits to the copy leave the source unchanged.
	/// </summary>
	public DropData(DropData data)
	{
		m_type = data.m_type;
		m_count = data.m_count;
		m_tag = data.m_tag;
		m_tagBool = data.m_tagBool;
	}
	
	public DropData(TILE_TYPE type, int count, int tag = -1, bool tagBool = false)
	{
		m_type = type;
		m_count = count;
		m_tag = tag;
		m_tagBool = tagBool;
	}

	public override string ToString()
	{
		return m_type.ToString() + " | " + m_count.ToString();
	}
}

[System.Serializable]
public class DropSetData
{                           
	public bool m_isFixedDropset;

	public List<DropData> m_dropList;
	
	public DropSetData()
	{
		m_dropList = new List<DropData>();
	}

	public bool IsEmpty()
	{
		return m_dropList.Count == 0;
	}

	public override string ToString()
	{
		string text = string.Empty;
		for (int i = 0; i < m_dropList.Count; ++i)
		{
			text += m_dropList[i].ToString() + "\n";
		}

		return text;
	}

	public void Clear()
	{
		m_dropList.Clear();
	}
	
	/// <summary>
	/// Adds up the counts of all entries; the default set of six count-1 entries gives 6, and an
	/// empty set gives 0.
	/// </summary>
	public int GetTotalTilesCount()
	{
		int total = 0;
		for (int i = 0; i < m_dropList.Count; ++i)
		{
			total += m_dropList[i].m_count;
		}

		return total;
	}

	/// <summary>
	/// Refills the list with new DropData copies, so the two sets share no entry objects.
	/// </summary>
	public void CloneDropset(DropSetData data)
	{
		m_isFixedDropset = data.m_isFixedDropset;
		
		m_dropList.Clear();
		for (int i = 0; i < data.m_dropList.Count; ++i)
		{
			DropData dropdata = new DropData(data.m_dropList[i]);
			m_dropList.Add(dropdata);
		}
	}
	
	/// <summary>
	/// The DIRECTION entry carries tag 4; every other entry keeps the default tag of -1.
	/// </summary>
	static public DropSetData InitDefaultDropsetData()
	{
		DropSetData normalDropset = new DropSetData()
		{
			m_dropList = new List<DropData>() {
				new DropData(TILE_TYPE.TILE, 1),
				new DropData(TILE_TYPE.OBSTACLE, 1),
				new DropData(TILE_TYPE.WEAPON, 1),
				new DropData(TILE_TYPE.POTION, 1),
				new DropData(TILE_TYPE.CRYSTAL, 1),
				new DropData(TILE_TYPE.DIRECTION, 1, 4),
			}
		};

		return normalDropset;
	}
}
