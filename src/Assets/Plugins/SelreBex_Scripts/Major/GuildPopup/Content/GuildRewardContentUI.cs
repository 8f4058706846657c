/*
 * Renders one claimable guild reward. SetRewardData keeps the reward object and picks the icon and
 * two message lines by reward type. It then shows the creation time in local time and the time
 * left until expiry. The claim tap runs the base click handling and passes this row to
 * OnClaimButtonClicked.
 */
using UnityEngine;
using Parse;
using UnityEngine.UI;

public class GuildRewardContentUI : UIBase {

	public delegate void GuildRewardContentUIDelegate(GuildRewardContentUI content);
	public GuildRewardContentUIDelegate OnClaimButtonClicked;

	public tk2dBaseSprite m_rewardIcon;
	public Text m_msgLabel1;
	public tk2dTextMesh m_msgLabel2;
	public tk2dTextMesh m_dateLabel;
	public tk2dTextMesh m_expiryLabel;

	private ParseObject m_rewardData;

	public void SetRewardData(ParseObject obj) {

		m_rewardData = obj;
		
		GUILD_REWARD_TYPE rewardType = GuildUtils.GetGuildRewardType(obj);
		int rewardValue = GuildUtils.GetGuildRewardValue(obj);

		// Only BOLT_SPARK, COIN and GEM are handled; any other type leaves the icon and message
		// labels as they were.
		switch(rewardType) {
		case GUILD_REWARD_TYPE.BOLT_SPARK:
			m_rewardIcon.SetSprite("ui_guild_reward_bolt");
			m_msgLabel1.text = Language.Get("ui_guild_reward_bolt", "Common");
			m_msgLabel2.text = Language.Get("ui_bolt_spark", "Common") + " x" + UIUtils.ConvertToValueLabel(rewardValue);
			break;
		case GUILD_REWARD_TYPE.COIN:
			m_rewardIcon.SetSprite("ui_guild_reward_coin");
			m_msgLabel1.text = Language.Get("ui_guild_reward_coin", "Common");
			m_msgLabel2.text = Language.Get("ui_coin", "Common") + " x" + UIUtils.ConvertToValueLabel(rewardValue);
			int extraValue = GuildUtils.GetGuildRewardExtraValue(obj);
			// The extra amount is appended only when it is positive. For example, value 500 with
			// extra 100 gives " x", the formatted 500, then " (+", the formatted 100 and ")".
			if (extraValue > 0) {
				m_msgLabel2.text += " (+" + UIUtils.ConvertToValueLabel(extraValue) + ")";
			}
			break;
		case GUILD_REWARD_TYPE.GEM:
			m_rewardIcon.SetSprite("ui_guild_reward_gem");

			string text = Language.Get("ui_guild_reward_gem", "Common");
			// Every underscore in the localized text is replaced by the quoted sender name, so the
			// text marks its placeholder with "_".
			text = text.Replace("_", "\"" + GuildUtils.GetGuildRewardPlayerName(obj) + "\"");
			m_msgLabel1.text = text;
			m_msgLabel2.text = Language.Get("ui_gem", "Common") + " x" + UIUtils.ConvertToValueLabel(rewardValue);
			break;
		}

		m_dateLabel.text = obj.CreatedAt.Value.ToLocalTime().ToString();

		// Expiry date minus the current UTC time; a reward already past its expiry gives a
		// negative span.
		System.TimeSpan expiryTimeSpan = GuildUtils.GetGuildRewardExpiryDate(obj).Subtract(TimeManager.Instance.GetCurrentUTC());
		m_expiryLabel.text = UIUtils.GetTimeSpanLeftLabel(expiryTimeSpan);
	}

	public ParseObject RewardData {
		get {
			return m_rewardData;
		}
	}

	// Inspector Data
	public void ClaimButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		if (OnClaimButtonClicked != null) {
			OnClaimButtonClicked(this);
		}
	}
}
