/*
 * A row in the achievement popup. It shows one achievement's title, stars and reward, plus either
 * a progress bar or a claim button, and it carries out the claim when the button is pressed.
 * SetMenuController and SetContentUIObject must both be called before the row is shown or clicked,
 * because CurrentStar, UpdateClaimButton and the claim coroutine all read m_data and m_controller.
 * A claim writes the new status and level through ParseManager, grants the reward and waits for
 * the user save. It then updates the local data and either raises OnAchievementClaimedCallback or
 * redraws the row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using tk2dRuntime.TileMap;

public class AchievementContentUI : UIBase
{
	public delegate void AchievementContentDelegate(AchievementContentUI content, ShopNoticeData notice);
	/// <summary>
	/// Raised only after the user save succeeds. It passes this row and the notice returned by
	/// ReceiveItem.
	/// </summary>
	public event AchievementContentDelegate OnAchievementClaimedCallback;

	public tk2dSprite m_iconSprite;
	public tk2dTextMesh m_contentLabel1;
	public tk2dTextMesh m_contentLabel2;
	public tk2dSprite m_giftIcon;
	public tk2dTextMesh m_giftCountLabel;
	public tk2dUIItem m_button;
	public tk2dTextMesh m_buttonLabel;
	public tk2dTextMesh m_progressLabel;
	public tk2dClippedSprite m_progressBar;
	public tk2dBaseSprite m_overlay;
	public tk2dSprite[] m_starIcons;

	private ACHIEVEMENT_CONTENT_TYPE m_type;
	private PopupAchievementUI m_controller;
	private AchievementBase m_data;

	public ACHIEVEMENT_CONTENT_TYPE ContentType
	{
		get
		{
			return m_type;
		}
	}

	public AchievementBase AchievementData
	{
		get
		{
			return m_data;
		}
	}

	/// <summary>
	/// Returns the star for the current level, so level 2 of 3 gives index 1. Returns null for
	/// single-level achievements, for level 0, or when the level is beyond the star array.
	/// </summary>
	public Transform CurrentStar
	{
		get
		{
			if (m_data.GetTotalAchievementLevel() > 1)
			{
				int starIndex = m_data.GetAchievementLevel() - 1;

				if (starIndex >= 0)
				{
					if (starIndex < m_starIcons.Length)
					{
						return m_starIcons[starIndex].transform;
					}
				}
			}

			return null;
		}
	}
	
	void Awake()
	{
		Reset();
	}

	public void Reset()
	{
	}

	public void SetMenuController(PopupAchievementUI controller)
	{
		m_controller = controller;
	}

	public void SetContentUIObject(AchievementBase data)
	{
		m_data = data;
		string title = data.GetTitle();
		
		if (data.GetTotalAchievementLevel() > 1)
		{
			int additional = 0;
			
			// The title names the next level to earn. For example, level 1 of 3 shows "Title 2",
			// while a finished level 3 of 3 stays at "Title 3".
			if (data.GetAchievementLevel() < data.GetTotalAchievementLevel())
			{
				additional = 1;
			}
			
			title = title + " " + (data.GetAchievementLevel() + additional);
		}

		if (data.GetTotalAchievementLevel() > 1)
		{
			for (int i = 0; i < m_starIcons.Length; i++)
			{
				m_starIcons[i].gameObject.SetActive(true);

				// Stars below the current level are lit, so level 2 turns on stars 0 and 1.
				if (i < data.GetAchievementLevel())
				{
					m_starIcons[i].SetSprite("ui_mission_star_on");
				}
				else
				{
					m_starIcons[i].SetSprite("ui_mission_star_off");
				}
			}
		}
		else
		{
			for (int i = 0; i < m_starIcons.Length; i++)
			{
				m_starIcons[i].gameObject.SetActive(false);
			}
		}

		m_contentLabel1.text = title;
		m_contentLabel2.text = data.GetDescription(true);

		string giftIconName = UIUtils.GetGiftIconName(data.GetRewardItem().ItemType, -1);
		m_giftIcon.SetSprite(giftIconName);
		m_giftCountLabel.text = "x" + data.GetRewardItem().Value;
		
		UpdateClaimButton();

		if (data.m_isDaily)
		{
			m_type = ACHIEVEMENT_CONTENT_TYPE.DAILY;
			
			if (data.m_achievementType != ACHIEVEMENT_TYPE.ALL_DAILY_MISSION_COMPLETE) {
				m_iconSprite.SetSprite("ui_mission_daily");
			} else {
				m_iconSprite.SetSprite("ui_mission_daily_complete");
			}
			
		}
		else
		{
			m_type = ACHIEVEMENT_CONTENT_TYPE.QUEST;
			m_iconSprite.SetSprite("ui_mission_quest");
		}
	}

	private void UpdateClaimButton()
	{
		m_overlay.gameObject.SetActive(false);

		// Any status other than NONE shows the button, and CLAIMED greys it out. NONE shows the
		// progress bar instead.
		if(m_data.GetAchievementStatus() != ACHIEVEMENT_STATUS.NONE)
		{
			// claim button state
			m_progressBar.gameObject.SetActive(false);
			m_button.gameObject.SetActive(true);

			if(m_data.GetAchievementStatus() == ACHIEVEMENT_STATUS.CLAIMED)
			{
				m_overlay.gameObject.SetActive(true);
				m_buttonLabel.text = Language.Get("ui_claimed", "Common");
				UIUtils.SetButtonEnabled(m_button, false, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
			}
			else
			{
				m_buttonLabel.text = Language.Get("ui_claim", "Common");
				UIUtils.SetButtonEnabled(m_button, true,  BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
			}
		}
		else
		{
			// progress bar state
			m_button.gameObject.SetActive(false);
			m_progressBar.gameObject.SetActive(true);

			float percent = m_data.GetProgressCompletion();
			Rect rect = m_progressBar.ClipRect;
			// Only the clip width changes. The completion value is used directly as the width, so
			// its scale must match the clip rect's.
			rect.width = percent;
			
			m_progressBar.ClipRect = rect;
			m_progressLabel.text = m_data.GetCacheProgress() + "/" + m_data.GetRequiredProgress();
		}
	}

	public void ClaimButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		StartCoroutine(ClaimAchievementCoroutine());
	}

	/// <summary>
	/// Keeps the controller's progress UI up until the save finishes.
	/// </summary>
	public IEnumerator ClaimAchievementCoroutine()
	{
		m_controller.ShowProgressUI();

		ACHIEVEMENT_STATUS newStatus = ACHIEVEMENT_STATUS.CLAIMED;
		
		if (!m_data.m_isDaily)
		{
			// For a multi-level quest, claiming level 0 of 3 gives 0+1 < 3, which resets the
			// status to NONE so the next level can progress. Claiming at level 2 of 3 gives 3 < 3
			// as false, which marks it CLAIMED and reports the online achievement if it has an id.
			if (m_data.GetAchievementLevel() + 1 < m_data.GetTotalAchievementLevel())
			{
				newStatus = ACHIEVEMENT_STATUS.NONE;
			}
			else
			{
				if (!string.IsNullOrEmpty(m_data.m_onlineId))
				{
					GameAgent.Instance.reportAchievement(m_data.m_onlineId, 1.0, null);
					Debug.Log("Submitting online achievement: " + m_data.GetTitle());
				}
			}
			
			ParseManager.Instance.SetQuestStatus(m_data.m_id, newStatus);
			ParseManager.Instance.SetQuestLevel(m_data.m_id, m_data.GetAchievementLevel() + 1);
		}
		else
		{
			ACHIEVEMENT_STATUS prevStatus = ParseManager.Instance.GetDailyMissionStatus(m_data.m_id);
			
			// A daily mission already marked READY_TO_REFRESH goes back to NONE instead of
			// CLAIMED.
			if (prevStatus == ACHIEVEMENT_STATUS.READY_TO_REFRESH)
			{
				newStatus = ACHIEVEMENT_STATUS.NONE;
			}

			ParseManager.Instance.SetDailyMissionStatus(m_data.m_id, newStatus);
			
			if (m_data.m_achievementType == ACHIEVEMENT_TYPE.ALL_DAILY_MISSION_COMPLETE)
			{
				Singleton<SessionManager>.Instance.AddTotalDailyMissionsCompleted();
				Singleton<AchievementManager>.Instance.CheckAchievementsByType(ACHIEVEMENT_TYPE.ALL_DAILY_MISSION_COMPLETE);
			}
		}

		// The reward is granted before saving so the save includes it.
		ShopNoticeData notice = ParseManager.Instance.ReceiveItem(m_data.GetRewardItem());

		ParseResult r = new ParseResult();
		StartCoroutine(ParseManager.Instance.SaveUser(r));

		// Polls once per frame until SaveUser marks the result completed.
		while (!r.IsCompleted)
		{
			yield return null;
		}

		m_controller.HideProgressUI();

		// The local status and level advance whether or not the save succeeded.
		m_data.SetAchievementStatus(newStatus);
		m_data.SetAchievementLevel(m_data.GetAchievementLevel()+1);
		
		if (r.Success)
		{
			if (!m_data.m_isDaily)
			{
				if (m_data.m_achievementType == ACHIEVEMENT_TYPE.INVITE_FRIEND)
				{
					AnalyticManager.Instance.SendFriendAchievementCompleted(m_data.m_id);
				}
			}
			else
			{
				if (m_data.m_achievementType != ACHIEVEMENT_TYPE.ALL_DAILY_MISSION_COMPLETE) {
					AnalyticManager.Instance.SendDailyQuestCompleted(m_data.m_id);
				}
			}
			

			if (OnAchievementClaimedCallback != null)
			{
				OnAchievementClaimedCallback(this, notice);
			}
		}
		else
		{
			// On failure no callback is raised, and the row is redrawn from the already advanced
			// data.
			SetContentUIObject(m_data);
		}
	}
}
