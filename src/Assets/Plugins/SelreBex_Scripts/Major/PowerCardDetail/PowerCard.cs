/*
 * Draws the small power card face from a PowerCardData. SetPowerCardData stores the data and
 * refreshes the level, state badge, mana, icon, rarity art, legendary glow, rune slots, background
 * and stat rows. SetCardState, AddNewCardPassive, IncreaseLevel and AddSupremeSpark change the
 * stored data object itself, so any other holder of that object sees the new values. The
 * properties read through m_cardData and need SetPowerCardData to have been given a non-null value
 * first.
 */
using UnityEngine;
using System.Collections.Generic;

public class PowerCard : MonoBehaviour {

	public tk2dSprite m_sprite;
	public tk2dSprite m_cardStateSprite;

	public tk2dSprite m_icon;

	public tk2dTextMesh m_levelLabel;
	public tk2dTextMesh m_manaLabel;

	public tk2dSprite m_raritySprite;
	public tk2dSprite m_raritySpriteGlow;
	public tk2dSlicedSprite m_cardLight;
	public tk2dSlicedSprite m_cardLightGlow;

	public tk2dBaseSprite m_upgradableIcon;

	public List<PowerCardStat> m_cardStatList;
	public tk2dBaseSprite[] m_runeIcons;

	private PowerCardData m_cardData;

	private void Awake() {
		if (m_upgradableIcon != null) {
			m_upgradableIcon.gameObject.SetActive(false);
		}
		// Both glow loops are built once with auto-kill off, so the tweens are not discarded when
		// they complete; showing or hiding the glow objects later decides whether they are seen.
		DG.Tweening.TweenSettingsExtensions.SetAutoKill<DG.Tweening.Sequence>(DOTweenUtils.FlashSpriteLoop(m_cardLightGlow, 0.0f, 1.0f, 1.25f, 0.2f), false);
        DG.Tweening.TweenSettingsExtensions.SetAutoKill<DG.Tweening.Sequence>(DOTweenUtils.FlashSpriteLoop(m_raritySpriteGlow, 0.0f, 1.0f, 1.25f, 0.2f), false);
	}

	/// <summary>
	/// Writes the state into the shared card data and returns true only when it differs from the
	/// previous state. Each badge state first tries a localized image by name and falls back to the
	/// plain sprite of that name. VIEWED hides the badge, and any other state leaves the badge
	/// active with its previous sprite.
	/// </summary>
	public bool SetCardState(CARD_STATE state) {
		bool isNewState = (m_cardData.m_cardState != state);
		m_cardData.m_cardState = state;
		m_cardStateSprite.gameObject.SetActive(true);

		switch (state) {
		case CARD_STATE.BRAND_NEW:
		{
			if (!m_cardStateSprite.TryGetLocalizedAsset("ui_card_new_fresh", "LocalizedImage")) {
				m_cardStateSprite.SetSprite("ui_card_new_fresh");
			}
		}
			break;
		case CARD_STATE.NEW:
		{
			if (!m_cardStateSprite.TryGetLocalizedAsset("ui_card_new_own", "LocalizedImage")) {
				m_cardStateSprite.SetSprite("ui_card_new_own");
			}
		}
			break;
		case CARD_STATE.CURRENT_EQUIP:
		{
			if (!m_cardStateSprite.TryGetLocalizedAsset("ui_card_inuse", "LocalizedImage")) {
				m_cardStateSprite.SetSprite("ui_card_inuse");
			}
		}
			break;
		case CARD_STATE.OTHER_EQUIP:
		{
			if (!m_cardStateSprite.TryGetLocalizedAsset("ui_card_inuse_02", "LocalizedImage")) {
				m_cardStateSprite.SetSprite("ui_card_inuse_02");
			}
		}
			break;
		case CARD_STATE.VIEWED:
		{
			m_cardStateSprite.gameObject.SetActive(false);
		}
			break;
		}

		return isNewState;
	}

	public void SetPowerCardData(PowerCardData data) {
		m_cardData = data;

		// A null card only clears the stored data; the labels and sprites keep showing the
		// previous card.
		if (data != null) {
			
			// The level is zero-based in the data, so DisplayedLevel shows m_level + 1; for
			// example, level 0 shows as "1".
			m_levelLabel.text = this.DisplayedLevel.ToString();

			SetCardState(data.m_cardState);

			PowerInfo powerInfo = m_cardData.GetPowerInfo();
			if (powerInfo != null) {
				m_manaLabel.text = data.GetManaCost().ToString();
			} else {
				m_manaLabel.text = "X";
			}
			

			tk2dSpriteCollectionData smallCollectionData;
			string iconName = PowerCardFactory.GetSmallIconName((int)data.m_powerIndex, data.m_rarity, out smallCollectionData);
			m_icon.SetSprite(smallCollectionData, iconName);

			string raritySpriteName = PowerCardFactory.GetRaritySpriteName(data.m_rarity, data.m_color);
			
			m_raritySprite.SetSprite(raritySpriteName);
			string colorText = string.Empty;
			
			// Legendary cards add "legen_" to the background name and get light and rarity glow
			// sprites named from the color, such as "card_legen_s_<color>_glow" and its "_glowing"
			// variant.
			if (data.m_rarity == POWER_CARD_RARITY.LEGENDARY) {
				colorText = "legen_";
				m_cardLight.gameObject.SetActive(true);
				string colorName = PowerCardFactory.GetColorName(data.m_color);
				string lightSpriteName = "card_legen_s_" + colorName + "_glow";
				m_cardLight.SetSprite(lightSpriteName);
				m_cardLightGlow.SetSprite(lightSpriteName + "_glowing");

				m_raritySpriteGlow.gameObject.SetActive(true);
				m_raritySpriteGlow.SetSprite(raritySpriteName + "_glowing");
			} else {
				m_raritySpriteGlow.gameObject.SetActive(false);
				m_cardLight.gameObject.SetActive(false);
			}

			UpdateRuneSlot();

			// The background name is "card_", then "legen_" for legendary cards, then "s_" and the
			// color. YELLOW uses the "orange" sprite, so a legendary yellow card gets
			// "card_legen_s_orange".
			switch(data.m_color) {
			case POWER_CARD_COLOR.BLUE:
				m_sprite.SetSprite("card_" + colorText + "s_blue");
				break;
			case POWER_CARD_COLOR.GREEN:
				m_sprite.SetSprite("card_" + colorText + "s_green");
				break;
			case POWER_CARD_COLOR.PURPLE:
				m_sprite.SetSprite("card_" + colorText + "s_purple");
				break;
			case POWER_CARD_COLOR.RED:
				m_sprite.SetSprite("card_" + colorText + "s_red");
				break;
			case POWER_CARD_COLOR.YELLOW:
				m_sprite.SetSprite("card_" + colorText + "s_orange");
				break;
			}

			UpdateCardStatList();
		}
	}

