/*
 * Shows an unlock reveal for a planet, a power slot or a guild. SetUnlockViewType picks which
 * sprites and text appear (and SetUnlockedPlanet fills the planet version); the show hooks then
 * run the animation. Labels start transparent, and OnShieldDestroyed fades them and the glow in
 * after the shield effect, or right away for the non-planet views.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class PopupUnlockUI : PopupUIBase {
	public tk2dSprite		m_planet;
	public tk2dTextMesh		m_label;
	public tk2dTextMesh		m_planetLabel;
	public tk2dSprite 		m_glowSprite;
	public tk2dSprite 		m_glowSprite2;
	public tk2dSprite 		m_shieldLightSprite;
	public tk2dSprite 		m_shieldSprite;
	public tk2dSprite 		m_powerSlotSprite;

	private POPUP_UNLOCK_VIEW_TYPE m_view;

	protected override void Awake() {
		base.Awake();
		// Both labels start transparent so the reveal in OnShieldDestroyed can fade them in.
		UIUtils.SetLabelOpacity( m_planetLabel, 0f );
		UIUtils.SetLabelOpacity( m_label, 0f );
	}

	/// <summary>
	/// Power slot and guild views share m_powerSlotSprite and differ only in sprite and text; the
	/// planet view also needs SetUnlockedPlanet for its image and title.
	/// </summary>
	public void SetUnlockViewType( POPUP_UNLOCK_VIEW_TYPE type ) {
		m_view = type;
		switch( type ) {
		case POPUP_UNLOCK_VIEW_TYPE.PLANET_VIEW:
			m_planet.gameObject.SetActive( true );
			m_planetLabel.gameObject.SetActive( true );
			m_powerSlotSprite.gameObject.SetActive( false );
			m_label.text = Language.Get( "ui_unlock_planet", "Common" );
			break;
		case POPUP_UNLOCK_VIEW_TYPE.POWER_SLOT_VIEW:
			m_planet.gameObject.SetActive( false );
			m_planetLabel.gameObject.SetActive( false );
			m_powerSlotSprite.gameObject.SetActive( true );
			m_powerSlotSprite.SetSprite( "ui_unlock_cardslot" );
			m_label.text = Language.Get( "ui_unlock_power_slot", "Common" );
			break;
		case POPUP_UNLOCK_VIEW_TYPE.GUILD_UNLOCK:
			m_planet.gameObject.SetActive( false );
			m_planetLabel.gameObject.SetActive( false );
			m_powerSlotSprite.gameObject.SetActive( true );
			m_powerSlotSprite.SetSprite( "ui_unlock_guild" );
			m_label.text = Language.Get( "ui_unlock_guild", "Common" );
			break;
		}
	}

	public void SetUnlockedPlanet( ZONE_TYPE zone ) {
		m_planet.SetSprite( ZoneManager.GetPlanetSpriteName( zone ) );
		m_planetLabel.text = ZoneManager.GetZoneTitle( WORLD_TYPE.MAIN_WORLD, zone, ZONE_DIFFICULTY_TYPE.NORMAL ).ToUpper();
	}

	public override void PopupAboutToShow () {
		base.PopupAboutToShow();
		DOTweenUtils.CreateRotation( m_glowSprite, -60f, 1f );
		// The glow starts at zero scale and grows to full size in OnShieldDestroyed.
		m_glowSprite.transform.localScale = Vector3.zero;

		DOTweenUtils.CreateRotation( m_shieldSprite, -10f, 1f );
	}

	public override void PopupDidShown() {
		base.PopupDidShown();
		// In the planet view the shield light scales to 7 over 0.4 seconds after a
		// BTN_SCALE_DURATION delay, playing the shield sound when it starts; its fade-out's
		// completion triggers the reveal.
		if( m_view == POPUP_UNLOCK_VIEW_TYPE.PLANET_VIEW ) {
			m_shieldLightSprite.transform.DOScale( 7f, 0.4f ).SetDelay( BTN_SCALE_DURATION ).OnStart( () => {
				OnShieldAboutToDestroy();
			} );
			m_shieldLightSprite.FadeOut( 0.4f, true, 0.15f, Ease.Linear ).OnComplete( () => {
				OnShieldDestroyed();
			} );
		}
		else {
			OnShieldDestroyed();
		}
	}

	public override void PopupDidHidden ()
	{
		base.PopupDidHidden();
	}

	private void OnShieldAboutToDestroy() {
		AudioManager.Instance.PlaySoundEffect( Audio.PLANET_SHIELD, 1f );
	}

	private void OnShieldDestroyed() {
		m_label.FadeIn( 0.3f ).SetEase( Ease.Linear );
		m_planetLabel.FadeIn( 0.3f ).SetEase( Ease.Linear );
		m_glowSprite.FadeIn( 0.3f ).SetEase( Ease.Linear );
		// OutBack with overshoot 5 makes the glow pop past full size before settling at one.
		m_glowSprite.transform.DOScale( Vector3.one, 0.5f ).SetEase( Ease.OutBack, 5f );

		AudioManager.Instance.PlaySoundEffect( Audio.PLANET_REVEAL, 1f );
	}
}
