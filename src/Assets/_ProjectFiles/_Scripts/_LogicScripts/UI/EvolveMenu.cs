/*
 * Runs the evolve screen. AlienSuitButton toggles a description box, and EvolveMenuUI shows an
 * alien's current and next-level stats and plays the evolve sequence. The sequence runs in a fixed
 * order. PlayEvolveAnimation lights the tube, and the tube's shown event hides the suit effect and
 * starts the alien animation. A frame event with eventInt 1 starts the glow, sound and particles,
 * while any other event stops the glow and refreshes the labels. The completion event raises
 * EvolveAnimationEndedCallback, shows the suit again and fades the tube. SetAlienData must run
 * first so the stats these labels use are set.
 */
using UnityEngine;
using DG.Tweening;

public class AlienSuitButton : MonoBehaviour
{
	public GameObject m_msgBox;
	public tk2dTextMesh m_descLabel;
	
	/// <summary>
	/// Tracks whether the box is visible, so ToggleDescriptionBox can flip it without reading the
	/// object's active state.
	/// </summary>
	bool m_isMsgBoxShown;
	
	/// <summary>
	/// Starts hidden so the flag and the box agree from the start.
	/// </summary>
	void Start()
	{
		HideDescriptionBox();
	}
	
	public void ShowDescriptionBox()
	{
		m_isMsgBoxShown = true;
		m_msgBox.gameObject.SetActive(true);
	}
	
	public void HideDescriptionBox()
	{
		m_isMsgBoxShown = false;
		m_msgBox.gameObject.SetActive(false);
	}
	
	public void ToggleDescriptionBox()
	{
		if(m_isMsgBoxShown)
		{
			HideDescriptionBox();
		}
		else
		{
			ShowDescriptionBox();
		}
	}
}

public class EvolveMenuUI : MonoBehaviour 
{
	public tk2dSpriteAnimator m_alienAnimation;
	public AlienSuitEffect m_alienSuit;
	public AlienSuitButton m_alienSuitBtn;
	public tk2dSprite m_nextButton;
	public tk2dSprite m_prevButton;
	public tk2dSprite m_glowSprite;
	public tk2dTextMesh m_nameLabel;
	public tk2dTextMesh m_descLabel;
	public tk2dTextMesh m_lvlLabel;
	public tk2dTextMesh m_starLabel;
	public tk2dTextMesh m_hpLabel;
	public tk2dTextMesh m_nextHpLabel;
	public tk2dTextMesh m_energyLabel;
	public tk2dTextMesh m_nextEnergyLabel;
	public tk2dTextMesh m_attackLabel;
	public tk2dTextMesh m_nextAttackLabel;
	public tk2dTextMesh m_weaponLabel;
	public tk2dTextMesh m_nextWeaponLabel;
	public tk2dTextMesh m_arrowLabel;
	public tk2dTextMesh m_nextArrowLabel;
	public tk2dTextMesh m_potionLabel;
	public tk2dTextMesh m_nextPotionLabel;
	public tk2dTextMesh m_crystalLabel;
	public tk2dTextMesh m_nextCrystalLabel;
	public EvolveTubeLight m_tubeLight;
	public EvolveUpgradeEffect m_upgradeEft;
	
	/// <summary>
	/// Holds the shown alien's stats, its next-level stats, and next minus current. SetAlienData
	/// fills them, and the animation event reads them again to refresh the labels partway through
	/// the animation.
	/// </summary>
	private PlayerUnitStat m_currentStat;
	private PlayerUnitStat m_nextStat;
	private PlayerUnitStat m_statDiff;
	
	private Tweener m_glowSpriteTweener;
	
	public delegate void EvolveMenuUIDelegate();
	public event EvolveMenuUIDelegate EvolveAnimationEndedCallback;
	
	/// <summary>
	/// Wires up the callbacks and shrinks the glow to zero scale. Prepares a paused rotation tween
	/// that the evolve frame restarts, and hides the tube lights at once without animation.
	/// </summary>
	void Awake()
	{
		m_alienAnimation.AnimationEventTriggered = AlienAnimationCallback;
		m_alienAnimation.AnimationCompleted = AlienAnimationCompletedCallback;
		
		m_tubeLight.EvolveTubeLightShownCallback += EvolveTubeLightShownCallback;
		
		m_glowSprite.transform.localScale = Vector3.zero;
		m_glowSpriteTweener = DOTweenUtils.CreateRotation(m_glowSprite, -60f, 1f);
		m_glowSpriteTweener.Pause();
		
		m_tubeLight.HideLights(false, false);
		
		// The suit effect and its button exist only when the player owns the suit. Other methods
		// check activeSelf before they touch them.
		ParseManager parse = ParseManager.Instance;
		bool hasSuit = parse.GetHasAlienPowerSuit();
		m_alienSuit.gameObject.SetActive(hasSuit);
		m_alienSuitBtn.gameObject.SetActive(hasSuit);
		if (hasSuit)
		{
			m_alienSuit.InitSuitEffect();
		}
		
		// A default instance keeps m_statDiff from being null. For example, at max level
		// SetAlienData never assigns it.
		m_statDiff = new PlayerUnitStat();
	}
	