	/// <summary>
	/// The parent of the first rune icon holds all the rune icons. When runes exist, entry i sets
	/// icon i, so Runes may not be longer than m_runeIcons, and a null entry shows the empty rune
	/// sprite. When there are no runes, every icon is reset to empty and the container is hidden.
	/// </summary>
	public void UpdateRuneSlot() {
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
			for (int i = 0; i < m_runeIcons.Length; ++i) {
				m_runeIcons[i].SetSprite("ui_runemini_z");
			}
			m_runeIcons[0].transform.parent.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the rune container and fades every icon in over the given duration, whatever the
	/// card's rune data.
	/// </summary>
	public void ShowRuneSlotsAnimation(float duration) {
		m_runeIcons[0].transform.parent.gameObject.SetActive(true);
		for (int i = 0; i < m_runeIcons.Length; ++i) {
			DOTweenUtils.FadeIn(m_runeIcons[i], duration);
		}
	}

	/// <summary>
	/// Appends the stat to the data's list and then activates the widget at the new last index, so
	/// m_cardStatList must already have an entry for it before UpdateCardStatList relabels
	/// everything.
	/// </summary>
	public void AddNewCardPassive(CardStatData data) {
		m_cardData.m_statList.Add(data);
		m_cardStatList[m_cardData.m_statList.Count - 1].gameObject.SetActive(true);
		UpdateCardStatList();
	}

	public void IncreaseLevel() {
		m_cardData.m_level++;
		m_levelLabel.text = this.DisplayedLevel.ToString();
	}

	public void AddSupremeSpark(SUPREME_SPARK_TYPE type) {

		m_cardData.AddSupremeSpark(type);
	}

	/// <summary>
	/// Shows one widget per data stat, in order, and hides the rest. For example, 2 stats and 4
	/// widgets leave widgets 2 and 3 hidden.
	/// </summary>
	public void UpdateCardStatList() {

		if (m_cardData == null) {
			return;
		}

		for (int i = 0; i < m_cardStatList.Count; i++) {
			if (i < m_cardData.m_statList.Count) {
				m_cardStatList[i].gameObject.SetActive(true);
				m_cardStatList[i].SetStatLabel(m_cardData.m_statList[i].GetStatType(), m_cardData.m_statList[i].GetTotalValue());
			} else {
				m_cardStatList[i].gameObject.SetActive(false);
			}
		}
	}

	public void SetUpgradableIconVisible(bool value) {
		m_upgradableIcon.gameObject.SetActive(value);
	}

	/// <summary>
	/// Showing only reactivates as many leading widgets as there are data stats and does not
	/// relabel them; hiding turns off every widget.
	/// </summary>
	public void SetCardStatVisible(bool value) {
		if (value) {
			for (int i = 0; i <m_cardData.m_statList.Count; ++i) {
				
				m_cardStatList[i].gameObject.SetActive(true);
			}
		} else {
			for (int i = 0; i <m_cardStatList.Count; ++i) {
				m_cardStatList[i].gameObject.SetActive(false);
			}
		}
	}

	public PowerCardData PowerCardData {
		get {
			return m_cardData;
		}
	}

	public int DisplayedLevel {
		get {
			return (int)m_cardData.m_level + 1;
		}
	}

	public bool IsMaxLevel {
		get {
			return m_cardData.GetIsMaxLevel();
		}
	}

	public bool IsMaxImbue {
		get {
			return m_cardData.GetIsMaxImbue();
		}
	}

	public CARD_STATE CardState {
		get {
			return m_cardData.m_cardState;
		}
	}

	public List<CardStatData> StatList {
		get {
			return m_cardData.m_statList;
		}
	}

	public PowerInfo PowerInfo {
		get {
			return m_cardData.GetPowerInfo();
		}
	}

	public int PowerIndex {
		get {
			return (int)m_cardData.m_powerIndex;
		}
	}

	public POWER_CARD_COLOR PowerColor {
		get {
			return m_cardData.m_color;
		}
	}

	public int LevelIndex {
		get {
			return (int)m_cardData.m_level;
		}
	}

	public POWER_CARD_RARITY Rarity {
		get {
			return m_cardData.m_rarity;
		}
	}

	public int ImbueCount {
		get {
			return m_cardData.GetImbueCount();
		}
	}

	public int MaxImbueCount {
		get {
			return m_cardData.GetMaxImbueCount();
		}
	}

	public int CardIndex {
		get {
			return (int)m_cardData.GetCardIndex();
		}
	}
}
