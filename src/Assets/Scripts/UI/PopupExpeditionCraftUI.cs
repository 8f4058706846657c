/*
 * Shows one expedition's details and starts it: assigned aliens and their levels, empty cargo
 * slots up to the required count, bonus-alien status, capacity bars, possible loot and duration.
 * Awake builds a fixed 6×2 grid of loot icons and caches the cargo transforms. SetExpeditionData
 * fills the view from ParseManager and runs again when the assign popup confirms. The choose
 * button opens PopupExpeditionAssignUI and subscribes for a single callback. Confirming runs a
 * coroutine that starts the expedition, saves and hides the popup on success; cancelling a READY
 * expedition clears its alien assignment.
 */
using BaseItem = tk2dUIItem;

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CsvReader;

public class PopupExpeditionCraftUI : PopupUIBase 
{
	public GameObject m_lootIconPrefab;
	public tk2dTextMesh m_titleLabel;
	public tk2dBaseSprite m_contentSprite;
	public tk2dUIItem m_okButton;
	public tk2dTextMesh m_okLabel;
	public tk2dUIItem m_chooseButton;
	public tk2dTextMesh m_chooseLabel;
	public List<AlienCargoUI> m_alienList;
	public tk2dClippedSprite m_baseCapBar;
	public tk2dClippedSprite m_bonusCapBar;
	public tk2dTextMesh m_totalLevelLabel;
	public tk2dBaseSprite m_extraCapBgSprite;
	public tk2dBaseSprite m_extraCapCheckSprite;
	public tk2dTextMesh m_extraCapLabel;
	public tk2dTextMesh m_durationLabel;
	public tk2dTextMesh m_onExpeditionLabel;
	public List<AlienCargoUI> m_bonusAliens;

	private const float LOOT_ICON_OFFSET_X = 275f;
	private const float LOOT_ICON_OFFSET_Y = -45f;
	private const int LOOT_MAX_ROW = 6;
	private const int LOOT_MAX_COL = 2;
	private const float CARGO_OFFSET_X = 110f;

	private ExpeditionData m_data;
	private List<LootIcon> m_lootIconList;
	/// <summary>
	/// Passed to the horizontal alignment, which spaces the first m_alienCount cargo slots at
	/// CARGO_OFFSET_X.
	/// </summary>
	private Transform[] m_cargoTrans;
	public Transform m_lootRoot;

