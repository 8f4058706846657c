/*
 * Fills a popup describing a monster tile: its sprite, its name colored by monster rank, health,
 * attack, power description, and status icons packed into the available slots. SetUnitInfo can
 * also start a bouncing indicator tween, which is killed when the popup is about to hide.
 */
using UnityEngine;
using DG.Tweening;

public class PopupMonsterInfoUI : PopupUIBase 
{
	public tk2dSprite m_image;
	public tk2dBaseSprite m_leftSprite;
	public tk2dBaseSprite m_rightSprite;

	public tk2dTextMesh m_nameLabel;
	public tk2dTextMesh m_hpLabel;
	public tk2dTextMesh m_atkLabel;
	public tk2dTextMesh m_powerDescLabel;
	public UnitStatusUI[] m_statusUIs;
	public tk2dSprite m_indicator;

	/// <summary>
	/// The indicator's bounce tween; null when none has been started since the last hide.
	/// </summary>
	private DG.Tweening.Tweener m_tweener;
	
    protected override void Awake()
    {
        base.Awake();

        // hide the status
        for (int a = 0; a < m_statusUIs.Length; a++)
        {
            m_statusUIs[a].SetVisible(false);
        }
    }

    public override void PopupAboutToHide()
    {
        base.PopupAboutToHide();

        if (m_tweener != null)
        {
            // Killed and nulled so that no tween keeps moving the indicator once the popup hides
            // and a later SetUnitInfo starts a fresh one.
            m_tweener.Kill();
            m_tweener = null;
        }
    }

    public void SetUnitInfo(TileUnit unit, bool extraInfo)
    {
        m_leftSprite.gameObject.SetActive(false);
        m_rightSprite.gameObject.SetActive(false);

        m_indicator.gameObject.SetActive(extraInfo);
        if (extraInfo == true)
        {
            // Bounces the indicator by (0, 30) with a duration of 0.5 and a linear ease.
            Vector2 offset = new Vector2(0,30);      // units
            m_tweener = DOTweenUtils.MoveBackForth(m_indicator.transform, offset, 0.5f).SetEase(Ease.Linear);
        }

        if (unit.TileType == TILE_TYPE.MONSTER)
        {
            TileMonster monster = (TileMonster)unit;

            switch (monster.MonsterType)
            {
                case MONSTER_TYPE.BASIC:
                    m_nameLabel.color = new Color(0.86f, 0.86f, 0.86f);
                    break;
                case MONSTER_TYPE.ELITE:
                    m_nameLabel.color = new Color(1.00f, 0.24f, 0.96f);
                    break;
                case MONSTER_TYPE.BOSS:
                    m_nameLabel.color = new Color(1.00f, 0.86f, 0.00f);
                    break;
            }

            tk2dSpriteCollectionData data = Singleton<GameSpriteManager>.Instance.GetRobotSpriteData(monster.RobotSpriteName);
            m_image.SetSprite(data, monster.RobotSpriteName);
            m_nameLabel.text = monster.MonsterName;
            m_hpLabel.text = (monster.Health.ToString() + "/" + monster.MaxHealth.ToString());
            m_atkLabel.text = monster.Damage.ToString();

            // An active power takes precedence, and a passive power is described only when there
            // is no active one. A BLOCK_WEAPON passive also shows extra left and right part
            // sprites from the same sprite collection.
            if (monster.ActivePower != null)
            {
                m_powerDescLabel.text = monster.ActivePower.GetDescription(monster.MonsterType == MONSTER_TYPE.BOSS);
            }
            else if (monster.PassivePower != null)
            {
                m_powerDescLabel.text = monster.PassivePower.GetDescription(monster.MonsterType == MONSTER_TYPE.BOSS);

                if (monster.PassivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.BLOCK_WEAPON)
                {
                    m_leftSprite.SetSprite(data, "robot_defusermega_part_left");
                    m_rightSprite.SetSprite(data, "robot_defusermega_part_right");

                    m_leftSprite.gameObject.SetActive(true);
                    m_rightSprite.gameObject.SetActive(true);
                }
            }
            else
            {
                m_powerDescLabel.text = Language.Get("ui_none", "Common");
            }

            // update the status
            HideStatusUIs();
            // Effects fill the slots from the first onward, and idx advances only when SetStatusUI
            // returns true, so a rejected effect leaves no gap. E.g. effects A, B and C with B
            // rejected put A in slot 0 and C in slot 1.
            int idx = 0;
            for (int a = 0; a < unit.StatusEffectList.Count; a++)
            {
                bool res = m_statusUIs[idx].SetStatusUI(unit.StatusEffectList[a]);
                if (res == true)
                {
                    idx++;
                }
            }
        }
        else
        {
            // For non-monster units only the part sprites and the indicator above have been
            // changed; the labels keep their previous values.
            Debug.LogError("This unit isn't Robot");
        }
    }

    private void HideStatusUIs()
    {
        for (int a = 0; a < m_statusUIs.Length; a++)
        {
            m_statusUIs[a].SetVisible(false);
        }
    }
}
