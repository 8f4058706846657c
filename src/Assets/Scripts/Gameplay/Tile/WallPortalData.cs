/*
 * WallData subtype that adds an integer m_pair; its constructor runs after the base one, so BOUNCE
 * is overwritten with PORTAL.
 */
using UnityEngine;

public class WallPortalData : WallData {
    public int m_pair;

	public WallPortalData(){
        this.m_wallType = WALL_TYPE.PORTAL;
	}
}
