/// <summary>
/// Color map UI.
/// </summary>

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Colour-world map screen driven by TimeManager's colour-map countdown. While the timer runs, the
/// planet buttons are disabled and a gem refresh is offered. Once it ends, the planets glow and
/// clicking one raises OnColorMapUICallback with that colour.
/// </summary>
public class ColorMapUI : UIBaseController 
{
	public delegate void ColorMapUIDelegate(POWER_CARD_COLOR color);
    public delegate void ColorMapUIUnlockDelegate(ColorMapUI map);

	/// <summary>
	/// This event is raised by the five planet click handlers with their colour. With no
	/// subscriber, a click only plays the button feedback.
	/// </summary>
	public event ColorMapUIDelegate OnColorMapUICallback;
    /// <summary>
    /// Raised after a paid refresh succeeds, and on every countdown tick that reports the timer
    /// ended.
    /// </summary>
    public event ColorMapUIUnlockDelegate OnColorMapUnlockedCallback;

	public tk2dUIItem[] m_planetButtons;
    public tk2dBaseSprite[] m_planetONs;
    public ParticleSystem[] m_auraEfts;

    public tk2dTextMesh m_timerLabel;
    public tk2dTextMesh m_gateLabel;

    public tk2dTextMesh m_timeDescLabel;
    public tk2dTextMesh m_playDescLabel;

    public tk2dUIItem m_activateButton;
    public tk2dTextMesh m_gemLabel;

    /// <summary>
    /// Holds one glow fade per m_planetONs entry, at the same index. It is allocated in Awake and
    /// filled by SetGlowEffects(true).
    /// </summary>
    private DG.Tweening.Tweener[] m_fadeTweeners;

    protected override void Awake()
    {
        // This writes a static field on UIBase, so the value is shared beyond this screen.
        UIBase.BTN_SCALE_DOWN = new Vector3(0.95f, 0.95f, 0.95f);
		m_fadeTweeners = new DG.Tweening.Tweener[m_planetONs.Length];
    }
    
    void Start()
    {
		// Subscribed in Start and removed in OnDestroy, so callbacks keep arriving while the
		// object is disabled. The handlers check activeInHierarchy for that reason.
		TimeManager.Instance.ColorMapCountdownTimerCallback += ColorMapCountdownTimerCallback;
		TimeManager.Instance.ServerDateUpdatedCallback += ServerDateUpdatedCallback;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The null check covers the case where the TimeManager instance is gone by teardown.
        if (TimeManager.Instance != null)
        {
			TimeManager.Instance.ColorMapCountdownTimerCallback -= ColorMapCountdownTimerCallback;
			TimeManager.Instance.ServerDateUpdatedCallback -= ServerDateUpdatedCallback;
        }
    }

    /// <summary>
    /// Rebuilds the view every time the screen is enabled, without the aura animation.
    /// </summary>
    void OnEnable()
    {
		bool isTimerEnded = TimeManager.Instance.GetColorMapTimer().IsTimerEnded();

		if (!isTimerEnded)
		{
			UpdateRefreshCost();
			m_timerLabel.text = TimeManager.Instance.GetColorMapTimer().ToString();
		}
		else
		{
			// Jumps any running glow fades to their end before SetColorMapUIView starts new ones.
			StopFadeTweeners();
		}

		SetColorMapUIView(isTimerEnded, false);
    }

    /// <summary>
    /// Switches the screen between two states. isTimerEnded true means playable: gate label, glows,
    /// enabled planets. false means waiting: timer label, refresh button, disabled planets, no
    /// auras.
    /// </summary>
    private void SetColorMapUIView(bool isTimerEnded, bool animated = true)
	{
        if (isTimerEnded)
        {
            // Planet completion is reset every time the playable view is shown, including on each
            // OnEnable after the timer has ended.
            ParseManager.Instance.ResetColorPlanetCompletion();

            m_timerLabel.gameObject.SetActive(false);
            m_gateLabel.gameObject.SetActive(true);

            // OnEnable passes animated = false, so the auras are lit only when the timer ends or a
            // refresh succeeds while the screen is open.
            if (animated)
                StartCoroutine(ShowParticleEffects());
        }
        else
        {
            m_timerLabel.gameObject.SetActive(true);
            m_gateLabel.gameObject.SetActive(false);
            HideParticleEffects();
        }

        SetButtonsEnabled(isTimerEnded);
        SetGlowEffects(isTimerEnded);

        m_playDescLabel.gameObject.SetActive(isTimerEnded);
        m_timeDescLabel.gameObject.SetActive(!isTimerEnded);
        m_activateButton.gameObject.SetActive(!isTimerEnded);
    }

