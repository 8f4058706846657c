/*
 * Fills the guild scoreboard popup from a guild ParseObject. When GuildManager says the stored
 * score is not this week's, every count and score label shows 0 instead of the saved value. The
 * guild name and the week-end date are still shown in that case.
 */
using UnityEngine;
using Parse;

public class PopupGuildScoreboardUI : PopupUIBase
{
	public UnityEngine.UI.Text m_nameLabel;
	public tk2dTextMesh m_gamesLabel;
	public tk2dTextMesh m_staminaLabel;
	public tk2dTextMesh m_killRewardLabel;
	public tk2dTextMesh m_coinRewardLabel;
	public tk2dTextMesh m_penaltyLabel;
	public tk2dTextMesh m_totalScoreLabel;
	public tk2dTextMesh m_weekLabel;

	private ParseObject m_guildData;

	public ParseObject GuildData
	{
		get { return m_guildData; }
	}

	public void SetGuildObject(ParseObject guild)
	{
		m_guildData = guild;
		// A null guild is still stored, so GuildData reads null, but the labels keep their
		// previous text.
		if (guild == null)
		{
			return;
		}

		bool thisWeek = GuildManager.Instance.IsThisWeekGuildScore(guild);

		m_nameLabel.text = GuildUtils.GetGuildName(guild);
		m_gamesLabel.text = UIUtils.ConvertToValueLabel(thisWeek ? GuildUtils.GetGuildWeeklyCompletedGames(guild) : 0);
		m_staminaLabel.text = UIUtils.ConvertToValueLabel(thisWeek ? GuildUtils.GetGuildWeeklyStamina(guild) : 0);
		// Each reward label reads as the count followed, in brackets, by the contributor count and
		// the localized members word, for example 12 (4 members).
		m_killRewardLabel.text = UIUtils.ConvertToValueLabel(thisWeek ? GuildUtils.GetGuildWeeklyKillRewardCount(guild) : 0)
			+ " (" + (thisWeek ? GuildUtils.GetGuildWeeklyKillContributors(guild) : 0) + " " + Language.Get("ui_members", "Common") + ")";
		m_coinRewardLabel.text = UIUtils.ConvertToValueLabel(thisWeek ? GuildUtils.GetGuildWeeklyCoinRewardCount(guild) : 0)
			+ " (" + (thisWeek ? GuildUtils.GetGuildWeeklyCoinContributors(guild) : 0) + " " + Language.Get("ui_members", "Common") + ")";
		m_penaltyLabel.text = "-" + UIUtils.ConvertToValueLabel(thisWeek ? GuildUtils.GetGuildWeeklyPenaltyScore(guild) : 0);
		m_totalScoreLabel.text = UIUtils.ConvertToValueLabel(thisWeek ? GuildUtils.GetGuildTotalScore(guild) : 0);
		m_weekLabel.text = Language.Get("ui_guild_week_ends", "Common") + " "
			+ TimeManager.ConvertToFullDateTimeString(GuildManager.Instance.SundayDate, false);
	}
}
