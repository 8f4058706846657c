/*
 * A clickable spaceship that offers an ad reward. A click opens the ads popup with a random
 * reward; when the popup answers, the map or planet supply in AdSupplyManager is reset. A watched
 * ad grants the item, saves the user and shows a reward popup, while a failed ad just sends the
 * ship away. Leaving flies the ship off in m_exitDirection and deactivates it; OnEnable puts it
 * back at its starting position with its collider on. The hover and light-flash tweens are created
 * once and restarted or paused together with the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class SpaceshipUI : UIBase
{
    public PopupManager m_popupManager;
    public SPACESHIP_TYPE m_type;
    public bool m_showHoverEffect = false;
    public tk2dSprite m_spaceshipLight;
    public ParticleSystem m_trailParticle;
    public ParticleSystem m_smokeParticle;

    public DIRECTION m_exitDirection;

    private Tweener m_tweener;
    private Sequence m_sequence;
    private ShopItem m_adRewardItem;

    private Collider2D m_collider;
    private Vector3 m_defaultPos;
    /// <summary>
    /// Keeps a second ReceiveAdsRewardCoroutine from granting the reward again while a save is
    /// still in progress.
    /// </summary>
    private bool m_isReceivingReward = false;
    /// <summary>
    /// Pending smoke coroutine, kept so that a new PlaySmokeParticle call can cancel the earlier
    /// one.
    /// </summary>
    private Coroutine m_coroutine;

    private void Awake()
    {
        m_collider = GetComponent<Collider2D>();
        m_defaultPos = transform.localPosition;
    }

    private void OnEnable()
    {
        if (m_showHoverEffect)
        {
            if (m_tweener == null)
            {
                // Created on the first enable and reused afterwards; every later enable only
                // restarts it.
                m_tweener = DOTweenUtils.MoveBackForth(transform, new Vector2(0f, 20f), 5f).SetEase(Ease.Linear);
                m_tweener.Goto(Random.Range(0f, 1f), true);
            }

            m_tweener.Restart();
        }

        if (m_trailParticle != null)
        {
            m_trailParticle.Stop();
            m_trailParticle.gameObject.SetActive(false);
        }

        m_collider.enabled = true;
        // Undoes the fly-away from HideSpaceship, using the position recorded in Awake.
        transform.localPosition = m_defaultPos;
    }

    private void OnDisable()
    {
        if (m_tweener != null)
        {
            m_tweener.Pause();
        }

        if (m_sequence != null)
        {
            m_sequence.Pause();
        }

        if (m_trailParticle != null)
        {
            m_trailParticle.Stop();
            m_trailParticle.gameObject.SetActive(false);
        }
    }

    public void SetSpaceshipEffectVisible(bool value)
    {
        // Passing false does nothing here; the flash is only paused in OnDisable.
        if (value && m_spaceshipLight != null)
        {
            if (m_sequence == null)
            {
                m_sequence = DOTweenUtils.FlashSpriteLoop(m_spaceshipLight, 1f, 0.5f, 0.5f, 0.4f);
            }

            m_sequence.Restart();
        }
    }

    void HideSpaceship()
    {
        m_collider.enabled = false;
        // Called directly to pause the tweens and stop the trail; the trail is switched back on
        // just below for the exit.
        OnDisable();

        // 특정 방향으로 날아감.
        Vector2 dir = GameUtils.GetMoveFromDirection(m_exitDirection);
        // A relative move of 1000 units along the direction over 0.5 s; when it completes,
        // OnSpaceshipHidden deactivates the object.
        Vector3 loc = dir * 1000f;
        transform.DOLocalMove(loc, 0.5f).SetRelative(true).SetEase(Ease.InQuart).OnComplete(delegate { OnSpaceshipHidden(); });

        if(m_trailParticle != null)
        {
            m_trailParticle.gameObject.SetActive(true);
            m_trailParticle.Play();
        }
    }

    public void SpaceshipButtonClicked(tk2dUIItem item)
    {
        // 광고 팝업을 띄운다.
        PopupAdsUI popup = (PopupAdsUI)m_popupManager.GetPopup(POPUP_TYPE.ADS);
        popup.PopupAdsUICallback += new PopupAdsUI.PopupAdsUIDelegate(PopupAdsUICallback);

        // Chosen at click time and kept for ReceiveAdsRewardCoroutine to grant.
        m_adRewardItem = Global.GameData.GetRandomAdReward();
        string analyticsKey = "planetZone";

        if(m_type == SPACESHIP_TYPE.MAP)
        {
            analyticsKey = "mapZone";
        }

        popup.SetAdReward(m_adRewardItem, analyticsKey);
        m_popupManager.ShowPopup(popup, true, true, float.MaxValue, false);
    }

    public void PlaySmokeParticle(float delay)
    {
        if(m_smokeParticle == null)
        {
            Debug.LogWarning("Smoke Particle is NULL!");
            return;
        }

        // Restarting replaces a pending delay instead of stacking a second one.
        if(m_coroutine != null)
        {
            StopCoroutine(m_coroutine);
        }

        m_coroutine = StartCoroutine(PlaySmokeParticleCoroutine(delay));
    }

    IEnumerator PlaySmokeParticleCoroutine(float delay)
    {
        // With a delay of 0 or less the smoke plays in the same frame.
        if(delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // Cleared before playing, so a later call does not try to stop a coroutine that has
        // already finished.
        m_coroutine = null;
        m_smokeParticle.Play();
    }

    void OnSpaceshipHidden()
    {
        gameObject.SetActive(false);
    }

    IEnumerator ReceiveAdsRewardCoroutine()
    {
        if (!m_isReceivingReward)
        {
            m_isReceivingReward = true;

            // 팝업창 띄운다.
            m_popupManager.ShowProgressUI();

            // 아이템을 던져준다.
            ShopNoticeData notice = ParseManager.Instance.ReceiveItem(m_adRewardItem);

            // db 업데이트.
            ParseResult result = new ParseResult();
            // The item is granted locally before the save, and the loop below polls the result
            // once per frame.
            StartCoroutine(ParseManager.Instance.SaveUser(result));

            while (!result.IsCompleted)
            {
                yield return null;
            }

            m_popupManager.HideProgressUI();
            m_isReceivingReward = false;

            // After a failed save the progress UI closes, but the ship stays in place and no
            // reward popup is shown.
            if (result.Success)
            {
                HideSpaceship();
                
                PopupRewardUI popup = (PopupRewardUI)m_popupManager.GetPopup(POPUP_TYPE.REWARD);
                popup.SetRewardItem(notice, 64f);
                m_popupManager.ShowTouchPopup(popup, true);
            }
        }
    }

    private void PopupAdsUICallback(PopupAdsUI popup, bool success)
    {
        // Unsubscribes first so the shared popup cannot call back again; the supply is reset
        // whether or not the ad succeeded.
        popup.PopupAdsUICallback -= new PopupAdsUI.PopupAdsUIDelegate(PopupAdsUICallback);

        if (m_type == SPACESHIP_TYPE.MAP)
        {
            AdSupplyManager.Instance.ResetMapSupply();
        }
        else
        {
            AdSupplyManager.Instance.ResetPlanetSupply();
        }

        if (success)
        {
            StartCoroutine(ReceiveAdsRewardCoroutine());
        }
        else
        {
            HideSpaceship();
        }
    }
}
