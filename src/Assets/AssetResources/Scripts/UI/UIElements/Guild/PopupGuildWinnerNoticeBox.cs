/*
 * Shows a guild ranking result. A rank of 100 or better shows the win view, with the rank in the
 * title and two reward lines using the coin and gem percentages from GuildManager. Worse ranks
 * show the lose view with only a title, where ranks past 1000 are written as ">1000". Light
 * effects play when the popup is about to show and stop after it has hidden.
 */
using UnityEngine;

public class PopupGuildWinnerNoticeBox : PopupUIBase {
	
	public GameObject m_winRoot;
	public GameObject m_loseRoot;
	public tk2dTextMesh m_titleLabel;
	public tk2dTextMesh m_rewardLabel1;
	public tk2dTextMesh m_rewardLabel2;
	
	public SequentialLightEffect[] m_efts;
	
	protected override void Awake () {
		base.Awake();
	}
	
	public override void PopupAboutToShow () {
		base.PopupAboutToShow();

		for(int i = 0; i < m_efts.Length; ++i) {
			m_efts[i].PlayEffect();
		}
	}

	public override void PopupDidHidden () {
		base.PopupDidHidden();

		for(int i = 0; i < m_efts.Length; ++i) {
			m_efts[i].StopEffect();
		}
	}
	
	public void SetGuildWinnerNotice(int rank) {
		// Any rank up to 100, including zero or negative values, takes the win branch.
		if(rank <= 100) {
			m_winRoot.SetActive(true);
			m_loseRoot.SetActive(false);
			
			string title = string.Format(Language.Get("msg_guild_winner_win_title", "Message"), rank.ToString());
			m_titleLabel.text = title;
			
			string desc1 = string.Format(Language.Get("msg_guild_winner_win_desc_1", "Message"), GuildManager.Instance.GetRankExtraCoinPercent(rank).ToString());
			m_rewardLabel1.text = desc1;
			
			string desc2 = string.Format(Language.Get("msg_guild_winner_win_desc_2", "Message"), GuildManager.Instance.GetRankExtraGemPercent(rank).ToString());
			m_rewardLabel2.text = desc2;
		} else {
			m_winRoot.SetActive(false);
			m_loseRoot.SetActive(true);
			
			string title = string.Empty;
			
			if(rank <= 1000) {
				title = string.Format(Language.Get("msg_guild_winner_win_title", "Message"), rank.ToString());
			} else {
				title = string.Format(Language.Get("msg_guild_winner_win_title", "Message"), ">1000");
			}
			m_titleLabel.text = title;
		}
	}
}
