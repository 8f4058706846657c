/// <summary>
/// Event map content UI.
/// </summary>

using UnityEngine;

/// <summary>
/// One event level tile: a colour-coded plate, title, stamina and ticket costs, lock state and
/// completion tick. It forwards play clicks through OnPlayButtonClicked.
/// </summary>
public class EventMapContentUI : UIBase 
{
	public delegate void EventMapContentUIDelegate(EventMapContentUI content);
	public event EventMapContentUIDelegate OnPlayButtonClicked;

    public GameObject m_lockedRoot;
    public GameObject m_unlockedRoot;

    public tk2dBaseSprite m_contentSprite;
    public tk2dTextMesh m_titleLabel;
    public tk2dBaseSprite m_titleBar;
    public tk2dBaseSprite m_tickIcon;
    public tk2dTextMesh m_sockLabel;
    public tk2dTextMesh m_staminaLabel;

    /// <summary>
    /// Holds the level last passed to SetEventMapContentUI, so listeners can read which level was
    /// chosen.
    /// </summary>
    private LevelData m_data;
    public LevelData LevelData { get { return m_data; } }

    // **************************************************
	//  Set Event Map Content
	// **************************************************
	public void SetEventMapContentUI(LevelData data, POWER_CARD_COLOR color, float opacity)
    {
        m_data = data;

        // Each colour picks a plate frame. A colour outside the five cases keeps the previous
        // sprite.
        switch (color)
        {
		case POWER_CARD_COLOR.BLUE:
            m_contentSprite.SetSprite("ui_plate_frm_15");
			break;
		case POWER_CARD_COLOR.GREEN:
            m_contentSprite.SetSprite("ui_plate_frm_18");
			break;
		case POWER_CARD_COLOR.PURPLE:
            m_contentSprite.SetSprite("ui_plate_frm_16");
			break;
		case POWER_CARD_COLOR.RED:
            m_contentSprite.SetSprite("ui_plate_frm_13");
			break;
		case POWER_CARD_COLOR.YELLOW:
            m_contentSprite.SetSprite("ui_plate_frm_14");
			break;
        }

        // data must be non-null. The display name is upper-cased for the title.
        m_titleLabel.text = data.m_displayName.ToString().ToUpper();
        // The opacity argument affects only the title bar, not the rest of the tile.
        UIUtils.SetSpriteOpacity(m_titleBar, opacity);
        m_staminaLabel.text = data.m_staminaCost.ToString();
        // Shows the ticket count followed by a label chosen for that count, e.g. 3 becomes "3 "
        // plus EventLevelManager's label for 3.
        m_sockLabel.text = string.Format("{0} {1}", data.m_ticketPoint, EventLevelManager.Instance.GetEventTicketLabel(data.m_ticketPoint));
    }

    public void UpdateLevelCompletionStatus(LEVEL_STATUS status)
    {
        // LOCKED shows only the locked root. Every other status shows the unlocked root, with the
        // tick only for BEST_COMPLETED.
        if (status == LEVEL_STATUS.LOCKED)
        {
            m_lockedRoot.SetActive(true);
            m_unlockedRoot.SetActive(false);
        }
        else
        {
            m_unlockedRoot.SetActive(true);
            m_lockedRoot.SetActive(false);

            if (status == LEVEL_STATUS.BEST_COMPLETED)
            {
               m_tickIcon.gameObject.SetActive(true);
            }
            else
            {
                m_tickIcon.gameObject.SetActive(false);
            }
        }
    }

    // **************************************************
	//  Play
	// **************************************************
    public void PlayButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        if (OnPlayButtonClicked != null)
            OnPlayButtonClicked(this);
    }
}