	/// <summary>
	/// Forwards the call only while the suit button is active, which Awake ties to owning the suit.
	/// </summary>
	public void ToggleAlienSuitMessageBox()
	{
		if (m_alienSuitBtn.gameObject.activeSelf)
		{
			m_alienSuitBtn.ToggleDescriptionBox();
		}
	}
	
	public void HideAlienSuitMessageBox()
	{
		if (m_alienSuitBtn.gameObject.activeSelf)
		{
			m_alienSuitBtn.HideDescriptionBox();
		}
	}
	
	/// <summary>
	/// Starts the chain: the lights animate one after another, and when the last one finishes the
	/// tube raises the shown event handled in EvolveTubeLightShownCallback.
	/// </summary>
	public void PlayEvolveAnimation()
	{
		m_tubeLight.ShowLights(true, true);
	}
	
	#region Display
	/// <summary>
	/// Showing the buttons also starts a looping flash on each of them.
	/// </summary>
	public void SetNavigationButtonVisible(bool value)
	{
		m_nextButton.gameObject.SetActive(value);
		m_prevButton.gameObject.SetActive(value);
		
		if(value)
		{
			DOTweenUtils.FlashSpriteLoop(m_nextButton, 0.35f, 1f, 1f, 0f);
			DOTweenUtils.FlashSpriteLoop(m_prevButton, 0.35f, 1f, 1f, 0f);
		}
	}
	
	/// <summary>
	/// Resets the animation to its first frame without playing it; PlayEvolveAnimation starts it
	/// later. With updateLabel false the stats are still stored, but the labels wait for the
	/// animation event, so the old numbers stay until the evolve frame.
	/// </summary>
	public void SetAlienData(AlienSlot slot, bool updateLabel = true)
	{
		m_alienAnimation.Library = Singleton<GameSpriteManager>.Instance.GetAlienJumpAnimation(slot.AlienData.m_spriteName);
		m_alienAnimation.Play("upgrade_anim");
		m_alienAnimation.StopAndResetFrame();
		
		m_nameLabel.text = slot.AlienData.GetAlienName();
		m_descLabel.text = slot.AlienData.GetDescription();
		m_lvlLabel.text = slot.AlienLevel.ToString();
		m_starLabel.text = slot.AlienStar.ToString();
		
		m_currentStat = slot.AlienData.m_baseStat;
		
		if(updateLabel)
		{
			UpdateCurrentStatLabels(m_currentStat);
		}
		
		//If Max level not reached, update next stat as well
		if(slot.AlienLevel < Global.GetMaxAlienUpgrade(slot.AlienStar))
		{
			AlienData nextAlienData = Global.AlienCollectionData.CreateAlien(slot.AlienData.m_alienId,
				slot.AlienLevel + 1,
				slot.AlienStar);
			m_nextStat = nextAlienData.m_baseStat;
			
			//This is the difference!
			m_statDiff = PlayerUnitStat.Subtraction(m_nextStat, m_currentStat);
			
			if(updateLabel)
			{
				UpdateNextStatLabels(m_nextStat, m_statDiff);
				UpdateEffectStatLabels(m_statDiff);
			}
		}
		else if(updateLabel)
		{
			//Hide Next stats?
			m_nextStat = m_currentStat;
			// At max level, next equals current. The empty diff passes no "greater than zero"
			// check, so every next label is hidden.
			UpdateNextStatLabels(m_nextStat, new PlayerUnitStat());
		}
	}
	
	private void UpdateCurrentStatLabels(PlayerUnitStat stat)
	{
		m_hpLabel.text = stat.m_hp.ToString();
		m_energyLabel.text = stat.m_mana.ToString();
		m_attackLabel.text = stat.m_baseDamage.ToString();
		m_weaponLabel.text = stat.m_weaponDamage.ToString();
		m_arrowLabel.text = stat.m_arrowDamage.ToString();
		m_potionLabel.text = stat.m_hpPotionValue.ToString();
		m_crystalLabel.text = stat.m_manaPotionValue.ToString();
	}
	
