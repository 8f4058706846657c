/*
 * Draws the large power card detail view for one PowerCardData. SetDetails fills the name,
 * description, mana, preview image, level, rarity art, passive text and glow, rune icons, stat
 * rows, enchant bar, background and imbue count. The two glow sequences are created the first time
 * a card with a passive is shown; later calls pause or restart them instead of rebuilding them.
 * UpdateEnchantBar and UpdateImbueCountLabel can be called afterwards to show a new imbue count
 * for the stored card.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class PowerCardDetail : MonoBehaviour {

	public tk2dSprite m_sprite;

	public tk2dClippedSprite m_enchantBar;
	public tk2dSlicedSprite m_passiveOverlay;

	public tk2dTextMesh m_nameLabel;
	public tk2dTextMesh m_levelLabel;
	public tk2dTextMesh m_manaLabel;
	public tk2dTextMesh m_descLabel;
	public tk2dTextMesh m_specialLabel;
	public tk2dTextMesh m_imbueLabel;
	
	public tk2dSlicedSprite m_cardLight;
	public tk2dSlicedSprite m_cardLightGlow;

	public SpriteRenderer m_powerIcon;

	public tk2dSprite m_raritySprite;
	public tk2dSprite m_raritySpriteGlow;
	public tk2dSprite m_rarityTitle;

	public tk2dBaseSprite[] m_runeIcons;

	public List<PowerCardStat> m_statList;

	private PowerCardData m_cardData;

	// Legendary card glow tweeners
	private Sequence m_glowTweener1 = null;
	private Sequence m_glowTweener2 = null;

	private void Awake() {
	}

	public void SetDetails(PowerCardData card) {
		// Pausing first stops the glow left from the previous card, so a card without a passive
		// does not keep flashing. Only the first tweener is checked because both are created
		// together.
		if (m_glowTweener1 != null) {
			m_glowTweener1.Pause();
			m_glowTweener2.Pause();
		}
		m_cardData = card;
		PowerInfo powerInfo = card.GetPowerInfo();

		if (powerInfo != null) {
			m_nameLabel.text = PowerFactory.GetPowerName(powerInfo.m_powerIndex);
			m_descLabel.text = PowerFactory.GetPowerDescription(powerInfo.m_powerIndex);
			m_manaLabel.text = card.GetManaCost().ToString();
		} else {
			// Without power info, the view shows the factory's no-argument name and description,
			// and mana reads "X".
			m_nameLabel.text = PowerFactory.GetPowerName();
			m_descLabel.text = PowerFactory.GetPowerDescription();
			m_manaLabel.text = "X";
		}

		m_powerIcon.sprite = FileUtils.LoadCardPreviewSprite((int)card.m_powerIndex, card.m_rarity);
		// The stored level is zero-based, so level 0 displays as "1".
		m_levelLabel.text = ((int)card.m_level + 1).ToString();

		string raritySpriteName = PowerCardFactory.GetRaritySpriteName(card.m_rarity, card.m_color);
		m_raritySprite.SetSprite(raritySpriteName);

		if (!m_rarityTitle.TryGetLocalizedAsset(PowerCardFactory.GetRarityTitleSpriteName(card.m_rarity), "LocalizedImage")) {
			m_rarityTitle.SetSprite(PowerCardFactory.GetRarityTitleSpriteName(card.m_rarity));
		}

		// Here the glow and the passive box depend on HasCardPassive rather than on rarity; the
		// big light sprite is named "card_legen_b_<color>_glow".
		if (card.HasCardPassive()) {
			string colorName = PowerCardFactory.GetColorName(card.m_color);
			m_specialLabel.transform.parent.gameObject.SetActive(true);
			m_specialLabel.text = card.GetCardPassiveDescription();
			m_specialLabel.color = PowerCardFactory.GetPowerPassiveLabelColor(card.m_color);

			m_cardLight.gameObject.SetActive(true);
			string lightSpriteName = "card_legen_b_" + colorName + "_glow";
			m_cardLight.SetSprite(lightSpriteName);
			m_cardLightGlow.SetSprite(lightSpriteName + "_glowing");

			m_raritySpriteGlow.gameObject.SetActive(true);
			m_raritySpriteGlow.SetSprite(raritySpriteName + "_glowing");

			// Restart the glow tweeners, creating them on first use.
			if (m_glowTweener1 != null) {
				// Restart replays the kept sequences from their start instead of creating new
				// ones.
				m_glowTweener1.Restart(true);
				m_glowTweener2.Restart(true);
			} else {
				Debug.Log("Creating tweener for Legendary card");
				m_glowTweener1 = DOTweenUtils.FlashSpriteLoop(m_cardLightGlow, 0.0f, 1.0f, 1.25f, 0.2f).SetAutoKill(false);
				m_glowTweener2 = DOTweenUtils.FlashSpriteLoop(m_raritySpriteGlow, 0.0f, 1.0f, 1.25f, 0.2f).SetAutoKill(false);
			}
		} else {
			m_cardLight.gameObject.SetActive(false);

			m_raritySpriteGlow.gameObject.SetActive(false);
			m_specialLabel.transform.parent.gameObject.SetActive(false);
		}

		// Runes use the same layout as on the small card: entry i sets icon i, and null entries
		// show the empty rune. When there are no runes, only the container is hidden and the icons
		// keep their previous sprites.
		if (m_cardData.Runes != null) {
			m_runeIcons[0].transform.parent.gameObject.SetActive(true);

			for (int i = 0; i < m_cardData.Runes.Length; ++i) {
				if (m_cardData.Runes[i] != null) {
					m_runeIcons[i].SetSprite(m_cardData.Runes[i].GetMiniIconName());
				} else {
					m_runeIcons[i].SetSprite("ui_runemini_z");
				}
			}
		} else {
			m_runeIcons[0].transform.parent.gameObject.SetActive(false);
		}

		UpdateCardStatList();
		UpdateEnchantBar(card.GetImbueCount());

		SetTexture(card.m_rarity, card.m_color);
		UpdateImbueCountLabel();
	}

	/// <summary>
	/// Drops the loaded preview sprite reference so the renderer no longer holds it after the view
	/// is destroyed.
	/// </summary>
	private void OnDestroy() {
		m_powerIcon.sprite = null;
	}

	public void UpdateImbueCountLabel() {
		m_imbueLabel.text = m_cardData.GetImbueCount() + "/" + m_cardData.GetMaxImbueCount();
	}

	/// <summary>
	/// The bar's clip width is the imbue fraction; for example, count 3 of max 5 gives 0.6. The
	/// count label is refreshed from the stored card, not from count.
	/// </summary>
	public void UpdateEnchantBar(int count) {

		float clipPercent = (float)count / (float)m_cardData.GetMaxImbueCount();
		Rect clipRect = m_enchantBar.ClipRect;
		clipRect.width = clipPercent;
		m_enchantBar.ClipRect = clipRect;
		UpdateImbueCountLabel();
	}

	public void UpdateCardStatList() {

		if (m_cardData == null) {
			return;
		}

		// Shows one stat widget per data stat and hides the rest, as on the small card.
		for (int i = 0; i < m_statList.Count; ++i) {
			if (i < m_cardData.m_statList.Count) {
				m_statList[i].gameObject.SetActive(true);
				m_statList[i].SetStatLabel(m_cardData.m_statList[i].GetStatType(), m_cardData.m_statList[i].GetTotalValue());
			} else {
				m_statList[i].gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Picks the colored passive overlay and the big background, named "card_", then "legen_" for
	/// legendary cards, then "b_" and the color. YELLOW maps to "orange" for both sprites.
	/// </summary>
	private void SetTexture(POWER_CARD_RARITY rarity, POWER_CARD_COLOR color) {

		string colorText = string.Empty;
		
		if (rarity == POWER_CARD_RARITY.LEGENDARY) {
			colorText = "legen_";
		}
		
		switch(color) {
		case POWER_CARD_COLOR.BLUE:
			m_passiveOverlay.SetSprite("ui_overlay_blue");
			m_sprite.SetSprite("card_" + colorText + "b_blue");
			break;
		case POWER_CARD_COLOR.GREEN:
			m_passiveOverlay.SetSprite("ui_overlay_green");
			m_sprite.SetSprite("card_" + colorText + "b_green");
			break;
		case POWER_CARD_COLOR.PURPLE:
			m_passiveOverlay.SetSprite("ui_overlay_purple");
			m_sprite.SetSprite("card_" + colorText + "b_purple");
			break;
		case POWER_CARD_COLOR.RED:
			m_passiveOverlay.SetSprite("ui_overlay_red");
			m_sprite.SetSprite("card_" + colorText + "b_red");
			break;
		case POWER_CARD_COLOR.YELLOW:
			m_passiveOverlay.SetSprite("ui_overlay_orange");
			m_sprite.SetSprite("card_" + colorText + "b_orange");
			break;
		}
	}

	public PowerCardData PowerCardData {
		get {
			return m_cardData;
		}
	}
}
