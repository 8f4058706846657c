/*
 * Runs the power-card inventory screen, where the player browses cards, sorts them, opens one card
 * in a detail view and drags it onto an equip slot of one of several power pages. Awake builds a
 * fixed pool of 20 card objects, plus 8 guild cards when the player has a guild, and
 * UpdateCardsPosition refills that pool from m_cardDataList for the row window that matches the
 * scroll position. Every equip goes through EquipCardOnSlot, which writes to the UserPlayer
 * singleton and then refreshes the slots, the stats and the colour bonus. A drag starts either
 * from the detail view's button or from holding a grid card for QUICK_SELECTION_DURATION, and
 * Update tracks which slot is under the pointer. Popup callbacks route each upgrade, enchant,
 * rune, evolve, disenchant or expand result back into matching refresh methods. While
 * m_selectedCardData is set, the detail view is open and sorting is refused.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class HiveMenuController : UIBaseController
{
	public TutorialMenuManager m_tutorialMenuManager;
	
	/// <summary>
	/// Converts the pointer's screen position to world coordinates for the drag icon, the slot
	/// raycasts and the lightning target.
	/// </summary>
	public Camera m_camera;
	public ResourceToolbar m_resourceToolbar;
	public StatToolbar m_statToolbar;
	
	public GameObject m_cardPrefab;
	public GameObject m_emptyGuildCardPrefab;
	
	public tk2dUIScrollableArea m_scrollArea;
	public Transform m_playerCardRoot;
	public Transform m_guildCardRoot;
	/// <summary>
	/// OnScroll moves this bar down by MAX_SCROLL_BAR_Y times the scroll value.
	/// </summary>
	public tk2dSprite m_scrollBar;
	
	/// <summary>
	/// Detail panel, visible only while a card is selected; the grid and its collider are hidden
	/// while it shows.
	/// </summary>
	public Transform m_details;
	/// <summary>
	/// Inventory expand button, placed in the first free grid cell after the last card when the
	/// window reaches the end of the list.
	/// </summary>
	public tk2dUIItem m_upgradeCapButton;
	
	/// <summary>
	/// Sort panel slides between m_sortBeforeSlideY (closed) and m_sortAfterSlideY (open);
	/// SortButtonClicked toggles it.
	/// </summary>
	public GameObject m_sortButtons;
	/// <summary>
	/// Active while the sort panel is open; a tap on it closes the panel through
	/// HideSortOverlayClicked.
	/// </summary>
	public GameObject m_sortBlocker;
	/// <summary>
	/// Follows the pointer during a drag and spins through m_powerDragTweener.
	/// </summary>
	public tk2dSprite m_powerDragIcon;
	
	/// <summary>
	/// Highlight frame moved onto whichever power slot the dragged pointer is over.
	/// </summary>
	public tk2dSprite m_slotSelection;
	public tk2dSprite m_equipTag;
	public tk2dSprite m_upgradableIcon;
	public tk2dTextMesh m_upgradeLabel;
	/// <summary>
	/// Indexed in parallel with m_powerSlots, so m_powerSlots needs at least as many entries.
	/// </summary>
	public List<PowerIndicatorUI> m_slotIndicators;
	
	public tk2dTextMesh m_sortLabel;
	public tk2dTextMesh m_cardCountLabel;
	/// <summary>
	/// Flashed in and out after an inventory expansion succeeds.
	/// </summary>
	public tk2dBaseSprite m_cardCountEft;
	public PowerCardDetail m_cardDetail;
	public tk2dSprite m_cardDetailEquipTag;
	
	/// <summary>
	/// One "in use" frame per equip slot, indexed by slot number, and reparented onto the card that
	/// fills that slot. UpdateCardsPosition walks this array and m_guildCardSelections with the
	/// same index, so the guild array must be at least as long.
	/// </summary>
	public tk2dBaseSprite[] m_cardSelections;
	public tk2dBaseSprite[] m_guildCardSelections;
	/// <summary>
	/// Slots of the power page now shown; their contents are replaced on each page change.
	/// </summary>
	public List<PowerSlot> m_powerSlots;
	public GuildDeckTimerOverlay m_guildDeckOverlay;
	/// <summary>
	/// Tinted to the matching colour when the equipped cards share one, and hidden otherwise.
	/// </summary>
	public tk2dSlicedSprite m_cardFillLight;
	
	/// <summary>
	/// Lightning for a drag started from the detail view, with one or four start points around the
	/// card.
	/// </summary>
	public LightningController m_lightningController;
	/// <summary>
	/// Lightning for a quick drag started by holding a grid card.
	/// </summary>
	public LightningController m_quickLightningController;
	
	/// <summary>
	/// Page 0 is the page that accepts guild cards; on the other pages guild cards cannot be
	/// selected.
	/// </summary>
	public PageIndicator m_pageIndicator;
	public tk2dBaseSprite m_nextPageButton;
	public tk2dBaseSprite m_prevPageButton;
	
	public tk2dUIItem m_upgradeButton;
	public tk2dUIItem m_enchantButton;
	public tk2dUIItem m_disenchantButton;
	public tk2dUIItem m_runeButton;
	
	/// <summary>
	/// Stat delta labels, shown only for stats that a slot comparison would change.
	/// </summary>
	public tk2dTextMesh m_hpAddLabel;
	public tk2dTextMesh m_attackAddLabel;
	public tk2dTextMesh m_energyAddLabel;
	public tk2dTextMesh m_weaponAddLabel;
	public tk2dTextMesh m_arrowAddLabel;
	public tk2dTextMesh m_potionAddLabel;
	public tk2dTextMesh m_crystalAddLabel;
	
	public tk2dSprite m_cardBonusIcon;
	public tk2dTextMesh m_cardBonusLabel;
	
	public float m_sortSlideDuration = 0.15f;
	public float m_sortBeforeSlideY;
	public float m_sortAfterSlideY;
	
	public List<tk2dBaseSprite> m_titleSprites;
	public tk2dTextMesh m_titleLabel;
	/// <summary>
	/// Used both as the scroll distance over which the title fades out and as the threshold that
	/// decides whether the guild section still counts as on top.
	/// </summary>
	public float m_titleFadeOutY = 60;
	public float m_fadeDuration = 0.15f;
	
	public GameObject m_cardTag;
	public tk2dTextMesh m_cardTagLabel;
	
	/// <summary>
	/// Scale a card tweens to while pressed; PlayerCardUp restores it to one.
	/// </summary>
	public static Vector3 CARD_DOWN_SCALE = new Vector3(0.95f, 0.95f, 0.95f);
	/// <summary>
	/// Grid spacing; the negative Y makes row N sit N*315 units below the root.
	/// </summary>
	public const float CARD_OFFSET_X = 155.0f;
	public const float CARD_OFFSET_Y = -315.0f;
	/// <summary>
	/// Passed to UIUtils.GetScrollingRowIndex when turning the scroll offset into the first row to
	/// draw.
	/// </summary>
	public const float CARD_OFFSCREEN_Y = -80f;
	public const float CARD_DOWN_DURATION = 0.05f;
	
	/// <summary>
	/// Sentinel for m_selectedSlotIndex meaning that no slot is under the pointer.
	/// </summary>
	private const int NOT_SELECTED = -1;
	private const float SCROLL_DURATION = 0.12f;
	private const float SCROLL_BOUND_OFFSET = 0.0f;
	private const float DEFAULT_STAT_POS_Y = -36.0f;
	private const float COMPARE_STAT_POS_Y = -49.0f;
	private const float MAX_SCROLL_BAR_Y = 500.0f;
	private const int VISIBLE_ROW = 5;
	private const int CARD_PER_ROW = 4;
	/// <summary>
	/// Seconds a card must be held without scrolling before a quick drag starts.
	/// </summary>
	private const float QUICK_SELECTION_DURATION = 0.6f;
	/// <summary>
	/// Extra downward shift for the empty guild placeholders and for the expand button, relative to
	/// a normal card cell.
	/// </summary>
	private const float EMPTY_CARD_OFFSET_Y = -10.0f;
	
	/// <summary>
	/// Full inventory in its display order; only a window of at most 20 of these is bound to pooled
	/// objects at a time.
	/// </summary>
	private List<PowerCardData> m_cardDataList;
	private List<PowerCard> m_powerCardList;
	/// <summary>
	/// Guild cards and their empty placeholders share indices and grid cells; each index shows one
	/// or the other.
	/// </summary>
	private List<PowerCard> m_guildCardList;
	private List<tk2dBaseSprite> m_emptyGuildCardList;
	/// <summary>
	/// Non-null while the detail view is open or a drag is in progress.
	/// </summary>
	private PowerCardData m_selectedCardData;
	private SORTING_OPTION m_sortType;
	
	/// <summary>
	/// True once a held card has turned into a drag, so PlayerCardRelease knows that it must finish
	/// that drag.
	/// </summary>
	private bool m_isQuickCardSelection;
	private PowerCard m_quickSelectedCard;
	/// <summary>
	/// Hold progress, normalised so that 1 equals QUICK_SELECTION_DURATION.
	/// </summary>
	private float m_quickSelectionTime;
	
	/// <summary>
	/// Remembered so the stop call hides the same controller, and so Update can aim it at the
	/// pointer each frame.
	/// </summary>
	private LightningController m_activeLightningController;
	private int[] m_equippedInfo;
	
	private bool m_isDragging;
	private int m_selectedSlotIndex;
	/// <summary>
	/// First grid row bound to the card pool, derived from the scroll position.
	/// </summary>
	private int m_scrollRow;
	private Color m_buttonDownColor;
	/// <summary>
	/// Created on the first drag, then paused and restarted on later drags.
	/// </summary>
	private Tweener m_powerDragTweener;
	/// <summary>
	/// Collected indices of cards equipped on any page, each listed once; it drives the "equipped
	/// elsewhere" state and the in-use sort.
	/// </summary>
	private List<int> m_equipCardIndexList;
	
	/// <summary>
	/// These flags keep the popup handlers from being added again each time a popup is opened.
	/// </summary>
	private bool m_isUpgradeCallbackAssigned;
	private bool m_isImbueCallbackAssigned;
	/// <summary>
	/// Guild membership is read once in Awake, and the layout built there depends on it.
	/// </summary>
	private bool m_hasGuild;

	
	protected override void Awake()
	{
		base.Awake();
		
		m_sortType = SORTING_OPTION.BY_COLOR;
		m_selectedSlotIndex = NOT_SELECTED;
		m_scrollRow = 0;
		m_selectedCardData = null;
		m_quickSelectedCard = null;
		m_cardDataList = new List<PowerCardData>();
		m_powerCardList = new List<PowerCard>();
		
		m_guildCardList = new List<PowerCard>(8);
		m_emptyGuildCardList = new List<tk2dBaseSprite>(8);
		
		m_equipCardIndexList = new List<int>(15);
		
		// The guild section sits above the player cards inside the scroll content; without a guild
		// it is hidden and the player cards move up to y = 0.
		m_hasGuild = GuildManager.Instance.GetHasGuild();
		Vector3 playerCardPos = m_playerCardRoot.localPosition;
		
		if (m_hasGuild)
		{
			m_guildCardRoot.gameObject.SetActive(true);
			m_cardTag.SetActive(true);
			
			int guildCardRow = 0;
			int guildCardCol = 0;
			
			// Lays out 8 guild cards in rows of CARD_PER_ROW, i.e. row 0 cols 0-3 and then row 1
			// cols 0-3.
			for (int i = 0; i < 8; i++)
			{
				GameObject newCardObj = GameObject.Instantiate(m_cardPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				newCardObj.transform.parent = m_guildCardRoot;
				Vector3 cardPos = GetPowerCardPosition(guildCardRow, guildCardCol);
				newCardObj.transform.localPosition = cardPos;
				
				PowerCard card = newCardObj.GetComponent<PowerCard>();
				m_guildCardList.Add(card);
				
				// Guild cards share the player-card input handlers; IsCardSelectable later limits
				// them to page 0.
				tk2dUIItem item = card.GetComponent<tk2dUIItem>(); 
				item.OnDownUIItem += PlayerCardDown;
				item.OnUpUIItem += PlayerCardUp;
				item.OnReleaseUIItem += PlayerCardRelease;
				item.OnClickUIItem += PlayerCardClicked;
				
				// Each guild cell also gets an empty placeholder, shown when the guild has fewer
				// cards than cells.
				GameObject newEmptyCardObj = GameObject.Instantiate(m_emptyGuildCardPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				newEmptyCardObj.transform.parent = m_guildCardRoot;
				cardPos.y += EMPTY_CARD_OFFSET_Y;
				newEmptyCardObj.transform.localPosition = cardPos;
				
				tk2dBaseSprite emptyCard = newEmptyCardObj.GetComponent<tk2dBaseSprite>();
				m_emptyGuildCardList.Add(emptyCard);
				
				if (++guildCardCol >= CARD_PER_ROW)
				{
					guildCardCol = 0;
					guildCardRow++;
				}
			}
		}
		else
		{
			m_cardTag.SetActive(false);
			m_guildCardRoot.gameObject.SetActive(false);
			playerCardPos.y = 0;
			m_playerCardRoot.localPosition = playerCardPos;
		}
		
		// Called for its side effects: it sets the title text and the tag label opacity for the
		// starting scroll position. The returned alpha is not used here.
		GetTitleSpritesAlpha();
		
		// max number of power cards is 20, create 20 instances
		for (int i = 0; i < 20; i++)
		{
			GameObject newCardObj = GameObject.Instantiate(m_cardPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			newCardObj.transform.parent = m_playerCardRoot;
			
			PowerCard card = newCardObj.GetComponent<PowerCard>();
			m_powerCardList.Add(card);
			
			tk2dUIItem item = card.GetComponent<tk2dUIItem>(); 
			item.OnDownUIItem += PlayerCardDown;
			item.OnUpUIItem += PlayerCardUp;
			item.OnReleaseUIItem += PlayerCardRelease;
			item.OnClickUIItem += PlayerCardClicked;
			
			// UpdateCardsPosition always binds the first drawn card to pool index 0 at column 0 of
			// the top drawn row, so this tag always marks the top-left visible card.
			if (i == 0)
			{
				newCardObj.tag = "PowerCard0";
			}
			
			// Pooled cards stay inactive until UpdateCardsPosition binds data to them.
			newCardObj.SetActive(false);
		}
		
		m_equippedInfo = new int[3];
		for (int i = 0; i < m_equippedInfo.Length; i++)
		{
			m_equippedInfo[i] = -1;
		}
		
		m_powerDragTweener = null;

		// The popup manager reports popup results through these callbacks, which
		// PopupUIUpdateCallback dispatches by popup type.
		m_popupManager.InitPopupManager(SCENE_TYPE.HIVE_MENU_SCENE);
		m_popupManager.PopupUIUpdateCallback += PopupUIUpdateCallback;
		m_popupManager.PopupUIDidEnterCallback += PopupUIDidEnterCallback;
		m_popupManager.PopupUIAboutToExitCallback += PopupUIAboutToExitCallback;
		
		// setup callbacks
		ParseManager.Instance.GainedNewCardsCallback += HandleGainedNewCardsCallback;
		
		// The page arrows stay hidden until this tutorial step is completed.
		bool tutorialCompeted = ParseManager.Instance.IsTutorialCompleted(Global.KEY_AFTER_USE_CARD);
		m_nextPageButton.gameObject.SetActive(tutorialCompeted);
		m_prevPageButton.gameObject.SetActive(tutorialCompeted);
		
		m_tutorialMenuManager.InitTutorialMenuManager(-1);
		m_guildDeckOverlay.InitGuildDeckTimerOverlay(m_popupManager);
		// When the guild deck timer refreshes, the overlay is removed so page 0 becomes usable.
		m_guildDeckOverlay.OnGuildDeckRefreshCallback += GuildDeckCountdownTimerCallback;
		
		// The expansion flash effect starts fully transparent.
		UIUtils.SetSpriteOpacity(m_cardCountEft, 0);
	}
	
	/// <summary>
	/// New cards rebuild and re-sort the whole list instead of inserting into it.
	/// </summary>
	private void HandleGainedNewCardsCallback(ParseManager manager)
	{
		Load();
	}
	
	/// <summary>
	/// ParseManager is a singleton outside this screen, so the handler is removed here; the null
	/// check covers teardown when the instance is already gone.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		if (ParseManager.Instance != null)
		{
			ParseManager.Instance.GainedNewCardsCallback -= HandleGainedNewCardsCallback;
		}
	}
	
	/// <summary>
	/// Order matters here: Load fills and sorts the list, the guild cards are bound, and only then
	/// does UpdatePowerSlotsPage equip the saved page and draw the grid.
	/// </summary>
	private void Start()
	{
		m_details.gameObject.SetActive(false);
		
		for (int i = 0; i < m_powerSlots.Count; i++)
		{
			m_powerSlots[i].PowerSlotShowInfoCallback += PowerSlotShowInfoCallback;
		}
		
		Load();
		
		UpdateGuildPowerCards();
		// The page count comes from the number of indicator sprites set up for the page indicator.
		m_pageIndicator.SetMaxPage(m_pageIndicator.m_pageIndicators.Length);
		
		// A stored page index past the current page count falls back to page 0.
		int equippedIndex = ParseManager.Instance.GetEquippedIndex();
		if (equippedIndex >= ParseManager.Instance.GetPowerPageCount())
			equippedIndex = 0;
		
		UpdatePowerSlotsPage(equippedIndex);
		
		// start tutorial for inventory menu
		m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.INVENTORY_MENU, true, true);
	}
	
	/// <summary>
	/// Runs in one of two modes each frame: tracking an active drag, or counting up a held card
	/// toward a quick drag.
	/// </summary>
	private void Update()
	{
		if (m_isDragging)
		{
			// get world position
			Vector2 pointerPosInWorld = m_camera.ScreenToWorldPoint(Input.mousePosition);;
			
			// update drag icon position
			m_powerDragIcon.transform.position = pointerPosInWorld;
			
			// check if pointer is over power slot
			bool isOverSlot = false;
			// Raycasts a zero-length ray at the pointer, which acts as a point test against 2D
			// colliders, and checks whether slot i was hit.
			for (int i = 0; i < m_powerSlots.Count; i++)
			{
				RaycastHit2D[] cols = Physics2D.RaycastAll(pointerPosInWorld, Vector2.zero);
				foreach (RaycastHit2D col in cols)
				{
					if (col.collider != null && col.transform == m_powerSlots[i].transform)
					{
						// Reacts only when the hovered slot changes, so the comparison, highlight
						// and sound fire once per slot entry and not every frame.
						if (m_selectedSlotIndex != i)
						{
							ShowStatComparisonLabels(i, m_selectedCardData);
							m_selectedSlotIndex = i;
							ShowSlotSelection(true, i);
							
							AudioManager.Instance.PlaySoundEffect(Audio.EQUIP_CARD_SLOT_SELECT);
						}
						
						isOverSlot = true;
						break;
					}
				}
			}
			
			// Once the pointer has left all slots, the comparison labels and highlight are cleared
			// a single time.
			if (!isOverSlot && m_selectedSlotIndex != NOT_SELECTED)
			{
				ShowStatComparisonLabels(0, null);
				m_selectedSlotIndex = NOT_SELECTED;
				
				ShowSlotSelection(false, 0);
			}
			
			if (m_activeLightningController != null)
			{
				m_activeLightningController.SetTarget(pointerPosInWorld);
			}
		}
		// progress quick selection is card is touched without drag
		else if (m_quickSelectedCard != null)
		{
			// Progress grows by deltaTime / 0.6, so it reaches 1 after about 0.6 s of holding; at
			// 60 fps that is about 36 frames.
			m_quickSelectionTime += Time.deltaTime / QUICK_SELECTION_DURATION;
			
			if (m_quickSelectionTime >= 1)
			{
				// Turns the hold into a drag: the scroll area is disabled so pointer motion drags
				// the card instead of scrolling, the card is scaled back up, and the lightning
				// starts from the card's position.
				m_isQuickCardSelection = true;
				m_selectedCardData = m_quickSelectedCard.PowerCardData;
				
				m_isDragging = true;
				m_scrollArea.enabled = false;
				
				PlayerCardUp(m_quickSelectedCard.GetComponent<tk2dUIItem>());
				SetPowerCardDraggingEffect(m_quickLightningController, m_quickSelectedCard.transform.position);
				ShowSlotIndicators(true);
			}
		}
	}
	
	/// <summary>
	/// Shows "count/cap" and turns red when UserPlayer reports the inventory over its limit.
	/// </summary>
	private void UpdateCardCountLabel()
	{		
		Color color = Color.white;
		if (Singleton<UserPlayer>.Instance.IsInventoryExceedsLimit())
		{
			color = Color.red;
		}
		
		m_cardCountLabel.text = m_cardDataList.Count.ToString() + "/" + ParseManager.Instance.GetInventoryCap().ToString();
		m_cardCountLabel.color = color;
	}
	
	/// <summary>
	/// Sizes the scroll content for at least 10 cards plus one extra cell for the expand button.
	/// For example, 13 cards gives ceil(14 / 4) = 4 rows, so 4 * 315 = 1260, plus the shared
	/// scrolling offset and the player root's offset below the guild section.
	/// </summary>
	private void UpdateScrollAreaContentLength()
	{	
		// calculate page length
		int totalCards = Mathf.Max(10, m_cardDataList.Count);
		int totalRow = Mathf.CeilToInt((totalCards + 1) / (float)CARD_PER_ROW);
		
		m_scrollArea.ContentLength = Mathf.Abs(totalRow * CARD_OFFSET_Y) + UIUtils.GetScrollingOffset() + Mathf.Abs(m_playerCardRoot.localPosition.y);
	}
	
	/// <summary>
	/// With a card, builds the equipped set as it would be with card2 in slotIndex and shows each
	/// stat's difference from the current stats. With null, hides every delta label and restores
	/// the default label positions.
	/// </summary>
	private void ShowStatComparisonLabels(int slotIndex, PowerCardData card2)
	{
		if (card2 != null)
		{	
			PowerCardData[] equipped = new PowerCardData[Singleton<UserPlayer>.Instance.EquippedPowers.Length];
			for (int i = 0; i < Singleton<UserPlayer>.Instance.EquippedPowers.Length; i++)
			{
				if (i != slotIndex)
				{
					if (Singleton<UserPlayer>.Instance.EquippedPowers[i] != null)
					{
						equipped[i] = new PowerCardData(Singleton<UserPlayer>.Instance.EquippedPowers[i]);
					}
				}
				else
				{
					equipped[i] = card2;
				}
			}
			
			// Comparison data is set only around CreateNewPlayerStat and cleared straight away, so
			// it does not remain in UserPlayer after the preview.
			Singleton<UserPlayer>.Instance.SetComparisonData(equipped);
			PlayerUnitStat newStat = Singleton<UserPlayer>.Instance.CreateNewPlayerStat();
			Singleton<UserPlayer>.Instance.SetComparisonData(null);
			
			PlayerUnitStat origStat = Singleton<UserPlayer>.Instance.UnitStat;
			
			// After Subtract, newStat holds the deltas. For example, 120 hp previewed against 100
			// hp shows "+20" in green; the int casts truncate, so a delta of 0.5 rounds to 0 and
			// hides the label.
			newStat.Subtract(origStat);
			
			// Each stat label with a non-zero delta moves down to COMPARE_STAT_POS_Y to make room
			// for its delta label.
			if (AssignValueToAddLabel(m_hpAddLabel, (int)newStat.m_hp))
			{
				m_statToolbar.SetStatLabelPosition(CARD_STAT_TYPE.HP, COMPARE_STAT_POS_Y);
			}
			if (AssignValueToAddLabel(m_energyAddLabel, (int)newStat.m_mana))
			{
				m_statToolbar.SetStatLabelPosition(CARD_STAT_TYPE.ENERGY, COMPARE_STAT_POS_Y);
			}
			if (AssignValueToAddLabel(m_attackAddLabel, (int)newStat.m_baseDamage))
			{
				m_statToolbar.SetStatLabelPosition(CARD_STAT_TYPE.BASE_DAMAGE, COMPARE_STAT_POS_Y);
			}
			if (AssignValueToAddLabel(m_weaponAddLabel, (int)newStat.m_weaponDamage))
			{
				m_statToolbar.SetStatLabelPosition(CARD_STAT_TYPE.WEAPON_DAMAGE, COMPARE_STAT_POS_Y);
			}
			if (AssignValueToAddLabel(m_arrowAddLabel, (int)newStat.m_arrowDamage))
			{
				m_statToolbar.SetStatLabelPosition(CARD_STAT_TYPE.ARROW_DAMAGE, COMPARE_STAT_POS_Y);
			}
			if (AssignValueToAddLabel(m_potionAddLabel, (int)newStat.m_hpPotionValue))
			{
				m_statToolbar.SetStatLabelPosition(CARD_STAT_TYPE.POTION_VALUE, COMPARE_STAT_POS_Y);
			}
			if (AssignValueToAddLabel(m_crystalAddLabel, (int)newStat.m_manaPotionValue))
			{
				m_statToolbar.SetStatLabelPosition(CARD_STAT_TYPE.CRYSTAL_VALUE, COMPARE_STAT_POS_Y);
			}
		}
		else
		{
			m_hpAddLabel.gameObject.SetActive(false);
			m_attackAddLabel.gameObject.SetActive(false);
			m_energyAddLabel.gameObject.SetActive(false);
			m_arrowAddLabel.gameObject.SetActive(false);
			m_weaponAddLabel.gameObject.SetActive(false);
			m_potionAddLabel.gameObject.SetActive(false);
			m_crystalAddLabel.gameObject.SetActive(false);
			
			m_statToolbar.SetStatLabelsPosition(DEFAULT_STAT_POS_Y);
		}
	}
	
	/// <summary>
	/// Returns true when the label is shown. Positive values get a "+" prefix, negative values
	/// already carry their minus sign from ToString, and zero hides the label.
	/// </summary>
	private bool AssignValueToAddLabel(tk2dTextMesh label, int value)
	{
		bool result = true;
		label.gameObject.SetActive(true);
		
		if (value > 0) 
		{
			label.color = Color.green;
			label.text = "+" + value;
		}
		else if (value < 0)
		{
			label.color = Color.red;
			label.text = value.ToString();
		}
		else
		{
			result = false;
			label.gameObject.SetActive(false);
		}
		
		return result;
	}
	
	/// <summary>
	/// Closes the detail view if one is open, and otherwise leaves for the main menu. Code paths
	/// pass null to skip the click sound.
	/// </summary>
	public void BackButtonClicked(tk2dUIItem item)
	{
		// button sound
		if (item != null)
		{
			ButtonClicked(item);
		}
		
		if (m_selectedCardData != null)
		{
			m_selectedCardData = null;
			// Restores the grid, its collider and the scroll bar that ShowCardDetailView hid.
			m_scrollArea.contentContainer.gameObject.SetActive(true);
			m_scrollArea.GetComponent<Collider2D>().enabled = true;
			
			m_scrollBar.gameObject.SetActive(true);
			
			m_cardCountLabel.transform.parent.gameObject.SetActive(true);
   	    	m_details.gameObject.SetActive(false);
   	    	UpdateCardsPosition();
   	    	
			// Clears any slot preview left over from a drag.
			ShowStatComparisonLabels(0, null);
			m_selectedSlotIndex = NOT_SELECTED;
			ShowSlotSelection(false, 0);
   	    	
			ShowSlotIndicators(false);
   	    	
			FadeTitleSprites(true);
			
			SetNavigationButtonsVisible(true);
			
			// start tutorial for inventory menu
			m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.INVENTORY_MENU, true, true);
		}
		else
		{
			// When offline, the inventory list is saved through ParseManager before the scene
			// changes.
			if (!ParseManager.Instance.GetIsOnline())
			{
				ParseManager.Instance._SaveInventoryCardList();
			}
		
			LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE, true);
		}
	}
	
	/// <summary>
	/// Only unlocked slots animate when shown, and all indicators stop when hidden.
	/// </summary>
	private void ShowSlotIndicators(bool show)
	{
		if (show)
		{
			for (int i = 0; i < m_slotIndicators.Count; i++)
			{
				if (m_powerSlots[i].IsUnlocked)
				{
					m_slotIndicators[i].PlayAnim(false);
				}
			}
		}
		else
		{
			for (int i = 0; i < m_slotIndicators.Count; i++)
			{
				m_slotIndicators[i].StopAnim();
			}
		}
	}
	
	private void ShowSlotSelection(bool show, int index)
	{
		if (show)
		{
			// Scale is reset only when the frame first appears, so moving between slots keeps the
			// frame's current scale.
			if (!m_slotSelection.gameObject.activeSelf)
			{
				m_slotSelection.gameObject.SetActive(true);
				m_slotSelection.scale = Vector3.one;
			}
			
			m_slotSelection.transform.localPosition = m_powerSlots[index].transform.localPosition;
		}
		else
		{
			m_slotSelection.scale = Vector3.one;
			m_slotSelection.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Puts card into slotIndex for the current page; a null card empties the slot, as disenchant
	/// does. The previous occupant is reset first, then UserPlayer is updated before any UI is
	/// refreshed.
	/// </summary>
	private void EquipCardOnSlot(PowerCardData card, int slotIndex)
	{
		if (m_powerSlots[slotIndex].PowerCardData != null)
		{
			m_powerSlots[slotIndex].PowerCardData.Reset();
		}
		
		// equip
		Singleton<UserPlayer>.Instance.SetEquippedPower(card, slotIndex);
		Singleton<UserPlayer>.Instance.UpdateTotalManaReduction();
		
		// The other filled slots are set again with their own data so they redraw after the
		// equipped set changed.
		for (int i = 0; i < m_powerSlots.Count; i++)
		{
			if (i != slotIndex && m_powerSlots[i].PowerCardData != null)
			{
				m_powerSlots[i].SetPowerCardData(m_powerSlots[i].PowerCardData);
			}
		}
		
		// update UI
		m_powerSlots[slotIndex].SetPowerCardData(card);
		
		m_selectedSlotIndex = NOT_SELECTED;
		
		m_statToolbar.UpdateStatToolbar();
		
		// update the cards bonus felt
		UpdateEquippedCardsColorBonus();
		// Rebuilt because the set of equipped cards across pages may have changed.
		UpdateEquipIndexList();
	}
	
	private void UpdateEquippedCardsColorBonus()
	{
		// TOTAL means the equipped cards share no single colour, which hides the bonus display.
		POWER_CARD_COLOR cardColor = Singleton<UserPlayer>.Instance.GetPowerCardsMatchingColor();
		if (cardColor != POWER_CARD_COLOR.TOTAL)
		{
			// update UI
			m_cardBonusIcon.transform.parent.gameObject.SetActive(true);
			m_cardFillLight.gameObject.SetActive(true);
			
			switch (cardColor)
			{
				case POWER_CARD_COLOR.BLUE:
					m_cardBonusIcon.SetSprite("icon_energy");
					m_cardFillLight.SetSprite("ui_toolbar_flt_blue");
					break;
				case POWER_CARD_COLOR.GREEN:
					m_cardBonusIcon.SetSprite("icon_weapon");
					m_cardFillLight.SetSprite("ui_toolbar_flt_green");
					break;
				case POWER_CARD_COLOR.PURPLE:
					m_cardBonusIcon.SetSprite("icon_melee");
					m_cardFillLight.SetSprite("ui_toolbar_flt_purple");
					break;
				case POWER_CARD_COLOR.RED:
					m_cardBonusIcon.SetSprite("icon_hp");
					m_cardFillLight.SetSprite("ui_toolbar_flt_red");
					break;
				case POWER_CARD_COLOR.YELLOW:
					m_cardBonusIcon.SetSprite("icon_arrow");
					m_cardFillLight.SetSprite("ui_toolbar_flt_orange");
					break;
			}
			
			// Shown as a percentage, e.g. a bonus of 10 reads "+10%".
			int bonus = Singleton<UserPlayer>.Instance.CalculateCardBonusValue(cardColor);
			m_cardBonusLabel.text = "+" + bonus.ToString() + "%";
		}
		else
		{
			m_cardFillLight.gameObject.SetActive(false);
			m_cardBonusIcon.transform.parent.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Opening the card that is already shown does nothing. Otherwise it swaps the grid for the
	/// detail panel and disables the scroll collider so taps no longer reach the cards underneath.
	/// </summary>
	private void ShowCardDetailView(PowerCardData card)
	{
		if (m_selectedCardData == card)
			return;
		
		m_selectedCardData = card;
		UpdateCardDetailsView();
		
		m_cardCountLabel.transform.parent.gameObject.SetActive(false);
		
		m_scrollArea.contentContainer.gameObject.SetActive(false);
		m_scrollArea.GetComponent<Collider2D>().enabled = false;
		
		m_scrollBar.gameObject.SetActive(false);
		
		SetNavigationButtonsVisible(false);
		
		m_details.gameObject.SetActive(true);
		
		if (card.m_rarity != POWER_CARD_RARITY.LEGENDARY)
			m_equipTag.SetSprite("card_inuse_b");
		else
			m_equipTag.SetSprite("card_inuse_b_legen");
		
		
		// Same condition that CardDetailButtonDown uses to allow a drag, so slot indicators only
		// pulse when the card can actually be dragged, and only when it is not already equipped on
		// this page.
		if (m_pageIndicator.CurrentPage != 0 || GuildManager.Instance.GetHasGuild())
		{
			ShowSlotIndicators(GetPowerSlotIndex(card) < 0);
		}
		FadeTitleSprites(false);
	}
	
	/// <summary>
	/// Refreshes the detail panel for m_selectedCardData: the upgrade hint, the action buttons, the
	/// in-use tags and the upgrade button label.
	/// </summary>
	private void UpdateCardDetailsView()
	{
		m_cardDetail.SetDetails(m_selectedCardData);
		
		int[] smallCount = ParseManager.Instance.GetSmallColorSparks();
		int[] bigCount = ParseManager.Instance.GetBigColorSparks();
		bool hasUpgradeRequirement = false;
		
		// The hint needs a card that is not at max level and not a guild card, plus enough small
		// and big sparks of the card's colour; the spark arrays are indexed by colour, and gold is
		// not checked.
		if (!m_selectedCardData.GetIsMaxLevel() && !m_selectedCardData.GetIsGuildCard())
		{
			int goldReq, smallReq, bigReq;
			PowerCardFactory.GetLevelUpResources(m_selectedCardData.m_rarity, (int)m_selectedCardData.m_level, out goldReq, out smallReq, out bigReq);
				
			if (smallCount[(int)m_selectedCardData.m_color] >= smallReq && bigCount[(int)m_selectedCardData.m_color] >= bigReq)
			{
				hasUpgradeRequirement = true;
			}
		}
		
		m_upgradableIcon.gameObject.SetActive(hasUpgradeRequirement);
		
		// Guild cards cannot be upgraded, runed, enchanted or disenchanted here, so all four
		// buttons hide for them.
		m_upgradeButton.gameObject.SetActive(!m_selectedCardData.GetIsGuildCard());
		m_runeButton.gameObject.SetActive(!m_selectedCardData.GetIsGuildCard());
		
		m_enchantButton.gameObject.SetActive(!m_selectedCardData.GetIsGuildCard());
		m_disenchantButton.gameObject.SetActive(!m_selectedCardData.GetIsGuildCard());
		
		// "ui_card_inuse" marks a card equipped on this page, and "ui_card_inuse_02" marks one
		// equipped only on another page. A localized image is tried first, with the default sprite
		// as fallback.
		int equipIndex = GetPowerSlotIndex(m_selectedCardData);
		if (equipIndex >= 0)
		{
			m_cardDetailEquipTag.gameObject.SetActive(true);
			if (m_cardDetailEquipTag.TryGetLocalizedAsset("ui_card_inuse", "LocalizedImage") == false)
			{
				m_cardDetailEquipTag.SetSprite("ui_card_inuse");
			}
			
			m_equipTag.gameObject.SetActive(true);
		}
		else
		{
			if (m_equipCardIndexList.IndexOf(m_selectedCardData.m_collectedIndex) >= 0)
			{
				m_cardDetailEquipTag.gameObject.SetActive(true);
				if (m_cardDetailEquipTag.TryGetLocalizedAsset("ui_card_inuse_02", "LocalizedImage") == false)
				{
					m_cardDetailEquipTag.SetSprite("ui_card_inuse_02");
				}
			}
			else
			{
				m_cardDetailEquipTag.gameObject.SetActive(false);
			}
			
			m_equipTag.gameObject.SetActive(false);	
		}
		
		// Label priority is max, then evolve (at an evolve level that is not yet evolved), then
		// upgrade; UpgradeButtonClicked follows the same order.
		if (m_selectedCardData.GetIsMaxLevel())
		{
			m_upgradeLabel.text = Language.Get("ui_max", "Common").ToUpper();
		}
		else if (m_selectedCardData.GetIsEvolveLevel() && !m_selectedCardData.GetIsCardEvolved())
		{
			m_upgradeLabel.text = Language.Get("ui_evolve", "Common").ToUpper();
		}

        else
        {
            m_upgradeLabel.text = Language.Get("ui_upgrade", "Common").ToUpper();
        }
	}
	
	/// <summary>
	/// Fading in goes to the alpha that the current scroll position dictates, not to 1, so the
	/// title matches what scrolling would show.
	/// </summary>
	private void FadeTitleSprites(bool isFadeIn)
	{
		float destAlphaValue = 0;
		if (isFadeIn)
			destAlphaValue = GetTitleSpritesAlpha();
		
		for (int i = 0; i < m_titleSprites.Count; i++)
		{
			// sprite is declared inside the loop body, so each tween's lambdas capture their own
			// sprite.
			tk2dBaseSprite sprite = m_titleSprites[i];
			
			Color colSprite = sprite.color;
			colSprite.a = destAlphaValue;
			DOTween.To(()=> sprite.color, x=> sprite.color = x, colSprite, m_fadeDuration).SetEase(Ease.Linear);
		}
		
		Color colLabel = m_titleLabel.color;
		colLabel.a = destAlphaValue;
		DOTween.To(()=> m_titleLabel.color, x=> m_titleLabel.color = x, colLabel, m_fadeDuration).SetEase(Ease.Linear);
	}
	
	/// <summary>
	/// A non-null controller starts the drag visuals at targetPos; null stops them and hides
	/// whichever controller was active.
	/// </summary>
	private void SetPowerCardDraggingEffect(LightningController lightningController, Vector3 targetPos = default(Vector3))
	{
		if (lightningController != null)
		{
			// get world position
			Vector2 pointerPosInWorld = m_camera.ScreenToWorldPoint(Input.mousePosition);
			
			// update drag icon position
			m_powerDragIcon.transform.position = pointerPosInWorld;
			m_powerDragIcon.gameObject.SetActive(true);
			// The spin restarts from a fixed angle, then the incremental loop turns the icon by
			// another -30 degrees every BTN_SCALE_DURATION, indefinitely.
			m_powerDragIcon.transform.localEulerAngles = new Vector3(0f, 0f, 360f);
			
			// start rotation tweening
			if (m_powerDragTweener != null)
			{
				m_powerDragTweener.Restart(true);
				m_powerDragTweener.Play();
			}
			else
			{
				m_powerDragTweener = m_powerDragIcon.transform.DOLocalRotate(new Vector3(0f, 0f, -30f), BTN_SCALE_DURATION, RotateMode.Fast).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
			}
			
			// start lightning
			if (lightningController.m_startPosList.Count == 1)
			{
				lightningController.m_startPosList[0] = targetPos;
			}
			else
			{
				Vector2 pos = targetPos;
				lightningController.m_startPosList[0] = new Vector2(pos.x - 270, pos.y + 200);
				lightningController.m_startPosList[1] = new Vector2(pos.x + 270, pos.y + 200);
				lightningController.m_startPosList[2] = new Vector2(pos.x - 270, pos.y - 220);
				lightningController.m_startPosList[3] = new Vector2(pos.x + 270, pos.y - 220);
			}
			
			lightningController.ShowLightning(pointerPosInWorld);
			AudioManager.Instance.PlayLoopSound(LoopAudio.HUD_POWER_CARD_DRAG);
		}
		else
		{
			// stop rotation tweening
			m_powerDragTweener.Pause();
			
			// stop lightning
			m_activeLightningController.HideLightning();
			AudioManager.Instance.StopLoopSound(LoopAudio.HUD_POWER_CARD_DRAG);
			
			m_powerDragIcon.gameObject.SetActive(false);
		}
		
		// Assigned last, so the stop branch above still sees the controller that was started
		// earlier.
		m_activeLightningController = lightningController;
	}
	
	/// <summary>
	/// Returns the title alpha for the current scroll offset and also sets the title text and the
	/// tag label opacity. Alpha is 1 - clamp(|top| / m_titleFadeOutY, 0, 1); with a threshold of
	/// 60, a top at 30 gives 0.5 and a top at 90 gives 0.
	/// </summary>
	private float GetTitleSpritesAlpha()
	{
		float destAlphaValue = 0f;
		bool isTagActive = false;
		
		float playerCardTopMost = m_scrollArea.contentContainer.transform.localPosition.y;
		
		m_titleLabel.text = Language.Get("ui_inventory", "Common").ToUpper();
		
		if (m_hasGuild)
		{
			float guildCardTopMost = m_scrollArea.contentContainer.transform.localPosition.y + m_guildCardRoot.localPosition.y;
			// check if guild cards are visible
			if (guildCardTopMost <= m_titleFadeOutY)
			{
				m_titleLabel.text = Language.Get("ui_guild", "Common").ToUpper();
				playerCardTopMost = guildCardTopMost;
			}
			else
			{
				isTagActive = true;
				playerCardTopMost = m_scrollArea.contentContainer.transform.localPosition.y + m_playerCardRoot.localPosition.y ;
				
			}
		}
		
		destAlphaValue = Mathf.Abs(playerCardTopMost) / m_titleFadeOutY;
		destAlphaValue = Mathf.Clamp(destAlphaValue, 0.0f, 1.0f);
		destAlphaValue = 1.0f - destAlphaValue;
		
		// When the guild section has scrolled past, the tag label takes the inverse alpha, so it
		// appears as the title fades.
		if (isTagActive)
		{
			float alpha = 1.0f - destAlphaValue;
			UIUtils.SetLabelOpacity(m_cardTagLabel, alpha);
		}
		else
		{
			UIUtils.SetLabelOpacity(m_cardTagLabel, 1);
		}
		
		return destAlphaValue;
	}
	
	private void SetTitleSpritesAlpha(float value)
	{
		for (int i = 0; i < m_titleSprites.Count; i++)
		{
			Color col = m_titleSprites[i].color;
			col.a = value;
			m_titleSprites[i].color = col;
		}
		
		Color col2 = m_titleLabel.color;
		col2.a = value;
		m_titleLabel.color = col2;
	}
	
	private void UpdateTitleSpritesAlpha()
	{	
		float destAlphaValue = GetTitleSpritesAlpha();
		
		SetTitleSpritesAlpha(destAlphaValue);
	}
	
	private void UpdateCardsPosition()
	{
		UpdateCardsPosition(m_scrollRow);
	}
	
	/// <summary>
	/// Binds the pool to the rows starting at scrollRow, updates the equip markers on the guild and
	/// player cards, and places the expand button. Selection frames are hidden first and then
	/// re-shown only on cards that are equipped now.
	/// </summary>
	private void UpdateCardsPosition(int scrollRow)
	{
		// hide selections
		for (int i = 0; i < m_cardSelections.Length; i++)
		{
			m_cardSelections[i].gameObject.SetActive(false);
			m_guildCardSelections[i].gameObject.SetActive(false);
		}
		
		int[] smallCount = ParseManager.Instance.GetSmallColorSparks();
		int[] bigCount = ParseManager.Instance.GetBigColorSparks();
		
		// calculate which row to start rendering from based on current scroll index
		int cardIndex = scrollRow * CARD_PER_ROW;
		// Draws at most 20 cards (5 rows of 4). For example, with scrollRow 3 and 30 cards it
		// draws list indices 12-29, i.e. 18 cards on rows 3-7, and pool objects 18-19 are hidden.
		int numOfCardsToDraw = Mathf.Min(m_cardDataList.Count, cardIndex + 20);
		
		int curRowIdx = scrollRow;
		int curColIdx = 0;
		int powerCardIdx = 0;
		
		// Guild cards keep fixed cells, so only their equip state and frames are refreshed.
		for (int i = 0; i < m_guildCardList.Count; i++)
		{
			if (m_guildCardList[i].PowerCardData != null)
			{
				int powerSlotIndex = GetPowerSlotIndex(m_guildCardList[i].PowerCardData);
				if (powerSlotIndex >= 0)
				{
					m_guildCardList[i].SetCardState(CARD_STATE.CURRENT_EQUIP);
					m_guildCardSelections[powerSlotIndex].gameObject.SetActive(true);
					
					m_guildCardSelections[powerSlotIndex].transform.parent = m_guildCardList[i].transform;
					m_guildCardSelections[powerSlotIndex].transform.localScale = Vector3.one;
					m_guildCardSelections[powerSlotIndex].transform.localPosition = Vector3.zero;
					
					if (m_guildCardList[i].Rarity != POWER_CARD_RARITY.LEGENDARY)
						m_guildCardSelections[powerSlotIndex].SetSprite("card_inuse");
					else
						m_guildCardSelections[powerSlotIndex].SetSprite("card_inuse_legen");
				}
				else
				{
					m_guildCardList[i].SetCardState(CARD_STATE.VIEWED);
				}
			}
		}
		
		// update power cards
		for (int i = cardIndex; i < numOfCardsToDraw; i++)
		{
			PowerCard card = m_powerCardList[powerCardIdx];
			card.gameObject.SetActive(true);
			card.SetPowerCardData(m_cardDataList[i]);
			card.transform.localPosition = GetPowerCardPosition(curRowIdx, curColIdx);
			
			powerCardIdx++;
			
			// Same spark check as UpdateCardDetailsView: not at max level, and enough small and
			// big sparks of the card's colour.
			bool canUpgrade = false;
			
			if (!card.IsMaxLevel)
			{
				int goldReq, smallReq, bigReq;
				PowerCardFactory.GetLevelUpResources(card.Rarity, card.LevelIndex, out goldReq, out smallReq, out bigReq);
				
				if (smallCount[(int)card.PowerColor] >= smallReq && bigCount[(int)card.PowerColor] >= bigReq)
				{
					canUpgrade = true;
				}
			}
			
			card.SetUpgradableIconVisible(canUpgrade);
			
			int equipIndex = GetPowerSlotIndex(m_cardDataList[i]);
			if (equipIndex >= 0)
			{
				card.SetCardState(CARD_STATE.CURRENT_EQUIP);
				m_cardSelections[equipIndex].gameObject.SetActive(true);
				
				m_cardSelections[equipIndex].transform.parent = card.transform;
				m_cardSelections[equipIndex].transform.localScale = Vector3.one;
				m_cardSelections[equipIndex].transform.localPosition = Vector3.zero;
				
				if (card.Rarity != POWER_CARD_RARITY.LEGENDARY)
					m_cardSelections[equipIndex].SetSprite("card_inuse");
				else
					m_cardSelections[equipIndex].SetSprite("card_inuse_legen");
			}
			else if (m_equipCardIndexList.IndexOf(m_cardDataList[i].m_collectedIndex) >= 0)
			{
				card.SetCardState(CARD_STATE.OTHER_EQUIP);
			}
			else if (card.CardState != CARD_STATE.LOCKED && card.CardState != CARD_STATE.NEW)
			{
				card.SetCardState(CARD_STATE.VIEWED);
			}
			
			if (++curColIdx >= CARD_PER_ROW)
			{
				curColIdx = 0;
				curRowIdx++;
			}
			
			// Records the card's current position in the sorted list.
			m_cardDataList[i].SetCardIndex(i);
		}
		
		// hide remaining cards
		for (int i = powerCardIdx; i < m_powerCardList.Count; i++)
		{
			m_powerCardList[i].SetPowerCardData(null);
			m_powerCardList[i].gameObject.SetActive(false);
		}
		
		// check to see if it is the last page
		if (numOfCardsToDraw == m_cardDataList.Count)
		{
			// show expand button
			m_upgradeCapButton.gameObject.SetActive(true);
			m_upgradeCapButton.transform.localPosition = new Vector2(curColIdx * CARD_OFFSET_X, curRowIdx * CARD_OFFSET_Y + EMPTY_CARD_OFFSET_Y);
		}
		else
		{
			// hide expand button
			m_upgradeCapButton.gameObject.SetActive(false);
		}
		
	}
	
	/// <summary>
	/// Switches the equip slots to page: it shows the guild overlay if needed, scrolls, saves the
	/// page index, equips the page's cards and redraws.
	/// </summary>
	private void UpdatePowerSlotsPage(int page)
	{
		m_guildDeckOverlay.gameObject.SetActive(false);
		
		// Page 0 scrolls up to the guild section and shows an overlay when the player has no guild
		// or when the guild deck is on its countdown.
		if (page == 0)
		{
			ScrollToTop(true);
			
			if (!GuildManager.Instance.GetHasGuild())
			{
				// display guild join required overlay
				m_guildDeckOverlay.gameObject.SetActive(true);
				m_guildDeckOverlay.SetIsGuildDeckAvailable(false);
			}
			else if (!ParseManager.Instance.IsGuildDeckAvailable())
			{
				// display guild deck countdown overlay
				m_guildDeckOverlay.gameObject.SetActive(true);
				m_guildDeckOverlay.SetIsGuildDeckAvailable(true);
			}
		}
		else if (m_pageIndicator.CurrentPage == 0)
		{
			ScrollToTop(false);
		}
		
		UIUtils.UpdatePowerSlotsLockState(m_powerSlots, page);
		 
		ParseManager.Instance.SetEquippedIndex(page);
		PowerCardData[] cards = ParseManager.Instance.GetEquippedPowers(page);
		for (int i = 0; i < cards.Length; i++)
		{
			EquipCardOnSlot(cards[i], i);
		}
		
		// Set before UpdateCardsPosition because GetPowerSlotIndex reads CurrentPage.
		m_pageIndicator.SetPage(page);
		
		UpdateCardsPosition();
	}
	
	/// <summary>
	/// For example, row 1, col 2 maps to (310, -315).
	/// </summary>
	private Vector2 GetPowerCardPosition(int row, int col)
	{
		return new Vector2(col * CARD_OFFSET_X, row * CARD_OFFSET_Y);
	}
	
	/// <summary>
	/// Returns the slot on the current page that holds card, or -1. A match needs the same
	/// collected index; on pages other than 0 a non-guild card needs nothing more, and in every
	/// other case the user id must match too.
	/// </summary>
	private int GetPowerSlotIndex(PowerCardData card)
	{
		for (int i = 0; i < Singleton<UserPlayer>.Instance.EquippedPowers.Length; i++)
		{
			if (Singleton<UserPlayer>.Instance.EquippedPowers[i] != null)
			{
				if (card.m_collectedIndex == Singleton<UserPlayer>.Instance.EquippedPowers[i].m_collectedIndex)
				{
					if (m_pageIndicator.CurrentPage != 0 && !card.GetIsGuildCard())
					{
						return i;
					}
					
					if (card.GetUserId() == Singleton<UserPlayer>.Instance.EquippedPowers[i].GetUserId())
					{
						return i;
					}
				}
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Page 0 entries count only when they belong to this user, so guild cards from other members
	/// never appear in the list.
	/// </summary>
	private void UpdateEquipIndexList()
	{
		m_equipCardIndexList.Clear();
		
		int pageCount = ParseManager.Instance.GetPowerPageCount();
		
		for (int page = 0; page < pageCount; page++)
		{
			PowerCardData[] equippedCards = ParseManager.Instance.GetEquippedPowers(page);
			for (int i = 0; i < equippedCards.Length; i++)
			{
				if (equippedCards[i] != null && m_equipCardIndexList.IndexOf(equippedCards[i].m_collectedIndex) < 0)
				{
					if (page != 0 || (ParseManager.Instance.GetUserId() == equippedCards[i].GetUserId()))
					{
						m_equipCardIndexList.Add(equippedCards[i].m_collectedIndex);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Colliders are toggled along with the fade so hidden buttons cannot be tapped.
	/// </summary>
	private void SetNavigationButtonsVisible(bool visible)
	{
		Collider2D nextButtonCol = m_nextPageButton.GetComponent<Collider2D>();
		Collider2D prevButtonCol = m_prevPageButton.GetComponent<Collider2D>();
		
		if (visible)
		{
			DOTweenUtils.FadeIn(m_nextPageButton, m_fadeDuration);
			DOTweenUtils.FadeIn(m_prevPageButton, m_fadeDuration);
		}
		else
		{
			DOTweenUtils.FadeOut(m_nextPageButton, m_fadeDuration, false, 0, Ease.OutQuad);
			DOTweenUtils.FadeOut(m_prevPageButton, m_fadeDuration, false, 0, Ease.OutQuad);
		}
		
		nextButtonCol.enabled = visible;
		prevButtonCol.enabled = visible;
	}
	
	/// <summary>
	/// Null means an empty pool cell. Guild cards are only selectable while page 0 is shown.
	/// </summary>
	private bool IsCardSelectable(PowerCardData cardData)
	{		
		if (cardData == null)
			return false;
		
		if (m_pageIndicator.CurrentPage != 0 && cardData.GetIsGuildCard())
		{
			Debug.Log("Guild deck isn't selected");
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Binds the first guild cards to cells and shows placeholders in the rest; guild cards beyond
	/// the pool size are not shown. Without a guild the pool is empty and nothing happens.
	/// </summary>
	private void UpdateGuildPowerCards()
	{		
		for (int i = 0; i < m_guildCardList.Count; i++)
		{
			if (i < GuildManager.Instance.GuildCardList.Count)
			{
				// set guild cards and show appropriately
				m_guildCardList[i].gameObject.SetActive(true);
				m_emptyGuildCardList[i].gameObject.SetActive(false);
				
				m_guildCardList[i].SetPowerCardData(GuildManager.Instance.GuildCardList[i]);
			}
			else
			{
				// replace with empty card
				m_emptyGuildCardList[i].gameObject.SetActive(true);
				m_guildCardList[i].gameObject.SetActive(false);
				
				// set null card to hide card preview
				m_guildCardList[i].SetPowerCardData(null);
			}
		}
	}
	
	/// <summary>
	/// Equips into the hovered slot, then waits one frame at a time until the save finishes. On
	/// success it closes the detail view and re-sorts without scrolling; on failure only the
	/// progress UI is removed.
	/// </summary>
	private IEnumerator CardDetailButtonUpCoroutine()
	{
		ShowProgressUI();
		
		EquipCardOnSlot(m_selectedCardData, m_selectedSlotIndex);
		m_selectedSlotIndex = NOT_SELECTED;
		
		AudioManager.Instance.PlaySoundEffect(Audio.CARD_EQUIP);
		
		ParseResult result = new ParseResult();
		StartCoroutine(ParseManager.Instance.SaveUser(result));
		
		while (!result.IsCompleted)
		{
			yield return null;
		}
		
		HideProgressUI();
		
		if (result.Success)
		{
			// This must run before SortCardList, because BackButtonClicked clears
			// m_selectedCardData and SortCardList refuses to sort while a card is selected.
			BackButtonClicked(null);
			SortCardList(m_sortType, false);
		}
	}
	
	/// <summary>
	/// Arms a quick drag only after the "tut_after_equip_card" tutorial, for a selectable card that
	/// is not equipped on this page, under the same page/guild condition as a detail drag. An
	/// unselectable guild card shows a message instead.
	/// </summary>
	private void PlayerCardDown(tk2dUIItem item)
	{
		// reset quick selection process time
		m_quickSelectionTime = 0;
		
		PowerCard card = item.GetComponent<PowerCard>();
		if (ParseManager.Instance.IsTutorialCompleted("tut_after_equip_card"))
		{
			if (IsCardSelectable(card.PowerCardData))
			{
				// select card if it is not equiped yet
				int equipIndex = GetPowerSlotIndex(card.PowerCardData);
				if (equipIndex < 0)
				{
					if (m_pageIndicator.CurrentPage != 0 || GuildManager.Instance.GetHasGuild())
					{
						m_quickSelectedCard = card;
					}
				}
			}
			else if (card.PowerCardData != null && card.PowerCardData.GetIsGuildCard())
			{
				m_popupManager.ShowBasicMessagePopup(Language.Get("msg_guild_card_not_available", "Message"), null, true);
			}
		}
		
		item.transform.DOScale(CARD_DOWN_SCALE, CARD_DOWN_DURATION).SetEase(Ease.Linear);
	}
	
	private void PlayerCardUp(tk2dUIItem item)
	{
		item.transform.DOScale(Vector3.one, CARD_DOWN_DURATION).SetEase(Ease.Linear);
	}
	
	/// <summary>
	/// Ignored during a drag, so releasing a drag does not also open the detail view.
	/// </summary>
	public void PlayerCardClicked(tk2dUIItem item)
	{	
		if (m_isDragging)
			return;
		
		PowerCard card = item.GetComponent<PowerCard>();
		if (IsCardSelectable(card.PowerCardData))
		{
			ShowCardDetailView(card.PowerCardData);
			
			bool sendParseUpdate = false;
			
			if (!card.PowerCardData.GetIsGuildCard())
			{
				// Guild cards never change state here. A player card reports a state change to the
				// server once.
				sendParseUpdate = card.SetCardState(CARD_STATE.VIEWED);
			}
			
			if (sendParseUpdate)
			{
				// viewed for the first time, update status on server
				ParseManager.Instance.UpdateCardFromInventory(card.PowerCardData);
			}
			
			// start tutorial for inventory cards menu
			m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.INVENTORY_CARD_MENU, true, true);
		}
		
		AudioManager.Instance.PlaySoundEffect(Audio.CARD_CLICK);
	}
	
	/// <summary>
	/// Finishes a quick drag: it equips if a slot is hovered and otherwise drops the selection.
	/// Clearing m_quickSelectedCard also cancels a hold released before the 0.6 s mark.
	/// </summary>
	private void PlayerCardRelease(tk2dUIItem item)
	{
		if (m_isQuickCardSelection)
		{
			if (m_selectedSlotIndex != NOT_SELECTED)
			{
				StartCoroutine(CardDetailButtonUpCoroutine());
			}
			else
			{
				m_selectedCardData = null;
			}
			
			m_scrollArea.enabled = true;
			m_isDragging = false;
			SetPowerCardDraggingEffect(null);
			ShowSlotIndicators(false);
			
			m_isQuickCardSelection = false;
		}
		
		m_quickSelectedCard = null;
	}
	
	/// <summary>
	/// Starts a drag from the detail view's card. The condition matches the one that
	/// ShowCardDetailView uses for the slot indicators.
	/// </summary>
	public void CardDetailButtonDown(tk2dUIItem item)
	{
		int equipIndex = GetPowerSlotIndex(m_selectedCardData);
		if (equipIndex < 0)
		{
			if (m_pageIndicator.CurrentPage != 0 || GuildManager.Instance.GetHasGuild())
			{
				m_isDragging = true;
				
				SetPowerCardDraggingEffect(m_lightningController, item.transform.position);
			}
		}
	}
	
	/// <summary>
	/// m_selectedCardData is left set here, so the detail view stays open unless the equip save
	/// succeeds.
	/// </summary>
	public void CardDetailButtonUp(tk2dUIItem item)
	{
		if (m_isDragging)
		{
			if (m_selectedSlotIndex != NOT_SELECTED)
			{
				StartCoroutine(CardDetailButtonUpCoroutine());
			}
			
			m_isDragging = false;
			SetPowerCardDraggingEffect(null);
		}
	}
	
	public void UpgradeInventoryCapButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		if (!ParseManager.Instance.IsInventoryCapMax())
		{
			PopupExpandUI popup = (PopupExpandUI)m_popupManager.GetPopup(POPUP_TYPE.INVENTORY_EXPAND);
			popup.SetExpandType(EXPAND_BOX_TYPE.INVENTORY);
			m_popupManager.ShowPopup(popup);
		}
		else
		{
			m_popupManager.ShowBasicMessagePopup(Language.Get("msg_max_inv_cap", "Message"), null, true);
		}
	}
	
	/// <summary>
	/// Uses the same handler for the popup buttons as the upgrade popup, plus one for the supreme
	/// button; both are added once.
	/// </summary>
	public void EnchantButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		m_tutorialMenuManager.HideMenuTutorial();
		
		PopupEnchantUI popup = (PopupEnchantUI)m_popupManager.GetPopup(POPUP_TYPE.CARD_ENCHANT);
		
		if (!m_isImbueCallbackAssigned)
		{
			m_isImbueCallbackAssigned = true;
			
			popup.PopupUIButtonCallback += OnPopupUIButtonClicked;
			popup.OnSupremeButtonClicked += OnPopupEnchantSupremeButtonClicked;
		}
		
		popup.SetTargetCard(m_selectedCardData);
		
		m_popupManager.ShowPopup(popup);
	}
	
	/// <summary>
	/// Max level shows a message, an unevolved evolve level opens the evolve popup, and everything
	/// else opens the upgrade popup.
	/// </summary>
	public void UpgradeButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		if (m_selectedCardData.GetIsMaxLevel())
		{
			m_popupManager.ShowBasicMessagePopup(Language.Get("msg_max_upgrade", "Message"), null, true);
		}
		else if (m_selectedCardData.GetIsEvolveLevel() && !m_selectedCardData.GetIsCardEvolved())
		{
			PopupCardEvolveUI popup = (PopupCardEvolveUI)m_popupManager.GetPopup(POPUP_TYPE.CARD_EVOLVE);
			popup.SetTargetPowerCard(m_selectedCardData);
			
			m_popupManager.ShowPopup(popup);
		}
		else
		{
			m_tutorialMenuManager.HideMenuTutorial();
			
			PopupUpgradeUI popup = (PopupUpgradeUI)m_popupManager.GetPopup(POPUP_TYPE.CARD_UPGRADE);
			if (!m_isUpgradeCallbackAssigned)
			{
				m_isUpgradeCallbackAssigned = true;
				popup.PopupUIButtonCallback += OnPopupUIButtonClicked;
			}
			popup.SetTargetCard(m_selectedCardData);
			
			m_popupManager.ShowPopup(popup);
		}
	}
	
	/// <summary>
	/// Runes require an evolved card.
	/// </summary>
	public void RuneButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		if (m_selectedCardData.GetIsCardEvolved())
		{
			PopupCardRuneUI popup = (PopupCardRuneUI)m_popupManager.GetPopup(POPUP_TYPE.CARD_RUNE);
			popup.SetTargetPowerCard(m_selectedCardData);
			
			m_popupManager.ShowPopup(popup);
		}
		else
		{
			m_popupManager.ShowBasicMessagePopup(Language.Get("msg_rune_locked", "Message"), null, true);
		}
	}
	
	/// <summary>
	/// Disenchanting is gated behind the shop-unlock tutorial key. The slot index passed in comes
	/// back as EquipSlotIndex so UpdateDisenchantPopup can unequip the card.
	/// </summary>
	public void DisenchantButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		if (ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_SHOP))
		{
			m_tutorialMenuManager.HideMenuTutorial();
			
			PopupDisenchantUI popup = (PopupDisenchantUI)m_popupManager.GetPopup(POPUP_TYPE.CARD_DISENCHANT);
			popup.SetTargetCard(m_selectedCardData, GetPowerSlotIndex(m_selectedCardData));
			
			m_popupManager.ShowPopup(popup);
		}
		else
		{
			m_popupManager.ShowBasicMessagePopup(Language.Get("msg_disenchant_locked", "Message"), null, true);
		}
	}
	
	/// <summary>
	/// Pages wrap around, starting from the stored equipped index; with 3 pages, next from 2 goes
	/// to 0 and previous from 0 goes to 2.
	/// </summary>
	public void NextPageButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		int index = ParseManager.Instance.GetEquippedIndex();
		if (++index >= m_pageIndicator.MaxPage)
			index = 0;
		
		UpdatePowerSlotsPage(index);
	}
	
	public void PrevPageButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		int index = ParseManager.Instance.GetEquippedIndex();
		if (--index < 0)
			index = m_pageIndicator.MaxPage - 1;
		
		UpdatePowerSlotsPage(index);
	}
	
	private void GuildDeckCountdownTimerCallback(GuildDeckTimerOverlay overlay)
	{
		m_guildDeckOverlay.gameObject.SetActive(false);	
	}
	
	/// <summary>
	/// An unlocked slot with a card opens its detail view. A locked slot offers a power-page
	/// expansion.
	/// </summary>
	private void PowerSlotShowInfoCallback(PowerSlot slot, bool show)
	{
		if (slot.IsUnlocked)
		{
			if (slot.PowerCardData != null)
			{
				ShowCardDetailView(slot.PowerCardData);
				
				// start tutorial for inventory cards menu
				m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.INVENTORY_CARD_MENU, true, true);
			}
		}
		else
		{	
			PopupExpandUI popup = (PopupExpandUI)m_popupManager.GetPopup(POPUP_TYPE.INVENTORY_EXPAND);
			popup.SetExpandType(EXPAND_BOX_TYPE.POWER_PAGE);
			m_popupManager.ShowPopup(popup);
		}
	}
	
	/// <summary>
	/// A scroll value of 0 is the top of the content (the guild section). For the player cards the
	/// value is the root's offset over the scrollable range; e.g. a root at -700 with content 3000
	/// and visible 1000 gives 0.35.
	/// </summary>
	private void ScrollToTop(bool scrollToGuild)
	{
		float value = 0.0f;
		if (m_hasGuild && !scrollToGuild)
		{
			value = Mathf.Abs(m_playerCardRoot.localPosition.y / (m_scrollArea.ContentLength - m_scrollArea.VisibleAreaLength));
		}
		
		DOTween.To(()=> m_scrollArea.Value, 
			x=> m_scrollArea.Value = x, 
			value, SCROLL_DURATION).SetEase(Ease.Linear).OnComplete(()=> { OnScrollReachesTop(); } );
	}
	
	/// <summary>
	/// Callers that redraw by themselves pass false to update only the stored row.
	/// </summary>
	private void UpdateScrollIndex(bool updatePos = true)
	{
		int newIndex = GetScrollIndex();
		if (newIndex != m_scrollRow)
		{
			m_scrollRow = newIndex;
			if (updatePos)
			{
				UpdateCardsPosition(newIndex);
			}
		}
	}
	
	/// <summary>
	/// The container's y plus the player root's y gives the player cards' top relative to the view,
	/// which UIUtils maps to a row index.
	/// </summary>
	private int GetScrollIndex()
	{
		float scrollTopMost = m_scrollArea.contentContainer.transform.localPosition.y;
		scrollTopMost += m_playerCardRoot.localPosition.y;
		
		return UIUtils.GetScrollingRowIndex(scrollTopMost, CARD_OFFSCREEN_Y, CARD_OFFSET_Y);
	}
	
	/// <summary>
	/// The bar's y is -500 times the scroll value, so 0.5 puts it at -250. Scrolling also cancels a
	/// pending hold so a drag cannot start while the list moves.
	/// </summary>
	public void OnScroll(tk2dUIScrollableArea scroller)
	{
		Vector3 pos = m_scrollBar.transform.localPosition;
		pos.y = -MAX_SCROLL_BAR_Y * scroller.Value;
		m_scrollBar.transform.localPosition = pos;
		
		UpdateScrollIndex();
		UpdateTitleSpritesAlpha();
		
		m_quickSelectedCard = null;
	}
	
	/// <summary>
	/// Runs when the ScrollToTop tween ends, to redraw for the final position and update the title.
	/// </summary>
	private void OnScrollReachesTop()
	{
		OnScroll(m_scrollArea);
		UpdateScrollIndex();
		UpdateTitleSpritesAlpha();
	}
	
	/// <summary>
	/// Removes the disenchanted card, frees its slot and refreshes everything. BackButtonClicked
	/// needs m_selectedCardData still set, or it would leave the scene instead of closing the
	/// detail view.
	/// </summary>
	private void UpdateDisenchantPopup(PopupDisenchantUI popup)
	{	
		m_cardDataList.Remove(m_selectedCardData);
		
		// unequip
		if (popup.EquipSlotIndex >= 0)
		{
			EquipCardOnSlot(null, popup.EquipSlotIndex);
			m_cardSelections[popup.EquipSlotIndex].gameObject.SetActive(false);
		}
		
		UpdateGuildPowerCards();
		UpdateScrollAreaContentLength();
		UpdateScrollIndex(false);
		UpdateCardsPosition();
		UpdateCardCountLabel();
		
		BackButtonClicked(null);
		
		m_selectedCardData = null;
	}
	
	private void UpdateEnchantPopup(PopupEnchantUI popup)
	{
		// Writing the modified card back into its slot lets UserPlayer pick up the changed values;
		// the stat toolbar only changes when the card is equipped.
		int equippedIndex = GetPowerSlotIndex(m_selectedCardData);
		if (equippedIndex >= 0)
		{
			Singleton<UserPlayer>.Instance.SetEquippedPower(m_selectedCardData, equippedIndex);
		}
		
		UpdateGuildPowerCards();
		
		UpdateCardDetailsView();
		
		popup.UpdateEnchantUI();
		
		// update resource toolbar
		m_resourceToolbar.UpdateResourceLabels();
		if (equippedIndex >= 0)
		{
			// update stat toolbar
			m_statToolbar.UpdateStatToolbar();
		}
		
		// start tutorial for inventory imbue
		m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.INVENTORY_IMBUE_MENU, true, true);
	}
	
	private void UpdateUpgradePopup(PopupUpgradeUI popup)
	{
		int equippedIndex = GetPowerSlotIndex(m_selectedCardData);
		if (equippedIndex >= 0)
		{
			Singleton<UserPlayer>.Instance.SetEquippedPower(m_selectedCardData, equippedIndex);
		}
		
		UpdateGuildPowerCards();
		
		UpdateCardDetailsView();
		
		// update resource toolbar
		m_resourceToolbar.UpdateResourceLabels();
		if (equippedIndex >= 0)
		{
			// update stat toolbar
			m_statToolbar.UpdateStatToolbar();
		}
		
		// start tutorial for inventory upgrade
		m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.INVENTORY_UPGRADE_MENU, true, true);
	}
	
	private void UpdateRunePopup(PopupCardRuneUI popup)
	{
		int equippedIndex = GetPowerSlotIndex(m_selectedCardData);
		if (equippedIndex >= 0)
		{
			Singleton<UserPlayer>.Instance.SetEquippedPower(m_selectedCardData, equippedIndex);
		}
		
		UpdateGuildPowerCards();
		
		UpdateCardDetailsView();
		
		// update resource toolbar
		m_resourceToolbar.UpdateResourceLabels();
		if (equippedIndex >= 0)
		{
			// update stat toolbar
			m_statToolbar.UpdateStatToolbar();
		}
	}
	
	private void UpdateEvolvePopup(PopupCardEvolveUI popup)
	{
		int equippedIndex = GetPowerSlotIndex(m_selectedCardData);
		if (equippedIndex >= 0)
		{
			Singleton<UserPlayer>.Instance.SetEquippedPower(m_selectedCardData, equippedIndex);
		}
		
		UpdateGuildPowerCards();
		
		UpdateCardDetailsView();
		
		// update resource toolbar
		m_resourceToolbar.UpdateResourceLabels();
		if (equippedIndex >= 0)
		{
			// update stat toolbar
			m_statToolbar.UpdateStatToolbar();
		}
	}
	
	/// <summary>
	/// Shared by the upgrade and enchant popups: any popup button hides the tutorial overlay.
	/// </summary>
	private void OnPopupUIButtonClicked(PopupUIBase popup, bool yes)
	{
		m_tutorialMenuManager.HideMenuTutorial();
	}
	
	private void OnPopupEnchantSupremeButtonClicked(PopupEnchantUI popup)
	{
		m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.INVENTORY_IMBUE_MENU, true, true);
	}
	
	/// <summary>
	/// Sends each popup result to its refresh method; shop popups only refresh the resource labels.
	/// </summary>
	public void PopupUIUpdateCallback(PopupUIBase popup)
	{
		switch(popup.PopupUIType)
		{
		case POPUP_TYPE.CARD_DISENCHANT:
			UpdateDisenchantPopup((PopupDisenchantUI)popup);
			break;
		case POPUP_TYPE.CARD_ENCHANT:
			UpdateEnchantPopup((PopupEnchantUI)popup);
			break;
		case POPUP_TYPE.CARD_UPGRADE:
			UpdateUpgradePopup((PopupUpgradeUI)popup);
			break;
		case POPUP_TYPE.CARD_RUNE:
			UpdateRunePopup((PopupCardRuneUI)popup);
			break;
		case POPUP_TYPE.CARD_EVOLVE:
			UpdateEvolvePopup((PopupCardEvolveUI)popup);
			break;
		case POPUP_TYPE.INVENTORY_EXPAND:
			PopupExpandUI exPopup = (PopupExpandUI)popup;
			if (exPopup.ExpandType == EXPAND_BOX_TYPE.INVENTORY)
			{
				// The count effect fades in over 0.4 s and fades out 0.8 s later.
				DOTweenUtils.FadeIn(m_cardCountEft, 0.4f);
				DOTweenUtils.FadeOut(m_cardCountEft, 0.4f).SetDelay(0.8f);
				AudioManager.Instance.PlaySoundEffect(Audio.CARD_DISENCHANT);
				
				UpdateCardCountLabel();
			}
			else
			{
				// update power slots page
				if (m_pageIndicator.CurrentPage >= ParseManager.Instance.GetPowerPageCount())
				{
					UpdatePowerSlotsPage(ParseManager.Instance.GetPowerPageCount() - 1);
				}
				else
				{
					UpdatePowerSlotsPage(m_pageIndicator.CurrentPage);
				}
			}
			break;
		case POPUP_TYPE.SHOP_ALL:
		case POPUP_TYPE.GEM_SHOP:
		case POPUP_TYPE.GOLD_SHOP:
			m_resourceToolbar.UpdateResourceLabels();
			break;
		}
	}
	
	private void PopupUIDidEnterCallback(PopupUIBase popup)
	{
		if (popup.PopupUIType == POPUP_TYPE.CARD_UPGRADE)
		{
			// start tutorial for card upgrade
			m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.INVENTORY_UPGRADE_MENU, true, true);
		}
		else if (popup.PopupUIType == POPUP_TYPE.CARD_ENCHANT)
		{
			// start tutorial for card imbue
			m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.INVENTORY_IMBUE_MENU, true, true);
		}
	}
	
	/// <summary>
	/// Closing the evolve or rune popup refreshes the detail view, since the card may have changed.
	/// </summary>
	private void PopupUIAboutToExitCallback(PopupUIBase popup)
	{
		if (popup.PopupUIType == POPUP_TYPE.CARD_UPGRADE)
		{
			// start tutorial for inventory cards menu
			m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.INVENTORY_CARD_MENU, true, true);
		}
		else if (popup.PopupUIType == POPUP_TYPE.CARD_ENCHANT)
		{
			// start tutorial for inventory cards menu
			m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.INVENTORY_CARD_MENU, true, true);
		}
		else if (popup.PopupUIType == POPUP_TYPE.CARD_EVOLVE)
		{
			UpdateCardDetailsView();
		}
		else if (popup.PopupUIType == POPUP_TYPE.CARD_RUNE)
		{
			UpdateCardDetailsView();
		}
	}
	
	/// <summary>
	/// Rebuilds the list from the inventory. If a card is selected when this runs, SortCardList
	/// returns at once, so the list keeps inventory order and the grid is not redrawn here.
	/// </summary>
	public void Load()
	{
		m_cardDataList.Clear();
		
		List<PowerCardData> inventoryList = ParseManager.Instance.GetInventoryCardList();
		for (int i = 0; i < inventoryList.Count; i++)
		{
			inventoryList[i].InitCardPassive();
			m_cardDataList.Add(inventoryList[i]);
		}
		
		SortCardList(Global.GetLastSortingOption());
		UpdateScrollAreaContentLength();
		
		m_statToolbar.UpdateStatToolbar();
		UpdateEquippedCardsColorBonus();
		
		UpdateCardCountLabel();
	}
	
	/// <summary>
	/// The panel counts as closed only when its y equals m_sortBeforeSlideY exactly; any other y,
	/// even partway through a slide, makes the panel slide closed.
	/// </summary>
	public void SortButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		Vector3 targetPos = m_sortButtons.transform.localPosition;
		if (m_sortButtons.transform.localPosition.y == m_sortBeforeSlideY)
		{
			targetPos.y = m_sortAfterSlideY;
			m_sortBlocker.gameObject.SetActive(true);
		}
		else
		{
			targetPos.y = m_sortBeforeSlideY;
			m_sortBlocker.gameObject.SetActive(false);
		}
		
		m_sortButtons.transform.DOLocalMove(targetPos, m_sortSlideDuration);
	}
	
	public void HideSortOverlayClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		SortButtonClicked(null);
	}
	
	/// <summary>
	/// Each sort button sorts, stores the option for later visits, and toggles the panel closed.
	/// </summary>
	public void SortByColorButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		SortCardList(SORTING_OPTION.BY_COLOR);
		Global.SetLastSortingOption(SORTING_OPTION.BY_COLOR);
		
		SortButtonClicked(null);
	}
	
	public void SortByPowerButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		SortCardList(SORTING_OPTION.BY_POWER);
		Global.SetLastSortingOption(SORTING_OPTION.BY_POWER);
		
		SortButtonClicked(null);
	}
	
	public void SortByEnergyButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		SortCardList(SORTING_OPTION.BY_ENERGY);
		Global.SetLastSortingOption(SORTING_OPTION.BY_ENERGY);
		
		SortButtonClicked(null);
	}
	
	public void SortByLevelButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		SortCardList(SORTING_OPTION.BY_LEVEL);
		Global.SetLastSortingOption(SORTING_OPTION.BY_LEVEL);
		
		SortButtonClicked(null);
	}
	
	public void SortByRarityButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		SortCardList(SORTING_OPTION.BY_RARITY);
		Global.SetLastSortingOption(SORTING_OPTION.BY_RARITY);
		
		SortButtonClicked(null);
	}
	
	public void SortByDateButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		SortCardList(SORTING_OPTION.BY_DATE);
		Global.SetLastSortingOption(SORTING_OPTION.BY_DATE);
		
		SortButtonClicked(null);
	}
	
	public void SortByInUseButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		SortCardList(SORTING_OPTION.BY_IN_USE);
		Global.SetLastSortingOption(SORTING_OPTION.BY_IN_USE);
		
		SortButtonClicked(null);
	}
	
	/// <summary>
	/// Sorts m_cardDataList by sortType, scrolls to the player cards (unless updatePos is false)
	/// and redraws. The redraw uses the current row, and the scroll tween's completion redraws
	/// again for the final row.
	/// </summary>
	private void SortCardList(SORTING_OPTION sortType, bool updatePos = true)
	{
		// not sorting when a card is being held
		if (m_selectedCardData != null)
			return;
		
		m_sortType = sortType;
		
		switch (m_sortType) 
		{
			case (SORTING_OPTION.BY_COLOR):
				m_sortLabel.text = Language.Get("ui_color", "Common");
				m_cardDataList.Sort(PowerCardData.SortByColor(true));
				break;
			case (SORTING_OPTION.BY_POWER):
				m_sortLabel.text = Language.Get("ui_power", "Common");
				m_cardDataList.Sort(PowerCardData.SortByPower(true));
				break;
			case (SORTING_OPTION.BY_LEVEL):
				m_sortLabel.text = Language.Get("ui_level", "Common");
				m_cardDataList.Sort(PowerCardData.SortByLevel(false));
				break;
			case (SORTING_OPTION.BY_RARITY):
				m_sortLabel.text = Language.Get("ui_rarity", "Common");
				m_cardDataList.Sort(PowerCardData.SortByRarity(false));
				break;
			case (SORTING_OPTION.BY_ENERGY):
				m_sortLabel.text = Language.Get("ui_energy", "Common");
				m_cardDataList.Sort(PowerCardData.SortByEnergy(true));
				break;
			case (SORTING_OPTION.BY_DATE):
				m_sortLabel.text = Language.Get("ui_date", "Common");
				m_cardDataList.Sort(PowerCardData.SortByDate(false));
				break;
			case (SORTING_OPTION.BY_IN_USE):
				m_sortLabel.text = Language.Get("ui_in_use", "Common");
				SortInUseCardsFirst();
				break;
			default:
				Debug.LogError("Sorting option not found!");
				break;
		}
		
		if (updatePos)
		{
			ScrollToTop(false);
		}
		UpdateCardsPosition(m_scrollRow);
	}
	
	/// <summary>
	/// Moves cards equipped on any page to the front by swapping, without sorting again. Equipped
	/// cards keep their relative order, but the others may not: [a, B, c, D] with B and D equipped
	/// becomes [B, D, c, a].
	/// </summary>
	private void SortInUseCardsFirst()
	{
		int curIndex = 0;
		for (int i = 0; i < m_cardDataList.Count; i++)
		{
			bool isEquipped = false;
			int equipIndex = GetPowerSlotIndex(m_cardDataList[i]);
			
			if (equipIndex >= 0)
			{
				isEquipped = true;
			}
			else if (m_equipCardIndexList.IndexOf(m_cardDataList[i].m_collectedIndex) >= 0)
			{
				isEquipped = true;
			}
			
			if (isEquipped)
			{
				if (i != curIndex)
				{
					PowerCardData temp = m_cardDataList[curIndex];
					m_cardDataList[curIndex] = m_cardDataList[i];
					m_cardDataList[i] = temp;
				}
				
				curIndex++;
			}
		}
	}
	
	/// <summary>
	/// Popups handled by the base class or the popup manager take the back press first; otherwise
	/// it acts like the back button. The press is always reported as handled.
	/// </summary>
	protected override bool AndroidBackButtonClicked()
	{
		if (!base.AndroidBackButtonClicked())
		{
			if (m_popupManager == null || !m_popupManager.HandleAndroidBackButtonClicked())
 			{
 				BackButtonClicked(null);
 			}
		}
		
		return true;
	}
}
