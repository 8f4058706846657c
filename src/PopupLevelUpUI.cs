/*
 * Fills and animates a level-up popup. SetLevelUpUI lays out the panel for the data it is given: a
 * stamina row only when stamina changes, then the gold reward, then the new level as digit
 * sprites. The digits come from one of three sprite groups, chosen by how many digits the level
 * has. PopupAboutToShow creates a glow rotation tween on the first show and restarts that same
 * tween on later shows, and PopupDidHidden pauses it, so one tween is reused for the popup's
 * lifetime.
 */
using UnityEngine;
using DG.Tweening;

public class PopupLevelUpUI : PopupUIBase 
{
	public tk2dSlicedSprite m_baseSprite;
	public Transform m_rootTransform;
	public tk2dTextMesh m_currentStaminaLabel;
	public tk2dTextMesh m_nextStaminaLabel;
	public tk2dTextMesh m_goldLabel;
	public tk2dSprite m_glowSprite;
	public tk2dSprite[] m_digit1Sprites;
	public tk2dSprite[] m_digit2Sprites;
	public tk2dSprite[] m_digit3Sprites;

	/// <summary>
	/// Created lazily on the first show and kept afterwards; null until then.
	/// </summary>
	private DG.Tweening.Tweener m_glowTweener;

    public void SetLevelUpUI(int level, int currentStamina, int nextStamina, int goldValue)
    {
        Vector2 spriteSize = m_baseSprite.dimensions;
        Vector3 rootPos = m_rootTransform.localPosition;

        // With the stamina row shown, the base sprite is 64 units taller (340 against 276) and the
        // root moves up 32, half of that growth. The gold row then sits 60 below the stamina row
        // instead of taking its place.
        if (currentStamina != nextStamina)
        {
        	m_currentStaminaLabel.transform.parent.gameObject.SetActive(true);
        	m_currentStaminaLabel.text = currentStamina.ToString();
        	m_nextStaminaLabel.text = nextStamina.ToString();

        	m_goldLabel.transform.parent.localPosition = 
        		m_currentStaminaLabel.transform.parent.localPosition - new Vector3(0,60,0);

        	spriteSize.y = 340;
        	rootPos.y = 32;
        }
        else
        {
        	m_currentStaminaLabel.transform.parent.gameObject.SetActive(false);
        	m_goldLabel.transform.parent.localPosition = m_currentStaminaLabel.transform.parent.localPosition;

        	spriteSize.y = 276;
        	rootPos.y = 0;
        }

        m_rootTransform.localPosition = rootPos;
        m_baseSprite.dimensions = spriteSize;
        m_goldLabel.text = ("+" + goldValue.ToString());

        string levelStr = level.ToString();

        // All three digit groups are hidden first, so a group left active by an earlier level with
        // a different digit count does not stay visible.
        m_digit1Sprites[0].transform.parent.gameObject.SetActive(false);
        m_digit2Sprites[0].transform.parent.gameObject.SetActive(false);
        m_digit3Sprites[0].transform.parent.gameObject.SetActive(false);

        // The group is picked by comparing the digit count with each array's length, and any count
        // matching neither of the first two falls through to the three-digit group. E.g. level 12
        // with a two-element m_digit2Sprites sets "ui_number_1" and "ui_number_2".
        if (levelStr.Length == m_digit1Sprites.Length)
        {
            m_digit1Sprites[0].transform.parent.gameObject.SetActive(true);
            m_digit1Sprites[0].SetSprite("ui_number_" + levelStr);
        }
        else if (levelStr.Length == m_digit2Sprites.Length)
        {
            m_digit2Sprites[0].transform.parent.gameObject.SetActive(true);
            m_digit2Sprites[0].SetSprite("ui_number_" + levelStr.Substring(0, 1));
            m_digit2Sprites[1].SetSprite("ui_number_" + levelStr.Substring(1, 1));
        }
        else
        {
            m_digit3Sprites[0].transform.parent.gameObject.SetActive(true);
            m_digit3Sprites[0].SetSprite("ui_number_" + levelStr.Substring(0, 1));
            m_digit3Sprites[1].SetSprite("ui_number_" + levelStr.Substring(1, 1));
            m_digit3Sprites[2].SetSprite("ui_number_" + levelStr.Substring(2, 1));
        }
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();

        // Restart rewinds the existing tween to its start before it plays again.
        if (m_glowTweener != null)
        {
            m_glowTweener.Restart();
            m_glowTweener.Play();
        }
        else
        {
            m_glowTweener = DOTweenUtils.CreateRotation(m_glowSprite, -60, 1);
        }
    }

    public override void PopupDidHidden()
    {
        base.PopupDidHidden();

        m_glowTweener.Pause();
    }
}