	#region Mono
	override protected void Awake()
	{
		base.Awake();

		// The capacity is LOOT_MAX_ROW × LOOT_MAX_COL = 12, and any possible loot beyond 12 items
		// has no icon.
		m_lootIconList = new List<LootIcon>(12);
		for (int i=0; i<LOOT_MAX_ROW; i++)
		{
			for (int j=0; j<LOOT_MAX_COL; j++)
			{
				GameObject lootIconInstance = Instantiate(m_lootIconPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				lootIconInstance.transform.parent = m_lootRoot;

				Vector3 pos = Vector3.zero;
				pos.x = j * LOOT_ICON_OFFSET_X;
				// Icons are row-major: index 2*i + j sits at (j*275, i*-45), so index 5 is at
				// (275, -90).
				pos.y = i * LOOT_ICON_OFFSET_Y;
				lootIconInstance.transform.localPosition = pos;

				LootIcon lootIcon = lootIconInstance.GetComponent<LootIcon>();
				m_lootIconList.Add(lootIcon);
			}
		}

		m_cargoTrans = new Transform[m_alienList.Count];
		for (int i=0; i<m_cargoTrans.Length; i++)
		{
			m_cargoTrans[i] = m_alienList[i].transform;
		}
	}
	#endregion

	#region Public
	public override void PopupAboutToShow ()
	{
		base.PopupAboutToShow ();
	}
	
	public override void PopupAboutToHide ()
	{
		base.PopupAboutToHide ();
	}

	public void SetExpeditionData(ExpeditionData data)
	{
		m_data = data;

		m_titleLabel.text = Language.Get("ui_expedition_" + data.m_expeditionId, "Common");
		
		// Only these three craft types set the frame, and any other type keeps the sprite from the
		// last call.
		switch (data.m_craftType)
		{
			case EXPEDITION_CRAFT.NEO_CRAFT:
			m_contentSprite.SetSprite("ui_plate_frm_18");
			break;
			case EXPEDITION_CRAFT.TRION_CRAFT:
			m_contentSprite.SetSprite("ui_plate_frm_15");
			break;
			case EXPEDITION_CRAFT.PENTION_CRAFT:
			m_contentSprite.SetSprite("ui_plate_frm_13");
			break;
		}

		Dictionary<string, object> alienDict = ParseManager.Instance.GetExpeditionAlienDict(data.m_expeditionId);

		int alienCount = 0;
		int totalLevel = 0;
		// Each assigned alien takes the next cargo slot, and their levels are summed for the
		// total-level label and the capacity calculation.
		foreach (string alienId in alienDict.Keys)
		{
			m_alienList[alienCount].gameObject.SetActive(true);
			
			int level = System.Convert.ToInt32(alienDict[alienId]);
			m_alienList[alienCount].SetAlienCargoUI(alienId, level);

			alienCount++;
			totalLevel += level;
		}

		// Slots after the assigned aliens show as empty cargo up to m_alienCount, and the loop
		// stops at that count.
		for (int i=alienCount; i<m_alienList.Count; i++)
		{
			if (i < data.m_alienCount)
			{
				m_alienList[i].SetAsEmptyCargo();
			}
			else
			{
				break;
			}
		}

		UIUtils.AlignSpritesHorizontally(m_cargoTrans, data.m_alienCount, CARGO_OFFSET_X);

		bool isExpeditionProgressing = false;
		// The expedition counts as in progress only while it is PROGRESSING and not completed; a
		// completed one goes to the enabled branch.
		EXPEDITION_STATE expeditionState = ParseManager.Instance.GetExpeditionState(data.m_expeditionId);
		if (expeditionState == EXPEDITION_STATE.PROGRESSING)
		{
			isExpeditionProgressing = !ParseManager.Instance.GetIsExpeditionCompleted(data.m_expeditionId);
		}

		if (isExpeditionProgressing)
		{
			m_okLabel.gameObject.SetActive(false);
			m_onExpeditionLabel.gameObject.SetActive(true);

			UIUtils.SetButtonEnabled(m_chooseButton, false, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
			UIUtils.SetButtonEnabled(m_okButton, false, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
		}
		else
		{
			m_okLabel.gameObject.SetActive(true);
			m_onExpeditionLabel.gameObject.SetActive(false);

			UIUtils.SetButtonEnabled(m_chooseButton, true, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);

			// OK is enabled only when the assigned count reaches m_alienCount, so 2 of 3 keeps it
			// grey.
			if (alienCount < m_data.m_alienCount)
			{
				UIUtils.SetButtonEnabled(m_okButton, false, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
			}
			else
			{
				UIUtils.SetButtonEnabled(m_okButton, true, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
			}
		}

		// Check bonus aliens.
		List<object> bonusAlienIdList = ParseManager.Instance.GetExpeditionBonusAliens(data.m_expeditionId);
		// -1 stands for no bonus aliens: at the bonus bar step it cannot equal a list count of 0,
		// so the bonus bar stays at width 0.
		int bonusCaptainCount = -1;
		if (bonusAlienIdList.Count > 0)
		{
			bonusCaptainCount = 0;

			m_extraCapBgSprite.gameObject.SetActive(true);
			for (int i=0; i<m_bonusAliens.Count; i++)
			{
				if (i < bonusAlienIdList.Count)
				{
					m_bonusAliens[i].gameObject.SetActive(true);

					string alienId = (string)bonusAlienIdList[i];
					// A bonus slot shows the alien if it is among those assigned, and shows empty
					// cargo otherwise.
					if (alienDict.ContainsKey(alienId))
					{
						m_bonusAliens[i].SetAlienCargoUI(alienId);

						bonusCaptainCount++;
					}
					else
					{
						m_bonusAliens[i].SetAsEmptyCargo();
					}
				}
				else
				{
					m_bonusAliens[i].gameObject.SetActive(false);
				}
			}

			m_extraCapLabel.text = string.Format(Language.Get("ui_extra_capacity", "Common"), 
			                                     Global.GameData.EXPE_BONUS_WEIGHT_PERCENT.ToString());

			// The gold styling appears only when every bonus alien is assigned, as in 2 of 2; 1 of
			// 2 keeps the plain styling.
			if (bonusCaptainCount == bonusAlienIdList.Count)
			{
				m_extraCapBgSprite.SetSprite("ui_plate_02c");
				m_extraCapCheckSprite.SetSprite("ui_imbue_cardslot_light_yellow");
				m_extraCapLabel.color = Color.yellow;

				for (int i=0; i<m_bonusAliens.Count; i++)
				{
					m_bonusAliens[i].SetCargoAsGold(true);
				}
			}
			else
			{
				m_extraCapBgSprite.SetSprite("ui_plate_02b");
				m_extraCapCheckSprite.SetSprite("ui_imbue_cardslot");
				m_extraCapLabel.color = Color.white;

				for (int i=0; i<m_bonusAliens.Count; i++)
				{
					m_bonusAliens[i].SetCargoAsGold(false);
				}
			}
		}
		else
		{
			m_extraCapBgSprite.gameObject.SetActive(false);
		}

		m_totalLevelLabel.text = string.Format("{0} : {1}", Language.Get("ui_total_alien_level", "Common"), totalLevel.ToString());

		int curCap = m_data.GetBaseCapacity(totalLevel, alienCount);
		int maxCap = m_data.GetMaxWeight();
		// Both bars are fractions of GetMaxWeight, so a capacity of 300 against a maximum of 600
		// fills half the bar.
		float barWidth = (float)curCap / (float)maxCap;
		UIUtils.SetClippedWidth(m_baseCapBar, barWidth);

		float bonusBarWidth = 0f;
		// The bonus bar shows total capacity only when every bonus alien is assigned; otherwise
		// its width is 0.
		if (bonusCaptainCount == bonusAlienIdList.Count)
		{
			int curCap2 = m_data.GetTotalCapacity(totalLevel, alienCount);
			bonusBarWidth = (float)curCap2 / (float)maxCap;
		}
		UIUtils.SetClippedWidth(m_bonusCapBar, bonusBarWidth);

		List<ShopItem> potentialLoot = data.GetPossibleRewardList();
		// The loot is ordered with ShopItem.SortByType before filling icons in index order, and
		// icons with no item are hidden.
		potentialLoot.Sort(ShopItem.SortByType());
		for (int i=0; i<m_lootIconList.Count; i++)
		{
			if (i < potentialLoot.Count)
			{
				m_lootIconList[i].gameObject.SetActive(true);
				m_lootIconList[i].SetLootIcon(potentialLoot[i]);
			}
			else
			{
				m_lootIconList[i].gameObject.SetActive(false);
			}
		}

		// m_expeditionMins is turned into a TimeSpan, so 90 becomes 1 hour 30 minutes before
		// CountdownTimer formats it.
		System.TimeSpan t = System.TimeSpan.FromMinutes(m_data.m_expeditionMins);
		m_durationLabel.text = CountdownTimer.ToStringTimeSpan(t);
	}
	
	#endregion

	public ExpeditionData ExpeditionData
	{
		get{ return m_data; }
	}

	/// <summary>
	/// The progress UI stays up while IsCompleted is polled once per frame. The popup hides only on
	/// success, so after a failed save it stays open.
	/// </summary>
	private IEnumerator ConfirmExpeditionCoroutine()
	{
		m_manager.ShowProgressUI();

		ParseManager.Instance.StartExpedition(m_data);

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
			m_manager.HidePopup(true, true);
		}
	}

	#region Interface Callbacks
	public override void ConfirmButtonClicked(tk2dUIItem item)
	{
		// StartCoroutine runs the coroutine up to its first yield at once, so StartExpedition and
		// the save begin before the base handler.
		StartCoroutine(ConfirmExpeditionCoroutine());
		base.ConfirmButtonClicked(item);
	}

	public override void CancelButtonClicked(tk2dUIItem item)
	{
		EXPEDITION_STATE state = ParseManager.Instance.GetExpeditionState(m_data.m_expeditionId);

		// Only a READY expedition loses its aliens on cancel; one in progress keeps them.
		if (state == EXPEDITION_STATE.READY)
		{
			ParseManager.Instance.SetExpeditionAliens(m_data.m_expeditionId, null);
		}

		base.CancelButtonClicked(item);
	}

	public void ChooseAlienButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		PopupExpeditionAssignUI assignAlienUI = (PopupExpeditionAssignUI)m_manager.GetPopup(POPUP_TYPE.EXPEDITION_ASSIGN);
		// Data is set before showing so the assign popup's m_data is valid. The handler removes
		// itself in OnPopupUIButtonCallback, so each opening leaves one handler at a time.
		assignAlienUI.SetExpeditionData(m_data);

		assignAlienUI.PopupUIButtonCallback += OnPopupUIButtonCallback;

		m_manager.ShowPopup(assignAlienUI, true, true, float.MaxValue, false);
	}

	private void OnPopupUIButtonCallback(PopupUIBase popup, bool yes)
	{
		if (yes)
		{
			// Reloads from the saved assignment so the cargo, buttons and bars reflect the new
			// choice.
			SetExpeditionData(m_data);
		}

		popup.PopupUIButtonCallback -= OnPopupUIButtonCallback;
	}

	#endregion
}
