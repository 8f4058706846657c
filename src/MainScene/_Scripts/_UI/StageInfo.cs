/*
 * Inspector data naming one stage: its zone, level index and level name.
 */
using UnityEngine;

[System.Serializable]
public class StageInfo : MonoBehaviour
{
    public ZONE_TYPE m_zone;
    public int m_levelIndex;
    public string m_levelName;
}
