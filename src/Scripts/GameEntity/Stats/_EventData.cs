/*
 * Holds per-level event data as parallel lists that share one level index: box color, ticket cost
 * and reward item list. It also holds a weighted pool for random event-box rewards. The length of
 * the ticket list is taken as the number of reward levels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class EventData
{
	public List<POWER_CARD_COLOR> m_dayColors;
	public List<string> m_bundleIdList;
	public List<string> m_promoIdList;
	public List<int> m_ticketReqList;
	public List<List<ShopItem>> m_rewardLists; 

	public List<AdRewardData> m_eventBoxRewardList;
	public int m_totalEventBoxRewardCount;
	
	public EventData()
	{
	}

	/// <summary>
	/// Sums the ticket costs of all levels before untilLevel. For example, costs [2,3,5] with
	/// untilLevel 2 give 5, and an untilLevel of zero or less gives 0.
	/// </summary>
	public int GetPreviousTicketRequiredCount(int untilLevel)
	{
		int count = 0;
		for (int i = 0; i < m_ticketReqList.Count; ++i)
		{
			if (i < untilLevel)
				count += m_ticketReqList[i];
			else
				break;
		}

		return count;
	}
	
	public int GetTicketRequiredCount(int index)
	{
		return m_ticketReqList[index];
	}

	public List<ShopItem> GetRewardBoxItemList(int index)
	{
		return m_rewardLists[index];
	}

	public POWER_CARD_COLOR GetRewardBoxColor(int index)
	{
		return m_dayColors[index];
	}
	
	/// <summary>
	/// On the last index this returns the TOTAL sentinel instead of reading past the end of the
	/// color list.
	/// </summary>
	public POWER_CARD_COLOR GetNextRewardBoxColor(int index)
	{
		if (index + 1 < m_dayColors.Count)
			return m_dayColors[index + 1];

		return POWER_CARD_COLOR.TOTAL;
	}

	public int GetTotalRewardCount()
	{
		return m_ticketReqList.Count;
	}

	public ShopItem GetRandomEventBoxReward()
	{
		return Global.GetRandomRewardFromAdRewardDataList(m_eventBoxRewardList, m_totalEventBoxRewardCount);
	}
}
