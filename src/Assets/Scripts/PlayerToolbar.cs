/*
 * Top bar showing avatar, name, level, experience, gold, gems, stamina with its recovery
 * countdown, two shop buttons and a fading background plate. Awake subscribes to popup,
 * ParseManager, TimeManager and FBManager events, and OnDestroy removes those still present. Start
 * fills everything once through UpdatePlayerToolbar; after that each value is refreshed by its own
 * callback rather than a full redraw. The stamina timer text comes from TimeManager ticks and is
 * reset to the full recovery time whenever stamina is full.
 */
using DG.Tweening;
using UnityEngine;

public class PlayerToolbar : UIBase
{
    public PopupManager m_popupManager;
    public tk2dSprite m_defaultPic;
    public SpriteRenderer m_fbPic;
    public tk2dBaseSprite m_bgPlate;

    public UnityEngine.UI.Text m_name;
    public tk2dTextMesh m_stamina;
    public tk2dTextMesh m_staminaTimer;
    public tk2dTextMesh m_gems;
    public tk2dTextMesh m_gold;
    public tk2dTextMesh m_level;
    public tk2dClippedSprite m_expBar;
    public tk2dClippedSprite m_staminaBar;
    
    /// <summary>
    /// Current plate fade. A new fade pauses it, and a completed fade-out clears it.
    /// </summary>
    private Tweener m_bgTweener;

    private void Awake()
    {
        // Gives the timer label text before the first time tick arrives.
        UpdateDefaultStaminaTimerLabel();
        
        m_popupManager.PopupUIUpdateCallback += PopupUIUpdateCallback;
        ParseManager.Instance.GoldUpdatedCallback += GoldUpdatedCallback;
        ParseManager.Instance.GemUpdatedCallback += GemUpdatedCallback;
        ParseManager.Instance.StaminaUpdatedCallback += StaminaUpdatedCallback;
        ParseManager.Instance.PlayerNameChangedCallback += NameChangedCallback;

        TimeManager.Instance.TimeUpdatedCallback += TimeUpdatedCallback;
        
        FBManager.Instance.FBManagerSelfPictureCallback += FBManagerSelfPictureCallback;
    }

    private void Start()
    {
        NameChangedCallback(ParseManager.Instance);
        UpdatePlayerToolbar();
    }

    private void OnDestroy()
    {
        if (m_fbPic != null)
        {
            // Drops the avatar sprite reference on destroy.
            m_fbPic.sprite = null;
        }

        if (TimeManager.Instance != null)
        {
            TimeManager.Instance.TimeUpdatedCallback -= TimeUpdatedCallback;
        }

        if (ParseManager.Instance != null)
        {
            ParseManager.Instance.GoldUpdatedCallback -= GoldUpdatedCallback;
            ParseManager.Instance.GemUpdatedCallback -= GemUpdatedCallback;
            ParseManager.Instance.StaminaUpdatedCallback -= StaminaUpdatedCallback;
            ParseManager.Instance.PlayerNameChangedCallback -= NameChangedCallback;
        }
        
        if (FBManager.Instance != null)
        {
            FBManager.Instance.FBManagerSelfPictureCallback -= FBManagerSelfPictureCallback;
        }
    }

    public void ShowBgPlate(float duration)
    {
        // Pausing the previous fade stops it from driving the plate alongside the new one.
        if (m_bgTweener != null)
        {
            m_bgTweener.Pause();
        }

        m_bgPlate.gameObject.SetActive(true);
        m_bgTweener = m_bgPlate.FadeIn(duration, false, 1f);
    }

    public void HideBgPlate(float duration)
    {
        if (m_bgTweener != null)
        {
            m_bgTweener.Pause();
        }

        // On completion the plate is deactivated and the tweener cleared. If ShowBgPlate pauses
        // this fade first, that completion never runs and the plate stays active.
        m_bgTweener = m_bgPlate.FadeOut(duration, false, 0f, Ease.OutQuad).OnComplete(() => OnBgPlateHiddenCallback());
    }

    public void UpdateGoldAndGemLabels()
    {
        UpdateGoldLabel();
        UpdateGemLabel();
    }

    private void UpdateStaminaLabel()
    {
        // At or above max the countdown is hidden and reset to the full recovery time; for
        // example, a recover time of 5 shows "5:00".
        if (ParseManager.Instance.GetStamina() >= ParseManager.Instance.GetMaxStamina())
        {
            UpdateDefaultStaminaTimerLabel();
            m_staminaTimer.gameObject.SetActive(false);
        }
        else
        {
            m_staminaTimer.gameObject.SetActive(true);
        }
        m_stamina.text = ParseManager.Instance.GetStamina() + "/" + ParseManager.Instance.GetMaxStamina();
        // Capped at 1 so stamina above max still draws a full bar; 12 of 10 shows "12/10" with
        // ratio 1.
        float staminaRatio = (float)ParseManager.Instance.GetStamina() / (float)ParseManager.Instance.GetMaxStamina();
        staminaRatio = Mathf.Min(staminaRatio, 1f);
        // The clip rect width is the filled fraction of the bar.
        m_staminaBar.ClipRect = new Rect(0, 0, staminaRatio, 1f);
    }
    
