/*
 * Shows the guild ranking popup with two tabs, this week and last week. Showing the popup or
 * switching tab starts FetchRankingCoroutine, which asks GuildManager for the matching top list.
 * On the this-week tab, for a player in a guild, it also fetches the player's own guild row.
 * SetRankingList then fills a pool of row objects that only grows, hiding the spare rows. Clicking
 * a row opens the guild info popup, and if SetPopupGuildInfoUICallbackHandler was called first,
 * forwards join and leave results to that guild UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse;

public class PopupGuildRankingUI : PopupUIBase
{
	public GameObject m_guildContentPrefab;
	public tk2dUIScrollableArea m_scrollArea;
	public tk2dUIToggleButtonGroup m_tabGroup;
	public GuildContentUI m_myGuildContent;
	public tk2dTextMesh m_emptyLabel;
	public float m_contentOffsetY = -100f;

	private PopupGuildUI m_guildUI;
	private List<GuildContentUI> m_contentList = new List<GuildContentUI>();
	private bool m_isLastWeekView;

	public void SetPopupGuildInfoUICallbackHandler(PopupGuildUI guildUI)
	{
		m_guildUI = guildUI;
	}

	public override void PopupAboutToShow()
	{
		base.PopupAboutToShow();
		// Each showing starts on the first tab, with the this-week flag cleared to match.
		m_tabGroup.SelectedIndex = 0;
		m_isLastWeekView = false;
		StartCoroutine(FetchRankingCoroutine());
	}

	public void OnRankingTabToggle(tk2dUIToggleButtonGroup group)
	{
		// Index 1 is the last-week tab; any other index is treated as this week.
		m_isLastWeekView = group.SelectedIndex == 1;
		StartCoroutine(FetchRankingCoroutine());
	}

	private IEnumerator FetchRankingCoroutine()
	{
		ShowProgressUI();

		ParseResult r = new ParseResult();
		if (m_isLastWeekView)
		{
			yield return StartCoroutine(GuildManager.Instance.QueryPrev100Ranking(r));
		}
		else
		{
			yield return StartCoroutine(GuildManager.Instance.QueryTop100Ranking(r));
		}

		ParseObject myGuild = null;
		if (!m_isLastWeekView && GuildManager.Instance.GetHasGuild())
		{
			ParseGuildQueryResult mr = new ParseGuildQueryResult();
			yield return StartCoroutine(GuildManager.Instance.QueryMyGuildRankingList(mr, GuildUtils.GetGuildId(GuildManager.Instance.Guild)));
			if (mr.Success && mr.ResultList.Count > 0)
			{
				myGuild = mr.ResultList[0];
			}
		}

		HideProgressUI();

		// A failed list query still refreshes the view, using an empty list, so the empty label
		// shows.
		if (r.Success)
		{
			SetRankingList(m_isLastWeekView ? GuildManager.Instance.Prev100GuildList : GuildManager.Instance.Top100GuildList);
		}
		else
		{
			SetRankingList(new List<ParseObject>());
		}

		// The own-guild row stays hidden on the last-week tab, when the player has no guild, or
		// when its query fails or returns nothing.
		m_myGuildContent.gameObject.SetActive(myGuild != null);
		if (myGuild != null)
		{
			m_myGuildContent.SetGuildData(myGuild);
		}
	}

	private void SetRankingList(List<ParseObject> guilds)
	{
		// Rows are created only while the pool is smaller than the list and are never destroyed.
		// Row n sits at n times m_contentOffsetY, so with the default -100 the third row is at y
		// -200.
		while (m_contentList.Count < guilds.Count)
		{
			GameObject obj = (GameObject)Instantiate(m_guildContentPrefab, Vector3.zero, Quaternion.identity);
			obj.transform.parent = m_scrollArea.contentContainer.transform;
			obj.transform.localPosition = new Vector3(0f, m_contentList.Count * m_contentOffsetY, 0f);
			obj.GetComponent<tk2dUIItem>().OnClickUIItem += OnGuildContentClicked;
			m_contentList.Add(obj.GetComponent<GuildContentUI>());
		}

		for (int i = 0; i < m_contentList.Count; ++i)
		{
			bool active = i < guilds.Count;
			m_contentList[i].gameObject.SetActive(active);
			if (active)
			{
				// The rank shown is the list position plus one, and the row is told whether it
				// shows this week's score.
				m_contentList[i].SetGuildData(guilds[i], !m_isLastWeekView, i + 1);
			}
		}

		m_emptyLabel.gameObject.SetActive(guilds.Count == 0);
		m_emptyLabel.text = Language.Get("ui_guild_no_ranking", "Common");
		// The offset is negative, so the length comes out positive: 25 guilds at -100 give 2500.
		// The scroll then returns to the top.
		m_scrollArea.ContentLength = guilds.Count * -m_contentOffsetY;
		m_scrollArea.Value = 0f;
	}

	private void OnGuildContentClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		GuildContentUI content = item.GetComponent<GuildContentUI>();

		PopupGuildInfoUI popup = (PopupGuildInfoUI)m_manager.GetPopup(POPUP_TYPE.GUILD_INFO);
		if (m_guildUI != null)
		{
			popup.OnJoinGuildCallback += m_guildUI.OnJoinGuildCallback;
			popup.OnLeaveGuildCallback += m_guildUI.OnLeaveGuildCallback;
		}
		popup.SetGuildInfo(content.GuildData, false, content.IsThisWeekScore);
		m_manager.ShowPopup(popup, true, true);
	}
}
