/*
 * Runs a tutorial step as an overlay over the board: callers configure one step through the Set…
 * methods (message box, HUD or tile highlights, bouncing indicator, and a hand hint for a tap,
 * hard press, swipe or drag), then wait for PopupTutorialControlCallback. Touch events from
 * m_inputUI are checked against the current step's state (m_touchTile, m_isSwipeEvent,
 * m_targetPowerSlot, m_isMsgOnly) and, when they match, the callback fires; touch-down is also
 * passed on to the game manager and power slot. Reset clears that state and hides every overlay
 * part, so it belongs between steps. SetReferences must run before any board-based method.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Subscribers learn that the current step was completed and then read GetSwipeDirection,
/// GetTouchTile or GetIsHardTouchDown for details.
/// </summary>
public class PopupTutorialControlUI : PopupUIBase {
	public delegate void PopupTutorialControlDelegate(PopupTutorialControlUI popup);
	public event PopupTutorialControlDelegate PopupTutorialControlCallback;

	public GameObject 			m_tileMaskingPrefab;
	public TouchInputUI			m_inputUI;
	public tk2dSlicedSprite		m_msgBox;
	public Collider2D			m_msgBoxCollider;
	public tk2dTextMesh			m_label;
	public tk2dBaseSprite		m_newTile;
	public tk2dTextMesh			m_newLabel;
	public TutorialHand			m_hand;
	public tk2dSprite			m_nextIcon;
	public tk2dBaseSprite		m_overlay;
	public tk2dUIMask			m_masking;
	public tk2dBaseSprite		m_highlight;
	public tk2dBaseSprite		m_slotHighlight;
	public tk2dSprite			m_indicator;

	public float				m_msgTopPosY = 220.0f;
	public float				m_msgBtmPosY = -196.0f;

	private GameManager			m_gameManager;
	private bool 				m_isMsgOnly;
	private bool				m_isSwipeEvent;
	private DIRECTION 			m_playerSwipeDir;
	private Tile 				m_touchTile;
	private Tweener 			m_tweener;
	/// <summary>
	/// Inactive tile masks waiting for reuse; m_tileMaskList holds the ones on screen, and
	/// HideTileMaskList moves them back here.
	/// </summary>
	private Stack<tk2dUIMask>	m_tileMaskPool;
	private List<tk2dUIMask>	m_tileMaskList;
	private bool 				m_isPowerActivation;
	private PowerSlot			m_targetPowerSlot;
	private int 				m_powerTargetX;
	private int 				m_powerTargetY;
	private GameObject 			m_targetButton;
	/// <summary>
	/// Z the target button had before SetClickableButton or SetDraggableButton moved it, so Reset
	/// can put it back.
	/// </summary>
	private float 				m_defaultBtnZ;
	private Tweener				m_nextTapTweener;
	private bool				m_showHighlight;
	private Tweener				m_slotHighlightTweener;
	private bool 				m_isHardTouchDown;

	private Camera 				m_camera;


	/// <summary>
	/// Input and hand events are subscribed once here, so the popup reacts to touches for its whole
	/// lifetime, whatever step is set.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		m_inputUI.TouchInputSwipeCallback 		+= TouchInputSwipeCallback;
		m_inputUI.TouchInputDownCallback 		+= TouchInputDownCallback;
		m_inputUI.TouchInputUpCallback 			+= TouchInputUpCallback;
		m_inputUI.TouchInputHardDownCallback	+= TouchInputHardDownCallback;
		m_inputUI.TouchInputHoldingDownCallback += TouchInputHoldingDownCallback;
		m_hand.OnObjectDragToTargetCallback 	+= OnObjectDragToTargetCallback;

		m_tileMaskList = new List<tk2dUIMask>( 10 );
		m_tileMaskPool = new Stack<tk2dUIMask>( 10 );
		// Ten masks are built up front; GetNextTileMask adds five more whenever the pool runs
		// empty.
		InitTileMaskPool( 10 );

		m_camera = Camera.main;
	}

	public override void PopupAboutToHide () {
		base.PopupAboutToHide ();
		m_hand.ResetControl();
	}

	public void Reset() {
		// The button's Z is restored before the reference is cleared; clearing first would leave
		// the button at the front Z for good.
		if( m_targetButton != null ) {
			UIUtils.SetPositionZ( m_targetButton.transform, m_defaultBtnZ );
		}
		m_targetButton = null;
		m_touchTile = null;
		m_isPowerActivation = false;
		m_targetPowerSlot = null;
		m_isSwipeEvent = false;
		m_isMsgOnly = false;
		m_isHardTouchDown = false;

		m_showHighlight = false;
		m_highlight.gameObject.SetActive( false );
		m_indicator.gameObject.SetActive( false );
		m_hand.ResetControl();
		m_overlay.gameObject.SetActive( false );
		m_masking.gameObject.SetActive( false );
		m_msgBox.gameObject.SetActive( false );
		m_inputUI.gameObject.SetActive( true );
		m_slotHighlight.gameObject.SetActive( false );
		HideTileMaskList();

		if( m_tweener != null ) {
			m_tweener.Kill( false );
			m_tweener = null;
		}
		// Pausing rather than killing keeps these tweeners cached, so SetMessageLabel and later
		// drag steps can restart them.
		if( m_nextTapTweener != null ) {
			m_nextTapTweener.Pause();
		}
		if( m_slotHighlightTweener != null ) {
			m_slotHighlightTweener.Pause();
		}
	}

	public void SetReferences( GameManager game ) {
		m_gameManager = game;
	}

	public void SetInputUIEnabled( bool enabled ) {
		m_inputUI.gameObject.SetActive( enabled );
	}

	/// <summary>
	/// Only y is taken from the top/bottom presets; x stays at the box's current local x.
	/// </summary>
	public void SetMessageLabel( string msg, bool showTapIcon, bool isTop ) {
		Vector3 pos = m_msgBox.transform.localPosition;
		if( isTop ) {
			pos.y = m_msgTopPosY;
		}
		else {
			pos.y = m_msgBtmPosY;
		}
		SetMessageLabel( msg, showTapIcon, (Vector2)pos );
	}

	public void SetMessageLabel( string msg, bool showTapIcon, Vector2 pos ) {
		// An empty key hides the message box and skips localisation.
		if( msg != string.Empty ) {
			m_msgBox.gameObject.SetActive( true );
			m_newLabel.transform.parent.gameObject.SetActive( false );
			m_label.transform.parent.gameObject.SetActive( true );
			Vector2 dim = m_msgBox.dimensions;
			// With the tap icon the box takes clicks (its collider leads to OnMessageBoxClicked)
			// and is 150 tall; without it, clicks are off and the box is 180 tall.
			if( showTapIcon ) {
				m_msgBoxCollider.enabled = true;
				m_nextIcon.gameObject.SetActive( true );
				m_msgBox.SetSprite( "ui_plate_frm_17" );
				dim.y = 150f;
				// The bobbing tween on the next icon is built once, with an 8-unit x offset, and
				// restarted on each later message.
				if( m_nextTapTweener == null ) {
					Vector2 moveBy = new Vector2( 8.0f, 0.0f );
					m_nextTapTweener = m_nextIcon.transform.MoveBackForth( moveBy, BTN_SCALE_DURATION ).SetEase( Ease.Linear );
				}
				m_nextTapTweener.Restart( true, -1f );
			}
			else {
				m_msgBoxCollider.enabled = false;
				m_nextIcon.gameObject.SetActive( false );
				m_msgBox.SetSprite( "ui_plate_i01" );
				dim.y = 180f;
			}
			m_msgBox.dimensions = dim;
			m_label.text = Language.Get( msg, "Tutorial" );
			Vector3 newPos = m_msgBox.transform.localPosition;
			newPos.x = pos.x;
			newPos.y = pos.y;
			m_msgBox.transform.localPosition = newPos;
		}
		else {
			m_msgBox.gameObject.SetActive( false );
		}
	}

	public void SetHighlightHUD( HUD_TYPE hudType, string msg, bool indiUp, bool isTop, bool showOverlay ) {
		Vector2 pos = TutorialManager.Instance.GetHUDPosition( hudType );
		ShowIndicator( pos, indiUp );
		// TURN_EXP and MANA get the fixed highlight sprite at local y 388 or 357; every other HUD
		// type moves and resizes the mask instead, even when showOverlay is false and the mask
		// stays hidden.
		if( hudType != HUD_TYPE.TURN_EXP && hudType != HUD_TYPE.MANA ) {
			if( showOverlay ) {
				m_overlay.gameObject.SetActive( true );
				m_masking.gameObject.SetActive( true );
			}
			Vector3 newPos = m_masking.transform.position;
			newPos.x = pos.x;
			newPos.y = pos.y;
			m_masking.transform.position = newPos;
			m_masking.size = TutorialManager.Instance.GetHUDMaskingDimension( hudType );
			m_masking.Build();
		}
		else {
			Vector3 lPos = Vector3.zero;
			if( hudType == HUD_TYPE.TURN_EXP ) {
				lPos = new Vector3( 0f, 388f, 0f );
			}
			else {
				lPos = new Vector3( 0f, 357f, 0f );
			}
			m_highlight.transform.localPosition = lPos;
			m_highlight.gameObject.SetActive( true );
		}
		
		// A HUD highlight always advances by tapping the message, since m_isMsgOnly makes touch
		// handlers ignore the board.
		m_isMsgOnly = true;
		SetMessageLabel( msg, true, isTop );
	}

	/// <summary>
	/// Each grid coordinate gets a pooled mask placed on that tile, keeping the mask's own Z; masks
	/// add to any already shown until HideTileMaskList or Reset.
	/// </summary>
	public void SetHighlightTiles( List<Vector2> highlights ) {
		for( int i = 0; i < highlights.Count; i++ ) {
			tk2dUIMask mask = GetNextTileMask();
			Vector3 pos = mask.transform.position;
			Vector3 tilePos = m_gameManager.m_boardManager.GetTile( highlights[ i ] ).transform.position;
			pos.x = tilePos.x;
			pos.y = tilePos.y;
			mask.transform.position = pos;
			m_tileMaskList.Add( mask );
		}
		m_overlay.gameObject.SetActive( true );
	}

	/// <summary>
	/// Builds on the message-only setup, then swaps to the new-tile layout with the same localised
	/// text; the portal wall sprite is turned 90 degrees, and an unlisted type keeps the previous
	/// sprite.
	/// </summary>
	public void SetShowNewTileInfo( TUTORIAL_NEW_TILE_TYPE type, string msg, bool isTop ) {
		SetShowMessageOnly( msg, isTop );

		m_newLabel.transform.parent.gameObject.SetActive( true );
		m_label.transform.parent.gameObject.SetActive( false );
		m_newLabel.text = Language.Get( msg, "Tutorial" );
		switch( type ) {
		case TUTORIAL_NEW_TILE_TYPE.BOUNCING_STONE:
			m_newTile.transform.localRotation = Quaternion.identity;
			m_newTile.SetSprite( "tile_stone_bounce" );
			break;
		case TUTORIAL_NEW_TILE_TYPE.PORTAL_TILE:
			m_newTile.transform.localRotation = Quaternion.identity;
			m_newTile.SetSprite( "tile_portal_0" );
			break;
		case TUTORIAL_NEW_TILE_TYPE.PORTAL_WALL:
			m_newTile.transform.localEulerAngles = new Vector3( 0f, 0f, 90f );
			m_newTile.SetSprite( "border_portal_0" );
			break;
		case TUTORIAL_NEW_TILE_TYPE.JUMP_TILE:
			m_newTile.transform.localRotation = Quaternion.identity;
			m_newTile.SetSprite( "tile_jump_1" );
			break;
		case TUTORIAL_NEW_TILE_TYPE.SKIP_TILE:
			m_newTile.transform.localRotation = Quaternion.identity;
			m_newTile.SetSprite( "tile_arrow_flash_right" );
			break;
		case TUTORIAL_NEW_TILE_TYPE.MIMIC_TILE:
			m_newTile.transform.localRotation = Quaternion.identity;
			m_newTile.SetSprite( "tile_mimic_04" );
			break;
		}
	}

	/// <summary>
	/// Sets m_touchTile so a hard press on this tile's grid cell completes the step in
	/// TouchInputHardDownCallback.
	/// </summary>
	public void SetShowUnitInfo( Tile tile ) {
		m_touchTile = tile;
		m_hand.ShowHardClickControl( tile.transform.position );
	}

	public void SetShowPowerInfo( PowerSlot targetSlot ) {
		m_targetPowerSlot = targetSlot;
		m_hand.ShowHardClickControl( m_targetPowerSlot.transform.position );
	}

	/// <summary>
	/// Grid (x, y) becomes a world point by adding the tile root's position to the local tile
	/// position; x and y are kept so touch-up can compare the release cell.
	/// </summary>
	public void SetActivatePower( PowerSlot targetSlot, int x, int y ) {
		m_isPowerActivation = true;
		m_powerTargetX = x;
		m_powerTargetY = y;
		m_targetPowerSlot = targetSlot;
		Vector3 toPos = GameUtils.GetTilePosition( x, y ) + m_gameManager.m_boardManager.m_tileRoot.transform.position;
		m_hand.ShowDragControl( m_targetPowerSlot.transform.position, toPos );
	}

	public void HideTileMaskList() {
		for( int i = 0; i < m_tileMaskList.Count; i++ ) {
			m_tileMaskList[ i ].gameObject.SetActive( false );
			m_tileMaskPool.Push( m_tileMaskList[ i ] );
		}
		m_tileMaskList.Clear();
	}

	/// <summary>
	/// Both overloads show a tap-to-continue message, drop any hand hint, and set m_isMsgOnly so
	/// board touches and swipes are ignored.
	/// </summary>
	public void SetShowMessageOnly( string msg, bool isTop ) {
		m_isMsgOnly = true;
		SetMessageLabel( msg, true, isTop );
		m_hand.ResetControl();
	}

	public void SetShowMessageOnly( string msg, Vector2 pos ) {
		m_isMsgOnly = true;
		SetMessageLabel( msg, true, pos );
		m_hand.ResetControl();
	}

	public void SetHighlightWall( DIRECTION dir, int wallIndex, bool indiUp ) {
		Vector3 pos = GetWallPosition( dir, wallIndex );
		ShowIndicator( pos , indiUp );
	}

	public void SetTouchableTile( Tile tile ) {
		m_touchTile = tile;
		m_hand.ShowClickControl( tile.transform.position, null );
	}

	public void SetSwipeDirection( DIRECTION swipeDir ) {
		m_isSwipeEvent = true;
		m_hand.ShowSwipeControl( swipeDir );
	}

	public void SetSelectedTile( int x, int y, bool indiUp ) {
		Vector3 pos = GameUtils.GetTilePosition( x, y ) + m_gameManager.m_boardManager.m_tileRoot.transform.position;
		ShowIndicator( pos, indiUp );
	}

	public void ShowIndicator( Transform relativeTarget, Vector3 offset, bool indiUp ) {
		Vector3 pos = offset;
		if( relativeTarget != null ) {
			pos = pos + relativeTarget.position;
		}
		ShowIndicator( pos, indiUp );
	}

	/// <summary>
	/// Only x and y follow the target; the indicator keeps its own Z. With indiUp the sprite flips
	/// and the offset becomes (0, -30) instead of (0, 30).
	/// </summary>
	public void ShowIndicator( Vector3 target, bool indiUp ) {
		m_indicator.gameObject.SetActive( true );
		Vector3 localPos = m_indicator.transform.position;
		localPos.x = target.x;
		localPos.y = target.y;
		m_indicator.transform.position = localPos;

		m_indicator.FlipY = indiUp;
		float height = 30f;
		if( indiUp ) {
			height *= -1f;
		}
		Vector2 moveBy = new Vector2( 0.0f, height );
		m_tweener = m_indicator.transform.MoveBackForth( moveBy, 0.5f ).SetEase( Ease.Linear );
	}

	/// <summary>
	/// A null button still shows the tap hint, at the world origin, and leaves no button to
	/// restore.
	/// </summary>
	public void SetClickableButton( GameObject targetButton, float frontZ = -30.0f ) {
		if( targetButton != null ) {
			m_targetButton = targetButton;
			m_defaultBtnZ = m_targetButton.transform.position.z;
			UIUtils.SetPositionZ( m_targetButton.transform, frontZ );
			m_hand.ShowClickControl( targetButton.transform.position, targetButton.transform );
		}
		else {
			m_hand.ShowClickControl( Vector3.zero, null );
		}
	}

	public void SetDraggableButton( GameObject targetButton, GameObject toObject, bool showSlotHighlight, float frontZ = -30f ) {
		m_targetButton = targetButton;
		// A frontZ of exactly 999 leaves the button's Z and the stored default alone.
		if( frontZ != 999f ) {
			m_defaultBtnZ = m_targetButton.transform.position.z;
			UIUtils.SetPositionZ( m_targetButton.transform, frontZ );
		}
		// Both ends are flattened to Z 0 so the hand moves in the board plane.
		Vector3 pos = targetButton.transform.position;
		pos.z = 0f;
		Vector3 pos2 = toObject.transform.position;
		pos2.z = 0f;
		m_hand.ShowDragControl( pos, pos2 );
		if( showSlotHighlight ) {
			m_showHighlight = true;
			// The slot highlight starts fully transparent; OnObjectDragToTargetCallback fades it
			// in once the hand reaches the target.
			UIUtils.SetSpriteOpacity( m_slotHighlight, 0f );
			m_slotHighlight.gameObject.SetActive( true );
			m_slotHighlight.transform.position = pos2;
		}
	}

	public void SetDraggableButton( Vector3 startPos, Vector3 targetPos ) {
		m_hand.ShowDragControl( startPos, targetPos );
	}

	private Vector3 GetWallPosition( DIRECTION dir, int wallIndex ) {
		WallBase wall = m_gameManager.m_boardManager.GetWall( dir, wallIndex );
		return wall.transform.position;
	}

	/// <summary>
	/// Example: showing 12 tile highlights pops all 10 pooled masks, the 11th call adds 5 and pops
	/// one, and the 12th leaves 3; hiding returns all 12, making a pool of 15.
	/// </summary>
	private tk2dUIMask GetNextTileMask() {
		if( m_tileMaskPool.Count == 0 ) {
			InitTileMaskPool( 5 );
		}
		tk2dUIMask returnComp = m_tileMaskPool.Pop();
		returnComp.gameObject.SetActive( true );
		return returnComp;
	}

	private void InitTileMaskPool( int count ) {
		for( int i = 0; i < count; i++ ) {
			GameObject inst = Instantiate( m_tileMaskingPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
			// Masks are parented to this popup and given the prefab's local position, so they sit
			// in the popup's own space.
			inst.transform.parent = transform;
			inst.transform.localPosition = m_tileMaskingPrefab.transform.localPosition;
			tk2dUIMask mask = inst.GetComponent<tk2dUIMask>();
			m_tileMaskPool.Push( mask );
			inst.SetActive( false );
		}
	}

	public DIRECTION GetSwipeDirection() {
		return m_playerSwipeDir;
	}

	public Tile GetTouchTile () {
		return m_touchTile;
	}

	public bool GetIsHardTouchDown() {
		return m_isHardTouchDown;
	}

	/// <summary>
	/// The fade runs from white to the hidden form of white over 0.8 seconds, each time the hand
	/// finishes a drag while highlighting is on.
	/// </summary>
	private void OnObjectDragToTargetCallback( TutorialHand hand ) {
		if( m_showHighlight ) {
			Color hiddenC = UIUtils.GetHiddenColor( Color.white );
			m_slotHighlightTweener = m_slotHighlight.FadeColor( Color.white, hiddenC, 0.8f ).SetEase( Ease.Linear );
		}
	}

	public void OnMessageBoxClicked( tk2dUIItem item ) {
		if( PopupTutorialControlCallback != null ) {
			PopupTutorialControlCallback( this );
		}
	}

	/// <summary>
	/// Game touch-down is forwarded before any step check, so the board still sees presses during
	/// message-only steps.
	/// </summary>
	private void TouchInputDownCallback( TouchInputUI input ) {
		if( m_gameManager != null ) {
			m_gameManager.OnTouchDown( input );
		}
		if( m_targetPowerSlot != null ) {
			Vector2 worldPos = m_camera.ScreenToWorldPoint( Input.mousePosition );
			m_targetPowerSlot.ManualTouchDown( worldPos, m_isPowerActivation );
		}
	}

	private void TouchInputHoldingDownCallback( TouchInputUI input ) {
		if( m_targetPowerSlot != null ) {
			Vector2 worldPos = m_camera.ScreenToWorldPoint( Input.mousePosition );
			m_targetPowerSlot.ManualTouchHoldingDown( worldPos, m_isPowerActivation );
		}
	}

	/// <summary>
	/// The flag is set before the message-only check so GetIsHardTouchDown reports the press in
	/// every step; the callback fires only if the press is on m_touchTile's cell.
	/// </summary>
	private void TouchInputHardDownCallback( TouchInputUI input ) {
		m_isHardTouchDown = true;
		if( m_isMsgOnly ) {
			return;
		}
		if( m_touchTile != null ) {
			Vector3 pos = m_gameManager.GetTouchPositionInWorld( false );
			int touchX, touchY;
			if( m_gameManager.m_boardManager.IsTouchOnTile( pos, out touchX, out touchY ) ) {
				if( touchX == m_touchTile.X && touchY == m_touchTile.Y ) {
					if( PopupTutorialControlCallback != null ) {
						PopupTutorialControlCallback( this );
					}
				}
			}
		}
	}

	/// <summary>
	/// A release on m_touchTile's cell counts as a click only for non-swipe steps; the game gets
	/// OnTouchClick before subscribers hear of completion.
	/// </summary>
	private void TouchInputUpCallback( TouchInputUI input ) {
		m_isHardTouchDown = false;
		if( m_isMsgOnly ) {
			return;
		}
		if( !m_isSwipeEvent && m_touchTile != null ) {
			Vector3 pos = m_gameManager.GetTouchPositionInWorld( false );
			int touchX, touchY;
			if( m_gameManager.m_boardManager.IsTouchOnTile( pos, out touchX, out touchY ) ) {
				if( touchX == m_touchTile.X && touchY == m_touchTile.Y ) {
					m_gameManager.OnTouchClick( input );
					if( PopupTutorialControlCallback != null ) {
						PopupTutorialControlCallback( this );
					}
				}
			}
		}
		// The power slot always gets the release; for activation a release off the target cell
		// only writes a log line.
		if( m_targetPowerSlot != null ) {
			Vector2 worldPos = m_camera.ScreenToWorldPoint( Input.mousePosition );
			if( m_isPowerActivation ) {
				int gridX, gridY;
				m_gameManager.m_boardManager.IsTouchOnTile( worldPos, out gridX, out gridY );
				if( gridX != m_powerTargetX || gridY != m_powerTargetY ) {
					Debug.Log( "CANCEL" );
				}
			}
			m_targetPowerSlot.ManualTouchUp( worldPos );
		}
	}

	/// <summary>
	/// The direction is stored before the callback so subscribers can read it through
	/// GetSwipeDirection.
	/// </summary>
	private void TouchInputSwipeCallback( DIRECTION dir ) {
		if( m_isMsgOnly ) {
			return;
		}
		if( m_isSwipeEvent ) {
			m_playerSwipeDir = dir;
			if( PopupTutorialControlCallback != null ) {
				PopupTutorialControlCallback( this );
			}
		}
	}
}
