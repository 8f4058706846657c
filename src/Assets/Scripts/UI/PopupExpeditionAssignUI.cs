/*
 * Lets the player pick which owned aliens go on one expedition, using a grid of slots that is
 * built once. Awake creates one slot for each entry in the alien collection, packs the owned
 * aliens (level above zero) at the front and blanks the rest. SetExpeditionData must be called
 * before the popup is used, because it sets m_data, which the label, bonus and click code all
 * read. It resets the slots, marks aliens that are busy elsewhere or equipped, and re-selects
 * aliens already assigned here. Clicks go through SetIsAlienSlotSelected, which keeps the
 * selection list, the count label and the bonus display in step.
 */
using BaseItem = tk2dUIItem;

using UnityEngine;
using System.Collections.Generic;
using CsvReader;
using DG.Tweening;

public class PopupExpeditionAssignUI : PopupUIBase 
{
	public GameObject m_alienSlotPrefab;
	public Transform m_slotRoot;
	public tk2dBaseSprite m_bonusBgSprite;
	public tk2dBaseSprite[] m_bonusAliens;
	public tk2dTextMesh m_bonusLabel;
	public tk2dTextMesh m_selectedAlienLabel;

	private const float SLOT_OFFSET_X = 150f;
	private const float SLOT_OFFSET_Y = -150f;
	/// <summary>
	/// Awake uses MAX_COL for the grid width and MAX_ROW only for the list capacity, so rows grow
	/// with the collection size.
	/// </summary>
	private int MAX_ROW = 4;
	private int MAX_COL = 4;

	/// <summary>
	/// Owned aliens fill a leading run of this list and empty slots follow, so loops over it stop
	/// at the first slot whose AlienData is null.
	/// </summary>
	private List<AlienSlot> m_alienSlotList;
	private ExpeditionData m_data;
	/// <summary>
	/// Selected slots are shown in this state, and a click on a slot already in this state
	/// deselects it.
	/// </summary>
	private ALIEN_MISSION_STATE m_craftMissionState;
	private bool m_isSelecting;
	/// <summary>
	/// Its count is compared with m_data.m_alienCount both to cap further selection and to colour
	/// the count label.
	/// </summary>
	private List<AlienSlot> m_selectedAlienSlotList;
	/// <summary>
	/// Each entry is cast to string, and index i maps to icon m_bonusAliens[i].
	/// </summary>
	private List<object> m_bonusAlienIdList;

