/*
 * Progress for INVITE_FRIEND is the total friend count, the same for daily and quest entries.
 */
using UnityEngine;

public class AchievementInviteFriend : AchievementBase 
{
	public AchievementInviteFriend()
	{
		m_achievementType = ACHIEVEMENT_TYPE.INVITE_FRIEND;
	}

	protected override int GetCurrentProgress()
	{
		return Singleton<SessionManager>.Instance.GetTotalFriendCount();
	}
}
