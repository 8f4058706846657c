/*
 * Fills one cargo slot: an alien's big sprite with an optional level text, a base plate that
 * switches between two frames, and an empty state that hides the alien.
 */
using UnityEngine;

public class AlienCargoUI : MonoBehaviour 
{
	public tk2dBaseSprite m_baseSprite;
	public tk2dBaseSprite m_alienSprite;
	public tk2dTextMesh m_levelLabel;
	
	/// <summary>
	/// Shows the alien through the one-argument overload, then sets the label to the localized
	/// short level word, a space and the number, for example the word followed by "3".
	/// </summary>
	public void SetAlienCargoUI(string alienId, int level)
	{
		this.SetAlienCargoUI(alienId);
		
		m_levelLabel.gameObject.SetActive(true);
		m_levelLabel.text = string.Format("{0} {1}", 
			Language.Get("ui_level_short", "Common"),
			level.ToString());
	}
	
	public void SetAlienCargoUI(string alienId)
	{
		m_alienSprite.gameObject.SetActive(true);
		m_alienSprite.SetSprite(Global.AlienCollectionData.GetBigAlienSpriteName(alienId));
	}
	
	public void SetCargoAsGold(bool value)
	{
		if(value)
		{
			m_baseSprite.SetSprite("ui_plate_frm_19_b");
		}
		else
		{
			m_baseSprite.SetSprite("ui_plate_frm_19_a");
		}
	}
	
	/// <summary>
	/// m_levelLabel is null-checked only here, because the alien-only overload never touches it.
	/// </summary>
	public void SetAsEmptyCargo()
	{
		m_alienSprite.gameObject.SetActive(false);
		if(m_levelLabel!=null)
			m_levelLabel.gameObject.SetActive(false);
	}
}
