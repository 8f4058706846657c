/*
 * For each stat of a power card, shows an icon for the stat's supreme spark type and how many of
 * those sparks are imbued.
 */
using UnityEngine;

public class EnchantStatToggleUI : MonoBehaviour 
{
	public tk2dSprite[] m_icons;
	public tk2dTextMesh[] m_labels;
	
	/// <summary>
	/// Slot i follows card.m_statList[i]. Slots past the end of the list, and stats that map to
	/// TOTAL, are hidden. m_labels must be at least as long as m_icons.
	/// </summary>
	public void UpdateStatUI(PowerCardData card)
	{
		for(int i=0; i<m_icons.Length; ++i)
		{
			if(i < card.m_statList.Count)
			{
				SUPREME_SPARK_TYPE type = GameUtils.GetSupremeTypeByStatType(card.m_statList[i].GetStatType());
				if(type != SUPREME_SPARK_TYPE.TOTAL)
				{
					m_icons[i].gameObject.SetActive(true);
					m_labels[i].gameObject.SetActive(true);
					m_icons[i].SetSprite(TileSupremeSpark.GetSpriteName(type));
					m_labels[i].text = "x " + card.m_imbueSparks[(int)type];
				}
				else
				{
					m_icons[i].gameObject.SetActive(false);
					m_labels[i].gameObject.SetActive(false);
				}
			}
			else
			{
				m_icons[i].gameObject.SetActive(false);
				m_labels[i].gameObject.SetActive(false);
			}
		}
	}
}
