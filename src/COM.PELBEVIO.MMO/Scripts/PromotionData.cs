/*
 * Serializable records describe a promotion (id, type, icon, timing, popup priority and a zone
 * target), and a wrapper class holds a list of them as one serializable object.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PromotionData
{
	public string m_promoId;
	public PROMOTION_TYPE m_promotionType;
	public string m_iconName;

	public string m_stringData;
	public int m_hours;
	public int m_mins;

	public bool m_autoPopup;
	public int m_priority;

	public ZONE_TYPE m_zoneType;
	public ZONE_DIFFICULTY_TYPE m_difficultyType;
	public int m_level;
}

[System.Serializable]
public class PromotionCollectionData
{
	public List<PromotionData> m_promotionDataList;
}
