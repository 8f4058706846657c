/*
 * Shows the player's currency bars for the scene set in m_sceneType and keeps their labels current
 * through ParseManager's update callbacks. The gold and gem buttons open the shop popup at the
 * matching section. Subscriptions made in Awake are removed in OnDestroy.
 */
using UnityEngine;

public class ResourceToolbar : UIBase
{
    public delegate void ResourceToolbarDelegate();
    public event ResourceToolbarDelegate OnResourceGoldButtonClicked;
    public event ResourceToolbarDelegate OnResourceGemButtonClicked;

    public PopupManager m_popupManager;

    public GameObject m_goldBar;
    public GameObject m_gemBar;
    public GameObject m_spiritBar;

    public GameObject m_guildCoinBar;

    public tk2dTextMesh m_goldLabel;
    public tk2dTextMesh m_gemLabel;
    public tk2dTextMesh m_spiritLabel;

    public tk2dTextMesh m_guildCoinLabel;

    /// <summary>
    /// Starts as NONE so the first SetResourceView call is not skipped by its same-view check.
    /// </summary>
    private RESOURCE_VIEW m_view;

    public SCENE_TYPE m_sceneType;

    private void Awake()
    {
        m_view = RESOURCE_VIEW.NONE;

        // Each scene shows two bars and never the guild coin bar. The gem bar takes the hidden
        // gold bar's position in the card menu and the hidden spirit bar's position in the main
        // menu and default case.
        switch (m_sceneType)
        {
            case SCENE_TYPE.CARD_MENU_SCENE:
                {
                    SetResourceView(RESOURCE_VIEW.GEM | RESOURCE_VIEW.SPIRIT);
                    //Change positions of resource toolbar bars
                    m_gemBar.transform.localPosition = m_goldBar.transform.localPosition;
                }
                break;

            case SCENE_TYPE.EVOLVE_MENU_SCENE:
                {
                    SetResourceView(RESOURCE_VIEW.GOLD | RESOURCE_VIEW.SPIRIT);
                }
                break;

            case SCENE_TYPE.MAIN_MENU_SCENE:
            default:
                SetResourceView(RESOURCE_VIEW.GOLD | RESOURCE_VIEW.GEM);
                //Change positions of resource toolbar bars
                m_gemBar.transform.localPosition = m_spiritBar.transform.localPosition;
                break;
        }

        ParseManager.Instance.GoldUpdatedCallback += GoldUpdatedCallback;
        ParseManager.Instance.GemUpdatedCallback += GemUpdatedCallback;
        ParseManager.Instance.SpiritUpdatedCallback += SpiritUpdatedCallback;
        ParseManager.Instance.GuildCoinUpdatedCallback += GuildCoinUpdatedCallback;

        // Labels are filled once here; after that only the callbacks refresh them.
        UpdateResourceLabels();
    }

    private void OnDestroy()
    {
        // The null check covers the manager being gone first; unsubscribing stops it from calling
        // into this destroyed toolbar.
        if (ParseManager.Instance != null)
        {
            ParseManager.Instance.GoldUpdatedCallback -= GoldUpdatedCallback;
            ParseManager.Instance.GemUpdatedCallback -= GemUpdatedCallback;
            ParseManager.Instance.SpiritUpdatedCallback -= SpiritUpdatedCallback;
            ParseManager.Instance.GuildCoinUpdatedCallback -= GuildCoinUpdatedCallback;
        }
    }

    /// <summary>
    /// Refreshes all four labels, including those on hidden bars.
    /// </summary>
    public void UpdateResourceLabels()
    {
        UpdateGoldLabel();
        UpdateGemLabel();
        UpdateSpiritLabel();

        UpdateGuildCoinLabel();
    }

    /// <summary>
    /// Each bar is active exactly when its flag bit is set; for example GOLD | SPIRIT shows gold
    /// and spirit and hides gem and guild coin. Passing the current view again does nothing.
    /// </summary>
    public void SetResourceView(RESOURCE_VIEW view)
    {
        if (m_view == view)
            return;
        
        bool isGemVisible = (view & (RESOURCE_VIEW.GEM)) == (RESOURCE_VIEW.GEM);
        bool isGoldVisible = (view & (RESOURCE_VIEW.GOLD)) == (RESOURCE_VIEW.GOLD);
        bool isSpiritVisible = (view & RESOURCE_VIEW.SPIRIT) == RESOURCE_VIEW.SPIRIT;

        bool isGuildCoinVisible = (view & RESOURCE_VIEW.GUILD_COIN) == RESOURCE_VIEW.GUILD_COIN;

        m_gemBar.SetActive(isGemVisible);
        m_goldBar.SetActive(isGoldVisible);
        m_spiritBar.SetActive(isSpiritVisible);
        m_guildCoinBar.SetActive(isGuildCoinVisible);
        m_view = view;
    }

    private void UpdateGoldLabel()
    {
        m_goldLabel.text = UIUtils.ConvertToValueLabel(ParseManager.Instance.GetGold());
    }

    private void UpdateGemLabel()
    {
        m_gemLabel.text = UIUtils.ConvertToValueLabel(ParseManager.Instance.GetGem());
    }

    private void UpdateSpiritLabel()
    {
        m_spiritLabel.text = UIUtils.ConvertToValueLabel(ParseManager.Instance.GetSpirit());
    }

    private void UpdateGuildCoinLabel()
    {
        m_guildCoinLabel.text = UIUtils.ConvertToValueLabel(ParseManager.Instance.GetGuildCoin());
    }

    public void GoldShopButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        // Without a popup manager no popup opens, but the event is still raised.
        if (m_popupManager != null)
        {
            // The shop opens only after the shop-unlock tutorial is completed; before that a
            // locked message is shown.
            if (ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_SHOP))
            {
                PopupShopUI popup = (PopupShopUI)m_popupManager.GetPopup(POPUP_TYPE.SHOP_ALL);
                popup.JumpToGold();
                m_popupManager.ShowPopup(popup);
            }
            else
            {
                m_popupManager.ShowBasicMessagePopup(Language.Get("msg_shop_locked", "Message"));
            }
        }

        if(OnResourceGoldButtonClicked != null)
        {
            OnResourceGoldButtonClicked();
        }
    }

    /// <summary>
    /// Same flow as the gold button, jumping to the gem section and raising the gem event.
    /// </summary>
    public void GemShopButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        if (m_popupManager != null)
        {
            if (ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_SHOP))
            {
                PopupShopUI popup = (PopupShopUI)m_popupManager.GetPopup(POPUP_TYPE.SHOP_ALL);
                popup.JumpToGem();
                m_popupManager.ShowPopup(popup);
            }
            else
            {
                m_popupManager.ShowBasicMessagePopup(Language.Get("msg_shop_locked", "Message"));
            }
        }

        if(OnResourceGemButtonClicked != null)
        {
            OnResourceGemButtonClicked();
        }
    }

    /// <summary>
    /// The value passed in is ignored; the label re-reads the current amount from ParseManager.
    /// </summary>
    private void GoldUpdatedCallback(int value)
    {
        UpdateGoldLabel();
    }

    private void GemUpdatedCallback(int value)
    {
        UpdateGemLabel();
    }

    private void SpiritUpdatedCallback(int value)
    {
        UpdateSpiritLabel();
    }

    private void GuildCoinUpdatedCallback(int value)
    {
        UpdateGuildCoinLabel();
    }
}