    private void UpdateGoldLabel()
    {
        m_gold.text = ParseManager.Instance.GetGold().ConvertToValueLabel();
    }

    private void UpdateGemLabel()
    {
        m_gems.text = ParseManager.Instance.GetGem().ConvertToValueLabel();
    }
    
    private void UpdateAvatarImage()
    {
        if (FBManager.Instance.UserPicTexture != null)
        {
            m_defaultPic.gameObject.SetActive(false);
            m_fbPic.gameObject.SetActive(true);
            m_fbPic.sprite = FBManager.Instance.UserPicTexture.CreateSpriteFromTex2D();
        }
        else
        {
            m_fbPic.gameObject.SetActive(false);
            m_defaultPic.gameObject.SetActive(true);

            // Any linked Game Center, Google Play or Facebook account uses the Game Center
            // portrait name; otherwise the guest portrait is shown.
            if (ParseManager.Instance.IsUserAccountLinked(LOGIN_TYPE.GAME_CENTER) ||
                ParseManager.Instance.IsUserAccountLinked(LOGIN_TYPE.GOOGLE_PLAY) ||
                ParseManager.Instance.IsUserAccountLinked(LOGIN_TYPE.FACEBOOK))
            {
                m_defaultPic.SetSprite(UIUtils.GetUserPortraitSpriteName(LOGIN_TYPE.GAME_CENTER));
            }
            else
            {
                m_defaultPic.SetSprite(UIUtils.GetUserPortraitSpriteName(LOGIN_TYPE.GUEST));
            }
        }
    }

    private void UpdateDefaultStaminaTimerLabel()
    {
        m_staminaTimer.text = Global.GameData.STAMINA_RECOVER_TIME + ":00";
    }

    public virtual void UpdatePlayerToolbar()
    {
        UpdateAvatarImage();
        UpdateGoldAndGemLabels();

        // The level index is zero-based, so index 0 displays as level 1.
        m_level.text = Language.Get("ui_level_short", "Common") + (ParseManager.Instance.GetPlayerLevelIndex() + 1);

        int currentPlayerExp = ParseManager.Instance.GetExp();
        int currentPlayerMaxExp = Global.GetMaxExp();

        // The bar is forced full at max level whatever the experience. Otherwise, for example, 30
        // of 120 gives 0.25.
        float expRatio = 1f;
        if (!ParseManager.Instance.IsMaxPlayerLevel())
        {
            expRatio = (float)currentPlayerExp / (float)currentPlayerMaxExp;
        }
        m_expBar.ClipRect = new Rect(0, 0, expRatio, 1f);

        UpdateStaminaLabel();
    }

    public void GoldShopButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        // Both shop buttons are gated by the same tutorial key and differ only in which tab they
        // jump to.
        if (ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_SHOP))
        {
            PopupShopUI popup = (PopupShopUI)m_popupManager.GetPopup(POPUP_TYPE.SHOP_ALL);
            popup.JumpToGold();
            m_popupManager.ShowPopup(popup, true, true, float.MaxValue, false);
        }
        else
        {
            m_popupManager.ShowBasicMessagePopup(Language.Get("msg_shop_locked", "Message"), null, true, false);
        }
    }

    public void GemShopButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        if (ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_SHOP))
        {
            PopupShopUI popup = (PopupShopUI)m_popupManager.GetPopup(POPUP_TYPE.SHOP_ALL);
            popup.JumpToGem();
            m_popupManager.ShowPopup(popup, true, true, float.MaxValue, false);
        }
        else
        {
            m_popupManager.ShowBasicMessagePopup(Language.Get("msg_shop_locked", "Message"), null, true, false);
        }
    }

    public void StaminaButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
    }

    private void OnBgPlateHiddenCallback()
    {
        m_bgPlate.gameObject.SetActive(false);
        m_bgTweener = null;
    }
    
    private void FBManagerSelfPictureCallback(Texture2D tex)
    {
        UpdateAvatarImage();
    }

    private void PopupUIUpdateCallback(PopupUIBase popup)
    {
        // Only updates from the settings popup refresh the avatar.
        if (popup.PopupUIType == POPUP_TYPE.SETTINGS)
        {
            UpdateAvatarImage();    
        }
    }

    private void TimeUpdatedCallback(float totalSec)
    {
        // Zero or negative ticks are ignored and the last text stays. For example, 125.4 seconds
        // gives 2 min and 5 s, shown as "2:05".
        if (totalSec > 0)
        {
            int min = (int)(totalSec / 60);
            int sec = (int)(totalSec % 60);
            
            m_staminaTimer.text = min.ToString() + ":" + sec.ToString("00");
        }
    }

    private void NameChangedCallback(ParseManager manager)
    {
        m_name.text = manager.GetPlayerName();
    }

    private void GoldUpdatedCallback(int value)
    {
        UpdateGoldLabel();
    }

    private void GemUpdatedCallback(int value)
    {
        UpdateGemLabel();
    }

    private void StaminaUpdatedCallback(int value)
    {
        UpdateStaminaLabel();
    }
}
