/*
 * Presents a list of newly met monsters one at a time, with previous and next buttons that wrap
 * around. SetMonsterData must be called first with a non-empty list; it shows the first entry and
 * shows the navigation buttons only when there is more than one. Each redraw sets the sprite,
 * name, shadow style and power description for the current index.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupNewMonsterUI : PopupUIBase 
{
	public tk2dSprite m_robotSprite;
	public tk2dBaseSprite m_robotLeftSprite;
	public tk2dBaseSprite m_robotRightSprite;
	public tk2dTextMesh m_nameLabel;
	public tk2dTextMesh m_descLabel;
	public tk2dSprite m_bossShadow;
	public tk2dSprite m_robotShadow;
	public GameObject m_navigateButtons;

	private int m_index;
	/// <summary>
	/// Held by reference; m_index always points into it.
	/// </summary>
	private List<TileMonster> m_monsterList;

    protected override void Awake()
    {
        base.Awake();
    }

    public void SetMonsterData(List<TileMonster> monsterList)
    {
        m_monsterList = monsterList;
        m_index = 0;
        UpdateMonsterData();

        if (m_monsterList.Count > 1)
        {
        	m_navigateButtons.SetActive(true);
        }
        else
        {
        	m_navigateButtons.SetActive(false);
        }
    }

    private void UpdateMonsterData()
    {
        TileMonster monster = m_monsterList[m_index];

        // shadow
        m_robotLeftSprite.gameObject.SetActive(false);
        m_robotRightSprite.gameObject.SetActive(false);

        // BASIC and ELITE share the robot shadow and only BOSS uses the boss shadow; any other
        // type leaves both shadows as they were.
        if (monster.MonsterType == MONSTER_TYPE.BASIC || monster.MonsterType == MONSTER_TYPE.ELITE)
        {
            m_robotShadow.gameObject.SetActive(true);
            m_bossShadow.gameObject.SetActive(false);
        }
        else if (monster.MonsterType == MONSTER_TYPE.BOSS)
        {
            m_robotShadow.gameObject.SetActive(false);
            m_bossShadow.gameObject.SetActive(true);
        }

        tk2dSpriteCollectionData data = Singleton<GameSpriteManager>.Instance.GetRobotSpriteData(monster.RobotSpriteName);
        m_robotSprite.SetSprite(data, monster.RobotSpriteName);
        m_nameLabel.text = monster.MonsterName;

        // The active power is described first and the passive one only when there is no active
        // power; a BLOCK_WEAPON passive also shows the left and right part sprites.
        if (monster.ActivePower != null)
        {
            m_descLabel.text = monster.ActivePower.GetDescription(monster.MonsterType == MONSTER_TYPE.BOSS);
        }
        else if (monster.PassivePower != null)
        {
            m_descLabel.text = monster.PassivePower.GetDescription(monster.MonsterType == MONSTER_TYPE.BOSS);

            if (monster.PassivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.BLOCK_WEAPON)
            {
                m_robotLeftSprite.SetSprite(data, "robot_defusermega_part_left");
                m_robotRightSprite.SetSprite(data, "robot_defusermega_part_right");
                m_robotLeftSprite.gameObject.SetActive(true);
                m_robotRightSprite.gameObject.SetActive(true);
            }
        }
        else
        {
            m_descLabel.text = Language.Get("ui_none", "Common");
        }
    }

    public void NextMonsterData(tk2dUIItem item)
    {
        ButtonClicked(item);
        
        // Wraps to the start: with 3 monsters, index 2 becomes 3, which equals Count, and resets
        // to 0.
        if (++m_index == m_monsterList.Count)
        {
            m_index = 0;
        }

        UpdateMonsterData();
    }

    public void PrevMonsterData(tk2dUIItem item)
    {
        ButtonClicked(item);

        // Wraps to the end: index 0 becomes -1 and is set to Count - 1, e.g. 2 for three monsters.
        if (--m_index < 0)
        {
            m_index = m_monsterList.Count - 1;
        }

        UpdateMonsterData();
    }
}