	#region Mono
	override protected void Awake()
	{
		base.Awake();

		m_selectedAlienSlotList = new List<AlienSlot>(5);

		m_alienSlotList = new List<AlienSlot>(MAX_COL * MAX_ROW);

		Dictionary<string, object> alienLevelDict = ParseManager.Instance.GetAliensLevelDict();

		int row = 0;
		int col = 0;

		// count is the next slot to receive data. Positions follow collection order, but data goes
		// to slot count, so owned aliens pack forward: with levels 2, 0, 5, slots 0 and 1 get data
		// and slot 2 is cleared below.
		int count = 0;
		for (int i=0; i<Global.AlienCollectionData.m_alienList.Count; i++)
		{
			GameObject alienSlotInstance = Instantiate(m_alienSlotPrefab, Vector3.zero, Quaternion.identity) as GameObject;

			alienSlotInstance.transform.parent = m_slotRoot;

			Vector3 pos = Vector3.zero;
			// With MAX_COL 4, collection entry 5 lands at col 1, row 1, which is local position
			// (150, -150).
			pos.x = col * SLOT_OFFSET_X;
			pos.y = row * SLOT_OFFSET_Y;
			alienSlotInstance.transform.localPosition = pos;

			tk2dUIItem item = alienSlotInstance.GetComponent<tk2dUIItem>();
			item.sendMessageTarget = gameObject;
			item.OnDownUIItem += ButtonDownScaleDown;
			item.OnUpUIItem += ButtonUpScaleDown;
			item.OnClickUIItem += OnAlienSlotClicked;

			AlienSlot slot = alienSlotInstance.GetComponent<AlienSlot>();
			m_alienSlotList.Add(slot);

			// The dictionary indexer throws if an alien id is missing from the level dictionary,
			// and Convert accepts whichever numeric type the stored object holds.
			int level = System.Convert.ToInt32(alienLevelDict[Global.AlienCollectionData.m_alienList[i].m_alienId]);
			if (level > 0)
			{
				m_alienSlotList[count].SetAlienData(Global.AlienCollectionData.m_alienList[i], level, ALIEN_SLOT_ELEMENT.EXPEDITION);
				count++;
			}

			col++;
			if (col >= MAX_COL)
			{
				row++;
				col = 0;
			}
		}

		// Clears every slot after the owned run, so that none of them shows alien data.
		for (int i=count; i<m_alienSlotList.Count; i++)
		{
			m_alienSlotList[i].SetAlienData(null, 0, 0);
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

		m_craftMissionState = ExpeditionCollectionData.GetAlienMissionState(data.m_craftType);

		// The selection must be cleared first, because the mission-state pass below adds aliens
		// already assigned here back through SetIsAlienSlotSelected, and without the clear they
		// would be added twice.
		m_selectedAlienSlotList.Clear();
		UpdateSelectedCountLabel();

		// Resets only the leading run of owned slots and stops at the first empty one.
		for (int i=0; i<m_alienSlotList.Count; i++)
		{
			if (m_alienSlotList[i].AlienData != null)
			{
				m_alienSlotList[i].SetAlienMissionState(ALIEN_MISSION_STATE.NONE, true);
				m_alienSlotList[i].SetIsSelected(false);
			}
			else
			{
				break;
			}
		}

		m_bonusLabel.text = string.Format(Language.Get("ui_assign_extra_capacity", "Common"), Global.GameData.EXPE_BONUS_WEIGHT_PERCENT.ToString());
		m_bonusAlienIdList = ParseManager.Instance.GetExpeditionBonusAliens(data.m_expeditionId);
		// At most m_bonusAliens.Length bonus icons are shown, and icons without an id are hidden.
		if (m_bonusAlienIdList.Count > 0)
		{
			m_bonusBgSprite.gameObject.SetActive(true);
			for (int i=0; i<m_bonusAliens.Length; i++)
			{
				if (i < m_bonusAlienIdList.Count)
				{
					string alienId = (string)m_bonusAlienIdList[i];
					m_bonusAliens[i].gameObject.SetActive(true);
					m_bonusAliens[i].SetSprite(Global.AlienCollectionData.GetBigAlienSpriteName(alienId));
				}
				else
				{
					m_bonusAliens[i].gameObject.SetActive(false);
				}
			}
		}
		else
		{
			m_bonusBgSprite.gameObject.SetActive(false);
		}

		string equippedId = ParseManager.Instance.GetEquippedAlienName();

		// Update the mission states.
		for (int i=0; i<Global.ExpeditionCollectionData.m_dataList.Count; i++)
		{
			// For each expedition: an alien assigned to a different expedition takes that craft's
			// mission state, an alien assigned to this one is re-selected, and an unassigned alien
			// that is currently equipped is marked IN_USE.
			ExpeditionData exData = Global.ExpeditionCollectionData.m_dataList[i];
			ALIEN_MISSION_STATE missionState = ExpeditionCollectionData.GetAlienMissionState(exData.m_craftType);
			Dictionary<string, object> alienDict = ParseManager.Instance.GetExpeditionAlienDict(exData.m_expeditionId);

			for (int j=0; j<m_alienSlotList.Count; j++)
			{
				if (m_alienSlotList[j].AlienData != null)
				{
					if (alienDict.ContainsKey(m_alienSlotList[j].AlienData.m_alienId))
					{
						if (data.m_expeditionId != exData.m_expeditionId)
						{
							m_alienSlotList[j].SetAlienMissionState(missionState, false);
						}
						else
						{
							SetIsAlienSlotSelected(m_alienSlotList[j], true);
						}
					}
					else
					{
						if (m_alienSlotList[j].AlienData.m_alienId == equippedId)
						{
							m_alienSlotList[j].SetAlienMissionState(ALIEN_MISSION_STATE.IN_USE, false);
						}
					}
				}
				else
				{
					break;
				}
			}
		}

		// The bonus highlight depends on the re-selected list, so it is refreshed last.
		UpdateBonusAliens();
	}

	/// <summary>
	/// Icons of bonus aliens that are not selected are drawn at 0.5 opacity. When the matches equal
	/// m_data.m_bonusAlienCount, the plate and label are highlighted; with 2 bonus ids and only 1
	/// selected, they stay plain and white.
	/// </summary>
	private void UpdateBonusAliens()
	{
		int count = 0;

		// Check if all bonus aliens involved.
		for (int i=0; i<m_bonusAlienIdList.Count; i++)
		{
			bool isSelected = false;

			for (int j=0; j<m_selectedAlienSlotList.Count; j++)
			{
				if (((string)m_bonusAlienIdList[i]) == m_selectedAlienSlotList[j].AlienData.m_alienId)
				{
					isSelected = true;
					count ++;
					break;
				}
			}

			if (isSelected)
			{
				UIUtils.SetSpriteOpacity(m_bonusAliens[i], 1f);
			}
			else
			{
				UIUtils.SetSpriteOpacity(m_bonusAliens[i], 0.5f);
			}
		}

		if (count == m_data.m_bonusAlienCount)
		{
			m_bonusBgSprite.SetSprite("ui_plate_02c");
			m_bonusLabel.color = Color.yellow;
		}
		else
		{
			m_bonusBgSprite.SetSprite("ui_plate_02b");
			m_bonusLabel.color = Color.white;
		}
	}

	/// <summary>
	/// All selection changes go through here, so slot visuals, the list, the count label and the
	/// bonus display change together. Callers only select slots in state NONE, which keeps the list
	/// from holding duplicates.
	/// </summary>
	private void SetIsAlienSlotSelected(AlienSlot slot, bool selected)
	{
		if (selected)
		{
			slot.SetAlienMissionState(m_craftMissionState, true);
			slot.SetIsSelected(true);
			m_selectedAlienSlotList.Add(slot);
		}
		else
		{
			slot.SetAlienMissionState(ALIEN_MISSION_STATE.NONE, true);
			slot.SetIsSelected(false);
			m_selectedAlienSlotList.Remove(slot);
		}

		UpdateSelectedCountLabel();
		UpdateBonusAliens();
	}

	private void UpdateSelectedCountLabel()
	{
		Color color = Color.white;

		// The label turns green only on an exact match, for example "3 / 3".
		if (m_selectedAlienSlotList.Count == m_data.m_alienCount)
		{
			color = Color.green;
		}

		m_selectedAlienLabel.text = string.Format("{0} / {1}", m_selectedAlienSlotList.Count.ToString(), 
		                                          m_data.m_alienCount.ToString());
		m_selectedAlienLabel.color = color;
	}
	#endregion
	
	#region Interface Callbacks
	public override void ButtonDownScaleDown(tk2dUIItem item)
	{
		item.transform.DOScale(0.9f, BTN_SCALE_DURATION);
	}
	
	public override void ButtonUpScaleDown(tk2dUIItem item)
	{
		item.transform.DOScale(1f, BTN_SCALE_DURATION);
	}

	public override void ConfirmButtonClicked(tk2dUIItem item)
	{
		// The craft popup reloads through GetExpeditionAlienDict when its callback reports yes, so
		// the selection is saved before the base handler runs.
		ParseManager.Instance.SetExpeditionAliens(m_data.m_expeditionId, m_selectedAlienSlotList);
		base.ConfirmButtonClicked(item);
		m_manager.HidePopup(true, true);
	}

	/// <summary>
	/// A free slot (NONE) is selected while the count is under the cap. A slot in this craft's
	/// state is deselected. Empty slots, slots busy elsewhere or IN_USE, and clicks once the cap is
	/// reached only play the cancel sound.
	/// </summary>
	private void OnAlienSlotClicked(tk2dUIItem item)
	{
		AlienSlot slot = item.GetComponent<AlienSlot>();
		if (slot.AlienData != null)
		{
			if (slot.MissionState == ALIEN_MISSION_STATE.NONE && m_selectedAlienSlotList.Count < m_data.m_alienCount)
			{
				AudioManager.Instance.PlaySoundEffect(Audio.UI_SELECT_ALIEN, 1f);
				SetIsAlienSlotSelected(slot, true);
			}
			else if (slot.MissionState == m_craftMissionState)
			{
				AudioManager.Instance.PlaySoundEffect(Audio.UI_SELECT_ALIEN, 1f);
				SetIsAlienSlotSelected(slot, false);
			}
			else
			{
				AudioManager.Instance.PlaySoundEffect(Audio.UI_BUTTON_CANCEL, 1f);
			}
		}
		else
		{
			AudioManager.Instance.PlaySoundEffect(Audio.UI_BUTTON_CANCEL, 1f);
		}
	}
	#endregion
}
