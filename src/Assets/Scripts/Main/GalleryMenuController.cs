/*
 * Builds the gallery grid when the scene wakes: a block of common card slots, a legend tag, then a
 * block of legendary slots, four per row, while counting found cards for the label. Clicking a
 * slot loads that card's preview sprite into the preview panel. Scrolling moves the scroll bar
 * marker. Back navigation closes a popup first, then the preview, then returns to the main menu.
 */
using UnityEngine;

public class GalleryMenuController : UIBaseController {
	private const int MAX_COLUMN	= 4;
	private const float MAX_SCROLL_BAR_Y = 825f;

	private const float X_GAP	= 152f;
	private const float Y_GAP	= 155f;
	private const float TAG_Y_GAP = 8f;

	public GameObject m_gallerySlotPrefab;
	public tk2dUIScrollableArea m_scrollArea;
	public GalleryCardPreview	m_cardPreview;
	public Transform m_scrollBar;
	public tk2dTextMesh m_cardCountLabel;
	public tk2dSlicedSprite	m_legendTag;

	private Sprite	m_spriteCache		= null;

	protected override void Awake() {
		base.Awake();

		m_popupManager.InitPopupManager(SCENE_TYPE.GALLERY_MENU_SCENE);

		Transform parent = m_scrollArea.contentContainer.transform;

		int col			= 0;
		int row			= 0;
		int cardCount	= 0;
		GallerySlot slot = null;

		for (int i = 0; i < Global.PlayerPowerList.Count; i++) {
			int powerIndex = Global.PlayerPowerList[i].m_powerInfo.m_powerIndex;
			bool status = ParseManager.Instance.GetCardFound(powerIndex);
			slot = CreateGallerySlot(row, col, powerIndex, status, POWER_CARD_RARITY.COMMON, parent, 0f);

			if (status) cardCount++;

			// Columns wrap every MAX_COLUMN entries; with 6 powers, slots fill row 0 columns 0 to
			// 3, then row 1 columns 0 to 1.
			if ((i + 1) % MAX_COLUMN == 0) {
				row++;
				col = 0;
			} else {
				col++;
			}
		}

		// Moves a partly filled last row down so the legendary block starts a fresh row; with 6
		// powers, row 1 and col 2 become row 2 and col 0.
		if (col != 0) {
			row++;
			col = 0;
		}
			
		// legend tag placement
		Vector3 tagPos = m_legendTag.transform.localPosition;
		// slot holds the last common slot, so the tag sits half a row gap plus TAG_Y_GAP below the
		// last common row.
		tagPos.y = slot.transform.localPosition.y - (Y_GAP / 2) - TAG_Y_GAP;
		m_legendTag.transform.localPosition = tagPos;

		// Shifts every legendary slot down by the tag's height plus 16 so none overlaps the tag.
		float yOffset = -16f - m_legendTag.dimensions.y;

		for (int i = 0; i < Global.PlayerPowerList.Count; i++) {
			int powerIndex = Global.PlayerPowerList[i].m_powerInfo.m_powerIndex;
			bool status = ParseManager.Instance.GetCardLegendFound(powerIndex);
			CreateGallerySlot(row, col, powerIndex, status, POWER_CARD_RARITY.LEGENDARY, parent, yOffset);

			if (status) cardCount++;

			if ((i + 1) % MAX_COLUMN == 0) {
				row++;
				col = 0;
			} else {
				col++;
			}
		}

		// The total is two per power, one common and one legendary.
		m_cardCountLabel.text = cardCount + "/" + (PowerFactory.TotalPowers * 2);

		UpdateScrollAreaContentLength();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
	    m_spriteCache = null;
    }

	private GallerySlot CreateGallerySlot(int row, int col, int powerIndex, bool status, POWER_CARD_RARITY rarity, Transform parent, float yOffset) {
		GameObject slotObj			= (GameObject)Instantiate(m_gallerySlotPrefab, Vector3.zero, Quaternion.identity);
		slotObj.transform.parent 	= parent;

		Vector3 pos 				= Vector3.zero;
		pos.x 						= X_GAP * col;
		// For row 2 and col 3: x is 456 and y is -310 plus yOffset.
		pos.y						= (-Y_GAP * row) + yOffset;
		slotObj.transform.localPosition = pos;

		GallerySlot gallerySlot		= slotObj.GetComponent<GallerySlot>();
		gallerySlot.SetPowerIndex(powerIndex, rarity, status);
		gallerySlot.UIButtonClickCallback += OnGallerySlotClicked;
		return gallerySlot;
	}

	private void UpdateScrollAreaContentLength() {
		// Must run after both loops, because the measurement covers the slots already placed.
		m_scrollArea.ContentLength = m_scrollArea.MeasureContentLength() + UIUtils.GetScrollingOffset();
	}

	private void ShowDetailedCard(int powerIndex, POWER_CARD_RARITY rarity) {
		Sprite spriteObj = FileUtils.LoadCardPreviewSprite(powerIndex, rarity);
		if (m_spriteCache != spriteObj) {
			m_spriteCache = spriteObj;
		}
		m_cardPreview.ShowPreview(m_spriteCache, powerIndex);
	}

	// UI Callbacks
	public void OnScroll(tk2dUIScrollableArea scroller) {
		Vector3 pos 	= m_scrollBar.transform.localPosition;
		// A scroller value of 0 puts the bar at y 0, and a value of 1 puts it at -825.
		pos.y 			= -MAX_SCROLL_BAR_Y * scroller.Value;
		m_scrollBar.transform.localPosition = pos;
	}

	public void BackButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE, true);
	}

	public void OnGallerySlotClicked(UIBase item) {
		GallerySlot slot = (GallerySlot)item;
		ShowDetailedCard(slot.GetPowerIndex(), slot.GetPowerRarity());
	}

    #region Android back button
    protected override bool AndroidBackButtonClicked() {
        // Every path returns true. When the base does not handle the press, an open popup is
        // closed first, then an active preview, and otherwise the scene is left.
        if (base.AndroidBackButtonClicked() == false)
        {
            // android back button from pop-up
            if (m_popupManager != null && m_popupManager.HandleAndroidBackButtonClicked())
            {
                return true;
            }

            if(m_cardPreview.IsPreviewActive())
            {
                m_cardPreview.HidePreview();
            }
            else 
            {
                BackButtonClicked(null);
            }
        }

        return true;
    }
    #endregion
}
