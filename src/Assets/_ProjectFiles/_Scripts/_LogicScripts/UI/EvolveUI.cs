/*
 * One alien slot in a grid. It stores an alien's data, level, star, list index and mission state,
 * and redraws its sprite, labels, craft icon and tint from them. A level or star of zero marks the
 * slot as locked, which hides its contents and halves the plate's alpha. SortByLevel returns a
 * comparer that puts higher level first, then higher star, then lower IdIndex.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

public class AlienSlot : MonoBehaviour, System.IComparable<AlienSlot>
{
	public tk2dBaseSprite m_sprite;
	public tk2dSprite m_alienSprite;
	public tk2dTextMesh m_levelLabel;
	public tk2dTextMesh m_starLabel;
	public tk2dBaseSprite m_starIcon;
	public ParticleSystem m_particle;
	public tk2dBaseSprite m_craftIcon;
	public tk2dBaseSprite m_selectedSprite;
	
	private AlienData m_alienData;
	private int m_level;
	private int m_star;
	private int m_idIndex;
	private ALIEN_MISSION_STATE m_state;
	
	/// <summary>
	/// Starts as a locked slot with no mission until SetAlienData is called.
	/// </summary>
	private void Awake()
	{
		m_alienData = null;
		m_level = 0;
		m_star = 0;
		m_idIndex = 0;
		m_state = ALIEN_MISSION_STATE.NONE;
	}
	
	/// <summary>
	/// Set through SetIdIndex and used as the last sort key.
	/// </summary>
	public int IdIndex
	{
		get { return m_idIndex; }
	}
	public ALIEN_MISSION_STATE MissionState
	{
		get { return m_state; }
	}
	public AlienData AlienData
	{
		get { return m_alienData; }
	}
	public int AlienLevel
	{
		get { return m_level; }
	}
	public int AlienStar
	{
		get { return m_star; }
	}
	
	public void SetIdIndex(int index)
	{
		m_idIndex = index;
	}
	
	public void SetAlienData(AlienData alienData, int level, int star)
	{
		m_alienData = alienData;
		m_level = level;
		m_star = star;
		
		// Both level and star must be positive to show the alien. For example, level 3 with star 0
		// still locks the slot.
		if(level > 0 && star > 0)		//active
		{
			SetSlotEnabled(true);
			
			m_alienSprite.SetSprite(global::AlienData.GetBigAlienSpriteName(alienData));
			m_levelLabel.text = string.Format("{0} {1}",
				Language.Get("ui_level_short", "Common"),
				level.ToString());
			// m_starLabel may be unassigned, so it is checked before use here and in
			// SetSlotEnabled.
			if(m_starLabel != null)
				m_starLabel.text = star.ToString();
		}
		else	//should be locked
		{
			SetSlotEnabled(false);
		}
	}
	
	public void SetAlienData(AlienData alienData, int level, ALIEN_SLOT_ELEMENT element)
	{
		// a slot outside the evolve menu is given the level only: its star comes from the player's aliens
		int[] levelInfo = ParseManager.Instance.GetAlienLevelInfo(alienData.m_alienId);
		SetAlienData(alienData, level, levelInfo[1]);
	}
	
	public void SetIsSelected(bool value)
	{
		m_selectedSprite.gameObject.SetActive(value);
	}
	
	/// <summary>
	/// Shows one craft icon per mission state. A state without a case leaves the icon as it was.
	/// </summary>
	public void SetAlienMissionState(ALIEN_MISSION_STATE state, bool isSelectable)
	{
		m_state = state;
		switch(state)
		{
		case ALIEN_MISSION_STATE.NONE:				//not in mission
			m_craftIcon.gameObject.SetActive(false);
			break;
			
		case ALIEN_MISSION_STATE.CRAFT_1:			//in craft 1
			m_craftIcon.gameObject.SetActive(true);
			m_craftIcon.SetSprite("ui_icon_expe_1");
			break;
			
		case ALIEN_MISSION_STATE.CRAFT_2:			//in craft 2
			m_craftIcon.gameObject.SetActive(true);
			m_craftIcon.SetSprite("ui_icon_expe_2");
			break;
			
		case ALIEN_MISSION_STATE.CRAFT_3:			//in craft 3
			m_craftIcon.gameObject.SetActive(true);
			m_craftIcon.SetSprite("ui_icon_expe_3");
			break;
			
		case ALIEN_MISSION_STATE.IN_USE:			//in use
			m_craftIcon.gameObject.SetActive(true);
			m_craftIcon.SetSprite("icon_alien_inuse");
			break;
		}
		
		//to gray-ize if not selectable
		if(state != ALIEN_MISSION_STATE.NONE && !isSelectable)
		{
			Color gray = Color.gray;
			m_sprite.color = gray;
			m_alienSprite.color = gray;
		}
		else
		{
			m_sprite.color = Color.white;
			m_alienSprite.color = Color.white;
		}
	}
	
	public void PlayStarAnimation()
	{
		StartCoroutine(PlayStarAnimationCoroutine());
	}
	
	/// <summary>
	/// Changes only the plate's alpha and keeps its color. SetAlienMissionState assigns white or
	/// gray, both with alpha 1, so calling it later overrides this alpha.
	/// </summary>
	private void SetSlotEnabled(bool value)
	{
		m_alienSprite.gameObject.SetActive(value);
		m_levelLabel.gameObject.SetActive(value);
		if(m_starLabel != null)
			m_starLabel.transform.parent.gameObject.SetActive(value);
		if(m_craftIcon != null)
			m_craftIcon.gameObject.SetActive(value);
		if(m_selectedSprite != null)
			m_selectedSprite.gameObject.SetActive(value);
		
		Color color = m_sprite.color;
		if(value)
		{
			color.a = 1f;
		}
		else
		{
			color.a = 0.5f;
		}
		m_sprite.color = color;
	}
	
	/// <summary>
	/// Scales the star icon up to double size with an overshoot and plays the particles and a
	/// sound. After 0.7 seconds it scales the icon back and hides the particles. The coroutine runs
	/// on this MonoBehaviour, so deactivating the object stops it partway.
	/// </summary>
	private IEnumerator PlayStarAnimationCoroutine()
	{
		m_particle.gameObject.SetActive(true);
		m_starIcon.transform.DOScale(2f, 0.2f).SetEase(Ease.OutBack, 10f);
		
		m_particle.Play();
		AudioManager.Instance.PlaySoundEffect(Audio.UI_HATCH_COMPLETE);
		
		yield return new WaitForSeconds(0.7f);
		m_starIcon.transform.DOScale(1f, 0.2f);
		m_particle.gameObject.SetActive(false);
	}
	
	//For Sorting!
	int System.IComparable<AlienSlot>.CompareTo(AlienSlot obj)
	{
		return 0;
	}
	
	public static IComparer<AlienSlot> SortByLevel()
	{
		return new SortByLevelHelper();
	}
	
	private class SortByLevelHelper : IComparer<AlienSlot>
	{
		/// <summary>
		/// Returning -1 puts a first. For example, level 5 with star 2 comes before level 5 with
		/// star 1, and slots with equal level and star are ordered by IdIndex, lowest first.
		/// </summary>
		int IComparer<AlienSlot>.Compare(AlienSlot a, AlienSlot b)
		{
			if (a.m_level > b.m_level)
				return -1;
			if (a.m_level < b.m_level)
				return 1;
			if (a.m_star > b.m_star)
				return -1;
			if (a.m_star < b.m_star)
				return 1;
			if (a.IdIndex < b.IdIndex)
				return -1;
			return 1;
		}
	}
}