	/// <summary>
	/// Each next label is visible only when its diff is above zero, so a stat that stays the same
	/// or drops shows no next value.
	/// </summary>
	private void UpdateNextStatLabels(PlayerUnitStat stat, PlayerUnitStat statDiff)
	{
		m_nextHpLabel.gameObject.SetActive(statDiff.m_hp > 0);
		m_nextHpLabel.text = stat.m_hp.ToString();
		m_nextEnergyLabel.gameObject.SetActive(statDiff.m_mana > 0);
		m_nextEnergyLabel.text = stat.m_mana.ToString();
		m_nextAttackLabel.gameObject.SetActive(statDiff.m_baseDamage > 0);
		m_nextAttackLabel.text = stat.m_baseDamage.ToString();
		m_nextWeaponLabel.gameObject.SetActive(statDiff.m_weaponDamage > 0);
		m_nextWeaponLabel.text = stat.m_weaponDamage.ToString();
		m_nextArrowLabel.gameObject.SetActive(statDiff.m_arrowDamage > 0);
		m_nextArrowLabel.text = stat.m_arrowDamage.ToString();
		m_nextPotionLabel.gameObject.SetActive(statDiff.m_hpPotionValue > 0);
		m_nextPotionLabel.text = stat.m_hpPotionValue.ToString();
		m_nextCrystalLabel.gameObject.SetActive(statDiff.m_manaPotionValue > 0);
		m_nextCrystalLabel.text = stat.m_manaPotionValue.ToString();
	}
	
	/// <summary>
	/// The slot indices follow the same order as the label methods above: HP, mana, base damage,
	/// weapon, arrow, HP potion, mana potion.
	/// </summary>
	private void UpdateEffectStatLabels(PlayerUnitStat stat)
	{
		m_upgradeEft.SetLabel((int)stat.m_hp, 0);
		m_upgradeEft.SetLabel((int)stat.m_mana, 1);
		m_upgradeEft.SetLabel((int)stat.m_baseDamage, 2);
		m_upgradeEft.SetLabel((int)stat.m_weaponDamage, 3);
		m_upgradeEft.SetLabel((int)stat.m_arrowDamage, 4);
		m_upgradeEft.SetLabel((int)stat.m_hpPotionValue, 5);
		m_upgradeEft.SetLabel((int)stat.m_manaPotionValue, 6);
	}
	
	#endregion
	
	#region Animation
	
	/// <summary>
	/// Runs on frames that carry an event. eventInt 1 plays the sound, scales the glow to 2,
	/// restarts its rotation and plays the particles with a 0.1 delay. Any other event shrinks the
	/// glow and switches the labels to the stats SetAlienData stored.
	/// </summary>
	private void AlienAnimationCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)
	{
		//Event, do something!
		if(clip.frames[frame].eventInt == 1)
		{
			AudioManager.Instance.PlaySoundEffect(Audio.EVOLVE_COMPLETE);
			
			//Start Glow ANim
			m_glowSprite.transform.DOScale(2f, 0.2f);
			m_glowSpriteTweener.Restart(true, -1f);
			
			//Particle Animation!
			m_upgradeEft.Play(0.1f);
		}
		else
		{
			//Stop Glow ANim
			m_glowSprite.transform.DOScale(0f, 0.1f);
			
			//Labelz
			UpdateCurrentStatLabels(m_currentStat);
			UpdateNextStatLabels(m_nextStat, m_statDiff);
			UpdateEffectStatLabels(m_statDiff);
		}
		
	}
	
	/// <summary>
	/// Raises the end event first, then shows the suit again and fades all tube lights together,
	/// animated and with no stagger.
	/// </summary>
	private void AlienAnimationCompletedCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if(EvolveAnimationEndedCallback != null)
		{
			EvolveAnimationEndedCallback();
		}
		
		//alien suit animation?
		if (m_alienSuit.gameObject.activeSelf)
		{
			m_alienSuit.ShowSuitEffect();
		}
		
		m_tubeLight.HideLights(true, false);
	}
	
	/// <summary>
	/// Handles the last tube light finishing; it hides the suit effect before the alien animation
	/// starts.
	/// </summary>
	private void EvolveTubeLightShownCallback()
	{
		//alien suit animation?
		if (m_alienSuit.gameObject.activeSelf)
		{
			m_alienSuit.HideSuitEffect();
		}
		
		//play Animation?
		m_alienAnimation.Play();
	}
	#endregion
}