    private void SetButtonsEnabled(bool enabled)
    {
        for (int i = 0; i < m_planetButtons.Length; ++i)
        {
            m_planetButtons[i].enabled = enabled;
        }
    }

    // **************************************************
    //  Refresh
    // **************************************************
    private void UpdateRefreshCost()
    {
        int cost = GetRefreshCost();
        m_gemLabel.text = cost.ToString();
    }

    private int GetRefreshCost()
    {
        // Cost is the remaining minutes divided by COLOR_WORLD_REFRESH_COST_PER_TIME, rounded up.
        // For example, 95 minutes with a divisor of 30 gives ceil(3.17) = 4 gems.
        int cost = Mathf.CeilToInt((float)TimeManager.Instance.GetColorMapTimer().TimeSpan.TotalMinutes / Global.GameData.COLOR_WORLD_REFRESH_COST_PER_TIME);

        // The minimum cost is 1, so a refresh just before the timer ends still costs one gem.
        if (cost <= 0)
            cost = 1;

        return cost;
    }

    // **************************************************
	//  Set Glow Effect
	// **************************************************
    private void SetGlowEffects(bool visible)
    {
        for (int i = 0; i < m_planetONs.Length; ++i)
        {
            m_planetONs[i].gameObject.SetActive(visible);

            if (visible)
                m_fadeTweeners[i] = DOTweenUtils.FadeIn(m_planetONs[i], 1f, false, 1f).SetDelay(i * 0.25f).SetEase(Ease.Linear);
        }
    }

    /// <summary>
    /// Lights the auras one at a time, each with a sound, waiting delay seconds between them.
    /// </summary>
    private IEnumerator ShowParticleEffects(float delay = 0.25f)
    {
        for (int i = 0; i < m_auraEfts.Length; ++i)
        {
            m_auraEfts[i].gameObject.SetActive(true);
            m_auraEfts[i].Play();
            AudioManager.Instance.PlaySoundEffect(Audio.CARD_DISENCHANT);

            yield return new WaitForSeconds(delay);
        }
    } 

    private void HideParticleEffects()
    {
        for (int i = 0; i < m_auraEfts.Length; ++i)
        {
            m_auraEfts[i].gameObject.SetActive(false);
        }
    }

    // **************************************************
	//  Fade Tweener
	// **************************************************
	private void StopFadeTweeners()
    {
		for (int i = 0; i < m_fadeTweeners.Length; ++i)
		{
            m_fadeTweeners[i].Complete();
		}
    }

    // **************************************************
    //  Control Events
    // **************************************************
    public void OnColorPlanetDown(tk2dUIItem item)
    {
        ButtonDownScaleDown(item);
    }

    public void OnColorPlanetUp(tk2dUIItem item)
    {
        ButtonUpScaleDown(item);
    }

    // **************************************************
    //  Button Events
    // **************************************************
    public void ActivateMapButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        // The cost is computed here only to check the gem balance. RefreshMapsCoroutine computes
        // it again after confirmation, so the charged amount follows the timer at that moment.
        int cost = GetRefreshCost();

        if (ParseManager.Instance.GetGem() < cost)
        {
            // Without enough gems, the gem shop opens for the required amount instead of the
            // confirmation box.
            m_popupManager.ShowGemShop(cost);
        }
        else
        {
            PopupMessageBox popup = m_popupManager.GetPopup(POPUP_TYPE.MESSAGE_BOX) as PopupMessageBox;
            popup.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO, false, false);
            // PopupUIButtonCallback removes itself after any answer, so each click adds one
            // subscription at a time.
            popup.PopupUIButtonCallback += PopupUIButtonCallback;
            popup.SetContentLabels(Language.Get("msg_title"), Language.Get("msg_refresh_color_world"));

