/*
 * Describes one expedition and turns its capacity into a random reward list drawn from a shared
 * weight table in Global.ExpeditionCollectionData. Capacity is the base weight scaled by the
 * number of aliens sent, plus percent bonuses, capped at m_maxWeight. That capacity is then spent
 * as a weight budget: one optional single reward is drawn first, then other rewards are drawn
 * while any entry still fits. Once a power card is drawn, further power cards are excluded.
 * ExpeditionCollectionData owns the weight table and looks expeditions up by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ExpeditionData
{
	public string m_expeditionId;
	
	public EXPEDITION_CRAFT m_craftType;
	public double m_expeditionMins;
	public int m_alienCount;
	public int m_baseWeight;
	public int m_maxWeight;
	public int m_bonusAlienCount;
	public int m_minCoinReward;

	public List<int> m_singleRewardIndexList;
	public List<int> m_otherRewardIndexList;

	public ExpeditionData()
	{
		
	}

	/// <summary>
	/// Integer division runs first, so a base weight of 10 with 3 aliens and 2 sent gives 10/3*2 =
	/// 6. If EXPE_BASE_WEIGHT_PERCENT is 5 and there are 4 levels, the bonus is 20 and the result
	/// is 6 + ceil(1.2) = 8, then capped by m_maxWeight. Passing -1 means all aliens are sent.
	/// </summary>
	public int GetBaseCapacity(int totalLevels, int totalAliens = -1)
	{
		if (totalAliens == -1)
			totalAliens = m_alienCount;

		int baseTotal = m_baseWeight / m_alienCount * totalAliens;
		
		float bonus = totalLevels * Global.GameData.EXPE_BASE_WEIGHT_PERCENT;
		int total = baseTotal + Mathf.CeilToInt(baseTotal * bonus / 100f);
		
		return Mathf.Min(total, m_maxWeight);
	}
	
	/// <summary>
	/// Applies EXPE_BONUS_WEIGHT_PERCENT, rounded up, on top of the already-capped base capacity,
	/// then caps the result again at m_maxWeight.
	/// </summary>
	public int GetTotalCapacity(int totalLevels, int totalAliens = -1)
	{
		int baseLimit = GetBaseCapacity(totalLevels, totalAliens);

		int total = baseLimit + Mathf.CeilToInt(baseLimit * Global.GameData.EXPE_BONUS_WEIGHT_PERCENT / 100f);
	
		return Mathf.Min(total, m_maxWeight);
	}

	public int GetMaxWeight()
	{
		return m_maxWeight;
	}

	/// <summary>
	/// Every single reward is listed. Other rewards are skipped when an item of the same type is
	/// already listed, except power cards, which are told apart by rarity.
	/// </summary>
	public List<ShopItem> GetPossibleRewardList()
	{
		List<ShopItem> possibleRewardList = new List<ShopItem>();
		for (int i = 0; i < m_singleRewardIndexList.Count; ++i)
		{
			int index = m_singleRewardIndexList[i];
			var item = Global.ExpeditionCollectionData.m_rewardWeightList[index].m_rewardItem;
			possibleRewardList.Add(item);
		}
		
		for (int i = 0; i < m_otherRewardIndexList.Count; ++i)
		{
			int index = m_otherRewardIndexList[i];
			var item = Global.ExpeditionCollectionData.m_rewardWeightList[index].m_rewardItem;

			bool isAdded = false;
			for (int j = 0; j < possibleRewardList.Count; ++j)
			{
				if (item.ItemType == possibleRewardList[j].ItemType)
				{
					if (item.ItemType == SHOP_ITEM_TYPE.POWER_CARD)
					{
						ShopItemPowerCard data = (ShopItemPowerCard)item;
						ShopItemPowerCard added = (ShopItemPowerCard)possibleRewardList[j];
						
						if (data.Rarity == added.Rarity)
						{
							isAdded = true;
							break;
						}
					}
					else
					{
						isAdded = true;
						break;
					}
				}
			}

			if (!isAdded)
			{
				possibleRewardList.Add(item);
			}
		}

		return possibleRewardList;
	}

	/// <summary>
	/// Each drawn entry subtracts its m_totalCount from the budget. For example, a capacity of 10
	/// and a single reward of weight 4 leave 6 for the loop. The loop ends at zero or below, or
	/// with a warning when no remaining entry fits.
	/// </summary>
	public List<ShopItem> GetExpeditionRewardList(int capacity)
	{
		int total = capacity;
		List<ShopItem> returnList = new List<ShopItem>();
		List<AdRewardData> allRewardWeightList = Global.ExpeditionCollectionData.m_rewardWeightList;

		List<int> potentialSingleList = GetPotentialSingleRewardList(capacity);
		bool allowCard = true;
		if (potentialSingleList.Count > 0)
		{
			int random = UnityEngine.Random.Range(0, potentialSingleList.Count);
			int index = potentialSingleList[random];
			returnList.Add(allRewardWeightList[index].m_rewardItem);
			
			if(allRewardWeightList[index].m_rewardItem.ItemType == SHOP_ITEM_TYPE.POWER_CARD)
				allowCard = false;

			total -= allRewardWeightList[index].m_totalCount;
		}

		while (total > 0)
		{
			List<int> potentialList = GetPotentialOtherRewardList(total, allowCard);
			if (potentialList.Count > 0)
			{
				int random = UnityEngine.Random.Range(0, potentialList.Count);
				int index = potentialList[random];
				returnList.Add(allRewardWeightList[index].m_rewardItem);
				
				if(allRewardWeightList[index].m_rewardItem.ItemType == SHOP_ITEM_TYPE.POWER_CARD)
					allowCard = false;
				
				total -= allRewardWeightList[index].m_totalCount;
			}
			else
			{
				Debug.LogWarning("SOMETHING WRONG!");
				break;
			}
		}

		return returnList;
	}

	/// <summary>
	/// Returns indices into the shared weight table, not items, for single rewards whose weight
	/// fits within maxWeight.
	/// </summary>
	private List<int> GetPotentialSingleRewardList(int maxWeight)
	{
		List<int> list = new List<int>();

		for (int i = 0; i < m_singleRewardIndexList.Count; ++i)
		{
			int index = m_singleRewardIndexList[i];
			
			if (Global.ExpeditionCollectionData.m_rewardWeightList[index].m_totalCount <= maxWeight)
			{
				list.Add(index);
			}
		}

		return list;
	}
	
	/// <summary>
	/// Same weight filter as for single rewards, but power-card entries are left out when allowCard
	/// is false.
	/// </summary>
	private List<int> GetPotentialOtherRewardList(int maxWeight, bool allowCard)
	{
		List<int> list = new List<int>();

		for (int i = 0; i < m_otherRewardIndexList.Count; ++i)
		{
			int index = m_otherRewardIndexList[i];
			
			if (Global.ExpeditionCollectionData.m_rewardWeightList[index].m_totalCount <= maxWeight)
			{
				if (allowCard)
					list.Add(index);
				else
				{
					if(Global.ExpeditionCollectionData.m_rewardWeightList[index].m_rewardItem.ItemType != SHOP_ITEM_TYPE.POWER_CARD)
						list.Add(index);
				}
			}
		}

		return list;
	}
}

[System.Serializable]
public class ExpeditionCollectionData
{
	public List<AdRewardData> m_rewardWeightList;
	public List<ExpeditionData> m_dataList;

	public ExpeditionCollectionData()
	{
		
	}

	/// <summary>
	/// Maps each of the three craft types to a mission state; any other craft gives NONE.
	/// </summary>
	static public ALIEN_MISSION_STATE GetAlienMissionState(EXPEDITION_CRAFT craft)
	{
		switch (craft)
		{
			case EXPEDITION_CRAFT.NEO_CRAFT:
				return ALIEN_MISSION_STATE.CRAFT_1;
			case EXPEDITION_CRAFT.TRION_CRAFT:
				return ALIEN_MISSION_STATE.CRAFT_2;
			case EXPEDITION_CRAFT.PENTION_CRAFT:
				return ALIEN_MISSION_STATE.CRAFT_3;
		}

		return ALIEN_MISSION_STATE.NONE;
	}
	
	/// <summary>
	/// Linear search by id that returns the first match. When the id is absent it logs a warning
	/// and returns null, so callers must check the result.
	/// </summary>
	public ExpeditionData GetExpeditionData(string expeditionId)
	{
		for (int i = 0; i < m_dataList.Count; ++i)
		{
			if (m_dataList[i].m_expeditionId == expeditionId)
				return m_dataList[i];
		}
		
		Debug.LogWarning(expeditionId + " not found!");
		return null;
	}
}
