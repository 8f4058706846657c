/*
 * Holds one achievement's configuration and runtime state: per-level target values and rewards,
 * plus a current level, status and sorting index that callers set. Subclasses supply the live
 * progress, and CheckAchievement caches it, so GetProgressCompletion and GetCacheProgress reflect
 * the last check. Targets and rewards are chosen by level and fall back to the last list entry
 * once the level reaches the total. A nested comparer orders achievements by status, then
 * completion fraction, then sorting index.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public abstract class AchievementBase : IComparable<AchievementBase>
{
	public ACHIEVEMENT_TYPE m_achievementType;
	public string m_id;
	public string m_onlineId;
	public bool m_isDaily;
	public int m_totalLevels;
	public List<int> m_valueList;
	public List<ShopItem> m_rewardItemList;

	private ACHIEVEMENT_STATUS m_status;
	private int m_level;
	private int m_sortingIndex;
	private int m_cacheProgress;

	public ACHIEVEMENT_STATUS GetAchievementStatus()
	{
		return m_status;
	}

	public bool GetIsAchievementCompleted()
	{
		// Any status other than NONE counts, so a CLAIMED achievement still reports as completed.
		return m_status != ACHIEVEMENT_STATUS.NONE;
	}

	public ACHIEVEMENT_TYPE GetAchievementType() 
	{
		return m_achievementType;
	}

	public string GetTitle()
	{
		return Language.Get("ach_title_" + m_id, "Achievement");
	}

	public string GetDescription(bool replaceValue = true)
	{
		string desc = Language.Get("ach_desc_" + m_id, "Achievement");
		if (replaceValue)
		{
			// Every underscore in the localized text becomes the current level's target, e.g.
			// "Collect _ coins" with a target of 50 reads "Collect 50 coins".
			desc = desc.Replace("_", GetRequiredProgress().ToString());
		}
		return desc;
	}

	public bool GetIsOnlineAchievement()
	{
		return m_onlineId != null && m_onlineId != string.Empty;
	}

	public int GetSortingIndex() 
	{
		return m_sortingIndex;
	}

	public int GetAchievementLevel()
	{
		return m_level;
	}

	public int GetTotalAchievementLevel()
	{
		return m_totalLevels;
	}

	public void SetAchievementStatus(ACHIEVEMENT_STATUS status)
	{
		m_status = status;
	}

	public void SetAchievementLevel(int level)
	{
		m_level = level;
	}

	public void SetSortingIndex(int value) 
	{
		m_sortingIndex = value;
	}

	public virtual bool CheckAchievement()
	{
		int progressValue = GetCurrentProgress();
		// The cached value is what GetProgressCompletion and GetCacheProgress read later; before
		// the first check it is 0.
		m_cacheProgress = progressValue;
		return (progressValue >= GetRequiredProgress());
	}

	public virtual int GetRequiredProgress()
	{
		return GetValue();
	}

	public int GetCacheProgress()
	{
		return m_cacheProgress;
	}

	public ShopItem GetRewardItem()
	{
		// Uses the same level lookup as GetValue, applied to the reward list.
		if (m_level < m_totalLevels)
		{
			return m_rewardItemList[m_level];
		}
		return m_rewardItemList[m_rewardItemList.Count - 1];
	}

	public int GetRewardsCount()
	{
		int ret = 0;
		for (int i = 0; i < m_rewardItemList.Count; ++i) 
		{
			ret += (int)m_rewardItemList[i].Value;
		}
		return ret;
	}

	public float GetProgressCompletion()
	{
		if (GetRequiredProgress() > 0)
		{
			// Uses the cached value rather than fresh progress, and is not clamped: 60 cached
			// against 50 required gives 1.2.
			return (float)m_cacheProgress / (float)GetRequiredProgress();
		}
		else
		{
			Debug.LogWarning("Required Progress value is 0");
			return 0.0f;
		}
	}

	public int GetStatusComparerOrder()
	{
		switch (m_status) 
		{
		// Lower numbers sort first, so COMPLETED and READY_TO_REFRESH come before NONE and CLAIMED
		// comes last; unlisted statuses fall back to 0.
		case ACHIEVEMENT_STATUS.NONE: return 0;
		case ACHIEVEMENT_STATUS.CLAIMED: return 1;
		case ACHIEVEMENT_STATUS.COMPLETED: return -1;
		case ACHIEVEMENT_STATUS.READY_TO_REFRESH: return -1;
		}
		return 0;
	}

	protected int GetValue()
	{
		// With values [10, 50, 100] and 3 levels, level 1 gives 50, and level 3 or higher gives
		// 100. The list must not be empty.
		if (m_level < m_totalLevels)
		{
			return m_valueList[m_level];
		}
		return m_valueList[m_valueList.Count - 1];
	}

	protected abstract int GetCurrentProgress();

	public override string ToString()
	{
		return m_id + " | " + GetTitle();
	}

	int IComparable<AchievementBase>.CompareTo(AchievementBase obj)
	{
		return 0;
	}

	public static IComparer<AchievementBase> SortByAchievementStatus()
	{
		return (IComparer<AchievementBase>) new SortByAchievementStatusHelper();
	}

	private class SortByAchievementStatusHelper : IComparer<AchievementBase>
	{
		int IComparer<AchievementBase>.Compare(AchievementBase a, AchievementBase b)
		{
			// Compare status first
			if (a.GetStatusComparerOrder() < b.GetStatusComparerOrder())
			{
				return -1;
			}
			else if (a.GetStatusComparerOrder() > b.GetStatusComparerOrder())
			{
				return 1;
			}
			else
			{
				// Check on completion percentage
				if (a.GetProgressCompletion() < b.GetProgressCompletion())
				{
					return 1;
				}
				else if (a.GetProgressCompletion() > b.GetProgressCompletion())
				{
					return -1;
				}
				else
				{
					// Check on sorting index
					if (a.GetSortingIndex() < b.GetSortingIndex())
					{
						return -1;
					}
					else
					{
						return a.GetSortingIndex() > b.GetSortingIndex() ? 1 : 0;
					}
				}
			}
		}
	}
}
