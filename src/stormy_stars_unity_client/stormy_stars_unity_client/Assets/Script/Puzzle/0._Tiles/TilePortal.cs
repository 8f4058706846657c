/*
 * Portal tile that can be linked to a partner portal with a pair number; the pair number selects
 * the sprite and -1 marks an unlinked portal. Linking redraws the sprite, and Reset drops the
 * link.
 */
using UnityEngine;

public class TilePortal : Tile
{
	private TilePortal m_linkedPortal;
	private int m_pair;

	protected override void Awake()
	{
		base.Awake();
		m_type = TILE_TYPE.PORTAL;
		m_linkedPortal = null;
		m_pair = -1;
	}

	public TilePortal LinkedPortal
	{
		get{ return m_linkedPortal;}
	}

	public int PortalPair
	{
		get{ return m_pair;}
	}

	public void SetLinkedPortal(TilePortal portal, int pair)
	{
		m_linkedPortal = portal;
		// A null partner always sets the pair to -1, whatever pair was passed.
		if(null == portal)
			m_pair = -1;
		else
			m_pair = pair;
		UpdateSprite();
	}

	public override void Reset ()
	{
		base.Reset ();
		m_linkedPortal = null;
		m_pair = -1;
	}

	public override void UpdateSprite()
	{
		// E.g. pair 2 shows tile_portal_2.
		if(m_pair != -1)
			m_sprite.SetSprite("tile_portal_" + m_pair);
		else
			m_sprite.SetSprite("tile_portal_broken");
	}

	public override void PlayDeadAnimation(DESTROYED_EFFECT_TYPE type)
	{
		if(type == DESTROYED_EFFECT_TYPE.COLLECT)
		{
			AudioManager.Instance.PlaySoundEffect(Audio.TILE_PORTAL);
			EffectManager.Instance.ShowFX(FX.ACTIVATE_PORTAL, (Vector2)this.transform.localPosition);
		}
		else
			base.PlayDeadAnimation(type);
	}
}