            m_popupManager.ShowPopup(popup);
        }
    }

	public void RedColorPlanetButtonClicked(tk2dUIItem item)
	{
        ButtonClicked(item);

		if (OnColorMapUICallback != null)
			OnColorMapUICallback(POWER_CARD_COLOR.RED);
	}

	public void GreenColorPlanetButtonClicked(tk2dUIItem item)
	{
        ButtonClicked(item);

		if (OnColorMapUICallback != null)
			OnColorMapUICallback(POWER_CARD_COLOR.GREEN);
	}

	public void BlueColorPlanetButtonClicked(tk2dUIItem item)
	{
        ButtonClicked(item);

		if (OnColorMapUICallback != null)
			OnColorMapUICallback(POWER_CARD_COLOR.BLUE);
	}

	public void PurpleColorPlanetButtonClicked(tk2dUIItem item)
	{
        ButtonClicked(item);

		if (OnColorMapUICallback != null)
			OnColorMapUICallback(POWER_CARD_COLOR.PURPLE);
	}

	public void YellowColorPlanetButtonClicked(tk2dUIItem item)
	{
        ButtonClicked(item);

		if (OnColorMapUICallback != null)
			OnColorMapUICallback(POWER_CARD_COLOR.YELLOW);
	}

    /// <summary>
    /// Applies the refresh locally first: it takes the gems and clears completion, then saves the
    /// user and waits. On a failed save it restores the gem count and the earlier completion state.
    /// </summary>
    private IEnumerator RefreshMapsCoroutine()
    {
        int cost = GetRefreshCost();
        // The completion flag and date are captured before the reset so they can be put back if
        // the save fails.
        bool completed = ParseManager.Instance.IsColorPlanetCompleted();
        System.DateTime completedDate;
        ParseManager.Instance.GetLastCompletedColorPlanetDate(out completedDate);
        ParseManager.Instance.SetGem(-cost, true);
        ParseManager.Instance.ResetColorPlanetCompletion();

        ParseResult r = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(r));

        ShowProgressUI();

        // Polls once per frame until SaveUser marks the result completed.
        while (!r.IsCompleted)
            yield return null;

        HideProgressUI();
        
        if (r.Success)
        {
            if (OnColorMapUnlockedCallback != null)
                OnColorMapUnlockedCallback(this);

            AnalyticManager.Instance.SendColorMapRefresh();

			// Resets the countdown, then shows the playable view with the aura animation.
			TimeManager.Instance.GetColorMapTimer().Reset(false);
            SetColorMapUIView(true);
        }
        else
        {
            // Refunds the gems taken above and refreshes the displayed cost.
            ParseManager.Instance.SetGem(cost, true);
            ParseManager.Instance.SetIsColorPlanetCompleted(completed, completedDate);
            UpdateRefreshCost();
        }
    }

    private void PopupUIButtonCallback(PopupUIBase popup, bool yes)
    {
        // A "no" answer only unsubscribes; a "yes" closes the box and starts the paid refresh.
        if (popup.PopupUIType == POPUP_TYPE.MESSAGE_BOX && yes)
        {
            m_popupManager.HidePopup();
            StartCoroutine(RefreshMapsCoroutine());
        }

        popup.PopupUIButtonCallback -= PopupUIButtonCallback;
    }

    private void ServerDateUpdatedCallback(System.DateTime date)
    {
		// After a server date update, the label and cost are redrawn only if the timer label is
		// visible and the timer is still running.
		if (m_timerLabel.gameObject.activeInHierarchy && !TimeManager.Instance.GetColorMapTimer().IsTimerEnded())
		{
			ColorMapCountdownTimerCallback(TimeManager.Instance.GetColorMapTimer());
		}
    }

    private void ColorMapCountdownTimerCallback(CountdownTimer timer)
    {
        // Fires on every tick that reports the timer ended, even while the screen is hidden.
        if (timer.IsTimerEnded() && OnColorMapUnlockedCallback != null)
            OnColorMapUnlockedCallback(this);

        if (m_timerLabel.gameObject.activeInHierarchy)
        {
            m_timerLabel.text = timer.ToString();
            UpdateRefreshCost();
            
            // Switching to the playable view hides the timer label, so the activeInHierarchy check
            // above stops further switches on later ticks.
            if (timer.IsTimerEnded())
            {
                SetColorMapUIView(true);
            }
        }
    }
}
