/*
 * Pairs a drop with the dropset count it belongs to, and filters a list of these pairs by that
 * count. A new record defaults to dropset count 1, index -1 and a default DropData. A count with
 * no matching entries yields an empty list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpecialDropData
{
	public int m_dropsetCount;
	public int m_dropIndex;
	public DropData m_dropData;

	public SpecialDropData()
	{
		m_dropsetCount = 1;
		m_dropIndex = -1;
		m_dropData = new DropData();
	}
}

[System.Serializable]
public class SpecialDropSetData
{
	public List<SpecialDropData> m_specialDropList;
	
	public SpecialDropSetData()
	{
		m_specialDropList = new List<SpecialDropData>();
	}

	public List<SpecialDropData> GetSpecialDropDataList(int count)
	{
		List<SpecialDropData> list = new List<SpecialDropData>();
		
		for (int i = 0; i < m_specialDropList.Count; ++i)
		{
			if (m_specialDropList[i].m_dropsetCount == count)
				list.Add(m_specialDropList[i]);
		}

		return list;
	}
}
