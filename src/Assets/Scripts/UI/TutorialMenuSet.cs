using UnityEngine;

[System.Serializable]
public class TutorialMenuSet
{
    public string m_tutorialKey;
    public TUTORIAL_MATCH_TYPE m_matchType;
    public string m_matchKey;
    public string m_disableKey; //can be NULL
    public ZONE_TYPE m_zone;
    public ZONE_DIFFICULTY_TYPE m_difficulty;
    public int m_levelIndex;
    public TutorialMenuScript m_menuScript;

    // for match type w/ other keys
    public SHOP_ITEM_TYPE m_itemType;
    public int m_itemValue;

    // for unlock events
    public bool m_isUnlockEvent;
    // for bonus events (ex. Speed Bonus)
    public bool m_isSpeedBonusEvent;
    public bool m_isOnlineTutorial;		// wait for a server to load the data
    public bool m_isEventTutorial;		// event tutorial - replace the keys

    /// <summary>
    /// With m_levelIndex -1, BY_PLAYER_LEVEL matches any player level index of -2 or more. With
    /// m_itemValue 0, BY_ALIEN_HATCHED always matches.
    /// </summary>
    public TutorialMenuSet()
    {
        this.m_zone = ZONE_TYPE.TOTAL;
        this.m_difficulty = ZONE_DIFFICULTY_TYPE.TOTAL;
        this.m_levelIndex = -1;
        this.m_itemValue = 0;
    }
}
