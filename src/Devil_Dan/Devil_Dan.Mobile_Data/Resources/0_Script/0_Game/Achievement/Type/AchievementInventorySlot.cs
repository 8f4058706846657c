/*
 * Reports progress for INVENTORY_SLOT achievements, as either a slot count or an upgrade count.
 */
using UnityEngine;

public class AchievementInventorySlot : AchievementBase
{
	public bool m_isByCount;

	public AchievementInventorySlot()
	{
		m_achievementType = ACHIEVEMENT_TYPE.INVENTORY_SLOT;
	}

	protected override int GetCurrentProgress()
	{
		// Without m_isByCount, the current slot count is read and m_isDaily has no effect.
		if (!m_isByCount)
		{
			return Singleton<SessionManager>.Instance.GetInventorySlot();
		}
		return Singleton<SessionManager>.Instance.GetTotalInventorySlotUpgrade(m_isDaily);
	}
}
