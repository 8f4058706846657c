/*
 * Serialized settings that match one tutorial to a level and supply its script prefab and level
 * flags.
 */
using UnityEngine;

[System.Serializable]
public class TutorialSet {

	public string m_tutorialKey;
	public WORLD_TYPE m_worldType;
	public ZONE_TYPE m_zone;
	public ZONE_DIFFICULTY_TYPE m_difficulty;
	public int m_levelIndex;
	public GameObject m_scriptPrefab;
	public bool m_hideFinalWaveWarning;
	public bool m_guaranteeSpeedReward;

} // end TutorialSet
