/*
 * Shows one supreme spark choice in the enchant popup. Awake writes the fixed bonus for the spark
 * type set in the inspector, UpdateCountLabel shows how many of that spark the player holds, and
 * SetItemEnabled tints every part white or gray.
 */
using UnityEngine;

public class EnchantPopupItem : MonoBehaviour {

	public SUPREME_SPARK_TYPE m_supremeType;
	public tk2dSprite m_statIcon;
	public tk2dTextMesh m_statLabel;
	public tk2dTextMesh m_countLabel;
	public tk2dSprite m_sparkIcon;
	public tk2dBaseSprite m_sprite;

	public void Awake() {
		m_statLabel.text = "+" + PowerCardFactory.GetSupremeBonusValue(m_supremeType);
	}

	public void SetItemEnabled(bool enabled) {
		if (enabled) {
			m_statIcon.color = Color.white;
			m_statLabel.color = Color.white;
			m_countLabel.color = Color.white;
			m_sparkIcon.color = Color.white;

			m_sprite.color = Color.white;
		} else {
			m_statIcon.color = Color.gray;
			m_statLabel.color = Color.gray;
			m_countLabel.color = Color.gray;
			m_sparkIcon.color = Color.gray;
			
			m_sprite.color = Color.gray;
		}
	}

	public void UpdateCountLabel() {
		int count = ParseManager.Instance.GetSupremeSparks(m_supremeType);
		m_countLabel.text = "x" + count;
	}
}
