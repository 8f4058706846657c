/*
 * Lays out reward icons for a ShopNoticeData in rows inside a box whose height grows with the row
 * count. Icons come from a stack pool that Awake fills with four inactive instances and that grows
 * on demand. Each SetRewardItem call first returns every icon from the previous call to the pool.
 * It then takes one icon per positive currency amount, one per positive entry of each spark and
 * DNA array, and a single icon for any power cards. The icons are placed seven per row under row
 * roots, aligned, and SetLayout finally sizes the box and shows the needed roots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupRewardUI : PopupUIBase {

	private const float X_GAP = 64f;
	private const float Y_GAP = 100f;

	private const float ICON_OFFSET_Y = 12f;	// all icons are 128x128, so create artificial gap

	private const int MAX_ITEMS_PER_ROW = 7;

	// reward icon pooling
	public GameObject m_rewardIconPrefab;
	
	public tk2dSlicedSprite m_baseSprite;
	/// <summary>
	/// Needs at least one root per row used, that is the icon count divided by seven and rounded
	/// up.
	/// </summary>
	public Transform[] m_rewardRoots;

	private List<RewardIcon> m_rewardIcons;

	// track currently showed items
	private ShopNoticeData m_noticeData;

	// hold unused reward icons
	private Stack<RewardIcon> m_iconPool;

	protected override void Awake() {
		base.Awake();

		m_noticeData = null;

		// initialize
		m_rewardIcons = new List<RewardIcon>(10);
		// Both capacities are only starting sizes; the list and the stack grow as needed.
		m_iconPool = new Stack<RewardIcon>(10);
		
		// pre populate icons
		for(int i = 0; i < 4; ++i) {
			RewardIcon icon = CreateNewRewardIconInstance();
			m_iconPool.Push(icon);
		}
	}

	public override void PopupAboutToShow() {
		base.PopupAboutToShow();

		AudioManager.Instance.PlaySoundEffect(Audio.ACHIEVEMENT_CLAIM);
	}

	public List<PowerCardData> GetPowerCardRewardList() {
		if(m_noticeData != null) {
			return m_noticeData.m_powerCardList;
		}

		return null;
	}

	public void SetRewardItem(ShopNoticeData data, float xGAP = X_GAP) {
		m_noticeData = data;

		// return previous icons
		for(int i = 0; i < m_rewardIcons.Count; ++i) {
			// Returned icons are moved back under the popup and deactivated, so rows hidden later
			// do not keep stale icons.
			m_rewardIcons[i].transform.parent = this.transform;
			m_rewardIcons[i].gameObject.SetActive(false);
			m_iconPool.Push(m_rewardIcons[i]);
		}
		
		m_rewardIcons.Clear(); // list - reuse

		if(data.m_gem > 0) {
			RewardIcon icon = GetNextRewardIcon();
			icon.SetGemIcon(data.m_gem);
			m_rewardIcons.Add(icon);
		}

		if(data.m_gold > 0) {
			RewardIcon icon = GetNextRewardIcon();
			icon.SetGoldIcon(data.m_gold);
			m_rewardIcons.Add(icon);
		}

		if(data.m_spirit > 0) {
			RewardIcon icon = GetNextRewardIcon();
			icon.SetSpiritIcon(data.m_spirit);
			m_rewardIcons.Add(icon);
		}

		if(data.m_boltSparks > 0) {
			RewardIcon icon = GetNextRewardIcon();
			icon.SetBoltSparkIcon(data.m_boltSparks);
			m_rewardIcons.Add(icon);
		}

		if(data.m_guildCoin > 0) {
			RewardIcon icon = GetNextRewardIcon();
			icon.SetGuildCoinIcon(data.m_guildCoin);
			m_rewardIcons.Add(icon);
		}

		// The array index is cast to the enum, so slot i shows the i-th SUPREME_SPARK_TYPE; the
		// big and small spark arrays map the same way to POWER_CARD_COLOR, and the DNA array to
		// ALIEN_DNA.
		if(data.m_supremeSparks != null) {
			for(int i = 0; i < data.m_supremeSparks.Length; ++i) {
				if(data.m_supremeSparks[i] > 0) {
					RewardIcon icon = GetNextRewardIcon();
					icon.SetSupremeSparkIcon(data.m_supremeSparks[i], (SUPREME_SPARK_TYPE)i);
					m_rewardIcons.Add(icon);
				}
			}
		}

		if(data.m_bigSparks != null) {
			for(int i = 0; i < data.m_bigSparks.Length; ++i) {
				if(data.m_bigSparks[i] > 0) {
					RewardIcon icon = GetNextRewardIcon();
					icon.SetBigSparkIcon(data.m_bigSparks[i], (POWER_CARD_COLOR)i);
					m_rewardIcons.Add(icon);
				}
			}
		}

		if(data.m_smallSparks != null) {
			for(int i = 0; i < data.m_smallSparks.Length; ++i) {
				if(data.m_smallSparks[i] > 0) {
					RewardIcon icon = GetNextRewardIcon();
					icon.SetSmallSparkIcon(data.m_smallSparks[i], (POWER_CARD_COLOR)i);
					m_rewardIcons.Add(icon);
				}
			}
		}

		if(data.m_dna != null) {
			for(int i = 0; i < data.m_dna.Length; ++i) {
				if(data.m_dna[i] > 0) {
					RewardIcon icon = GetNextRewardIcon();
					icon.SetDNAIcon(data.m_dna[i], (ALIEN_DNA)i);
					m_rewardIcons.Add(icon);
				}
			}
		}

		// All power cards share one icon: more than one card shows the multiple-card icon, and a
		// single card shows its rarity.
		if(data.m_powerCardList != null && data.m_powerCardList.Count > 0) {
			RewardIcon icon = GetNextRewardIcon();
			if(data.m_powerCardList.Count > 1) {
				icon.SetPowerCardIcon(1, false); // call multiple
			}
			else {
				icon.SetPowerCardIcon(data.m_powerCardList[0].m_rarity);
			}

			m_rewardIcons.Add(icon);
		}

		// place icons into root containers and align them horizontally and vertically
		int row = 1;

		List<Transform> temp = new List<Transform>();
		for(int i = 0; i < m_rewardIcons.Count; ++i) {
			// Every seventh icon closes the current row before it is placed. For example, 16 icons
			// make rows of 7, 7 and 2, so row ends at 3.
			if(i > 0 && i % MAX_ITEMS_PER_ROW == 0) {
				UIUtils.AlignSpritesHorizontally(temp.ToArray(), temp.Count, xGAP);
				temp.Clear();
				row += 1;
			}

			// placing into container
			m_rewardIcons[i].transform.parent = m_rewardRoots[row - 1];
			Vector3 pos = m_rewardIcons[i].transform.localPosition;
			// Only y is set here, to lift the icon within its row; the horizontal spacing is left
			// to the alignment call with xGAP.
			pos.y = ICON_OFFSET_Y;
			m_rewardIcons[i].transform.localPosition = pos;
			
			temp.Add(m_rewardIcons[i].transform);
		}
	
		// Aligns the last, possibly partial row. With no icons at all it gets an empty array and
		// row stays 1.
		UIUtils.AlignSpritesHorizontally(temp.ToArray(), temp.Count, xGAP);

		SetLayout(row);
	}

	private RewardIcon GetNextRewardIcon() {
		if(m_iconPool.Count > 0) {
			// Pooled icons are activated only when taken.
			RewardIcon icon = m_iconPool.Pop();
			icon.gameObject.SetActive(true);
			return icon;
		}
		else {
			RewardIcon icon = CreateNewRewardIconInstance();
			// A new instance gets the box's sorting layer, is pushed, and the method recurses once
			// so the pop branch activates and returns it.
			icon.SetSpriteLayer(m_baseSprite.SortingLayerName);
			m_iconPool.Push(icon);

			return GetNextRewardIcon();
		}
	}

	private RewardIcon CreateNewRewardIconInstance() {
		GameObject rewardIconObj = (GameObject)Instantiate(m_rewardIconPrefab, Vector3.zero, Quaternion.identity);
		rewardIconObj.transform.parent = this.transform;
		
		RewardIcon icon = rewardIconObj.GetComponent<RewardIcon>();
		rewardIconObj.gameObject.SetActive(false);

		return icon;
	}

	private void SetLayout(int row) {
		// change the dimension of the box
		Vector2 temp = m_baseSprite.dimensions;
		// Height is 170 plus 100 per extra row: one row gives 170, and three rows give 370.
		temp.y = 170 + (row - 1) * Y_GAP;
		m_baseSprite.dimensions = temp;

		// hide extra roots
		for(int i = 0; i < m_rewardRoots.Length; ++i) {
			// Roots past the row count are hidden, and only the first row roots are aligned
			// vertically with Y_GAP spacing.
			if(i < row) {
				m_rewardRoots[i].gameObject.SetActive(true);
			}
			else {
				m_rewardRoots[i].gameObject.SetActive(false);
			}
		}
		
		// align roots
		UIUtils.AlignSpritesVertically(m_rewardRoots, row, Y_GAP);
	}
}
