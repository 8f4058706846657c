/// <summary>
/// Shows a power card's rarity as coloured badges.
/// </summary>

using UnityEngine;

/// <summary>
/// Shows a card's rarity as a row of badges, one more badge per rarity step, all using the sprite
/// for the card's colour, and centres the visible badges around x = 0.
/// </summary>
public class PowerCardRarityUI : MonoBehaviour 
{
    /// <summary>
    /// These are the badges in index order. The LEGENDARY layout writes to index 3, so this array
    /// needs at least four entries for that case.
    /// </summary>
    public tk2dSprite[] m_sprites;

    public void SetRarityAndColor(POWER_CARD_RARITY rarity, POWER_CARD_COLOR color)
    {
		// The name stays empty when the colour matches none of the five cases. SetSprite then gets
		// an empty name.
		string color_str = string.Empty;
		switch (color)
		{
		case POWER_CARD_COLOR.BLUE:
			color_str = "ui_cardrarity_blue";
			break;
		case POWER_CARD_COLOR.GREEN:
			color_str = "ui_cardrarity_green";
			break;
		case POWER_CARD_COLOR.PURPLE:
			color_str = "ui_cardrarity_purple";
			break;
		case POWER_CARD_COLOR.RED:
			color_str = "ui_cardrarity_red";
			break;
		case POWER_CARD_COLOR.YELLOW:
			color_str = "ui_cardrarity_orange";
			break;
		}

		for (int i = 0; i < m_sprites.Length; ++i)
		{
			// Badge i is shown while i <= (int)rarity, so (int)rarity + 1 badges appear, up to the
			// array length. Every later badge is hidden.
			if (i <= (int)rarity)
			{
				m_sprites[i].gameObject.SetActive(true);
				m_sprites[i].SetSprite(color_str);	
			}
			else
			{
				m_sprites[i].gameObject.SetActive(false);
			}
		}

		// Only x is rewritten; y and z are kept. The offsets are spaced 48 apart and centred on 0:
		// one badge at 0, two at ±24, three at 0 and ±48, four at ±24 and ±72.
		switch (rarity)
		{
		case POWER_CARD_RARITY.COMMON:
			{
				Vector3 pos = m_sprites[0].transform.localPosition;
				pos.x = 0f;
				m_sprites[0].transform.localPosition = pos;
			}		
			break;
		case POWER_CARD_RARITY.RARE:
			{
				Vector3 pos = m_sprites[0].transform.localPosition;
				pos.x = -24f;
				m_sprites[0].transform.localPosition = pos;

				pos = m_sprites[1].transform.localPosition;
				pos.x = 24f;
				m_sprites[1].transform.localPosition = pos;
			}
			break;
		case POWER_CARD_RARITY.EPIC:
			{
				Vector3 pos = m_sprites[0].transform.localPosition;
				pos.x = 0;
				m_sprites[0].transform.localPosition = pos;

				pos = m_sprites[1].transform.localPosition;
				pos.x = -48f;
				m_sprites[1].transform.localPosition = pos;

				pos = m_sprites[2].transform.localPosition;
				pos.x = 48f;
				m_sprites[2].transform.localPosition = pos;
			}
			break;
		case POWER_CARD_RARITY.LEGENDARY:
			{
				Vector3 pos = m_sprites[0].transform.localPosition;
				pos.x = -24f;
				m_sprites[0].transform.localPosition = pos;

				pos = m_sprites[1].transform.localPosition;
				pos.x = 24f;
				m_sprites[1].transform.localPosition = pos;

				pos = m_sprites[2].transform.localPosition;
				// For four badges, indices 2 and 3 take the outer slots, so index order is not
				// left-to-right.
				pos.x = -72f;
				m_sprites[2].transform.localPosition = pos;

				pos = m_sprites[3].transform.localPosition;
				pos.x = 72f;
				m_sprites[3].transform.localPosition = pos;
			}
			break;
		}
    }
}
