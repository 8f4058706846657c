/*
 * Builds, stacks and animates the game's popups, each kind loaded from a prefab under
 * Resources/Prefabs. InitPopupManager must run first in each scene: it clears the cached
 * instances, creates the stacks and pools, pre-builds the scene's popups, and sets up the touch
 * catcher. Callers get a popup with GetPopup, fill it in, then call ShowPopup; HidePopup always
 * removes the top of the stack. Every shown popup is pushed on m_popupStack and may get a fading
 * blocker sprite behind it. Its stack depth sets its z, its sorting layer name and, for error
 * popups, a separate depth range; the five events fire at each show/hide phase.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System;

/// <summary>
/// Its Inspector fields (m_popupNames, m_popupBlockerPrefab, m_touchInputPrefab) must be set before
/// InitPopupManager runs, because every instantiation in this class reads them.
/// </summary>
public class PopupManager : MonoBehaviour
{
	/// <summary>
	/// Shared signature of the five events below; each listener gets the popup that is changing
	/// state.
	/// </summary>
	public delegate void PopupDelegate(PopupUIBase popup);

	/// <summary>
	/// Raised only by NotifyPopupUIUpdate, so it fires only when some other code asks the manager
	/// to forward an update.
	/// </summary>
	public event PopupDelegate PopupUIUpdateCallback;
	/// <summary>
	/// Raised in ShowPopup right after the popup's own PopupAboutToShow. At that point it is not
	/// yet active, positioned or pushed on the stack.
	/// </summary>
	public event PopupDelegate PopupUIAboutToEnterCallback;
	/// <summary>
	/// Raised in HidePopup after the popup has been popped and its PopupAboutToHide has run, before
	/// the slide-out starts.
	/// </summary>
	public event PopupDelegate PopupUIAboutToExitCallback;
	/// <summary>
	/// Raised from TransitionInDidFinish: at the end of the slide-in tween, or at once inside
	/// ShowPopup when it is not animated.
	/// </summary>
	public event PopupDelegate PopupUIDidEnterCallback;
	/// <summary>
	/// Raised from TransitionOutDidFinish before the popup is deactivated and, for a message box,
	/// returned to its pool.
	/// </summary>
	public event PopupDelegate PopupUIDidExitCallback;

	/// <summary>
	/// Z step per stack level. A popup's z is depth * -4 - 1 and a blocker's is depth * -4. So the
	/// first popup sits at z -1 over a blocker at 0, and the second at -5 over a blocker at -4.
	/// Each new level gets a smaller z than the one under it.
	/// </summary>
	private const float BLOCKER_SORT_GAP = -4;
	/// <summary>
	/// Base z for error popups: -40 + depth * -4, so at depth 2 an error popup gets z -48.
	/// </summary>
	private const float ERROR_POPUP_Z = -40;
	/// <summary>
	/// Base z for error blockers: -39 + blocker depth * -4, so at depth 2 the blocker sits at -47,
	/// one unit behind the -48 error popup.
	/// </summary>
	private const float ERROR_BLOCKER_Z = -39;
	/// <summary>
	/// Seconds used for popup slide-in, slide-out and blocker fade, so all three finish together.
	/// </summary>
	private const float TRANSITION_DURATION = 0.18f;
	/// <summary>
	/// Alpha that blockers fade up to on show and fade down from on hide.
	/// </summary>
	private const float DEFAULT_BLOCKER_OPACITY = 0.58f;
	/// <summary>
	/// An animated show starts at local y -100 and slides up to the popup's target y.
	/// </summary>
	private const float POPUP_OFFSET_Y = 100f;
	/// <summary>
	/// Local y an animated hide slides the popup to before it is deactivated.
	/// </summary>
	private const float POPUP_OFFSCREEN_Y = 2000f;
	private const int MAX_POPUP_COUNT = 5;

	/// <summary>
	/// Indexed by (int)POPUP_TYPE in GetPrefabObject. Each entry is a prefab name under
	/// Resources/Prefabs, so the array must be longer than the largest enum value used, or the
	/// lookup throws IndexOutOfRangeException.
	/// </summary>
	[HideInInspector] public string[] m_popupNames;
	/// <summary>
	/// Instantiated by InitPopupBlockers; the prefab must carry a tk2dSprite, because that
	/// component is what gets pooled and tinted.
	/// </summary>
	public GameObject m_popupBlockerPrefab;
	/// <summary>
	/// Instantiated once per InitPopupManager as a tap-anywhere catcher; the prefab must carry a
	/// TouchInputUI.
	/// </summary>
	public GameObject m_touchInputPrefab;

	// Login
	private PopupLoginUI m_popupLoginUI;
	/// <summary>
	/// Like the other per-kind fields below, this caches the single instance of one popup kind. It
	/// stays null until InitPopupPrefab first builds it, and InitPopupManager sets it back to null
	/// on a scene switch.
	/// </summary>
	private PopupRegisterUI m_popupRegisterUI;
	private PopupResetPasswordUI m_popupResetPwdUI;

    // Main Menu
	private PopupAchievementUI m_popupAchievementUI;
	private PopupFriendUI m_popupFriendUI;
	private PopupMailboxUI m_popupMailboxUI;

	// Hive Menu
	private PopupLevelUI m_popupLevelUI;
	private PopupNewMonsterUI m_popupNewMonsterUI;
	private PopupUpgradeUI m_popupUpgradeUI;
	private PopupDisenchantUI m_popupDisenchantUI;

	// Spark Menu
	private PopupConvertSparkUI m_popupConvertUI;
	private PopupSparkUI m_popupSparkUI;

	// Card Menu
	private PopupEnchantUI m_popupEnchantUI;
    private PopupExpandUI m_popupExpandUI;
    private PopupInventoryFullUI m_popupInvFullUI;

	// Game UI
	private PopupPauseUI m_popupPauseUI;
	private PopupReviveUI m_popupReviveUI;
	private PopupLevelUpUI m_popupLevelUpUI;
	private PopupEndGameUI m_popupEndUI;

	// Stamina
	private PopupStaminaUI m_popupStaminaUI;

	// Notice Box
	private PopupNoticeBox m_popupNoticeBox;

	// Shop
	private PopupShopUI m_popupShopUI;
	/// <summary>
	/// Gem and gold shops share the PopupShopMini type but come from different POPUP_TYPE entries,
	/// so each has its own field and its own instance.
	/// </summary>
	private PopupShopMini m_popupShopGemUI;
	private PopupShopMini m_popupShopGoldUI;

	// Info Popup
	private PopupMonsterInfoUI m_popupMonsterInfoUI;
	private PopupAlienInfoUI m_popupAlienInfoUI;

    // Setting Popup
    private PopupSettingUI m_popupSettingUI;
    // Language
    private PopupLanguageUI m_popupLanguageUI;
    // Reward
    private PopupRewardUI m_popupRewardUI;
    // Power Card Preview
    private PopupPowerCardPreview m_popupPowerCardPreviewUI;
    // Advertise
    private PopupShopNoticeUI m_popupShopNoticeUI;
    private PopupShopSubscribe m_popupShopSubscribeUI;
    private PopupShopPromotion m_popupShopPromoteUI;

    private PopupUnlockUI m_popupUnlockPlanetUI;

    // Tutorial Control
    private PopupTutorialControlUI m_popupTutorialControlUI;

    private PopupHelpUI m_popupHelpUI;

    // Ads
    private PopupAdsUI m_popupAdsUI;

    // User Found
    private PopupUserFoundUI m_popupUserFoundUI;

    // Change Name
    private PopupChangeNameUI m_popupChangeNameUI;

    // Credits
    private PopupCreditUI m_popupCreditUI;

    // Rate Us
    private PopupRateUsUI m_popupRateUsUI;

    // Follow us
    private PopupFollowUsUI m_popupFollowUsUI;

	// Speed Reward Popup
	private PopupSpeedRewardUI m_popupSpeedRewardUI;

    // Guild
    private PopupGuildUI m_popupGuildUI;
    private PopupGuildEditUI m_popupGuildEditUI;
    private PopupGuildAvatarUI m_popupGuildAvatarUI;
    private PopupGuildInfoUI m_popupGuildInfoUI;
    private PopupGuildFriendListUI m_popupGuildFriendListUI;
    private PopupGuildUserInfoUI m_popupGuildUserInfo;
    private PopupGuildRewardUI m_popupGuildRewardUI;
    private PopupGuildRankingUI m_popupGuildRankingUI;
    private PopupGuildChatUI m_popupGuildChatUI;
    private PopupGuildHelpUI m_popupGuildHelpUI;
    private PopupGuildNoticeBox m_popupGuildNoticeBox;
    private PopupGuildScoreboardUI m_popupGuildScoreboardUI;
    private PopupGuildWinnerNoticeBox m_popupGuildWinnerNoticeBox;
    private PopupGuildInviteUI m_popupGuildInviteUI;

    // Expedition
    private PopupExpeditionUI m_popupExpeditionUI;
    private PopupExpeditionCraftUI m_popupExpeditionCraftUI;
    private PopupExpeditionAssignUI m_popupExpeditionAssignUI;

    // Card Evolve
    private PopupCardEvolveUI m_popupCardEvolveUI;

    // Card Rune
    private PopupCardRuneUI m_popupCardRuneUI;
    private PopupCardRuneReplaceUI m_popupCardRuneReplaceUI;

	/// <summary>
	/// Idle, inactive blocker sprites. A blocker moves to m_popupBlockerStack when shown and comes
	/// back here only when its fade-out tween completes.
	/// </summary>
	private Stack<tk2dSprite> m_blockerPool;
	/// <summary>
	/// Popups currently shown, with the frontmost on top. Its Count, read before a push, is the
	/// depth used for z and sorting-layer names.
	/// </summary>
	private Stack<PopupUIBase> m_popupStack;
	/// <summary>
	/// Blockers currently shown, in show order. HidePopupBlocker always removes the most recent
	/// one, whichever popup it was shown with.
	/// </summary>
	private Stack<tk2dSprite> m_popupBlockerStack;
	/// <summary>
	/// Idle message boxes. Unlike other kinds, several message boxes can be on screen at once; each
	/// goes back here in TransitionOutDidFinish.
	/// </summary>
	private Stack<PopupMessageBox> m_popupMsgBoxStack;

	/// <summary>
	/// Full-screen catcher that stays inactive except while a touch popup is fully shown.
	/// </summary>
	private TouchInputUI m_touchInput;
	/// <summary>
	/// Set by ShowTouchPopup and read when the slide-in ends; cleared by every HidePopup and by a
	/// tap.
	/// </summary>
	private bool m_isTouchPopup = false;

	/// <summary>
	/// Only the references are cleared; this method does not destroy any popup objects. The popups
	/// for the given scene are then built and hidden ahead of time, so their first show does not
	/// load a prefab.
	/// </summary>
	public void InitPopupManager(SCENE_TYPE scene)
	{
		// clear all popups when switching scene
        m_popupLoginUI = null;
        m_popupRegisterUI = null;
        m_popupResetPwdUI = null;
		m_popupAchievementUI = null;
		m_popupFriendUI = null;
		m_popupMailboxUI = null;
		m_popupNewMonsterUI = null;
		m_popupLevelUI = null;
		m_popupUpgradeUI = null;
		m_popupDisenchantUI = null;
		m_popupConvertUI = null;
		m_popupSparkUI = null;
		m_popupEnchantUI = null;
		m_popupExpandUI = null;
		m_popupInvFullUI = null;
		m_popupEndUI = null;
		m_popupStaminaUI = null;
		m_popupPauseUI = null;
		m_popupReviveUI = null;
		m_popupShopUI = null;
		m_popupShopGemUI = null;
		m_popupShopGoldUI = null;
		m_popupNoticeBox = null;
		m_popupMonsterInfoUI = null;
		m_popupAlienInfoUI = null;
		m_popupSettingUI = null;
		m_popupLanguageUI = null;
		m_popupRewardUI = null;
		m_popupPowerCardPreviewUI = null;
		m_popupShopNoticeUI = null;
		m_popupShopSubscribeUI = null;
		m_popupShopPromoteUI = null;
        m_popupUnlockPlanetUI = null;
        m_popupTutorialControlUI = null;
        m_popupAdsUI = null;
        m_popupUserFoundUI = null;
        m_popupChangeNameUI = null;
        m_popupCreditUI = null;
        m_popupRateUsUI = null;
        m_popupFollowUsUI = null;
		m_popupSpeedRewardUI = null;
		m_popupGuildUI = null;
		m_popupGuildEditUI = null;
		m_popupGuildAvatarUI = null;
		m_popupGuildInfoUI = null;
	    m_popupGuildFriendListUI = null;
		m_popupGuildUserInfo = null;
	    m_popupGuildRewardUI = null;
		m_popupGuildRankingUI = null;
        m_popupGuildChatUI = null;
        m_popupGuildHelpUI = null;
        m_popupGuildNoticeBox = null;
        m_popupGuildScoreboardUI = null;
        m_popupGuildWinnerNoticeBox = null;
        m_popupGuildInviteUI = null;
        m_popupExpeditionUI = null;
        m_popupExpeditionCraftUI = null;
        m_popupExpeditionAssignUI = null;
        m_popupCardEvolveUI = null;
        m_popupCardRuneUI = null;
        m_popupCardRuneReplaceUI = null;

        // The stacks and pools exist only after this point, so any Show/Hide/GetPopup call before
        // InitPopupManager throws NullReferenceException.
        m_popupStack = new Stack<PopupUIBase>();
		m_popupBlockerStack = new Stack<tk2dSprite>();
		m_popupMsgBoxStack = new Stack<PopupMessageBox>();
		m_blockerPool = new Stack<tk2dSprite>();

		// Init launching popups
		switch (scene)
		{
			// The login scene pre-builds nothing; its popups are created on their first GetPopup.
			case SCENE_TYPE.LOGIN_MENU_SCENE:
				break;
			// Each InitPopupPrefab call here instantiates the popup, parents it under the manager
			// and leaves it inactive.
			case SCENE_TYPE.GAME_SCENE:
				InitPopupPrefab(POPUP_TYPE.END_GAME);
				InitPopupPrefab(POPUP_TYPE.PAUSE_GAME);
				InitPopupPrefab(POPUP_TYPE.REVIVE_PLAYER);
				InitPopupPrefab(POPUP_TYPE.MONSTER_INFO);
				InitPopupPrefab(POPUP_TYPE.ALIEN_INFO);
				InitPopupPrefab(POPUP_TYPE.LEVEL_UP);
				InitPopupPrefab(POPUP_TYPE.POWER_CARD_PREVIEW);
				break;
			case SCENE_TYPE.HIVE_MENU_SCENE:
				InitPopupPrefab(POPUP_TYPE.CARD_UPGRADE);
				InitPopupPrefab(POPUP_TYPE.CARD_ENCHANT);
				InitPopupPrefab(POPUP_TYPE.CARD_DISENCHANT);
				break;
			case SCENE_TYPE.EVOLVE_MENU_SCENE:
				InitPopupPrefab(POPUP_TYPE.SHOP_ALL);
				InitPopupPrefab(POPUP_TYPE.SHOP_NOTICE);
                InitPopupPrefab(POPUP_TYPE.ALIEN_INFO);
				break;
			case SCENE_TYPE.MAIN_MENU_SCENE:
				InitPopupPrefab(POPUP_TYPE.SPARK_MENU);
				InitPopupPrefab(POPUP_TYPE.SPARK_CONVERT);
				InitPopupPrefab(POPUP_TYPE.LEVEL_INFO);
				InitPopupPrefab(POPUP_TYPE.SETTINGS);
				InitPopupPrefab(POPUP_TYPE.SHOP_ALL);
				InitPopupPrefab(POPUP_TYPE.SHOP_NOTICE);
				InitPopupPrefab(POPUP_TYPE.ACHIEVEMENT);
				InitPopupPrefab(POPUP_TYPE.FRIEND);
				InitPopupPrefab(POPUP_TYPE.MAILBOX);
                InitPopupPrefab(POPUP_TYPE.REWARD);
                InitPopupPrefab(POPUP_TYPE.ADS);
                InitPopupPrefab(POPUP_TYPE.GUILD);
				break;
			case SCENE_TYPE.CARD_MENU_SCENE:
				InitPopupPrefab(POPUP_TYPE.SHOP_ALL);
				InitPopupPrefab(POPUP_TYPE.SHOP_NOTICE);
				break;
		}

		// 4 popup blockers
		InitPopupBlockers(4);

		// 3 messageBox instances
		for (int i = 0; i < 3; i++)
		{
			// The MESSAGE_BOX case has no cache check, so each of the three calls builds a
			// separate box; GetPopup adds more when the pool runs dry.
			m_popupMsgBoxStack.Push((PopupMessageBox)InitPopupPrefab(POPUP_TYPE.MESSAGE_BOX));	
		}

        // Add touch input ui
        GameObject touchInput = GameObject.Instantiate(m_touchInputPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        // Parented under the manager like the popups, so its localPosition is set in the same
        // space as their z values.
        touchInput.transform.parent = this.transform;
        m_touchInput = touchInput.GetComponent<TouchInputUI>();
        // A tap on the catcher ends up in HidePopup, which closes whatever popup is on top.
        m_touchInput.TouchInputDownCallback += OnTouchInputDown;
        // Starts hidden; TransitionInDidFinish turns it on only while m_isTouchPopup is set.
        touchInput.SetActive(false);
	}

	private GameObject GetPrefabObject(POPUP_TYPE type)
	{
		// Resources.Load returns null when nothing sits at that path, and the Instantiate call in
		// InitPopupPrefab then throws.
		return Resources.Load<GameObject>("Prefabs/" + m_popupNames[(int)type]);
	}
		
	/// <summary>
	/// Returns the cached instance for a kind, building it on first use; MESSAGE_BOX always builds
	/// a new one. Every non-null result is reset to the origin and deactivated, even a cached popup
	/// that is currently shown. Callers other than GetPopup should keep that in mind. A type with
	/// no case returns null.
	/// </summary>
	private PopupUIBase InitPopupPrefab(POPUP_TYPE type)
	{
		PopupUIBase popup = null;

		switch (type)
		{
		case POPUP_TYPE.LOGIN:
			{
				if (m_popupLoginUI == null)
				{
					// Every case follows this pattern: instantiate at the origin, parent under the
					// manager, take the typed component. If the prefab lacks that component, the
					// field stays null and the next call instantiates another copy.
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupLoginUI = popupObj.GetComponent<PopupLoginUI>();
				}
				popup = m_popupLoginUI;
				break;
			}

        case POPUP_TYPE.REGISTER:
            {
                if (m_popupRegisterUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupRegisterUI = popupObj.GetComponent<PopupRegisterUI>();
                }
                popup = m_popupRegisterUI;
                break;
            }

        case POPUP_TYPE.RESET_PASSWORD:
            {
                if (m_popupResetPwdUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupResetPwdUI = popupObj.GetComponent<PopupResetPasswordUI>();
                }
                popup = m_popupResetPwdUI;
                break;
            }

		case POPUP_TYPE.CARD_DISENCHANT:
			{
				if (m_popupDisenchantUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupDisenchantUI = popupObj.GetComponent<PopupDisenchantUI>();
				}
				popup = m_popupDisenchantUI;
				break;
			}

		case POPUP_TYPE.CARD_UPGRADE:
			{
				if (m_popupUpgradeUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupUpgradeUI = popupObj.GetComponent<PopupUpgradeUI>();
				}
				popup = m_popupUpgradeUI;
				break;
			}

		case POPUP_TYPE.CARD_ENCHANT:
			{
				if (m_popupEnchantUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupEnchantUI = popupObj.GetComponent<PopupEnchantUI>();
				}
				popup = m_popupEnchantUI;
				break;
			}

		case POPUP_TYPE.SPARK_MENU:
			{
				if (m_popupSparkUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					Vector3 pos = popupObj.transform.localPosition;
					pos.y = 30;
					popupObj.transform.localPosition = pos;
					m_popupSparkUI = popupObj.GetComponent<PopupSparkUI>();
				}
				popup = m_popupSparkUI;
				break;
			}

		case POPUP_TYPE.SPARK_CONVERT:
			{
				if (m_popupConvertUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupConvertUI = popupObj.GetComponent<PopupConvertSparkUI>();
				}
				popup = m_popupConvertUI;
				break;
			}
            
        case POPUP_TYPE.INVENTORY_EXPAND:
            {
                if (m_popupExpandUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupExpandUI = popupObj.GetComponent<PopupExpandUI>();
                }
                popup = m_popupExpandUI;
            }
            break;

        case POPUP_TYPE.INVENTORY_FULL:
            {
                if (m_popupInvFullUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupInvFullUI = popupObj.GetComponent<PopupInventoryFullUI>();
                }
                popup = m_popupInvFullUI;
            }
            break;

		case POPUP_TYPE.LEVEL_INFO:
			{
				if (m_popupLevelUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupLevelUI = popupObj.GetComponent<PopupLevelUI>();
				}
				popup = m_popupLevelUI;
				break;
			}

		case POPUP_TYPE.NEW_MONSTER_INFO:
			{
				if (m_popupNewMonsterUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupNewMonsterUI = popupObj.GetComponent<PopupNewMonsterUI>();
				}
				popup = m_popupNewMonsterUI;
				break;
			}
            
		case POPUP_TYPE.PAUSE_GAME:
			{
				if (m_popupPauseUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupPauseUI = popupObj.GetComponent<PopupPauseUI>();
				}
				popup = m_popupPauseUI;
				break;
			}

		case POPUP_TYPE.REVIVE_PLAYER:
			{
				if (m_popupReviveUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupReviveUI = popupObj.GetComponent<PopupReviveUI>();
				}
				popup = m_popupReviveUI;	
				break;
			}

		case POPUP_TYPE.STAMINA_REFILL:
			{
				if (m_popupStaminaUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupStaminaUI = popupObj.GetComponent<PopupStaminaUI>();
				}
				popup = m_popupStaminaUI;	
				break;
			}
           
		case POPUP_TYPE.LEVEL_UP:
			{
				if (m_popupLevelUpUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupLevelUpUI = popupObj.GetComponent<PopupLevelUpUI>();
				}
				popup = m_popupLevelUpUI;
				break;
			}

		case POPUP_TYPE.END_GAME:
			{
				if (m_popupEndUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupEndUI = popupObj.GetComponent<PopupEndGameUI>();
				}
				popup = m_popupEndUI;
				break;
			}
            
		case POPUP_TYPE.MESSAGE_BOX:
			{
				// No cache here: each call creates a fresh message box, and reuse is handled by
				// m_popupMsgBoxStack instead.
				GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
				popupObj.transform.parent = this.transform;	
				popup = popupObj.GetComponent<PopupMessageBox>();
				break;
			}

        case POPUP_TYPE.NOTICE_BOX:
            {
                if (m_popupNoticeBox == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupNoticeBox = popupObj.GetComponent<PopupNoticeBox>();
                }
                popup = m_popupNoticeBox;
                break;
            }
            
		case POPUP_TYPE.SHOP_ALL:
			{
				if (m_popupShopUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;	
					m_popupShopUI = popupObj.GetComponent<PopupShopUI>();
				}
				popup = m_popupShopUI;
				break;
			}
            
		case POPUP_TYPE.GEM_SHOP:
			{
				if (m_popupShopGemUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;	
					m_popupShopGemUI = popupObj.GetComponent<PopupShopMini>();
				}
				popup = m_popupShopGemUI;
				break;
			}

		case POPUP_TYPE.GOLD_SHOP:
			{
				if (m_popupShopGoldUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;	
					m_popupShopGoldUI = popupObj.GetComponent<PopupShopMini>();
				}
				popup = m_popupShopGoldUI;
				break;
			}

        case POPUP_TYPE.SHOP_SUBSCRIBE:
            {
                if (m_popupShopSubscribeUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupShopSubscribeUI = popupObj.GetComponent<PopupShopSubscribe>();
                }
                popup = m_popupShopSubscribeUI;
                break;
            }

        case POPUP_TYPE.SHOP_PROMOTION:
            {
                if (m_popupShopPromoteUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupShopPromoteUI = popupObj.GetComponent<PopupShopPromotion>();
                }
                popup = m_popupShopPromoteUI;
                break;
            }

		case POPUP_TYPE.MONSTER_INFO:
			{
				if (m_popupMonsterInfoUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupMonsterInfoUI = popupObj.GetComponent<PopupMonsterInfoUI>();
				}
				popup = m_popupMonsterInfoUI;
				break;
			}

		case POPUP_TYPE.ALIEN_INFO:
			{
				if (m_popupAlienInfoUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupAlienInfoUI = popupObj.GetComponent<PopupAlienInfoUI>();
				}
				popup = m_popupAlienInfoUI;
				break;
			}

		case POPUP_TYPE.SETTINGS:
			{
				if (m_popupSettingUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupSettingUI = popupObj.GetComponent<PopupSettingUI>();
				}
				popup = m_popupSettingUI;
				break;
			}
			
		case POPUP_TYPE.LANGUAGE:
			{
				if (m_popupLanguageUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupLanguageUI = popupObj.GetComponent<PopupLanguageUI>();
				}
				popup = m_popupLanguageUI;
				break;
			}
            
        case POPUP_TYPE.REWARD:
            {
                if (m_popupRewardUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupRewardUI = popupObj.GetComponent<PopupRewardUI>();
				}
				popup = m_popupRewardUI;
				break;
            }
            
		case POPUP_TYPE.POWER_CARD_PREVIEW:
			{
				if (m_popupPowerCardPreviewUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupPowerCardPreviewUI = popupObj.GetComponent<PopupPowerCardPreview>();
				}
				popup = m_popupPowerCardPreviewUI;
				break;
			}
            
		case POPUP_TYPE.SHOP_NOTICE:
			{
				if (m_popupShopNoticeUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupShopNoticeUI = popupObj.GetComponent<PopupShopNoticeUI>();
				}
				popup = m_popupShopNoticeUI;
				break;
			}

        case POPUP_TYPE.ACHIEVEMENT:
            {
				if (m_popupAchievementUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupAchievementUI = popupObj.GetComponent<PopupAchievementUI>();
				}
				popup = m_popupAchievementUI;
				break;
            }

        case POPUP_TYPE.FRIEND:
            {
				if (m_popupFriendUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupFriendUI = popupObj.GetComponent<PopupFriendUI>();
				}
				popup = m_popupFriendUI;
				break;
            }

        case POPUP_TYPE.MAILBOX:
            {
				if (m_popupMailboxUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupMailboxUI = popupObj.GetComponent<PopupMailboxUI>();
				}
				popup = m_popupMailboxUI;
				break;
            }

        case POPUP_TYPE.UNLOCK_PLANET:
            {
                if (m_popupUnlockPlanetUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupUnlockPlanetUI = popupObj.GetComponent<PopupUnlockUI>();
                }
                popup = m_popupUnlockPlanetUI;
                break;
            }

		case POPUP_TYPE.TUTORIAL_CONTROL:
			{
				if (m_popupTutorialControlUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupTutorialControlUI = popupObj.GetComponent<PopupTutorialControlUI>();
				}
				popup = m_popupTutorialControlUI;
				break;
			}

		case POPUP_TYPE.HELP:
			{
				if (m_popupHelpUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupHelpUI = popupObj.GetComponent<PopupHelpUI>();
				}
				popup = m_popupHelpUI;
				break;
			}

        case POPUP_TYPE.ADS:
            {
				if (m_popupAdsUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupAdsUI = popupObj.GetComponent<PopupAdsUI>();
				}
				popup = m_popupAdsUI;
				break;
            }

        case POPUP_TYPE.USER_FOUND:
            {
				if (m_popupUserFoundUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupUserFoundUI = popupObj.GetComponent<PopupUserFoundUI>();
				}
				popup = m_popupUserFoundUI;
				break;
            }

        case POPUP_TYPE.CHANGE_NAME:
            {
				if (m_popupChangeNameUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupChangeNameUI = popupObj.GetComponent<PopupChangeNameUI>();
				}
				popup = m_popupChangeNameUI;
				break;
            }

        case POPUP_TYPE.CREDITS:
            {
				if (m_popupCreditUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupCreditUI = popupObj.GetComponent<PopupCreditUI>();
				}
				popup = m_popupCreditUI;
				break;
            }

        case POPUP_TYPE.RATE_US:
            {
				if (m_popupRateUsUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupRateUsUI = popupObj.GetComponent<PopupRateUsUI>();
				}
				popup = m_popupRateUsUI;
				break;
            }

        case POPUP_TYPE.FOLLOW_US:
            {
				if (m_popupFollowUsUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupFollowUsUI = popupObj.GetComponent<PopupFollowUsUI>();
				}
				popup = m_popupFollowUsUI;
				break;
            }

		case POPUP_TYPE.SPEED_REWARD:
			{
				if (m_popupSpeedRewardUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupSpeedRewardUI = popupObj.GetComponent<PopupSpeedRewardUI>();
				}
				popup = m_popupSpeedRewardUI;
				break;
			}
            
        case POPUP_TYPE.GUILD:
            {
				if (m_popupGuildUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupGuildUI = popupObj.GetComponent<PopupGuildUI>();
				}
				popup = m_popupGuildUI;
				break; 
            }

        case POPUP_TYPE.GUILD_EDIT:
            {
				if (m_popupGuildEditUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupGuildEditUI = popupObj.GetComponent<PopupGuildEditUI>();
				}
				popup = m_popupGuildEditUI;
				break; 
            }

        case POPUP_TYPE.GUILD_AVATAR:
            {
				if (m_popupGuildAvatarUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupGuildAvatarUI = popupObj.GetComponent<PopupGuildAvatarUI>();
				}
				popup = m_popupGuildAvatarUI;
				break; 
            }

        case POPUP_TYPE.GUILD_INFO:
            {
				if (m_popupGuildInfoUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupGuildInfoUI = popupObj.GetComponent<PopupGuildInfoUI>();
				}
				popup = m_popupGuildInfoUI;
				break; 
            }

        case POPUP_TYPE.GUILD_FRIEND_LIST:
            {
                if (m_popupGuildFriendListUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupGuildFriendListUI = popupObj.GetComponent<PopupGuildFriendListUI>();
				}
				popup = m_popupGuildFriendListUI;
				break; 
            }

        case POPUP_TYPE.GUILD_USER_INFO:
            {
				if (m_popupGuildUserInfo == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupGuildUserInfo = popupObj.GetComponent<PopupGuildUserInfoUI>();
				}
				popup = m_popupGuildUserInfo;
				break; 
            }

        case POPUP_TYPE.GUILD_REWARD:
            {
				if (m_popupGuildRewardUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupGuildRewardUI = popupObj.GetComponent<PopupGuildRewardUI>();
				}
				popup = m_popupGuildRewardUI;
				break; 
            }

        case POPUP_TYPE.GUILD_RANKING:
            {
				if (m_popupGuildRankingUI == null)
				{
					GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
					popupObj.transform.parent = this.transform;
					m_popupGuildRankingUI = popupObj.GetComponent<PopupGuildRankingUI>();
				}
				popup = m_popupGuildRankingUI;
				break; 
            }

        case POPUP_TYPE.GUILD_CHAT:
            {
                if (m_popupGuildChatUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupGuildChatUI = popupObj.GetComponent<PopupGuildChatUI>();
                }
                popup = m_popupGuildChatUI;
                break; 
            }

        case POPUP_TYPE.GUILD_HELP:
            {
                if (m_popupGuildHelpUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupGuildHelpUI = popupObj.GetComponent<PopupGuildHelpUI>();
                }
                popup = m_popupGuildHelpUI;
                break; 
            }

        case POPUP_TYPE.GUILD_NOTICE:
            {
                if (m_popupGuildNoticeBox == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupGuildNoticeBox = popupObj.GetComponent<PopupGuildNoticeBox>();
                }
                popup = m_popupGuildNoticeBox;
                break; 
            }

        case POPUP_TYPE.GUILD_SCOREBOARD:
            {
                if (m_popupGuildScoreboardUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupGuildScoreboardUI = popupObj.GetComponent<PopupGuildScoreboardUI>();
                }
                popup = m_popupGuildScoreboardUI;
                break; 
            }

        case POPUP_TYPE.GUILD_WINNER_NOTICE:
            {
                if (m_popupGuildWinnerNoticeBox == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupGuildWinnerNoticeBox = popupObj.GetComponent<PopupGuildWinnerNoticeBox>();
                }
                popup = m_popupGuildWinnerNoticeBox;
                break; 
            }

        case POPUP_TYPE.GUILD_INVITE:
            {
                if (m_popupGuildInviteUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupGuildInviteUI = popupObj.GetComponent<PopupGuildInviteUI>();
                }
                popup = m_popupGuildInviteUI;
                break; 
            }

        case POPUP_TYPE.EXPEDITION:
            {
                if (m_popupExpeditionUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupExpeditionUI = popupObj.GetComponent<PopupExpeditionUI>();
                }
                popup = m_popupExpeditionUI;
                break; 
            }

        case POPUP_TYPE.EXPEDITION_CRAFT:
            {
                if (m_popupExpeditionCraftUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupExpeditionCraftUI = popupObj.GetComponent<PopupExpeditionCraftUI>();
                }
                popup = m_popupExpeditionCraftUI;
                break; 
            }

        case POPUP_TYPE.EXPEDITION_ASSIGN:
            {
                if (m_popupExpeditionAssignUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupExpeditionAssignUI = popupObj.GetComponent<PopupExpeditionAssignUI>();
                }
                popup = m_popupExpeditionAssignUI;
                break; 
            }

        case POPUP_TYPE.CARD_EVOLVE:
            {
                if (m_popupCardEvolveUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupCardEvolveUI = popupObj.GetComponent<PopupCardEvolveUI>();
                }
                popup = m_popupCardEvolveUI;
                break;
            }

        case POPUP_TYPE.CARD_RUNE:
            {
                if (m_popupCardRuneUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupCardRuneUI = popupObj.GetComponent<PopupCardRuneUI>();
                }
                popup = m_popupCardRuneUI;
                break;
            }
            
        case POPUP_TYPE.CARD_RUNE_REPLACE:
            {
                if (m_popupCardRuneReplaceUI == null)
                {
                    GameObject popupObj = GameObject.Instantiate(GetPrefabObject(type), Vector3.zero, Quaternion.identity) as GameObject;
                    popupObj.transform.parent = this.transform;
                    m_popupCardRuneReplaceUI = popupObj.GetComponent<PopupCardRuneReplaceUI>();
                }
                popup = m_popupCardRuneReplaceUI;
                break;
            }
		}

		// popup is null when the type has no case or the prefab lacks the expected component;
		// nothing is set up then.
		if (popup != null) 
		{
			// Resets to the origin; ShowPopup later writes the real z and y, so this only clears
			// whatever position a previous show left.
			popup.transform.localPosition = Vector3.zero; 
			// Gives the popup a back-reference so it can call into this manager.
			popup.SetPopupManager(this);
			// The stored type is what TransitionOutDidFinish checks to send message boxes back to
			// their pool.
			popup.SetPopupUIType(type);
			// Left inactive until GetPopup or ShowPopup turns it on.
			popup.gameObject.SetActive (false);
		}

		return popup;
	}

	/// <summary>
	/// Adds count inactive blockers to the pool. It is called with 4 at scene init and with 1
	/// whenever ShowPopupBlocker finds the pool empty.
	/// </summary>
	private void InitPopupBlockers(int count)
	{
		for (int i = 0; i < count; i++)
		{
			GameObject blockObj = GameObject.Instantiate(m_popupBlockerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			blockObj.transform.parent = this.transform;
			tk2dSprite blocker = blockObj.GetComponent<tk2dSprite>();
			blocker.gameObject.SetActive (false);
			m_blockerPool.Push(blocker);
		}
	}
		
	/// <summary>
	/// Gets the prefab reference, this can be used to access the generated inspector fields
	/// </summary>
	public PopupUIBase GetPopup (POPUP_TYPE type)
	{
		// The popup is activated here but is not on the stack; the caller fills it in and then
		// calls ShowPopup. For a popup already on screen, InitPopupPrefab first deactivates it and
		// resets its position, so SetActive(true) below brings it back as a fresh enable.
		PopupUIBase popup = null;

		if (type != POPUP_TYPE.MESSAGE_BOX)
		{
			popup = InitPopupPrefab(type);
		} 
		else
		{
			// Pool empty, for example with three boxes already open: a fourth is built and popped
			// at once. After all four close, the pool holds four.
			if (m_popupMsgBoxStack.Count == 0)
			{
				m_popupMsgBoxStack.Push((PopupMessageBox)InitPopupPrefab(POPUP_TYPE.MESSAGE_BOX));
			}
			popup = m_popupMsgBoxStack.Pop();
		}

		// On null only an error is logged and null is returned, so callers that cast and use the
		// result will fail after the log.
		if (popup != null)
			popup.gameObject.SetActive(true);
		else
			Debug.LogError("Popup: " + type + " not found!");

		return popup;
	}

	/// <summary>
	/// Show any popup and auto hide after a few seconds
	/// </summary>
	public void ShowAutoPopup(PopupUIBase popup, float hideAfterSec = 2f, bool showBlocker = true)
	{
		// The coroutine runs on this MonoBehaviour, so it stops if the manager's GameObject is
		// deactivated or destroyed.
		StartCoroutine(ShowAutoPopupCouroutine(popup, hideAfterSec, showBlocker));
	}

    /// <summary>
    /// Show and tap anywhere to hide this popup
    /// </summary>
    public void ShowTouchPopup(PopupUIBase popup, bool showBlocker = true)
    {
        // The flag takes effect when the slide-in finishes. With no animation, that happens inside
        // the ShowPopup call below.
        m_isTouchPopup = true;
        ShowPopup(popup, showBlocker);
    }

	/// <summary>
	/// Show popup with custom animation. 
	/// Should use callback, cuz popup might not be updated when real time is not protected.
	/// Animation can't rely on update frame
	/// </summary>
    public void ShowPopup (PopupUIBase popup, bool showBlocker = true, bool animated = true, float targetPosY = float.MaxValue, bool errorPopup = false)
	{
		// Order matters: the about-to-show hooks run before activation and positioning, and depth
		// is read from the stack before this popup is pushed.
		popup.PopupAboutToShow();
		if (PopupUIAboutToEnterCallback != null)
		{
			PopupUIAboutToEnterCallback(popup);
		}

		popup.gameObject.SetActive (true);
		Vector3 popupPos = popup.transform.localPosition;
		// Depth 0 gives z -1, depth 1 gives -5. A popup shown again while already stacked counts
		// itself, so its z moves one level nearer.
		popupPos.z = m_popupStack.Count * BLOCKER_SORT_GAP - 1f;
		popup.transform.localPosition = popupPos;

		// Normal popups use layer "Popup" + depth; error popups use "PopupError" + depth and the
		// deeper z range from ERROR_POPUP_Z.
		if (!errorPopup)
		{
			popup.SetPopupLayerName(GetSortingLayerName(m_popupStack.Count));
		}
		else
		{
			popupPos.z = ERROR_POPUP_Z + m_popupStack.Count * BLOCKER_SORT_GAP;
			popup.transform.localPosition = popupPos;
			popup.SetPopupLayerName(GetErrorPopupLayerName(m_popupStack.Count));
		}

		// A popup already on the stack is not pushed again and gets no extra blocker, but it is
		// still repositioned and animated in again.
		if (!m_popupStack.Contains(popup))
		{
			m_popupStack.Push(popup);

	        // The blocker goes with the push, so HidePopup with hideBlocker true only matches up
	        // if this popup was shown with showBlocker true. Otherwise the blocker of a lower
	        // popup is removed.
	        if (showBlocker)
	            ShowPopupBlocker(errorPopup);
		}
		else
		{
			Debug.Log("Duplicated Popup: " + popup.PopupUIType);
		}

		// Holds the z just chosen; only y is changed below.
		Vector3 targetPos = popup.transform.localPosition;

		if (animated) 
		{
			// A tween still running on this transform, such as a slide-out, is killed without
			// completing, so its OnComplete callback does not run.
			if (DOTween.IsTweening(popup.transform))
				popup.transform.DOKill();

			// Animated shows always start from y -100, whatever the target.
			targetPos.y = -POPUP_OFFSET_Y;
			popup.transform.localPosition = targetPos;

			// float.MaxValue means no target was given, so the popup returns to its own
			// m_defaultPos.y.
			if (targetPosY == float.MaxValue)
				targetPos.y = popup.m_defaultPos.y;
			else
				targetPos.y = targetPosY;

			// TransitionInDidFinish runs only when this tween completes, which is why the
			// show-finished hooks and the touch catcher wait on it.
			popup.transform.DOLocalMove(targetPos, TRANSITION_DURATION)
				.SetEase(Ease.OutQuad)
			   	.OnComplete(delegate() 
					{
						TransitionInDidFinish(popup);
					});
			
			AudioManager.Instance.PlaySoundEffect(Audio.POPUP_SLIDE_IN, 1f);
		} 
		else
		{
			// Without animation the popup goes straight to its default y, and targetPosY is not
			// used.
			targetPos.y = popup.m_defaultPos.y; 
			popup.transform.localPosition = targetPos;
			TransitionInDidFinish(popup);
		}
	}

	/// <summary>
	/// Hides the latest popup on Popup Stack with custom animation. 
	/// Should use callback, cuz popup might not be updated when real time is not protected.
	/// Animation can't rely on update frame
	/// </summary>
	public void HidePopup (bool hideBlocker = true, bool animated = true)
	{
		// Always closes the top of the stack, not a chosen popup. On an empty stack it only logs a
		// warning.
		if (m_popupStack.Count > 0)
		{
            // The pop happens now, so GetTopPopup already returns the next popup while this one is
            // still sliding out.
            PopupUIBase popup = m_popupStack.Pop();

            popup.PopupAboutToHide();
            if (PopupUIAboutToExitCallback != null)
            {
                PopupUIAboutToExitCallback(popup);
            }

            // Any hide clears touch mode and turns off the catcher, even when the closed popup was
            // not a touch popup.
            m_isTouchPopup = false;
            m_touchInput.gameObject.SetActive(false);

            if (animated)
            {
                Vector3 targetPos = popup.transform.localPosition;
                targetPos.y = -POPUP_OFFSCREEN_Y;

                // Slides to y -2000 over 0.18 s. Deactivation and message-box pooling wait for
                // this tween's OnComplete.
                popup.transform.DOLocalMove(targetPos, TRANSITION_DURATION)
                    .SetEase(Ease.InQuad)
                    .OnComplete(delegate()
                        {
                            TransitionOutDidFinish(popup);
                        });
            }
            else
            {
                // Without animation the popup is finished and deactivated right away, before the
                // blocker starts fading.
                TransitionOutDidFinish(popup);
            }

			// The blocker is handled apart from the popup and fades out at the same time as the
			// slide.
			if (hideBlocker)
				HidePopupBlocker();
		}
		else
		{
			Debug.LogWarning("PopupStack is empty!");
		}
	}

	/// <summary>
	/// Display Popup blocker to hide the behind popup or base layer 
	/// and this popped blocker needs to be hide by calling HidePopupBlocker()
	/// </summary>
	private void ShowPopupBlocker(bool isErrorPopup = false)
	{	
		// The pool grows by one when empty, so blockers are never shared between stack levels.
		if (m_blockerPool.Count == 0)
			InitPopupBlockers(1);
		tk2dSprite blocker = m_blockerPool.Pop();
		Vector3 pos = blocker.transform.localPosition;

		if (!isErrorPopup)
		{
			// The blocker's depth is read before its push; with matching stacks it lands one z
			// unit behind the popup at that depth.
			pos.z = m_popupBlockerStack.Count * BLOCKER_SORT_GAP;
			blocker.SortingLayerName = GetSortingLayerName(m_popupBlockerStack.Count);
		}
		else
		{
			pos.z = ERROR_BLOCKER_Z + m_popupBlockerStack.Count * BLOCKER_SORT_GAP;
			blocker.SortingLayerName = GetErrorPopupLayerName(m_popupBlockerStack.Count);
		}

		blocker.transform.localPosition = pos;
		blocker.gameObject.SetActive (true);
		m_popupBlockerStack.Push(blocker);


		// Starts fully transparent and fades to 0.58 alpha over the same 0.18 s as the popup
		// slide.
		Color blockerColor = blocker.color;
		blockerColor.a = 0.0f;
		blocker.color = blockerColor;

		blockerColor.a = DEFAULT_BLOCKER_OPACITY;

		DOTween.To(()=> blocker.color, x => blocker.color = x, blockerColor, TRANSITION_DURATION)
		.SetEase(Ease.OutQuad);
	}

	private void HidePopupBlocker()
	{
		if (m_popupBlockerStack.Count > 0)
		{
			// Popped from the active stack immediately, so a blocker shown right after gets this
			// depth even while this one is still fading.
			tk2dSprite blocker = m_popupBlockerStack.Pop();

			Color blockerColor = blocker.color;
			// Alpha is set to 0.58 first so the fade-out always runs from the same start value.
			blockerColor.a = DEFAULT_BLOCKER_OPACITY;
			blocker.color = blockerColor;

			blockerColor.a = 0f;

			DOTween.To(()=> blocker.color, x => blocker.color = x, blockerColor, TRANSITION_DURATION)
				.SetEase(Ease.InQuad)
				.OnComplete(delegate() 
				{
					// Only after the fade does the blocker go inactive and return to the pool for
					// reuse.
					BlockerOutDidFinish(blocker);
				});	
		} 
		else
		{
			Debug.LogWarning("Trying to Hide NULL PopupBlocker");
		}
	}

    /// <summary>
    /// Raises PopupUIUpdateCallback for the given popup when it has listeners; nothing else in the
    /// manager raises that event.
    /// </summary>
    public void NotifyPopupUIUpdate(PopupUIBase popup)
    {
        if (PopupUIUpdateCallback != null)
        {
            PopupUIUpdateCallback(popup);
        }
    }

	/// <summary>
	/// Forwards to LoadingManager; the manager keeps no state for it.
	/// </summary>
	public void ShowProgressUI()
	{
        LoadingManager.Instance.ShowProgressUI();
	}

	public void HideProgressUI()
	{
        LoadingManager.Instance.HideProgressUI();
    }

	/// <summary>
	/// Depth 2 yields "Popup2". The name is given to both popups and blockers so each stack level
	/// draws over the last.
	/// </summary>
	public static string GetSortingLayerName(int layer)
	{
		return "Popup" + layer; 		
	}

	/// <summary>
	/// Depth 2 yields "PopupError2", a separate set of layer names used only by error popups and
	/// their blockers.
	/// </summary>
	public static string GetErrorPopupLayerName(int layer)
	{
		return "PopupError" + layer; 		
	}

	/// <summary>
	/// A fixed name; nothing in this manager uses it.
	/// </summary>
	public static string GetTutorialLayerName()
	{
		return "Tutorial"; 		
	}

	/// <summary>
	/// Returns null on an empty stack instead of throwing.
	/// </summary>
	public PopupUIBase GetTopPopup()
	{
		if (m_popupStack.Count > 0)
		{
			return m_popupStack.Peek();
		}
		return null;
	}

	/// <summary>
	/// Shown as an error popup, so it uses the error z range and layers. The default action is
	/// QUIT_GAME unless the caller passes another.
	/// </summary>
	public void ShowErrorMessagePopup(string desc, string title = null, MESSAGE_BOX_ACTION action = MESSAGE_BOX_ACTION.QUIT_GAME)
	{
		PopupMessageBox message = (PopupMessageBox)GetPopup(POPUP_TYPE.MESSAGE_BOX);
		message.SetMessageBoxType(MESSAGE_BOX_TYPE.BASIC, false);
		// A null or empty title falls back to the localized "msg_title" text.
		if (title == null || title == string.Empty)
			message.SetTitleLabel(Language.Get("msg_title", "Message"));
		else
			message.SetTitleLabel(title);
		message.SetDescriptionLabel(desc);
		message.SetMessageAction(action);
		ShowPopup(message, true, true, float.MaxValue, true);
	}

    /// <summary>
    /// A basic message box using the error z range and layers, whose action carries the callback.
    /// </summary>
    public void ShowMaintenanceNoticePopup(DateTime maintenanceDate, DateTime endDate, Action callback)
    {
        PopupMessageBox message = (PopupMessageBox)GetPopup(POPUP_TYPE.MESSAGE_BOX);
        message.SetMessageBoxType(MESSAGE_BOX_TYPE.BASIC, false);
        message.SetTitleLabel(Language.Get("msg_title", "Message"));

        string desc = Language.Get("msg_maintenance_notice", "Message");
        // string.Replace swaps every "_" in the localized text for both dates, joined by " \n|\n".
        // DateTime.ToString formats each date in the current culture.
        desc = desc.Replace("_", maintenanceDate.ToString() + " \n|\n" + endDate.ToString());

        message.SetDescriptionLabel(desc);
        message.SetMessageAction(MESSAGE_BOX_ACTION.MAINTENANCE_NOTICE, callback);
        ShowPopup(message, true, true, float.MaxValue, true);
    }

    /// <summary>
    /// A yes/no box using the error layers; the callback is handed to the box with the RETRY_SAVE
    /// action.
    /// </summary>
    public void ShowRetryMessagePopup(Action callback)
    {
        PopupMessageBox message = (PopupMessageBox)GetPopup(POPUP_TYPE.MESSAGE_BOX);
        message.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO, false);
        message.SetTitleLabel(Language.Get("msg_title", "Message"));
        message.SetDescriptionLabel(Language.Get("msg_error_parse_retry", "Message"));
        message.SetYesNoLabels(Language.Get("ui_yes", "Common"), Language.Get("ui_no", "Common"));
        message.SetMessageAction(MESSAGE_BOX_ACTION.RETRY_SAVE, callback);
        ShowPopup(message, true, true, float.MaxValue, true);
    }

	/// <summary>
	/// A normal, non-error message box; showTimer is passed straight to the box type setup.
	/// </summary>
	public void ShowBasicMessagePopup(string desc, string title = null, bool showBlocker = true, bool showTimer = false)
	{
		PopupMessageBox message = (PopupMessageBox)GetPopup(POPUP_TYPE.MESSAGE_BOX);
		message.SetMessageBoxType(MESSAGE_BOX_TYPE.BASIC, false, showTimer);
		if (title == null || title == string.Empty)
			message.SetTitleLabel(Language.Get("msg_title", "Message"));
		else
			message.SetTitleLabel(title);
		message.SetDescriptionLabel(desc);
		ShowPopup(message, showBlocker, true, float.MaxValue, false);
	}

    public void ShowNoVideoAdsMessagePopup()
    {
        // Reuses the basic popup with its default title, blocker and no timer.
        ShowBasicMessagePopup(Language.Get("msg_ad_not_ready", "Message"));
    }

	/// <summary>
	/// The amount passed is the absolute gap between current gold and cost. Gold 300 and cost 500
	/// give 200; gold 700 and cost 500 also give 200.
	/// </summary>
	public void ShowGoldShop(int cost)
	{
		PopupShopMini popup = (PopupShopMini)GetPopup(POPUP_TYPE.GOLD_SHOP);
		popup.SetValueNeeded(Mathf.Abs(ParseManager.Instance.GetGold() - cost));
		ShowPopup(popup, true, true, float.MaxValue, false);
	}

	/// <summary>
	/// The same absolute-gap rule as ShowGoldShop, using the gem balance instead of gold.
	/// </summary>
	public void ShowGemShop(int cost)
	{
		PopupShopMini popup = (PopupShopMini)GetPopup(POPUP_TYPE.GEM_SHOP);
		popup.SetValueNeeded(Mathf.Abs(ParseManager.Instance.GetGem() - cost));
		ShowPopup(popup, true, true, float.MaxValue, false);
	}

	/// <summary>
	/// Shows the popup, then waits hideAfterSec, skipping the wait when it is 0 or less.
	/// WaitForSeconds uses scaled time, so with Time.timeScale at 0 the wait does not end.
	/// </summary>
	private IEnumerator ShowAutoPopupCouroutine(PopupUIBase popup, float hideAfterSec, bool showBlocker)
	{
		ShowPopup(popup, showBlocker, true, float.MaxValue, false);

		if (hideAfterSec > 0)
			yield return new WaitForSeconds(hideAfterSec);

		// Popups opened over this one delay its hide, checked once per frame. Shown at 0 s with a
		// 2 s wait, another popup opened at 1 s and closed at 5 s, it closes at about 5 s.
		while (m_popupStack.Contains(popup) && GetTopPopup() != popup)
			yield return null;

		// If something else already closed it, the coroutine ends without hiding. Otherwise it is
		// now on top, so HidePopup closes exactly it.
		if (m_popupStack.Contains(popup))
		{
			HidePopup(true);
		}
	}

    /// <summary>
    /// The tap clears touch mode and turns off the catcher before hiding the top popup and its
    /// blocker.
    /// </summary>
    private void OnTouchInputDown(TouchInputUI input)
    {
        m_isTouchPopup = false;
        m_touchInput.gameObject.SetActive(false);
        this.HidePopup(true);
    }

	/// <summary>
	/// Runs once the popup is fully in place. The popup's own hook runs before the event listeners.
	/// </summary>
	private void TransitionInDidFinish(PopupUIBase popup)
	{
        popup.SetIsAppeared(true);
        popup.PopupDidShown();
        if (PopupUIDidEnterCallback != null)
        {
            PopupUIDidEnterCallback(popup);
        }

		// The catcher sits 0.1 z in front of the popup, so z -5 puts it at -5.1, and it is enabled
		// only after the slide-in ends.
		if (m_isTouchPopup)
		{
			m_touchInput.gameObject.SetActive(true);
			Vector3 pos = m_touchInput.transform.localPosition;
			pos.z = popup.transform.localPosition.z - 0.1f;
			m_touchInput.transform.localPosition = pos;
		}
	}
		
	/// <summary>
	/// Callbacks run while the popup is still active; it is deactivated only afterwards.
	/// </summary>
	private void TransitionOutDidFinish(PopupUIBase popup)
	{	
        popup.SetIsAppeared(false);
        popup.PopupDidHidden();
        if (PopupUIDidExitCallback != null)
        {
            PopupUIDidExitCallback(popup);
        }
		popup.gameObject.SetActive (false);

		// Only message boxes are pooled here; other kinds stay cached in their fields for the next
		// GetPopup.
		if (popup.PopupUIType == POPUP_TYPE.MESSAGE_BOX)
			m_popupMsgBoxStack.Push((PopupMessageBox)popup);
	}

	/// <summary>
	/// Called when a blocker's fade-out ends; the blocker is then free for ShowPopupBlocker to
	/// reuse.
	/// </summary>
	private void BlockerOutDidFinish(tk2dSprite blocker)
	{
		blocker.gameObject.SetActive (false);
		m_blockerPool.Push(blocker);
	}
    
	/// <summary>
	/// Hands the back press to the top popup and returns true so the caller knows it was consumed.
	/// It returns false when no popup is shown.
	/// </summary>
	public bool HandleAndroidBackButtonClicked()
	{
        if (m_popupStack.Count > 0)
        {
            m_popupStack.Peek().HandleAndroidBackButton();
            return true;
        }
        return false;
	}
}
