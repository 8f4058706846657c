/*
 * TileData subtype holding a public WEAPON_TYPE and an integer m_powerBonus.
 */
using UnityEngine;

public class TileWeaponData : TileData
{
    public WEAPON_TYPE	m_weaponType;
    public int          m_powerBonus;
}
