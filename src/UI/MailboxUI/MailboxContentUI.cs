/// <summary>
/// Mailbox content UI.
/// </summary>

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Parse;

/// <summary>
/// One mailbox row for a ParseObject request, laid out either as a gift from a player or NPC, or as
/// a notice. SetMenuController and SetContentUIObject must run before the buttons are used. The
/// claim and open actions report back through MailboxContentCallback.
/// </summary>
public class MailboxContentUI : UIBase 
{
	/// <summary>
	/// Listeners get the row, its request, and the ShopNoticeData from either a gift claim or the
	/// notice popup.
	/// </summary>
	public delegate void MailboxContentDelegate(MailboxContentUI content, ParseObject sentRequest, ShopNoticeData noticeData);
	public event MailboxContentDelegate MailboxContentCallback;

    public GameObject m_alienFrame;
    public GameObject m_gmFrame;
    public tk2dSprite m_alienSprite;
    public tk2dTextMesh m_levelLabel;
    public tk2dTextMesh m_starLabel;
    public tk2dSprite m_starIcon;
	public Text m_contentLabel1;
    public float m_contentLabelOffsetX = 90f;
	public tk2dTextMesh m_contentLabel2;
	public tk2dTextMesh m_contentLabel3;
	public tk2dSprite m_giftIcon;

    public tk2dUIItem m_claimButton;
	public tk2dUIItem m_openButton;

	/// <summary>
	/// Holds the request this row shows. Reset clears it, and Awake runs Reset.
	/// </summary>
	private ParseObject m_request = null;
    public MAILBOX_CONTENT_TYPE ContentType { get { return m_type; } }

	private MAILBOX_CONTENT_TYPE m_type;
    /// <summary>
    /// Holds the owning popup, which supplies the popup manager and progress UI. It stays null
    /// until SetMenuController is called.
    /// </summary>
    private PopupMailboxUI m_controller = null;

	// **************************************************
	// 	Initialisation
	// **************************************************
	void Awake()
	{
		Reset();
	}

    public void Reset()
    {
		m_request = null;
    }

    public void SetMenuController(PopupMailboxUI controller)
    {
        m_controller = controller;
    }

    public void SetContentUIObject(ParseObject request, MAILBOX_CONTENT_TYPE type)
	{
		// The request is stored first, then the type sets the buttons, then the labels are filled
		// from the request.
		m_request = request;
		SetContentType(type);
		UpdateContentUI(type);
	}

