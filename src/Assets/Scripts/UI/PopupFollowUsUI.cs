/*
 * Offers a one-time reward for each social page not yet followed and grants it when the app
 * resumes after the page was opened. LaunchURL records the chosen type, marks it PROCESSING unless
 * it is already FOLLOWED, and opens the page. When the app resumes while this popup is active,
 * OnApplicationPause runs FollowedCoroutine for a PROCESSING type. That coroutine marks the type
 * FOLLOWED, receives the configured reward, saves, then refreshes the labels and shows the reward
 * popup.
 */
using BaseItem = tk2dUIItem;

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CsvReader;

public class PopupFollowUsUI : PopupUIBase 
{
	public tk2dTextMesh m_fbRewardLabel;
	public tk2dTextMesh m_twitterRewardLabel;
	public tk2dTextMesh m_instaRewardLabel;
	public tk2dTextMesh m_youtubeRewardLabel;

	/// <summary>
	/// Reset to NONE on each show, so resuming without clicking a follow button grants nothing.
	/// </summary>
	private FOLLOW_US_TYPE m_selectedFollowUs;

	public string m_fbUrl = "https://www.facebook.com/examplegame";
	public string m_twitterUrl = "https://twitter.com/examplestudio";
	public string m_instaUrl = "https://www.instagram.com/examplestudio";
	public string m_youtubeUrl = "http://www.youtube.com/user/ExampleStudio";

	#region Mono
	override protected void Awake()
	{
		base.Awake();

		UpdateRewardLabels();
	}
	#endregion

	#region Public
	public override void PopupAboutToShow ()
	{
		base.PopupAboutToShow ();
		m_selectedFollowUs = FOLLOW_US_TYPE.NONE;
	}

	private void OnApplicationPause(bool pause)
	{
		// pause false means the app has resumed, and m_isActive limits the check to a showing
		// popup.
		if (m_isActive && !pause)
		{
			// user return from follow us page...
			// check follow status...
			if (m_selectedFollowUs != FOLLOW_US_TYPE.NONE)
			{
				FOLLOW_US_STATUS state = ParseManager.Instance.GetFollowUsStatus(m_selectedFollowUs);
				if (state == FOLLOW_US_STATUS.PROCESSING)
				{
					StartCoroutine(FollowedCoroutine(m_selectedFollowUs));
				}
			}
		}
	}

	/// <summary>
	/// Runs in Awake and after a successful reward. Followed types hide the label's parent object,
	/// and the others show "x" plus the reward amount.
	/// </summary>
	private void UpdateRewardLabels()
	{
		if (ParseManager.Instance.GetFollowUsStatus(FOLLOW_US_TYPE.FACEBOOK) != FOLLOW_US_STATUS.FOLLOWED)
		{
			m_fbRewardLabel.text = "x " + Global.GameData.FOLLOW_FACEBOOK_REWARD.ToString();
		}
		else
		{
			m_fbRewardLabel.transform.parent.gameObject.SetActive(false);
		}
		
		if (ParseManager.Instance.GetFollowUsStatus(FOLLOW_US_TYPE.TWITTER) != FOLLOW_US_STATUS.FOLLOWED)
		{
			m_twitterRewardLabel.text = "x " + Global.GameData.FOLLOW_TWITTER_REWARD.ToString();
		}
		else
		{
			m_twitterRewardLabel.transform.parent.gameObject.SetActive(false);
		}
		
		if (ParseManager.Instance.GetFollowUsStatus(FOLLOW_US_TYPE.INSTAGRAM) != FOLLOW_US_STATUS.FOLLOWED)
		{
			m_instaRewardLabel.text = "x " + Global.GameData.FOLLOW_INSTAGRAM_REWARD.ToString();
		}
		else
		{
			m_instaRewardLabel.transform.parent.gameObject.SetActive(false);
		}
		
		if (ParseManager.Instance.GetFollowUsStatus(FOLLOW_US_TYPE.YOUTUBE) != FOLLOW_US_STATUS.FOLLOWED)
		{
			m_youtubeRewardLabel.text = "x " + Global.GameData.FOLLOW_YOUTUBE_REWARD.ToString();
		}
		else
		{
			m_youtubeRewardLabel.transform.parent.gameObject.SetActive(false);
		}
	}

	#endregion

	#region Interface Callbacks
	public void FacebookFollowButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		LaunchURL(FOLLOW_US_TYPE.FACEBOOK);
	}
	
	public void TwitterFollowButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		LaunchURL(FOLLOW_US_TYPE.TWITTER);
	}
	
	public void InstagramFollowButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		LaunchURL(FOLLOW_US_TYPE.INSTAGRAM);
	}
	
	public void YoutubeFollowButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		LaunchURL(FOLLOW_US_TYPE.YOUTUBE);
	}

	private void LaunchURL(FOLLOW_US_TYPE type)
	{
		m_selectedFollowUs = type;

		string url = string.Empty;
		switch(type)
		{
			case FOLLOW_US_TYPE.FACEBOOK:
			url = m_fbUrl;
			break;
			case FOLLOW_US_TYPE.INSTAGRAM:
			url = m_instaUrl;
			break;
			case FOLLOW_US_TYPE.TWITTER:
			url = m_twitterUrl;
			break;
			case FOLLOW_US_TYPE.YOUTUBE:
			url = m_youtubeUrl;
			break;
		}

		// A type already FOLLOWED is not marked PROCESSING, so reopening its page grants nothing
		// on resume.
		if (ParseManager.Instance.GetFollowUsStatus(type) != FOLLOW_US_STATUS.FOLLOWED)
		{
			ParseManager.Instance.SetFollowUsStatus(type, FOLLOW_US_STATUS.PROCESSING);
		}

		Application.OpenURL(url);
	}

	private IEnumerator FollowedCoroutine(FOLLOW_US_TYPE type)
	{
		m_manager.ShowProgressUI();
		
		// Setting FOLLOWED first means a later resume fails the PROCESSING check and does not
		// grant again.
		ParseManager.Instance.SetFollowUsStatus(type, FOLLOW_US_STATUS.FOLLOWED);

		ShopItem reward = Global.GameData.GetFollowUsReward(type);
		ShopNoticeData notice = null;
		if (reward != null)
		{
			notice = ParseManager.Instance.ReceiveItem(reward);
		}
		
		ParseResult result = new ParseResult();
		StartCoroutine(ParseManager.Instance.SaveUser(result));
		
		//Wait for the result sent from web server...
		while (!result.IsCompleted)
		{
			yield return null;
		}
		
		m_manager.HideProgressUI();
		
		if (result.Success)
		{
			// The notice is null when no reward is configured for this type, so only a warning is
			// logged and the labels stay as they are.
			if (notice != null)
			{
				UpdateRewardLabels();

				PopupRewardUI rewardUI = (PopupRewardUI)m_manager.GetPopup(POPUP_TYPE.REWARD);
				rewardUI.SetRewardItem(notice, 64f);
				m_manager.ShowTouchPopup(rewardUI, true);
			}
			else
			{
				Debug.LogWarning(type.ToString() + " not found!");
			}
		}
	}
	#endregion
}
