/*
 * Lists the player's claimable guild rewards from GuildManager in a pooled scroll list and claims
 * either one reward or all of them. ClaimRewardsCoroutine sends the claim. On success it refetches
 * the current user and the reward list, rebuilds the rows and raises OnGuildRewardClaimedCallback.
 * On failure it shows the guild error message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse;

public class PopupGuildRewardUI : PopupUIBase
{
	public delegate void PopupGuildRewardDelegate(PopupGuildRewardUI popup);
	public event PopupGuildRewardDelegate OnGuildRewardClaimedCallback;

	public GameObject m_rewardContentPrefab;
	public tk2dUIScrollableArea m_scrollArea;
	public tk2dTextMesh m_emptyLabel;
	public tk2dUIItem m_claimAllButton;
	public float m_contentOffsetY = -120f;

	private List<GuildRewardContentUI> m_contentList = new List<GuildRewardContentUI>();
	private bool m_isClaiming;

	public override void PopupAboutToShow()
	{
		base.PopupAboutToShow();
		RefreshRewardList();
	}

	public override void PopupDidHidden()
	{
		base.PopupDidHidden();
		// Subscribers are dropped on every hide, so they must subscribe again before each showing.
		OnGuildRewardClaimedCallback = null;
	}

	private void RefreshRewardList()
	{
		List<ParseObject> rewards = GuildManager.Instance.GuildRewardList;

		while (m_contentList.Count < rewards.Count)
		{
			GameObject obj = (GameObject)Instantiate(m_rewardContentPrefab, Vector3.zero, Quaternion.identity);
			obj.transform.parent = m_scrollArea.contentContainer.transform;
			obj.transform.localPosition = new Vector3(0f, m_contentList.Count * m_contentOffsetY, 0f);
			GuildRewardContentUI content = obj.GetComponent<GuildRewardContentUI>();
			content.OnClaimButtonClicked += OnRewardClaimClicked;
			m_contentList.Add(content);
		}

		for (int i = 0; i < m_contentList.Count; ++i)
		{
			bool active = i < rewards.Count;
			m_contentList[i].gameObject.SetActive(active);
			if (active)
			{
				m_contentList[i].SetRewardData(rewards[i]);
			}
		}

		m_emptyLabel.gameObject.SetActive(rewards.Count == 0);
		m_emptyLabel.text = Language.Get("ui_guild_no_reward", "Common");
		// Claim-all appears only when there are two or more rewards; a single reward is claimed
		// from its own row.
		m_claimAllButton.gameObject.SetActive(rewards.Count > 1);
		m_scrollArea.ContentLength = rewards.Count * -m_contentOffsetY;
		m_scrollArea.Value = 0f;
	}

	private void OnRewardClaimClicked(GuildRewardContentUI content)
	{
		StartCoroutine(ClaimRewardsCoroutine(new List<ParseObject> { content.RewardData }));
	}

	public void ClaimAllButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		// A copy is sent so the set being claimed stays fixed even if GuildRewardList changes
		// during the claim.
		StartCoroutine(ClaimRewardsCoroutine(new List<ParseObject>(GuildManager.Instance.GuildRewardList)));
	}

	private IEnumerator ClaimRewardsCoroutine(List<ParseObject> rewards)
	{
		// If a claim is already running, or the list is empty, the request ends at once, so taps
		// during a claim are dropped rather than queued.
		if (m_isClaiming || rewards.Count == 0)
		{
			yield break;
		}
		m_isClaiming = true;
		ShowProgressUI();

		ParseGuildResult r = new ParseGuildResult();
		yield return StartCoroutine(GuildManager.Instance.ClaimGuildRewards(r, rewards));

		if (r.Success)
		{
			ParseResult fr = new ParseResult();
			yield return StartCoroutine(ParseManager.Instance.FetchCurrentUser(fr, false));
			// The same result object is reused for the reward query. The outcome of these two
			// refreshes is not checked, and the list is rebuilt from whatever GuildRewardList then
			// holds.
			fr.Reset();
			yield return StartCoroutine(GuildManager.Instance.QueryGuildRewards(fr));
		}

		HideProgressUI();
		m_isClaiming = false;

		if (r.Success)
		{
			RefreshRewardList();
			if (OnGuildRewardClaimedCallback != null)
			{
				OnGuildRewardClaimedCallback(this);
			}
		}
		else
		{
			m_manager.ShowBasicMessagePopup(r.GetGuildErrorMessage());
		}
	}
}
