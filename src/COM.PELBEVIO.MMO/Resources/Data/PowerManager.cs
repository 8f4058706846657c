/*
 * Holds the grid cells a power targets and its selection type. HasTarget requires at least one
 * chosen cell only for the four selection types that name specific targets, and returns true for
 * every other type.
 */
using UnityEngine;
using System.Collections.Generic;

public class PowerTarget
{
	public int m_randomCount;
	public List<Vector2> m_allGrids;
	public List<Vector2> m_gridList;
	public POWER_SELECTION_TYPE m_type;
	/// <summary>
	/// HasTarget does not read this flag.
	/// </summary>
	public bool m_hasTarget;

	public PowerTarget()
	{
		this.m_randomCount = 0;
		this.m_allGrids = new List<Vector2>();
		this.m_gridList = new List<Vector2>();
		this.m_type = POWER_SELECTION_TYPE.ALIEN_ONLY;
	}

	public bool HasTarget()
	{
		if(this.m_type == POWER_SELECTION_TYPE.ENTIRE_WITH_SPECIFIC ||
		   this.m_type == POWER_SELECTION_TYPE.SINGLE_AREA_SPECIFIC ||
		   this.m_type == POWER_SELECTION_TYPE.SINGLE_SPECIFIC_TARGET ||
		   this.m_type == POWER_SELECTION_TYPE.SINGLE_WITH_RANDOM)
		{
			return this.m_gridList.Count > 0;
		}
		else
		{
			return true;
		}
	}
}
