/*
 * Drives the card shop screen. Awake fills the pack labels from pack data, and the player selects
 * a pack with one tap and buys it with a second. A purchase runs as a coroutine: it builds the
 * cards locally, hands them to the card plate, then polls a ParseResult each frame until the
 * server call ends. On success the shop slides off with DOTween and the plate drops in. When the
 * plate reports it has ended, the shop slides back, unless the scene opened only to show cards
 * queued in the game session; then the scene is left instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Parse;

public class CardShopMenuController : UIBaseController 
{
	/// <summary>
	/// Seconds used by both the slide-out tweens in HideShopItems and the slide-back tweens in
	/// ShowShopItems.
	/// </summary>
	public float m_slideOutDuration = 0.4f;
	public float m_cardPlateDefaultPos = 345f;
	/// <summary>
	/// Fractions of the plate's entry tween, compared with ElapsedPercentage; 0.4 means the first
	/// drop sound plays at 40% of the tween.
	/// </summary>
	public float m_cardPlateDrop1SFXTime = 0.4f;
	public float m_cardPlateDrop2SFXTime = 0.5f;
	public float m_cardPlateDrop2SFXVol = 0.4f;

	#region Game Objects

	public TutorialMenuManager m_tutorialMenuManager;

	public Camera m_camera;
	public tk2dUICamera m_uiCamera;
	public LayerMask m_defaultlayerMask;
	public LayerMask m_additivelayerMask;

	/// <summary>
	/// Order must match the CARD_PLATE_TYPE values, because GetCardPackId and PackButtonClicked use
	/// the enum value as an index into this list and into the parallel UI arrays below.
	/// </summary>
	public List<string> m_cardPackIdList; 

	public GameObject m_shopItems;
	public CardPlate m_cardPlate;

	/// <summary>
	/// Parallel arrays indexed by pack position. UpdatePriceLabels loops over m_packPrices.Length
	/// and reads m_cardPackList[i], so the pack list must have at least that many entries.
	/// </summary>
	public tk2dSlicedSprite[] m_packButtons;
	public tk2dSprite[] m_packPriceIcons;
	public tk2dTextMesh[] m_packPrices;
	public tk2dTextMesh[] m_packBuyLabels;
	public tk2dSprite[] m_packIcons;
	public GameObject[] m_highlights;
	public tk2dTextMesh[] m_packCardCounts;

	public ResourceToolbar m_resourceToolbar;
	public Transform m_backButton;

	public GameObject m_guildChestInstruction;

	#endregion

	#region Internal Fields

	/// <summary>
	/// Filled in Awake in the same order as m_cardPackIdList.
	/// </summary>
	private List<CardPackData> m_cardPackList;

	private float m_defaultShopPosY;

	/// <summary>
	/// NONE means no button is highlighted; any other value is the index of the highlighted pack.
	/// </summary>
	private CARD_PLATE_TYPE m_selectedPack;
	private Vector3 m_defaultBackPos;
	private Vector3 m_defaultResourcePos;

	/// <summary>
	/// Read only in the open-cards-only path, where it chooses between unloading this scene and
	/// loading the main menu.
	/// </summary>
	private bool m_unloadSelf;
	private bool m_openCardOnly;
	/// <summary>
	/// Cleared by HideShopItems so that each plate entry plays each drop sound at most once.
	/// </summary>
	private bool m_cardDropSound1Played;
	private bool m_cardDropSound2Played;

	#endregion

	protected override void Awake()
	{
		base.Awake();
		m_openCardOnly = false;
		m_unloadSelf = false;

		m_popupManager.InitPopupManager(SCENE_TYPE.CARD_MENU_SCENE);
		m_popupManager.PopupUIUpdateCallback += PopupUIUpdateCallback;

		m_cardPlate.CardPlateEndedCallback += CardPlateEndedCallback;
		m_cardPlate.CardRevealedCallback += CardRevealedCallback;
		m_cardPlate.CardPlatePrepareToRevealCallback += CardPlatePrepareToRevealCallback;

		m_tutorialMenuManager.InitTutorialMenuManager(9);
		
		// Captured before any tween moves the panel, so ShowShopItems can return it to this Y.
		m_defaultShopPosY = m_shopItems.transform.localPosition.y;

		m_cardPackList = new List<CardPackData>(m_cardPackIdList.Count);

		for(int i = 0; i < m_cardPackIdList.Count; ++i)
		{
			CardPackData data = Global.CardPackCollectionData.GetCardPackData(m_cardPackIdList[i]);
			int cardCount = data.GetTotalCardsCount();

			// Counts of 1 or less use the singular "ui_card" text.
			if(cardCount > 1)
			{
				m_packCardCounts[i].text = cardCount + " " + Language.Get("ui_cards", "Common");
			}
			else
			{
				m_packCardCounts[i].text = cardCount + " " + Language.Get("ui_card", "Common");
			}

			m_cardPackList.Add(data);
		}

		m_selectedPack = CARD_PLATE_TYPE.NONE;

		m_defaultBackPos = m_backButton.transform.localPosition;
		m_defaultResourcePos = m_resourceToolbar.transform.localPosition;

		// Matches BuyCardPack, which only awards guild chest points when the player has a guild.
		m_guildChestInstruction.SetActive(GuildManager.Instance.GetHasGuild());
	}

	void Start()
	{
		// Cards left in the session mean the scene was opened only to reveal them: the shop is
		// skipped, the plate drops in at once, and the additive layer mask is used for rendering
		// and raycasts.
		List<PowerCardData> openNewCards = Singleton<GameSession>.Instance.GetPowerCards();

		if(openNewCards.Count > 0)
		{
			m_unloadSelf = Singleton<GameSession>.Instance.IsSelfUnload;
			m_openCardOnly = true;
			m_cardPlate.PrepareCardPlate(openNewCards);

			OnShopItemsOutOfScreen();

			m_cardPlate.SetPlateType(openNewCards.Count, Singleton<GameSession>.Instance.IsGoldPack);

			// Cleared after the plate has its own list, so a later Start does not reveal the same
			// cards again.
			Singleton<GameSession>.Instance.ClearCards();
			Singleton<GameSession>.Instance.SetIsGoldPack(false);
			
			m_camera.cullingMask = m_additivelayerMask;
			m_uiCamera.AssignRaycastLayerMask(m_additivelayerMask);
		}
		else
		{
			m_camera.cullingMask = m_defaultlayerMask;
			m_uiCamera.AssignRaycastLayerMask(m_defaultlayerMask);
			
			m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.CARD_MENU);
		}

		UpdatePriceLabels();
	}

	private void UpdatePriceLabels()
	{
		for(int i = 0; i < m_packPrices.Length; ++i)
		{
			m_packPriceIcons[i].gameObject.SetActive(true);

			m_packPrices[i].text = m_cardPackList[i].m_price.ToString();
		}

		// While the buy-card tutorial is done but the free-card one is not, the first pack shows
		// FREE with no currency icon; PackButtonClicked checks the same condition to route the
		// purchase to BuyTutorialCard.
		if(ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_BUY_CARD) && 
		   !ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_FREE_CARD))
		{
			m_packPrices[0].text = Language.Get("ui_free", "Common").ToUpper();
			m_packPriceIcons[0].gameObject.SetActive(false);
		}
	}

	public void BackButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE, true);
	}

	public void SocialPackButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PackButtonClicked(CARD_PLATE_TYPE.SOCIAL_PACK);
	}

	public void SmallPackButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PackButtonClicked(CARD_PLATE_TYPE.SMALL_PACK);
	}

	public void MediumPackButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PackButtonClicked(CARD_PLATE_TYPE.RARE_PACK);
	}

	public void BigPackButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PackButtonClicked(CARD_PLATE_TYPE.SUPREME_PACK);
	}

	/// <summary>
	/// The first tap on a pack other than the selected one restores the old button's look and
	/// highlights the new one, swapping its price for a buy label. A tap on the already-selected
	/// pack starts the purchase.
	/// </summary>
	private void PackButtonClicked(CARD_PLATE_TYPE pack)
	{
		if(m_selectedPack != pack)
		{
			int packIx = (int)pack;

			if(m_selectedPack != CARD_PLATE_TYPE.NONE)
			{
				int selectedIx = (int)m_selectedPack;
				m_packButtons[selectedIx].SetSprite("ui_btn_b01");
				// Icon names come from index + 1; index 2 gives "icon_cardpack_3", and
				// "icon_cardpack_3_on" when selected.
				m_packIcons[selectedIx].SetSprite("icon_cardpack_" + (selectedIx + 1));
				m_packBuyLabels[selectedIx].gameObject.SetActive(false);
				m_packPrices[selectedIx].gameObject.SetActive(true);
				m_packPriceIcons[selectedIx].gameObject.SetActive(true);
				m_highlights[selectedIx].gameObject.SetActive(false);
			}

			if(pack != CARD_PLATE_TYPE.NONE)
			{
				m_packButtons[packIx].SetSprite("ui_btn_b02");
				m_packIcons[packIx].SetSprite("icon_cardpack_" + (packIx + 1) + "_on");
				m_packBuyLabels[packIx].gameObject.SetActive(true);
				m_packPrices[packIx].gameObject.SetActive(false);
				m_packPriceIcons[packIx].gameObject.SetActive(false);
				m_highlights[packIx].gameObject.SetActive(true);
			}

			m_selectedPack = pack;
		}
		else
		{
			if(ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_BUY_CARD) &&
			   !ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_FREE_CARD))
			{
				StartCoroutine(BuyTutorialCard());
			}
			else
			{
				StartCoroutine(BuyCardPack(m_selectedPack));
			}
		}
	}

	/// <summary>
	/// Gives one fixed common yellow card with a weapon damage stat of 5, sent to the server with a
	/// price of 0. The progress UI is hidden whatever the result, and the shop stays up unless the
	/// call succeeds.
	/// </summary>
	private IEnumerator BuyTutorialCard()
	{
		ShowProgressUI();

		PowerCardData newCard = PowerCardFactory.CreateNewPowerCardData(POWER_CARD_RARITY.COMMON, POWER_CARD_COLOR.YELLOW, 2);
		PowerCardFactory.SetPowerCardStatData(newCard, 0, CARD_STAT_TYPE.WEAPON_DAMAGE, 5);
		List<PowerCardData> newCards = new List<PowerCardData>(){newCard};
		m_cardPlate.PrepareCardPlate(newCards);

		ParseManager.Instance.AddCompletedTutorial(Global.KEY_UNLOCK_FREE_CARD);

		ParseResult result = new ParseResult();
		StartCoroutine(ParseManager.Instance.GainPowerCards(newCards, 0, false, result));

		// Polled once per frame; GainPowerCards runs as its own coroutine and sets IsCompleted
		// when finished.
		while(!result.IsCompleted)
		{
			yield return null;
		}

		HideProgressUI();

		if(result.Success)
		{
			m_tutorialMenuManager.HideMenuTutorial();

			Debug.Log("Successfully bought tutorial cards");

			HideShopItems();
			m_cardPlate.SetPlateType(CARD_PLATE_TYPE.SOCIAL_PACK, false);
		}
	}

	/// <summary>
	/// Checks the inventory limit first, then compares spirit or gems, as the pack's currency
	/// requires, against the price. When short, a gem pack opens the gem shop for that price and a
	/// spirit pack shows a message.
	/// </summary>
	private IEnumerator BuyCardPack(CARD_PLATE_TYPE type)
	{
		if(!Singleton<UserPlayer>.Instance.IsInventoryExceedsLimit())
		{
			string cardPackId = GetCardPackId(type);
			CardPackData pack = Global.CardPackCollectionData.GetCardPackData(cardPackId);
			int price = pack.m_price;
			int ownedCurrency = 0;
			bool isSpirit = pack.m_currency == CARD_PACK_CURRENCY.SPIRIT;

			if(pack.m_currency == CARD_PACK_CURRENCY.SPIRIT)
			{
				ownedCurrency = ParseManager.Instance.GetSpirit();
			}
			else
			{
				ownedCurrency = ParseManager.Instance.GetGem();
			}

			if(ownedCurrency >= price) //price == 0 can also buy
			{
				ShowProgressUI();

				int lastPackCount = ParseManager.Instance.GetBuyCardPacksCount();

				// -1 lets the factory use its default. The very first counted pack of any kind
				// gets 0, so no void cards.
				int voidChance = -1; //Use default
				if(lastPackCount == 0)
				{
					voidChance = 0;
					Debug.Log ("First time buying card pack! Disable Void Card");
				}

				int defaultLegendaryCount = -1; //Use default
				if(type == CARD_PLATE_TYPE.SUPREME_PACK)
				{
					// Counted by the Supreme pack id alone, so only the first Supreme purchase
					// forces 1 legendary.
					int supremePackCount = ParseManager.Instance.GetBuyCardPacksCount(GetCardPackId(CARD_PLATE_TYPE.SUPREME_PACK));
					if(supremePackCount == 0)
					{
						defaultLegendaryCount = 1;
						Debug.Log ("First time buying Supreme Pack, guarantee 1 Legendary");
					}
				}

				List<PowerCardData> newCards = PowerCardFactory.CreateNewPowerCardsByPack(pack, voidChance, defaultLegendaryCount);
				// One point per card, e.g. a 5-card pack gives 5 points, for guild members only.
				// The points go to the plate now and to GuildManager after a successful call.
				int guildChestPoint = 0;
				if(GuildManager.Instance.GetHasGuild())
				{
					guildChestPoint = newCards.Count;
				}
				m_cardPlate.PrepareCardPlate(newCards, guildChestPoint);

				// Social packs are not counted, so they don't affect the first-pack checks above
				// or the analytics below. The count rises before the server result is known.
				if(type != CARD_PLATE_TYPE.SOCIAL_PACK)
				{
					ParseManager.Instance.SetBuyCardPacksCount(cardPackId, 1, true);
				}

				ParseResult result = new ParseResult();
				StartCoroutine(ParseManager.Instance.GainPowerCards(newCards, price, isSpirit, result));

				while(!result.IsCompleted)
				{
					yield return null;
				}

				HideProgressUI();

				if(result.Success)
				{
					Debug.Log("Successfully bought cards");

					HideShopItems();
					m_cardPlate.SetPlateType(type, false);

					m_resourceToolbar.UpdateResourceLabels();

					if(type != CARD_PLATE_TYPE.SOCIAL_PACK)
					{
						if(ParseManager.Instance.GetBuyCardPacksCount() == 1)
						{
							AnalyticManager.Instance.SendFirstTimeCardPackPurchased(pack.m_id);
						}

						AnalyticManager.Instance.SendCardPackPurchased(pack.m_id);
					}
					
					if(guildChestPoint > 0)
					{
						ParseGuildResult guildResult = new ParseGuildResult();
						StartCoroutine(GuildManager.Instance.SendCardPoints(guildResult, guildChestPoint));
					}
				}
			}
			else if(!isSpirit)
			{
				m_popupManager.ShowGemShop(price);
			}
			else
			{
				m_popupManager.ShowBasicMessagePopup(Language.Get("msg_no_spirits", "Message"), null, true);
			}
		}
		else
		{
			PopupUIBase popup = m_popupManager.GetPopup(POPUP_TYPE.INVENTORY_FULL);
			m_popupManager.ShowPopup(popup, true, true, float.MaxValue);
		}
	}

	/// <summary>
	/// Clears the selection, moves the back button and toolbar up by 400 relative to where they
	/// are, and moves the shop panel to local Y -1200. When the panel tween completes,
	/// OnShopItemsOutOfScreen swaps in the card plate.
	/// </summary>
	private void HideShopItems()
	{
		m_cardDropSound1Played = false;
		m_cardDropSound2Played = false;

		PackButtonClicked(CARD_PLATE_TYPE.NONE);

		m_backButton.transform.DOLocalMoveY(400f, m_slideOutDuration).SetRelative(true);
		m_resourceToolbar.transform.DOLocalMoveY(400f, m_slideOutDuration).SetRelative(true);

		m_shopItems.transform.DOLocalMoveY(-1200f, m_slideOutDuration).OnComplete(delegate()
		{
			OnShopItemsOutOfScreen();
		});
	}

	private void ShowShopItems()
	{
		// Refreshed first so the FREE label is gone once the free-card tutorial is recorded.
		UpdatePriceLabels ();

		m_backButton.transform.DOLocalMove(m_defaultBackPos, m_slideOutDuration);
		m_resourceToolbar.transform.DOLocalMove(m_defaultResourcePos, m_slideOutDuration);

		m_shopItems.transform.DOLocalMoveY(m_defaultShopPosY, m_slideOutDuration);
	}

	private string GetCardPackId(CARD_PLATE_TYPE type)
	{
		return m_cardPackIdList[(int)type];
	}

	public void GemButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PopupShopUI popup = m_popupManager.GetPopup(POPUP_TYPE.SHOP_ALL) as PopupShopUI;
		m_popupManager.ShowPopup(popup, true, true, float.MaxValue, false);
	}

	/// <summary>
	/// In shop mode this restores the shop UI and hides and resets the plate. In open-cards-only
	/// mode there is no shop to return to, so the scene is left.
	/// </summary>
	public void CardPlateEndedCallback()
	{
		if(!m_openCardOnly)
		{
			m_backButton.gameObject.SetActive(true);
			m_resourceToolbar.gameObject.SetActive(true);
			
			m_shopItems.gameObject.SetActive(true);
			
			ShowShopItems();
			m_cardPlate.Reset();
			m_cardPlate.gameObject.SetActive(false);
			
			m_tutorialMenuManager.HideMenuTutorial();
		}
		else
		{
			if(m_unloadSelf)
			{
				LoadingManager.Instance.UnloadCardMenuScene();
			}
			else
			{
				LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE, true);
			}
		}
	}

	private void CardRevealedCallback()
	{
		m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.CARD_REVEAL_MENU);
	}

	private void CardPlatePrepareToRevealCallback()
	{
		m_tutorialMenuManager.HideMenuTutorial();
	}

	/// <summary>
	/// The plate is activated but disabled for input, lifted 200 units with Translate, then tweened
	/// to m_cardPlateDefaultPos over 0.6 s with an OutBack ease; input and track lights come on
	/// only when it lands.
	/// </summary>
	private void OnShopItemsOutOfScreen()
	{
		m_backButton.gameObject.SetActive(false);
		m_resourceToolbar.gameObject.SetActive(false);
		
		m_shopItems.gameObject.SetActive(false);
		m_cardPlate.gameObject.SetActive(true);
		m_cardPlate.SetEnabled(false);

		m_cardPlate.transform.Translate(0, 200, 0);
		Tweener tween = m_cardPlate.transform.DOLocalMoveY(m_cardPlateDefaultPos, 0.6f).SetEase(Ease.OutBack).OnComplete(delegate() {
			OnCardPlateEnterTrack();
		});

		// Attached after creation because the update handler needs the tween variable itself.
		tween.OnUpdate(delegate() {
			OnCardPlateEntering(tween);
		});
	}

	/// <summary>
	/// With thresholds 0.4 and 0.5, the full-volume sound plays at 40% progress and the quieter one
	/// at 50%. If one frame passes both thresholds, both play in that frame.
	/// </summary>
	private void OnCardPlateEntering(Tweener tween)
	{
		if(!m_cardDropSound1Played || !m_cardDropSound2Played)
		{
			if(!m_cardDropSound1Played && tween.ElapsedPercentage() >= m_cardPlateDrop1SFXTime)
			{
				AudioManager.Instance.PlaySoundEffect(Audio.CARDPLATE_DROP);
				m_cardDropSound1Played = true;
			}
			
			if(!m_cardDropSound2Played && tween.ElapsedPercentage() >= m_cardPlateDrop2SFXTime)
			{
				AudioManager.Instance.PlaySoundEffect(Audio.CARDPLATE_DROP, m_cardPlateDrop2SFXVol);
				m_cardDropSound2Played = true;
			}
		}
	}

	private void OnCardPlateEnterTrack()
	{
		m_cardPlate.SetEnabled(true);
		m_cardPlate.ShowTrackLights();
		
		m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.CARD_PLATE_MENU);
	}

	public void PopupUIUpdateCallback(PopupUIBase popup)
	{
		m_resourceToolbar.UpdateResourceLabels();
	}

	/// <summary>
	/// The base handler goes first, then open popups. The back action runs only while the back
	/// button is active, so not while the card plate is showing. The press is always reported as
	/// handled.
	/// </summary>
	protected override bool AndroidBackButtonClicked()
	{
		if(!base.AndroidBackButtonClicked())
		{
			if(m_popupManager == null || !m_popupManager.HandleAndroidBackButtonClicked())
			{
				if(m_backButton.gameObject.activeSelf)
				{
					BackButtonClicked(null);
				}
			}
		}

		return true;
	}
}
