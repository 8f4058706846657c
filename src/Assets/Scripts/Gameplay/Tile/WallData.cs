/*
 * Plain wall data whose constructor sets the type to BOUNCE and leaves the other fields at 0 and
 * false.
 */
using UnityEngine;

public class WallData {
    public WALL_TYPE m_wallType;

    public int m_bounceCount;
    public bool m_isBounceBoost;
    public int m_thornDamage;

	public WallData(){
        this.m_wallType = WALL_TYPE.BOUNCE;
	}
}
