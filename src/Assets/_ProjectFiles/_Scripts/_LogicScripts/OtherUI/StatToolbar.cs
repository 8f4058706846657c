/*
 * Shows the player's current stats in seven text labels and lets callers move those labels up or
 * down. UpdateStatToolbar first asks the UserPlayer singleton to update its stats, then reads its
 * UnitStat and writes each value as text. The two positioning methods change only each label's
 * local y and keep its x.
 */
using UnityEngine;

public class StatToolbar : MonoBehaviour 
{
	public tk2dTextMesh m_hp;
	public tk2dTextMesh m_attack;
	public tk2dTextMesh m_weapon;
	public tk2dTextMesh m_energy;
	public tk2dTextMesh m_potion;
	public tk2dTextMesh m_crystal;
	public tk2dTextMesh m_arrow;
	
	/// <summary>
	/// This is virtual, so a subclass can override the refresh. UpdatePlayerStat is called before
	/// UnitStat is read, so any change it makes appears in the labels.
	/// </summary>
	public virtual void UpdateStatToolbar()
	{
		Singleton<UserPlayer>.Instance.UpdatePlayerStat();
		
		PlayerUnitStat unitStat = Singleton<UserPlayer>.Instance.UnitStat;
		m_hp.text = unitStat.m_hp.ToString();
		m_attack.text = unitStat.m_baseDamage.ToString ();
		m_energy.text = unitStat.m_mana.ToString ();
		m_arrow.text = unitStat.m_arrowDamage.ToString ();
		m_weapon.text = unitStat.m_weaponDamage.ToString ();
		// Label names do not match stat names: the energy label shows mana, the potion label shows
		// the HP potion value and the crystal label shows the mana potion value.
		m_potion.text = unitStat.m_hpPotionValue.ToString ();
		m_crystal.text = unitStat.m_manaPotionValue.ToString ();
	}
	
	/// <summary>
	/// Moves only the label that matches type to local y posY; a type without a case changes
	/// nothing. Copying localPosition into a Vector2 drops z, so writing it back sets the label's
	/// local z to 0.
	/// </summary>
	public void SetStatLabelPosition(CARD_STAT_TYPE type, float posY)
	{
		switch (type)
		{
		case CARD_STAT_TYPE.HP:
			Vector2 hpPos = m_hp.transform.localPosition;
			hpPos.y = posY;
			m_hp.transform.localPosition = hpPos;
			break;
		case CARD_STAT_TYPE.ENERGY:
			Vector2 energyPos = m_energy.transform.localPosition;
			energyPos.y = posY;
			m_energy.transform.localPosition = energyPos;
			break;
		case CARD_STAT_TYPE.BASE_DAMAGE:
			Vector2 attackPos = m_attack.transform.localPosition;
			attackPos.y = posY;
			m_attack.transform.localPosition = attackPos;
			break;
		case CARD_STAT_TYPE.WEAPON_DAMAGE:
			Vector2 weaponPos = m_weapon.transform.localPosition;
			weaponPos.y = posY;
			m_weapon.transform.localPosition = weaponPos;
			break;
		case CARD_STAT_TYPE.ARROW_DAMAGE:
			Vector2 arrowPos = m_arrow.transform.localPosition;
			arrowPos.y = posY;
			m_arrow.transform.localPosition = arrowPos;
			break;
		case CARD_STAT_TYPE.POTION_VALUE:
			Vector2 potionPos = m_potion.transform.localPosition;
			potionPos.y = posY;
			m_potion.transform.localPosition = potionPos;
			break;
		case CARD_STAT_TYPE.CRYSTAL_VALUE:
			Vector2 crystalPos = m_crystal.transform.localPosition;
			crystalPos.y = posY;
			m_crystal.transform.localPosition = crystalPos;
			break;
		}
	}
	
	/// <summary>
	/// Does the same as calling SetStatLabelPosition once for each of the seven types with the same
	/// posY. For example, posY 1.5 keeps every x, sets every y to 1.5 and sets every z to 0.
	/// </summary>
	public void SetStatLabelsPosition(float posY)
	{
		Vector2 pos = m_hp.transform.localPosition;
		pos.y = posY;
		m_hp.transform.localPosition = pos;
		
		pos = m_energy.transform.localPosition;
		pos.y = posY;
		m_energy.transform.localPosition = pos;
		
		pos = m_attack.transform.localPosition;
		pos.y = posY;
		m_attack.transform.localPosition = pos;
		
		pos = m_weapon.transform.localPosition;
		pos.y = posY;
		m_weapon.transform.localPosition = pos;
		
		pos = m_arrow.transform.localPosition;
		pos.y = posY;
		m_arrow.transform.localPosition = pos;
		
		pos = m_potion.transform.localPosition;
		pos.y = posY;
		m_potion.transform.localPosition = pos;
		
		pos = m_crystal.transform.localPosition;
		pos.y = posY;
		m_crystal.transform.localPosition = pos;
	}
}
