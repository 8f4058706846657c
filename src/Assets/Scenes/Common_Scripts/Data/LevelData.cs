using UnityEngine;
using System;

//values must match MonsterList in EnemyDB
[Serializable]
public class LevelMonsterData
{
    //monster type == monster index in EnemyDB
    public int m_monsterIndex;
    public Vector2 m_activePowerTurnRange = Vector2.zero; //Describe WHEN this monster will be, Might use for boss more than a regular one though.
    public int m_hp;
    public int m_atk;
    public string m_lootName;

    //start pos stuff
    public int m_startX;
    public int m_startY;
    public int m_tag; //Described how the monster will be featured in the Story. ie. Out of focus, Bringer of Fate.

    //percentage of whole
    //whole can be defined in the Battle Core
    public bool m_isAtkPercentage;

    //if in a group,
    //this monster can have different group index than other monsters
    public int m_groupIndex;

    public LevelMonsterData()
    {
        m_monsterIndex = 0;
        m_groupIndex = -1;
        m_activePowerTurnRange = Vector2.zero; //Never activated.
        m_lootName = null;
        m_hp = 100;
        m_atk = 10;
        m_startX = -1;
        m_startY = -1;
        m_tag = -1; //-1 = none.
        m_isAtkPercentage = false;
    }

    /// <summary>
    /// Fixed only when both coordinates are zero or more, so the constructor's -1 defaults mean no
    /// fixed start.
    /// </summary>
    public bool GetIsFixedPos()
    {
        return (m_startX >= 0 && m_startY >= 0);
    }

    /// <summary>
    /// Integer math truncates at each division, and m_hp is not read. Example: scaleValue 100 and
    /// playerLevel 10 give 100 + (995 * 10 / 20) = 100 + 497 = 597.
    /// </summary>
    public int GetHP(int scaleValue, int playerLevel)
    {
        return scaleValue + ((scaleValue * playerLevel - playerLevel / 2) * playerLevel / 20);
    }

    /// <summary>
    /// Grows linearly from m_atk. For example, m_atk 10, playerLevel 5 and scaleValue 3 give 25.
    /// </summary>
    public int GetATK(int scaleValue, int playerLevel)
    {
        return m_atk + (playerLevel * scaleValue);
    }

    public bool IsMonsterInGroup()
    {
        return m_groupIndex >= 0;
    }
}