    private void UpdateContentUI(MAILBOX_CONTENT_TYPE type)
    {
        // GIFT uses the sender layout; every other type uses the notice layout.
        if (type == MAILBOX_CONTENT_TYPE.GIFT)
        {
            m_alienFrame.SetActive(true);
            m_gmFrame.SetActive(false);

            ShopItem giftItem = ParseUtils.GetGiftItem(m_request);

            if (giftItem != null)
            {
            	m_giftIcon.gameObject.SetActive(true);
				m_giftIcon.SetSprite(UIUtils.GetGiftIconName(giftItem.ItemType));
            }
            else
            {
                m_giftIcon.gameObject.SetActive(false);
            }

            m_contentLabel2.gameObject.SetActive(false);
            m_contentLabel3.gameObject.SetActive(true);

            // The open button is styled here even though SetContentType hides it for gifts.
            UIUtils.SetButtonEnabled(m_openButton, true, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);

            ParseUser sender = ParseUtils.GetSender(m_request);

            // A null sender leaves the level, star, name, alien and age fields as they were.
            if (sender != null)
            {
                if (!ParseUtils.IsNPC(sender))
                {
                    // The level text is the localized short level word, a dot, then the sender's
                    // level.
                    m_levelLabel.text = Language.Get("ui_level_short", "Common") + "." + ParseUtils.GetUserLevel(sender).ToString();
                    m_starLabel.text = ParseUtils.GetUserAlienStar(sender).ToString();
                    m_contentLabel1.text = ParseUtils.GetUserName(sender);

                    string equippedAlien = ParseUtils.GetUserEquippedAlien(sender);
                    m_alienSprite.SetSprite(Global.AlienCollectionData.GetBigAlienSpriteName(equippedAlien));

                    // The age comes from the sender object's last update time in local time, so
                    // UpdatedAt must have a value.
                    m_contentLabel3.text = TimeManager.Instance.GetDaysPassedText(sender.UpdatedAt.Value.ToLocalTime());
                }
                else // if this is an NPC
                {
                    // The NPC variant puts a space after the dot. Its age text uses the current
                    // date.
                    m_levelLabel.text = Language.Get("ui_level_short", "Common") + ". " + Global.GameData.NPC_LEVEL.ToString();
                    m_starLabel.text = Global.GameData.NPC_RANK.ToString();
                    m_contentLabel1.text = Global.GameData.GetNPCName();
                    m_alienSprite.SetSprite(Global.AlienCollectionData.GetBigAlienSpriteName(Global.GameData.NPC_ALIEN_INDEX));
                    m_contentLabel3.text = TimeManager.Instance.GetDaysPassedText(TimeManager.Instance.GetCurrentDate());
                }
            }
        }
        else
        {
            m_contentLabel2.gameObject.SetActive(true);
            m_contentLabel3.gameObject.SetActive(false);

            m_alienFrame.SetActive(false);
            m_gmFrame.SetActive(true);

            // The button is light grey when IsInNoticeList is true for the request and blue
            // otherwise; it is enabled in both cases.
            if (ParseManager.Instance.IsInNoticeList(m_request))
            {
                UIUtils.SetButtonEnabled(m_openButton, true, BUTTON_STYLE.LIGHT_GREY, BUTTON_STYLE.DARK_GREY);
            }
            else
            {
                UIUtils.SetButtonEnabled(m_openButton, true, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
            }
            
            m_contentLabel1.text = ParseUtils.GetNoticeTitle(m_request);
            m_contentLabel2.text = ParseUtils.GetNoticeShortMessage(m_request);

            ShopItem giftItem = ParseUtils.GetGiftItem(m_request);

            if (giftItem != null)
            {
                m_giftIcon.gameObject.SetActive(true);
                m_giftIcon.SetSprite(UIUtils.GetGiftIconName(giftItem.ItemType));
            }
            else
            {
                m_giftIcon.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only GIFT and NOTICE toggle the buttons. Any other type keeps their previous state but still
    /// records m_type.
    /// </summary>
    private void SetContentType(MAILBOX_CONTENT_TYPE type)
    {
        m_type = type;

        switch (type)
        {
            case MAILBOX_CONTENT_TYPE.GIFT:
                m_openButton.gameObject.SetActive(false);
                m_claimButton.gameObject.SetActive(true);
                break;

            case MAILBOX_CONTENT_TYPE.NOTICE:
                m_openButton.gameObject.SetActive(true);
                m_claimButton.gameObject.SetActive(false);
                break;
        }
    }

    // **************************************************
    //  Button Events
    // **************************************************
    public void OpenButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        // The notice popup is reached through the controller's manager and shown with both flags
        // true.
        PopupNoticeBox popup = m_controller.Manager.GetPopup(POPUP_TYPE.NOTICE_BOX) as PopupNoticeBox;
        popup.SetNoticeObject(m_request);
		// PopupUIButtonCallback unsubscribes after any answer, so each open holds one
		// subscription.
		popup.PopupUIButtonCallback += PopupUIButtonCallback;
        m_controller.Manager.ShowPopup(popup, true, true);
    }

    public void ClaimButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        StartCoroutine(ClaimGiftCoroutine());
    }

    /// <summary>
    /// Claims a gift. A player gift records the sender and starts deleting the request; an NPC gift
    /// sets the NPC flag instead. The reward is then granted and the user saved under the progress
    /// UI, and listeners are called only if the save succeeds.
    /// </summary>
    private IEnumerator ClaimGiftCoroutine()
    {
        m_controller.ShowProgressUI();

        if (!ParseUtils.IsNPC(m_request))
        {
            ParseUser sender = ParseUtils.GetSender(m_request);

            if (sender != null)
                ParseManager.Instance.AddGiftReceivedUser(sender);

            ParseResult deleteResult = new ParseResult();
            // The delete runs on its own. Its result is not awaited or checked here.
            StartCoroutine(ParseManager.Instance.DeleteObject(deleteResult, m_request, false));
        }
        else
        {
            ParseManager.Instance.SetNPCGiftReceived(true);
        }

        ShopItem reward = ParseUtils.GetGiftItem(m_request);
        // reward must be non-null, since its ItemType is read next.
        ShopNoticeData data = ParseManager.Instance.ReceiveItem(reward);

        if (reward.ItemType == SHOP_ITEM_TYPE.SPIRIT)
            Singleton<SessionManager>.Instance.SetTotalSpiritReceived(1);
        
		ParseResult saveResult = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(saveResult));

		// Polls once per frame until SaveUser finishes.
		while (!saveResult.IsCompleted) { yield return null; }

        m_controller.HideProgressUI();

		// A failed save only logs a message; nothing is undone in this method.
		if (saveResult.Success)
		{
			if (MailboxContentCallback != null)
				MailboxContentCallback(this, m_request, data);
            
            Debug.Log("Gift received");
		}
        else
        {
            Debug.Log("Failed to receive gift");
        }
    }

    private void PopupUIButtonCallback(PopupUIBase popup, bool yes)
    {
        if (yes)
        {
            // Only a notice box supplies NoticeData; any other popup type logs a warning and
            // raises nothing.
            if (popup.PopupUIType == POPUP_TYPE.NOTICE_BOX)
            {
                PopupNoticeBox noticeBox = popup as PopupNoticeBox;
				
				if (MailboxContentCallback != null)
					MailboxContentCallback(this, m_request, noticeBox.NoticeData);
            }
            else
            {
                Debug.LogWarning("SOMETHING WRONG! It should only be triggered by PopupNoticeBox!");
            }
        }

        popup.PopupUIButtonCallback -= PopupUIButtonCallback;
    }
}
