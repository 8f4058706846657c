/*
 * Stone portal tile that cannot be destroyed, keeps a reference to a WallPortal, always shows the
 * broken-portal sprite and plays the portal activation sound and effect when collected.
 */
using UnityEngine;

public class TileStonePortal : Tile
{
	private WallPortal m_linkedWallPortal;

	protected override void Awake()
	{
		base.Awake();
		m_type = TILE_TYPE.STONE_PORTAL;
	}

	public override bool IsDestroyable
	{
		get { return false; }
	}

	public WallPortal LinkedWallPortal
	{
		get{ return m_linkedWallPortal;}
	}

	public void SetLinkedWallPortal(WallPortal portal, int pair)
	{
		// Only the wall portal is stored; the pair argument is not kept.
		m_linkedWallPortal = portal;
	}

	public override void UpdateSprite()
	{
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
