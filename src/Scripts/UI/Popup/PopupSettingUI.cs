/*
 * Builds the settings popup: it shows audio toggles, the build version, the user ID and
 * account-link buttons for Facebook and the game service. Awake fills the parts that are set once:
 * icons, the version text and the ID label. PopupAboutToShow refreshes the labels whose state can
 * change between showings. Link and logout handlers run as coroutines that show m_manager's
 * progress UI, poll a result object until IsCompleted, hide the progress UI and then relabel. When
 * a link reports an existing or new user, PopupUserFoundUI is shown with
 * PopupUserFoundButtonCallback subscribed. Its answer either logs out and restarts under the
 * chosen login (RelogWithNewUser, then RestartGame) or undoes the login just attempted.
 */
using UnityEngine;
using System.Collections;
using Parse;
using System.Collections.Generic;

using DG.Tweening;

public class PopupSettingUI : PopupUIBase
{
    public tk2dTextMesh m_soundLabel = null;
    public tk2dTextMesh m_musicLabel = null;
    public tk2dTextMesh m_versionLabel = null;
    public tk2dTextMesh m_idLabel = null;
    public tk2dTextMesh m_facebookLabel = null;
    public tk2dTextMesh m_emailLabel = null;

    public tk2dSprite m_loginGSIcon = null;
    public tk2dSprite m_achievementIcon = null;

    public tk2dUIItem m_emailButton = null;

    /// <summary>
    /// Text color the music and sound labels use when their channel is on; an off channel is drawn
    /// in red instead.
    /// </summary>
    public Color m_defaultLabelColor = Color.white;

    protected override void Awake()
    {
        base.Awake();

        // Sprite names are resolved at runtime through UIUtils rather than taken from the prefab.
        m_achievementIcon.SetSprite(UIUtils.GetAchievementIconName());
        m_loginGSIcon.SetSprite(UIUtils.GetGameServiceIconName());

        // show version
        string version = ParseServerInitializer._GetVersionName();
        // A non-empty version name is appended after the label's existing text with a space
        // between. An empty one appends " IN_PROD" only when the initializer reports
        // forced-internal; otherwise the prefab text is left as is.
        if (version != string.Empty)
        {
            m_versionLabel.text = m_versionLabel.text + " " + version;
        }
        else
        {
            if (ParseServerInitializer.Instance.GetIsForcedToInternal())
            {
                m_versionLabel.text += " IN_PROD";
            }
        }

        // The ID label is set only in Awake, so an account change made while this popup exists is
        // not reflected here.
        if (ParseManager.Instance.HasUser())
        {
            m_idLabel.gameObject.SetActive(true);
            m_idLabel.text = string.Format("ID: {0}", ParseManager.Instance.GetUserId());
        }
        else
        {
            m_idLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Re-reads the audio, Facebook and game-service state on every show, because those can change
    /// while the popup is hidden.
    /// </summary>
    public override void PopupAboutToShow()
    {
        UpdateAudioLabels();
        UpdateFacebookLabel();
        UpdateEmailButton();
    }

    /// <summary>
    /// The label is refreshed from AudioManager's flag after the toggle rather than flipped
    /// locally, so it matches the state the manager actually holds.
    /// </summary>
    public void MusicButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        AudioManager.Instance.ToggleBGM();

        UpdateAudioLabels();
    }

    public void SoundButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        AudioManager.Instance.ToggleSFX();

        UpdateAudioLabels();
    }

