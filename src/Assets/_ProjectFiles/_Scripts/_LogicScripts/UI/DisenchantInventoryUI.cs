/*
 * Mirrors the player's small spark counts per color in labels and gives the world positions of the
 * spark icons.
 */
using UnityEngine;

public class DisenchantInventoryUI : MonoBehaviour 
{
	public tk2dSprite[] m_sparkIcons;
	public NumberLabelEffect[] m_countLabels;
	
	/// <summary>
	/// Label i shows colorCount[i], so the arrays must line up by index. With animate set,
	/// UpdateValue runs only for labels whose value changed.
	/// </summary>
	public void UpdateCountLabels(bool animate = false)
	{
		int[] colorCount = ParseManager.Instance.GetSmallColorSparks();
		
		for(int i=0; i<m_countLabels.Length; ++i)
		{
			if(!animate)
			{
				m_countLabels[i].SetValue(colorCount[i]);
			}
			else
			{
				if(m_countLabels[i].GetValue() != colorCount[i])
				{
					m_countLabels[i].UpdateValue(colorCount[i]);
				}
			}
		}
	}
	
	public Vector3 GetSparkInventoryPos(POWER_CARD_COLOR color)
	{
		return m_sparkIcons[(int)color].transform.position;
	}
}
