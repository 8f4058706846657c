/*
 * Shows one CraftContentUI panel per expedition and routes its button presses. READY and
 * PROGRESSING expeditions open the craft popup, and any other state claims loot. Awake pairs
 * m_contentList[i] with ExpeditionCollectionData.m_dataList[i] by index, so the data list needs at
 * least as many entries as there are panels. A claim works out capacity from assigned alien levels
 * and bonus aliens, grants coins and items, resets the craft and saves. It then shows the reward
 * popup, whose power cards, if any, load the card menu scene when it hides.
 */
using BaseItem = tk2dUIItem;

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CsvReader;

public class PopupExpeditionUI : PopupUIBase 
{
	public List<CraftContentUI> m_contentList;

	private int m_rewardClaimedCount;

	#region Mono
	override protected void Awake()
	{
		base.Awake();
		
		for (int i=0; i<m_contentList.Count; i++)
		{
			m_contentList[i].OnButtonClicked += OnCraftContentButtonClicked;
			m_contentList[i].SetExpeditionData(Global.ExpeditionCollectionData.m_dataList[i]);
		}
	}
	#endregion

	#region Public
	public override void PopupAboutToShow ()
	{
		base.PopupAboutToShow ();

		// The counter restarts on each show, so RewardClaimCount reports the successful claims
		// made during the current showing.
		m_rewardClaimedCount = 0;
		for (int i=0; i<m_contentList.Count; i++)
		{
			m_contentList[i].UpdateCraftContent();
		}
	}

	public override void PopupAboutToHide ()
	{
		base.PopupAboutToHide ();

		for (int i=0; i<m_contentList.Count; i++)
		{
			// The timers are dropped on hide; SetTimerReferences passes them again by index, so
			// timers needs an entry for each panel.
			m_contentList[i].SetTimerRef(null);
		}
	}

	public void SetTimerReferences(CountdownTimer[] timers)
	{
		for (int i=0; i<m_contentList.Count; i++)
		{
			m_contentList[i].SetTimerRef(timers[i]);
		}
	}

	/// <summary>
	/// Matches by reference and returns -1 with a warning when no panel holds this data.
	/// </summary>
	private int GetContentIndex(ExpeditionData data)
	{
		for (int i=0; i<m_contentList.Count; i++)
		{
			if (m_contentList[i].ExpeditionData == data)
			{
				return i;
			}
		}

		Debug.LogWarning(data.m_expeditionId + " not found!");
		return -1;
	}
	#endregion

	public int RewardClaimCount
	{
		get{ return m_rewardClaimedCount; }
	}

	private IEnumerator ClaimExpeditionLoot(ExpeditionData data)
	{
		m_manager.ShowProgressUI();

		// Calculate total craft capacity.
		System.Collections.Generic.Dictionary<string, object> alienDict = ParseManager.Instance.GetExpeditionAlienDict(data.m_expeditionId);
		int totalLevels = 0;
		foreach (string alienId in alienDict.Keys)
		{
			int level = System.Convert.ToInt32(alienDict[alienId]);
			totalLevels += level;
		}
		System.Collections.Generic.List<object> bonusAliens = ParseManager.Instance.GetExpeditionBonusAliens(data.m_expeditionId);
		// Capacity starts at the base value and moves up to total capacity only if every bonus
		// alien is assigned; with no bonus aliens it stays at base.
		int totalCapacity = data.GetBaseCapacity(totalLevels, -1);
		if (bonusAliens.Count > 0)
		{
			int count = 0;
			for (int i=0; i<bonusAliens.Count; i++)
			{
				string bonusAlienId = (string)bonusAliens[i];
				if (alienDict.ContainsKey(bonusAlienId))
				{
					count++;
				}
			}

			if (count == bonusAliens.Count)
			{
				totalCapacity = data.GetTotalCapacity(totalLevels, -1);
			}
		}

		List<ShopItem> rewardList = data.GetExpeditionRewardList(totalCapacity);

		// Receive base loot
		ParseManager.Instance.SetGold(data.m_minCoinReward, true);
		ShopNoticeData notice = ParseManager.Instance.ReceiveItems(rewardList);
		// The coin reward is added to the notice so that the reward popup shows it with the items.
		notice.m_gold += data.m_minCoinReward;

		// The craft is reset before SaveUser starts, so the save includes the reset.
		ParseManager.Instance.ResetExpeditionCraft(data.m_expeditionId);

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
			// On failure only the progress UI is hidden; the counter, the panel and the reward
			// popup are left untouched.
			m_rewardClaimedCount ++;

			int index = GetContentIndex(data);
			if (index >= 0)
			{
				m_contentList[index].UpdateCraftContent();
			}

			PopupRewardUI rewardUI = (PopupRewardUI)m_manager.GetPopup(POPUP_TYPE.REWARD);
			// The handler removes itself when the reward popup hides.
			rewardUI.PopupUIAboutToHideCallback += PopupRewardAboutToHideCallback;
			rewardUI.SetRewardItem(notice, 64f);
			m_manager.ShowTouchPopup(rewardUI, true);
		}
	}

	#region Interface Callbacks
	private void OnCraftContentButtonClicked(CraftContentUI content, EXPEDITION_STATE state)
	{
		// Every state other than READY and PROGRESSING is treated as claimable loot.
		if (state == EXPEDITION_STATE.READY || state == EXPEDITION_STATE.PROGRESSING)
		{
			PopupExpeditionCraftUI expeditionUI = (PopupExpeditionCraftUI)m_manager.GetPopup(POPUP_TYPE.EXPEDITION_CRAFT);
			expeditionUI.SetExpeditionData(content.ExpeditionData);
			expeditionUI.PopupUIButtonCallback += OnPopupExpeditionButtonCallback;
			m_manager.ShowPopup(expeditionUI, true, true, float.MaxValue, false);
		}
		else
		{
			StartCoroutine(ClaimExpeditionLoot(content.ExpeditionData));
		}
	}

	private void PopupRewardAboutToHideCallback(PopupUIBase popup)
	{
		if (popup.PopupUIType == POPUP_TYPE.REWARD)
		{
			PopupRewardUI rewardUI = (PopupRewardUI)popup;
			List<PowerCardData> powerCardList = rewardUI.GetPowerCardRewardList();
			if (powerCardList != null && powerCardList.Count > 0)
			{
				Singleton<GameSession>.Instance.CollectPowerCards(powerCardList);
				Singleton<GameSession>.Instance.SetIsSelfUnload(true);
				LoadingManager.Instance.LoadCardMenuSceneAdditive();
			}
		}

		popup.PopupUIAboutToHideCallback -= PopupRewardAboutToHideCallback;
	}
	
	private void OnPopupExpeditionButtonCallback(PopupUIBase popup, bool yes)
	{
		if (popup.PopupUIType == POPUP_TYPE.EXPEDITION_CRAFT)
		{
			if (yes)
			{
				PopupExpeditionCraftUI expeditionUI = (PopupExpeditionCraftUI)popup;
				
				int index = GetContentIndex(expeditionUI.ExpeditionData);
				if (index >= 0)
				{
					// After a yes from the craft popup, the panel's countdown is set up again and
					// its content refreshed.
					m_contentList[index].InitCountdownTimer();
					m_contentList[index].UpdateCraftContent();
				}
			}
		}

		popup.PopupUIButtonCallback -= OnPopupExpeditionButtonCallback;
	}
	#endregion
}
