/*
 * Base game tile that holds a type, a state, flags for selected, sealed and disabled, and a list
 * of timed status effects. Subclasses call base.Awake first and then overwrite m_type, and they
 * override UpdateSprite, PlayDeadAnimation, InitTileProperties and the status effect hooks. Reset
 * returns the tile to a neutral, unsealed and enabled state. Destroy plays the death effects and
 * then hides the sprite through SetTileState. UpdateStatusEffectsStep ticks finite effects and
 * drops each one whose Duration reaches zero, calling ResetStatusEffect on it first.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tile : TileBase {
	
	/// <summary>
	/// Changes only through SetTileState, which also shows or hides the sprite object.
	/// </summary>
	protected TILE_STATE m_state;
	protected TILE_TYPE m_type;
	protected bool m_isSelected;
	protected bool m_isSealed;
	protected bool m_isDisabled;
	/// <summary>
	/// Lookups match on StatusEffectType and act on the first matching entry in list order.
	/// </summary>
	protected List<StatusEffect> m_statusEffectList;

	/// <summary>
	/// Set only while sealed; the sprite is taken from EffectManager's pool and handed back when
	/// the seal is lifted.
	/// </summary>
	protected tk2dSprite m_sealedSprite;
	
	protected override void Awake() {
		base.Awake();
		
		m_isSealed = false;
		m_isSelected = false;
		m_type = TILE_TYPE.TILE;
		m_statusEffectList = new List<StatusEffect>();
		m_sealedSprite = null;
	}
	
	/// <summary>
	/// The list is cleared directly, so ResetStatusEffect is not called for its entries, unlike in
	/// ClearStatusEffects. SetIsDisabled(false) also refreshes the sprite.
	/// </summary>
	public override void Reset() {
		base.Reset();
		m_isSelected = false;
		m_statusEffectList.Clear();
		SetIsSealed(false);
		SetIsDisabled(false);
	}

	public override bool IsGameTile {
		get { return true; }
	}

	public bool IsSealed {
		get { return m_isSealed; }
	}

	public virtual bool IsDestroyable {
		get { return true; }
	}
	
	/// <summary>
	/// A tile can be transformed only when it is neither disabled nor sealed.
	/// </summary>
	public bool IsTransformable {
		get {
			if(m_isDisabled || m_isSealed) return false;
			
			return true;
		}
	}
	
	public bool IsDisabled {
		get { return m_isDisabled; }
	}
	
	public TILE_STATE TileState {
		get { return m_state; }
	}
	
	public TILE_TYPE TileType {
		get { return m_type; }
	}
	
	/// <summary>
	/// -1 stands for no tag here; TileDirection returns its direction instead.
	/// </summary>
	public virtual int TileTag {
		get { return -1; }
	}
	
	public bool IsSelected {
		get { return m_isSelected; }
	}
	
	public List<StatusEffect> StatusEffectList {
		get { return m_statusEffectList; }
	}
	
	public override void UpdateSprite() {
		m_sprite.SetSprite("tile_normal");
	}
	
	public virtual void InitTileProperties(BoardManager boardManager ,int tag, bool tagBool) {
	}
	
	public bool ContainsStatusEffect(STATUS_EFFECT_TYPE type) {
		for(int i = 0; i < m_statusEffectList.Count; i++) {
			if(m_statusEffectList[i].StatusEffectType == type) {
				return true;
			}
		}
		
		return false;
	}
	
	public void RemoveStatusEffect(StatusEffect eft) {
		RemoveStatusEffect(eft.StatusEffectType);
	}
	
	/// <summary>
	/// Only the first entry of that type is removed, and ResetStatusEffect runs on it before
	/// removal.
	/// </summary>
	public void RemoveStatusEffect(STATUS_EFFECT_TYPE type) {
		for(int i = 0; i < m_statusEffectList.Count; i++) {
			if(m_statusEffectList[i].StatusEffectType == type) {
				ResetStatusEffect(m_statusEffectList[i]);
				m_statusEffectList.RemoveAt(i);
				break;
			}
		}
	}
	
	public StatusEffect GetStatusEffect(STATUS_EFFECT_TYPE type) {
		for(int i = 0; i < m_statusEffectList.Count; i++) {
			if(m_statusEffectList[i].StatusEffectType == type) {
				return m_statusEffectList[i];
			}	
		}
		
		return null;	
	}

	/// <summary>
	/// i only advances when the current entry stays, because RemoveAt shifts the next entry into
	/// slot i. For example, with [A, B] where A's Step brings its Duration to 0, A is removed and B
	/// is checked next at index 0.
	/// </summary>
	public void UpdateStatusEffectsStep() {
		if(m_statusEffectList.Count == 0) return;
		
		for(int i = 0; i < m_statusEffectList.Count;) {
			if(!m_statusEffectList[i].IsInfinite) {
				m_statusEffectList[i].Step();
				if(m_statusEffectList[i].Duration == 0) {
					ResetStatusEffect(m_statusEffectList[i]);
					m_statusEffectList.RemoveAt(i);
				} else {
					i++;
				}
			} else {
				i++;
			}
		}
	}
	
	public void ClearStatusEffects() {
		for(int i = 0; i < m_statusEffectList.Count; i++) {
			ResetStatusEffect(m_statusEffectList[i]);
		}
		
		m_statusEffectList.Clear();
	}
	
	/// <summary>
	/// In this base class nothing is added. When stackable is false, an existing effect of the same
	/// type is removed through ResetStatusEffect. The method then returns false.
	/// </summary>
	public virtual bool AddStatusEffect(StatusEffect effect, bool stackable = false) {
		if(!stackable) {
			RemoveStatusEffect(effect);
		}
		
		return false;
	}
	
	public virtual bool ResetStatusEffect(StatusEffect effect) {
		return false;
	}
	
	/// <summary>
	/// DESTROY and COLLECT play the same destroyed sound, picked by GetAudioVariation with 3, and
	/// differ only in the FX they show. Other types play nothing.
	/// </summary>
	public virtual void PlayDeadAnimation(DESTROYED_EFFECT_TYPE type) {
		if(type == DESTROYED_EFFECT_TYPE.DESTROY) {
			//Play Destroy SFX			
			AudioManager.Instance.PlaySoundEffect(AudioManager.GetAudioVariation(Audio.TILE_DESTROYED_1, 3), 1f);
			
			//Play Destroy FX
			EffectManager.Instance.ShowFX(FX.TILE_DESTROYED, transform.localPosition);
		} else if(type == DESTROYED_EFFECT_TYPE.COLLECT) {
			//Play Destroy SFX			
			AudioManager.Instance.PlaySoundEffect(AudioManager.GetAudioVariation(Audio.TILE_DESTROYED_1, 3), 1f);
			
			//Plar Destroy FX
			EffectManager.Instance.ShowFX(FX.COLLECT_TILE, transform.localPosition);
		}
	}
	
	public virtual void SetMovingEffects(bool value) {
	}
	
	/// <summary>
	/// Sealing draws the field sprite at sorting order 5 as a child centred on the tile. Unsealing
	/// returns the sprite to the pool and shows the break FX only when animated.
	/// </summary>
	public void SetIsSealed(bool value, bool animated = false) {
		m_isSealed = value;
		if(value) {
			m_sealedSprite = EffectManager.Instance.GetRobotField();
			m_sealedSprite.SortingOrder = 5;
			m_sealedSprite.transform.parent = this.transform;
			m_sealedSprite.transform.localPosition = Vector3.zero;
		} else {
			if(m_sealedSprite != null) {
				if(animated) EffectManager.Instance.ShowFX(FX.BREAK_FORCE_FIELD, transform.localPosition);
				EffectManager.Instance.AddEffectObjectToPool(m_sealedSprite);
				m_sealedSprite = null;
			}
		}
	}
	
	public virtual void SetIsDisabled(bool value) {
		m_isDisabled = value;
		UpdateSprite();	
	}
	
	public void SetIsSelected(bool value) {
		m_isSelected = value;
	}
	
	public void SetTileType(TILE_TYPE type) {
		m_type = type;
	}
	
	/// <summary>
	/// REST and DESTROYED hide the sprite object and ACTIVE shows it. Any other value changes only
	/// the stored state.
	/// </summary>
	public void SetTileState(TILE_STATE state) {
		m_state = state;
		switch(state) {
		case TILE_STATE.REST:
			m_sprite.gameObject.SetActive(false);
			break;
		case TILE_STATE.ACTIVE:
			m_sprite.gameObject.SetActive(true);
			break;
		case TILE_STATE.DESTROYED:
			m_sprite.gameObject.SetActive(false);
			break;
		}
	}
	
	public virtual bool CollideWithTile(MovingTile obj, BoardManager boardManager) {
		return true;
	}

	/// <summary>
	/// The death animation plays before the state change hides the sprite.
	/// </summary>
	public void Destroy(DESTROYED_EFFECT_TYPE type) {
		PlayDeadAnimation(type);
		SetTileState(TILE_STATE.DESTROYED);
	}
}
