using UnityEngine;
using DG.Tweening;

public class UpgradeBonusContentUI : MonoBehaviour
{
	public tk2dSlicedSprite m_contentSprite;
	public tk2dSlicedSprite m_hiddenContentSprite;
	public tk2dSprite m_statIcon;	// Stat Icon
	public tk2dTextMesh m_statLabel;	// Stat Label
	public tk2dTextMesh m_otherLabel;	// Evolved content

	/// <summary>
	/// Locks the content.
	/// </summary>
	/// <param name="stage">Stage.</param>
	public void Lock(int stage)
	{
		SetIsLocked(true);
		m_otherLabel.text = Language.Get("ui_level_short", "Common") + " " + stage.ToString();
	}

	/// <summary>
	/// Sets the stat.
	/// </summary>
	/// <param name="stat">Stat.</param>
	/// <param name="animated">If set to <c>true</c> animated.</param>
	public void SetStat(CardStatData stat, bool animated = false)
	{
		SetIsLocked(false, animated);

		m_statIcon.SetSprite(CardStatData.GetSpriteName(stat.GetStatType()));
		m_statLabel.text = "+" + stat.GetTotalValue().ToString();

		// Critical rate
		if((int)stat.GetStatType() >= (int)UPGRADE_STAT_TYPE.RARE_EVENT_RATE)
		{
			m_statLabel.text += "%";
		}
	}

	public void UnlockNewStat(CardStatData stat)
	{
		SetStat(stat, true);
	}

	// Unlocks the last content (4.0 EVOLVED)
	public void UnlockLastContent(bool animated)
	{
		SetIsLocked(false, animated);

		// Reset label
		m_otherLabel.gameObject.SetActive(true);
		m_statIcon.gameObject.SetActive(false);
		m_statLabel.gameObject.SetActive(false);

		// Shows the imbue total after one evolve; for example, default 2 plus increment 1 shows 3.
		int totalImbue = Global.CardBalanceData.m_defaultImbueCount + Global.CardBalanceData.m_imbueIncrementPerEvolve;
		m_otherLabel.text = string.Format("{0} {1}", Language.Get("ui_imbue", "Common"), totalImbue.ToString());
	}

	/// <summary>
	/// Unlock Evolved content
	/// </summary>
	/// <param name="animated">If set to <c>true</c> animated.</param>
	public void UnlockEvolvedContent(bool animated)
	{
		SetIsLocked(false, animated);
		
		// Reset label
		m_otherLabel.gameObject.SetActive(true);
		m_statIcon.gameObject.SetActive(false);
		m_statLabel.gameObject.SetActive(false);
		
		m_otherLabel.text = string.Format("{0} +{1}", Language.Get("ui_imbue", "Common"), Global.CardBalanceData.m_imbueIncrementPerEvolve.ToString());
	}

	/// <summary>
	/// Gets the width of the content.
	/// </summary>
	/// <returns>The content width.</returns>
	public float GetContentWidth()
	{
		return m_contentSprite.dimensions.x;
	}

	/// <summary>
	/// Sets the width of the content.
	/// </summary>
	/// <param name="width">Width.</param>
	public void SetContentWidth(float width)
	{
		Vector2 newSize = m_contentSprite.dimensions;
		newSize.x = width;
		m_contentSprite.dimensions = newSize;
		// The hidden sprite is kept the same size as the visible one.
		m_hiddenContentSprite.dimensions = newSize;
	}

	private void SetIsLocked(bool value, bool animated = false)
	{
		if(value)
		{
			// Locked content is fully transparent. The fade-in below only runs when unlocking,
			// never when locking.
			UIUtils.SetSpriteOpacity(m_contentSprite, 0);
		}
		else
		{
			UIUtils.SetSpriteOpacity(m_contentSprite, 1.0f);
		}

		if(animated && !value)
		{
			DOTweenUtils.FadeIn(m_contentSprite, 0.3f, false, 1).SetEase(Ease.Linear);
		}
		
		// A locked entry shows level text in place of the stat icon and value. The Unlock*Content
		// methods swap these back after calling this.
		m_otherLabel.gameObject.SetActive(value);
		m_statIcon.gameObject.SetActive(!value);
		m_statLabel.gameObject.SetActive(!value);
	}
}