    public void AchievementButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        GameAgent.Instance.showAchievementUI();
    }

    public void LanguageButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        // GetPopup returns the base popup type; this cast throws if the popup registered for
        // LANGUAGE is of another class.
        PopupLanguageUI popup = (PopupLanguageUI)m_manager.GetPopup(POPUP_TYPE.LANGUAGE);
        m_manager.ShowPopup(popup);
    }

    public void SupportButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        Global.OpenSupportPage();
    }

    public void CreditButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        PopupCreditUI popup = (PopupCreditUI)m_manager.GetPopup(POPUP_TYPE.CREDITS);
        m_manager.ShowPopup(popup);
    }

    public void ChangeNameButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        PopupChangeNameUI popup = (PopupChangeNameUI)m_manager.GetPopup(POPUP_TYPE.CHANGE_NAME);
        m_manager.ShowPopup(popup);
    }

    /// <summary>
    /// Works as a toggle: logged in means log out, otherwise link. When offline, nothing happens
    /// and no message is shown.
    /// </summary>
    public void FacebookButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        if (ParseManager.Instance.GetIsOnline())
        {
            if (FBManager.Instance.IsLoggedIn)
            {
                StartCoroutine(LogoutFacebook());
            }
            else
            {
                StartCoroutine(LinkWithFacebook());
            }
        }
    }

    /// <summary>
    /// Starts a link only when online and the game-service account is not yet linked. Once linked,
    /// UpdateEmailButton disables this button.
    /// </summary>
    public void EmailButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        if (ParseManager.Instance.GetIsOnline())
        {
            if (!ParseManager.Instance.IsUserAccountLinked(ParseUtils.GetGameServiceType()))
            {
                StartCoroutine(LinkWithGameService());
            }
        }
    }

    /// <summary>
    /// Each channel is handled the same way: a true flag gives "ui_on" in m_defaultLabelColor, a
    /// false flag gives "ui_off" in red.
    /// </summary>
    private void UpdateAudioLabels()
    {
        if (AudioManager.Instance.m_bgmOnOff)
        {   
            m_musicLabel.text = Language.Get("ui_on", "Common");
            m_musicLabel.color = m_defaultLabelColor;
        }
        else
        {
            m_musicLabel.text = Language.Get("ui_off", "Common");
            m_musicLabel.color = Color.red;
        }

        if (AudioManager.Instance.m_sfxOnOff)
        {
            m_soundLabel.text = Language.Get("ui_on", "Common");
            m_soundLabel.color = m_defaultLabelColor;
        }
        else
        {
            m_soundLabel.text = Language.Get("ui_off", "Common");
            m_soundLabel.color = Color.red;
        }
    }

    private void UpdateFacebookLabel()
    {
        if (FBManager.Instance.IsLoggedIn)
        {
            m_facebookLabel.text = Language.Get("ui_logout", "Common");
        }
        else
        {
            m_facebookLabel.text = Language.Get("ui_facebook", "Common");
        }
    }

    /// <summary>
    /// A linked account shows "ui_connected" and the button is disabled. Otherwise the label comes
    /// from UIUtils and the button is enabled, so a repeat link cannot start from here.
    /// </summary>
    private void UpdateEmailButton()
    {
        if (ParseManager.Instance.IsUserAccountLinked(ParseUtils.GetGameServiceType()))
        {
            m_emailLabel.text = Language.Get("ui_connected", "Common");
            UIUtils.SetButtonEnabled(m_emailButton, false, BUTTON_STYLE.YELLOW, BUTTON_STYLE.DARK_GREY);
        }
        else
        {
            m_emailLabel.text = UIUtils.GetGameServiceSettingLabel();
            UIUtils.SetButtonEnabled(m_emailButton, true, BUTTON_STYLE.YELLOW, BUTTON_STYLE.DARK_GREY);
        }
    }
    
    /// <summary>
    /// LogoutFB is started, not yielded on, so completion is detected by polling r.IsCompleted each
    /// frame. The label is refreshed whatever the outcome.
    /// </summary>
    private IEnumerator LogoutFacebook()
    {
        m_manager.ShowProgressUI();

        FBRequestResult r = new FBRequestResult();
        StartCoroutine(FBManager.Instance.LogoutFB(r));

        while (!r.IsCompleted)
        {
            yield return null;
        }

        m_manager.HideProgressUI();

        UpdateFacebookLabel();
    }

    private IEnumerator LinkWithFacebook()
    {
        m_manager.ShowProgressUI();

        ParseLinkUserResult r = new ParseLinkUserResult();
        // Waits for the link coroutine and then also polls IsCompleted, so a result finished after
        // that coroutine returns is still awaited.
        yield return StartCoroutine(ParseManager.Instance.LinkWithFB(r, false));

        while (!r.IsCompleted)
        {
            yield return null;
        }

        m_manager.HideProgressUI();

        // Three outcomes: success relabels and fetches the profile picture. A found user or a
        // new-user flag opens the user-found popup. Anything else shows the Facebook login error.
        if (r.Success)
        {
            UpdateFacebookLabel();

            FBManager.Instance.FetchUserProfilePicture();

            Debug.Log("Successfully linked with FB");
        }
        else if (r.User != null || r.IsNewUser)
        {
            PopupUserFoundUI popup = (PopupUserFoundUI)m_manager.GetPopup(POPUP_TYPE.USER_FOUND);
            // Subscribed on each conflict; the handler removes itself after one answer, so
            // repeated conflicts do not stack handlers.
            popup.PopupUIButtonCallback += PopupUserFoundButtonCallback;
            popup.SetIsFBLogin(true);

            // The else branch passes null, which is the IsNewUser-only case, where r.User is null.
            if (r.User != null)
            {
                popup.SetParseUser(r.User);
            }
            else
            {
                popup.SetParseUser(null);
            }

            m_manager.ShowPopup(popup);
        }
        else
        {
            m_manager.ShowBasicMessagePopup(Language.Get("msg_login_fb_error", "Message"));
        }
    }

    private IEnumerator LinkWithGameService()
    {
        m_manager.ShowProgressUI();

        ParseLinkUserResult r = new ParseLinkUserResult();
        yield return StartCoroutine(ParseManager.Instance.LinkWithGameService(r));

        while (!r.IsCompleted)
        {
            yield return null;
        }

        m_manager.HideProgressUI();

        if (r.Success)
        {
            UpdateEmailButton();
            // Unlike the Facebook path, the game-service path also notifies the manager that this
            // popup's content changed.
            m_manager.NotifyPopupUIUpdate(this);
            Debug.Log("Successfully linked with GS");
        }
        else if (r.User != null || r.IsNewUser)
        {
            PopupUserFoundUI popup = (PopupUserFoundUI)m_manager.GetPopup(POPUP_TYPE.USER_FOUND);
            popup.PopupUIButtonCallback += PopupUserFoundButtonCallback;
            popup.SetIsFBLogin(false);

            if (r.User != null)
            {
                popup.SetParseUser(r.User);
            }
            else
            {
                popup.SetParseUser(null);
            }

            m_manager.ShowPopup(popup);
        }
        else
        {
            m_manager.ShowBasicMessagePopup(Language.Get("msg_login_gp_error", "Message"));
        }
    }

    /// <summary>
    /// Logs the Parse user out and waits for completion. It then records which login type to use
    /// next, Facebook or ParseUtils' game-service type, before Global.RestartGame.
    /// </summary>
    private IEnumerator RestartGame(bool isFBLogin)
    {
        m_manager.ShowProgressUI();

        ParseResult outR = new ParseResult();
        StartCoroutine(ParseManager.Instance.LogoutParseUser(outR, false));

        while (!outR.IsCompleted)
        {
            yield return null;
        }

        m_manager.HideProgressUI();

        if (isFBLogin)
        {
            ParseManager.Instance.SetNextLoginData(LOGIN_TYPE.FACEBOOK);
        }
        else
        {
            ParseManager.Instance.SetNextLoginData(ParseUtils.GetGameServiceType());
        }
        
        Global.RestartGame();
    }

    /// <summary>
    /// "Yes" switches to the found account. "Back" undoes the login just made: a Facebook logout if
    /// still logged in, or a GameAgent logout for the game-service flow. The handler unsubscribes
    /// in both branches.
    /// </summary>
    private void PopupUserFoundButtonCallback(PopupUIBase popup, bool yes)
    {
        PopupUserFoundUI p = (PopupUserFoundUI)popup;

        if (yes)
        {
            StartCoroutine(RelogWithNewUser(p.IsFBLogin));
        }
        else
        {
            // clicked on back
            if (p.IsFBLogin)
            {
                if (FBManager.Instance.IsLoggedIn)
                {
                    StartCoroutine(LogoutFacebook());
                }
            }
            else
            {
                if (GameAgent.Instance.isLogined())
                {
                    GameAgent.Instance.logout(null);
                }   
            }
        }

        popup.PopupUIButtonCallback -= PopupUserFoundButtonCallback;
    }

    /// <summary>
    /// Logs out of the service not being switched to. GameAgent's logout is not awaited, but a
    /// Facebook logout is yielded on so it completes before the restart begins.
    /// </summary>
    private IEnumerator RelogWithNewUser(bool isFBLogin)
    {
        // logout
        if (isFBLogin)
        {
            if (GameAgent.Instance.isLogined())
            {
                GameAgent.Instance.logout(null);
            }
        }
        else
        {
            if (FBManager.Instance.IsLoggedIn)
            {
                yield return StartCoroutine(LogoutFacebook());
            }    
        }
        
        StartCoroutine(RestartGame(isFBLogin));
    }
}
