/*
 * Runs the scripted tutorial for the current level. On Start it picks the first incomplete
 * TutorialSet that matches the level, instantiates that set's script prefab, and subscribes to
 * game, power and popup events. The game calls ActivateTutorial on board-state changes. At upkeep,
 * a queue of player events is built and the first one is shown in the tutorial control popup. In
 * the monster phase, scripted monster moves are applied. Callbacks from the popup, from power use
 * and from other popups closing advance the queue. When the queue runs dry, the popup is hidden
 * and the back button is enabled again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialManager : MonoBehaviour {

	/// <summary>
	/// Assigned in InitTutorialManager, which runs from Start, so Instance is null until then.
	/// OnDestroy clears it.
	/// </summary>
	private static TutorialManager m_instance = null;
	public GameManager m_manager;
	[HideInInspector]
	public List<TutorialSet> m_tutorialSets;
	public PathEffect m_pathEffect;
	/// <summary>
	/// These two counters are separate and each is post-incremented, so the first upkeep and the
	/// first monster phase both ask the script for step 0.
	/// </summary>
	private int m_playerSteps = 0;
	private int m_monsterSteps = 0;
	private TutorialSet m_tutorialSet;
	private TutorialScript m_script;
	private Queue<TutorialEvent> m_playerEventQueue;
	private TutorialEvent m_playerEvent;
	private PopupTutorialControlUI m_popup;
	/// <summary>
	/// Passed to the script at each upkeep to decide whether a tile-refill event takes priority.
	/// </summary>
	private bool[] m_tileRefillStates;

	public static TutorialManager Instance {
		get { return m_instance; }
	} // end Instance

	void Start() {
		InitTutorialManager( ZoneManager.Instance.GetWorldType(),
							 ZoneManager.Instance.GetZone(), 
							 ZoneManager.Instance.GetZoneDifficulty(),
							 ZoneManager.Instance.GetCurrentLevelType(),
							 Singleton<GameSession>.Instance.GetLevelData().m_levelIndex );
	} // end Start

	void OnDestroy() {
		m_instance = null;
		m_manager = null;
	} // end OnDestroy

	private void InitTutorialManager( WORLD_TYPE world, 
									  ZONE_TYPE zone, 
									  ZONE_DIFFICULTY_TYPE type, 
									  LEVEL_TYPE levelType,
									  int index ) {
		// All per-level state is cleared here. If no set matches, m_script stays null, and
		// ActivateTutorial and CompleteTutorial become no-ops.
		m_instance = this;
		m_script = null;
		m_popup = null;
		m_playerEvent = null;
		m_playerEventQueue = null;
		m_playerSteps = 0;
		m_monsterSteps = 0;
		m_tileRefillStates = null;
		m_tutorialSet = null;
		for ( int i = 0; i < m_tutorialSets.Count; ++i ) {
			bool exist = false;
			if ( !ParseManager.Instance.IsTutorialCompleted( m_tutorialSets[ i ].m_tutorialKey ) ) {
				// For main and parallel worlds, the match uses zone, difficulty and level index,
				// and the world argument is not compared.
				if ( m_tutorialSets[ i ].m_worldType == WORLD_TYPE.MAIN_WORLD ||
					 m_tutorialSets[ i ].m_worldType == WORLD_TYPE.PARALLEL_WORLD ) {
					if ( zone == m_tutorialSets[ i ].m_zone &&
						 type == m_tutorialSets[ i ].m_difficulty &&
						 index == m_tutorialSets[ i ].m_levelIndex ) {
						exist = true;
					} // end if
				} else if ( m_tutorialSets[ i ].m_worldType == WORLD_TYPE.DAILY_WORLD ) {
					// A daily set matches only on a daily level whose current event level equals
					// the set's index.
					if ( levelType == LEVEL_TYPE.DAILY &&
						 ParseManager.Instance.GetDailyEventLevel() == m_tutorialSets[ i ].m_levelIndex ) {
						exist = true;
					} // end if
				} else if ( m_tutorialSets[ i ].m_worldType == WORLD_TYPE.COLOR_WORLD &&
						    world == WORLD_TYPE.COLOR_WORLD ) {
					exist = true;
				}
			}
			if ( exist ) {
				m_tutorialSet = m_tutorialSets[ i ];
				GameObject o = Instantiate( m_tutorialSets[ i ].m_scriptPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
				o.transform.parent = this.transform;
				m_script = o.GetComponent<TutorialScript>();
				break;
			} // end if
		} // end for
		// Event subscriptions and popup setup happen only when a tutorial was chosen, so levels
		// without one are left untouched.
		if ( m_tutorialSet != null ) {
			m_playerEventQueue = new Queue<TutorialEvent>();
			m_tileRefillStates = new bool[ 22 ];
			m_manager.PowerActivatedSuccessCallback += PowerActivatedSuccessCallback;
			m_manager.m_powerManager.PowerActivatedCallback += PowerManagerActivatedCallback;
			m_manager.m_popupManager.PopupUIAboutToEnterCallback += PopupUIAboutToEnterCallback;
			m_manager.m_popupManager.PopupUIAboutToExitCallback += PopupUIAboutToExitCallback;
			m_popup = ( PopupTutorialControlUI )m_manager.m_popupManager.GetPopup( POPUP_TYPE.TUTORIAL_CONTROL );
			m_popup.PopupTutorialControlCallback += PopupTutorialControlCallback;
			m_popup.SetReferences( m_manager );
			// The popup is fetched and wired up here but kept hidden until the first event
			// activates it.
			m_popup.gameObject.SetActive( false );
			m_pathEffect.InitPathEffect( m_manager.m_boardManager );
			m_manager.m_levelManager.SetHideWarning( m_tutorialSet.m_hideFinalWaveWarning );
			m_manager.m_levelManager.SetGuaranteeSpeedReward( m_tutorialSet.m_guaranteeSpeedReward );
			Debug.Log( "PopupTutorialControl has been initialized by TutorialManager" );
		} // end if
	} // end InitTutorialManager

	public void SetTileRefillStates( bool[] states ) {
		m_tileRefillStates = states;
	} // end SetTileRefillStates

	/// <summary>
	/// Does nothing when no tutorial is loaded. Other board states are ignored.
	/// </summary>
	public void ActivateTutorial( BOARD_STATE state, int wave ) {
		if ( m_script == null ) {
			return;
		} // end if
		switch ( state ) {
		case BOARD_STATE.UPKEEP:
			// Events left over from the previous turn are dropped.
			m_playerEventQueue.Clear();
			TILE_TYPE refillEventExistTileType = m_script.IsTileRefillEventExist( m_tileRefillStates );
			if ( refillEventExistTileType != TILE_TYPE.TOTAL ) {
				// A refill event is used only when the board actually holds a tile of the returned
				// type. When it is used, the script's refill queue becomes the queue, and this
				// turn's step events are added after it.
				if ( m_manager.m_boardManager.GetTilesByType( refillEventExistTileType ).Count > 0 ) {
					m_playerEventQueue = m_script.GetTileRefillEventQueue( refillEventExistTileType );
				} // end if
			} // end if
			Queue<TutorialEvent> tmpEventQueue = m_script.GetPlayerEventQueue( m_playerSteps++, wave );
			while ( tmpEventQueue.Count > 0 ) {
				m_playerEventQueue.Enqueue( tmpEventQueue.Dequeue() );
			} // end while
			ShowNextPlayerEvent();
			break;
		case BOARD_STATE.MONSTER_ATTACK:
			// In this phase only MOVE_MONSTER events act. Each one sets the move direction of the
			// monster found by its tag.
			List<TutorialEvent> eventList = m_script.GetMonsterEventList( m_monsterSteps++ );
			for ( int i = 0; i < eventList.Count; ++i ) {
				switch ( eventList[ i ].m_type ) {
				case TUTORIAL_EVENT_TYPE.MOVE_MONSTER:
					TileMonster m = m_manager.m_boardManager.m_monsterManager.FindMonsterByTag( eventList[ i ].m_monsterTag );
					m.SetMoveDirection( eventList[ i ].m_direction );
					break;
				default:
					Debug.LogWarning( "Monster phase shouldn't contains " + eventList[ i ].m_type );
					break;
				} // end switch
			} // end for
			break;
		} // end switch
	} // end ActivateTutorial

	public void CompleteTutorial() {
		if ( m_script == null ) {
			return;
		} // end if
		ParseManager.Instance.AddCompletedTutorial( m_tutorialSet.m_tutorialKey );
	} // end CompleteTutorial

	/// <summary>
	/// Dequeues the next event, sets up the popup for its type, draws its path and highlights, and
	/// returns true. When the queue is empty, it tears down the last event and returns false.
	/// </summary>
	private bool ShowNextPlayerEvent() {
		if ( m_playerEventQueue.Count > 0 ) {
			// The back button stays disabled for as long as tutorial events are on screen.
			Global.IsBackButtonDisabled = true;
			m_playerEvent = m_playerEventQueue.Dequeue();
			switch ( m_playerEvent.m_type ) {
			case TUTORIAL_EVENT_TYPE.SHOW_MESSAGE:
				// Every branch activates the popup and calls Reset before configuring it, so
				// nothing carries over from the previous event.
				m_popup.gameObject.SetActive( true );
				m_popup.Reset();
				m_popup.SetShowMessageOnly( m_playerEvent.m_msg, m_playerEvent.m_isMsgOnTop );
				break;
			case TUTORIAL_EVENT_TYPE.HIGHLIGHT_HUD:
				m_popup.gameObject.SetActive( true );
				m_popup.Reset();
				m_popup.SetHighlightHUD( m_playerEvent.m_hudType, 
										 m_playerEvent.m_msg, 
										 m_playerEvent.m_indicatorUp, 
										 m_playerEvent.m_isMsgOnTop,
										 m_playerEvent.m_showOverlay );
				break;
			case TUTORIAL_EVENT_TYPE.HIGHLIGHT_WALL:
				m_popup.gameObject.SetActive( true );
				m_popup.Reset();
				m_popup.SetHighlightWall( m_playerEvent.m_direction, m_playerEvent.m_targetX, m_playerEvent.m_indicatorUp );
				m_popup.SetShowMessageOnly( m_playerEvent.m_msg, m_playerEvent.m_isMsgOnTop );
				break;
			case TUTORIAL_EVENT_TYPE.SELECT_TILE:
				m_popup.gameObject.SetActive( true );
				m_popup.Reset();
				Tile selectTargetTile = null;
				if ( !m_playerEvent.m_isRefillEvent ) {
					selectTargetTile = m_manager.m_boardManager.GetTile( m_playerEvent.m_targetX, m_playerEvent.m_targetY );
					m_popup.SetShowMessageOnly( m_playerEvent.m_msg, m_playerEvent.m_isMsgOnTop );
					m_popup.SetSelectedTile( selectTargetTile.X, selectTargetTile.Y, m_playerEvent.m_indicatorUp );
				} else {
					// A refill event targets the first tile of its type on the board. If that
					// tile's Y is below 4, the message goes on top and the indicator goes
					// underneath; otherwise the message goes below and the indicator on top.
					selectTargetTile = m_manager.m_boardManager.GetTilesByType( m_playerEvent.m_tileType )[ 0 ];
					bool isMsgOnTop = false;
					bool isIndicatorOnTop = true;
					if ( selectTargetTile.Y < 4 ) {
						isIndicatorOnTop = false;
						isMsgOnTop = true;
					} // end if
					m_popup.SetShowMessageOnly( m_playerEvent.m_msg, isMsgOnTop );
					m_popup.SetSelectedTile( selectTargetTile.X, selectTargetTile.Y, isIndicatorOnTop );
				} // end if else
				break;
			case TUTORIAL_EVENT_TYPE.ACTIVATE_TILE:
				Tile activateTargetTile = m_manager.m_boardManager.GetTile( m_playerEvent.m_targetX, m_playerEvent.m_targetY );
				m_popup.gameObject.SetActive( true );
				m_popup.Reset();
				m_popup.SetTouchableTile( activateTargetTile );
				// Message text is optional for interactive events; a null message leaves the label
				// unset.
				if ( m_playerEvent.m_msg != null ) {
					m_popup.SetMessageLabel( m_playerEvent.m_msg, false, m_playerEvent.m_isMsgOnTop );
				} // end if
				break;
			case TUTORIAL_EVENT_TYPE.MOVE_ALIEN:
				m_popup.gameObject.SetActive( true );
				m_popup.Reset();
				m_popup.SetSwipeDirection( m_playerEvent.m_direction );
				if ( m_playerEvent.m_msg != null ) {
					m_popup.SetMessageLabel( m_playerEvent.m_msg, false, m_playerEvent.m_isMsgOnTop );
				} // end if
				break;
			case TUTORIAL_EVENT_TYPE.SHOW_UNIT_INFO:
				m_manager.SetShowInfoForNewMonsterPopup( true );
				m_popup.gameObject.SetActive( true );
				m_popup.Reset();
				Tile showInfoTargetTile = m_manager.m_boardManager.GetTile( m_playerEvent.m_targetX, m_playerEvent.m_targetY );
				m_popup.SetShowUnitInfo( showInfoTargetTile );
				if ( m_playerEvent.m_msg != null ) {
					m_popup.SetMessageLabel( m_playerEvent.m_msg, false, m_playerEvent.m_isMsgOnTop );
				} // end if
				break;
			case TUTORIAL_EVENT_TYPE.SHOW_NEW_TILE_INFO:
				m_popup.gameObject.SetActive( true );
				m_popup.Reset();
				m_popup.SetShowNewTileInfo( m_playerEvent.m_newTileType, m_playerEvent.m_msg, m_playerEvent.m_isMsgOnTop );
				break;
			case TUTORIAL_EVENT_TYPE.SHOW_POWER_INFO:
				m_popup.gameObject.SetActive( true );
				m_popup.Reset();
				PowerSlot showPowerInfoTarget = FindEquippedPowerSlot();
				m_popup.SetShowPowerInfo( showPowerInfoTarget );
				if ( m_playerEvent.m_msg != null ) {
					m_popup.SetMessageLabel( m_playerEvent.m_msg, false, m_playerEvent.m_isMsgOnTop );
				} // end if
				break;
			case TUTORIAL_EVENT_TYPE.ACTIVATE_POWER:
				m_popup.gameObject.SetActive( true );
				m_popup.Reset();
				PowerSlot activatePowerTarget = FindEquippedPowerSlot();
				m_popup.SetActivatePower( activatePowerTarget, m_playerEvent.m_targetX, m_playerEvent.m_targetY );
				if ( m_playerEvent.m_msg != null ) {
					m_popup.SetMessageLabel( m_playerEvent.m_msg, false, m_playerEvent.m_isMsgOnTop );
				} // end if
				break;
			default:
				Debug.LogWarning( "Player phase shouldn't contains " + m_playerEvent.m_type );
				break;
			} // end switch
			ShowPath();
			ShowTileHighlights();
			return true;
		} else {
			// HidePath and HideTileHighlights read m_playerEvent to decide what to undo. They must
			// therefore run before it is cleared.
			if ( m_playerEvent != null ) {
				m_popup.gameObject.SetActive( false );
				HidePath();
				HideTileHighlights();
				m_playerEvent = null;
				Global.IsBackButtonDisabled = false;
			}
		} // end if else
		Debug.Log( "No more events" );
		return false;
	} // end ShowNextPlayerEvent

	/// <summary>
	/// Returns the first HUD power slot that has a card in it, or null when no slot is filled.
	/// </summary>
	private PowerSlot FindEquippedPowerSlot() {
		for ( int i = 0; i < m_manager.m_hudManager.m_powerSlotList.Count; ++i ) {
			if ( m_manager.m_hudManager.m_powerSlotList[ i ].PowerCardData != null ) {
				return m_manager.m_hudManager.m_powerSlotList[ i ];
			} // end if
		} // end for
		return null;
	} // end FindEquippedPowerSlot

	private void ShowPath() {
		if ( m_playerEvent != null ) {
			if ( m_playerEvent.m_initialPathDir != DIRECTION.TOTAL ) {
				m_pathEffect.ShowPathEffects( m_playerEvent.m_initialPathDir, m_playerEvent.m_isPathBlockByRobot );
			} // end if
		} // end if
	} // end ShowPath

	private void HidePath() {
		if ( m_playerEvent != null ) {
			if ( m_playerEvent.m_initialPathDir != DIRECTION.TOTAL ) {
				m_pathEffect.HidePathEffect();
			} // end if
		} // end if
	} // end HidePath

	private void ShowTileHighlights() {
		if ( m_playerEvent != null ) {
			if ( m_playerEvent.HasHighlightTiles() ) {
				m_popup.SetHighlightTiles( m_playerEvent.m_highlightList );
			} // end if
		} // end if
	} // end ShowTileHighlights

	private void HideTileHighlights() {
		if ( m_playerEvent != null ) {
			if ( m_playerEvent.HasHighlightTiles() ) {
				m_popup.HideTileMaskList();
			} // end if
		} // end if
	} // end HideTileHighlights

	/// <summary>
	/// Returns fixed screen coordinates for each HUD element. Any type not listed returns (0, 0).
	/// </summary>
	public Vector2 GetHUDPosition( HUD_TYPE type ) {
		Vector2 pos = Vector2.zero;
		switch ( type ) {
			case HUD_TYPE.HP:
				pos.x = 280.0f;
				pos.y = 390.0f;
				break;
			case HUD_TYPE.MANA:
				pos.x = 280.0f;
				pos.y = 357.0f;
				break;
			case HUD_TYPE.MELEE:
				pos.x = -249.0f;
				pos.y = 434.0f;
				break;
			case HUD_TYPE.WEAPON:
				pos.x = -126.0f;
				pos.y = 434.0f;
				break;
			case HUD_TYPE.ARROW:
				pos.x = -2.0f;
				pos.y = 434.0f;
				break;
			case HUD_TYPE.POTION:
				pos.x = 248.0f;
				pos.y = 434.0f;
				break;
			case HUD_TYPE.CRYSTAL:
				pos.x = 123.0f;
				pos.y = 434.0f;
				break;
			case HUD_TYPE.REWARD_BOX:
				pos.x = -258.0f;
				pos.y = -360.0f;
				break;
		} // end switch
		return pos;
	} // end GetHUDPosition

	public Vector2 GetHUDMaskingDimension( HUD_TYPE type ) {
		// Every HUD mask is 130 by 60, except the reward box, which is 100 by 100.
		Vector2 dims = new Vector2( 130.0f, 60.0f );
		if ( type == HUD_TYPE.REWARD_BOX ) {
			dims.x = 100;
			dims.y = 100;
		} // end if
		return dims;
	} // end GetHUDMaskingDimension

	private void PowerActivatedSuccessCallback( int index ) {
		if ( m_playerEvent != null ) {
			// Hides the popup only while the current event is ACTIVATE_POWER. Advancing is left to
			// PowerManagerActivatedCallback.
			if ( m_playerEvent.m_type == TUTORIAL_EVENT_TYPE.ACTIVATE_POWER ) {
				m_popup.gameObject.SetActive( false );
			} // end if
		} // end if
	} // end PowerActivatedSuccessCallback


	private void PowerManagerActivatedCallback( Power power ) {
		// Advances on any power activation, whatever the current event type.
		ShowNextPlayerEvent();
	} // end PowerManagerActivatedCallback

	private void PopupTutorialControlCallback( PopupTutorialControlUI popup ) {
		if ( m_playerEvent != null ) {
			switch ( m_playerEvent.m_type ) {
			// Display-only events advance on any signal from the popup.
			case TUTORIAL_EVENT_TYPE.SHOW_MESSAGE:
			case TUTORIAL_EVENT_TYPE.SELECT_TILE:
			case TUTORIAL_EVENT_TYPE.HIGHLIGHT_HUD:
			case TUTORIAL_EVENT_TYPE.HIGHLIGHT_WALL:
			case TUTORIAL_EVENT_TYPE.SHOW_NEW_TILE_INFO:
				ShowNextPlayerEvent();
				break;
			case TUTORIAL_EVENT_TYPE.ACTIVATE_TILE:
				// The touched tile is cast to TileDirection. The tutorial advances only when it
				// points the required way; otherwise the path hint is drawn again.
				TileDirection dirTile = ( TileDirection )popup.GetTouchTile();
				if ( dirTile.Direction == m_playerEvent.m_direction ) {
					ShowNextPlayerEvent();
				} else {
					ShowPath();
				} // end if
				break;
			case TUTORIAL_EVENT_TYPE.MOVE_ALIEN:
				// A correct swipe hides the popup and is passed to the game. The queue is not
				// advanced here; the next upkeep rebuilds it.
				if ( popup.GetSwipeDirection() == m_playerEvent.m_direction ) {
					m_popup.gameObject.SetActive( false );
					m_manager.OnTouchSwiped( m_playerEvent.m_direction );
					HidePath();
					HideTileHighlights();
				} // end if
				break;
			case TUTORIAL_EVENT_TYPE.SHOW_UNIT_INFO:
				// A long press hides the popup and is passed to the game. The advance happens when
				// the info popup closes, in PopupUIAboutToExitCallback.
				if ( popup.GetIsHardTouchDown() ) {
					m_popup.gameObject.SetActive( false );
					m_manager.OnTouchHardDown( null );
				} // end if
				break;
			case TUTORIAL_EVENT_TYPE.SHOW_POWER_INFO:
				// Idle state
				break;
			case TUTORIAL_EVENT_TYPE.ACTIVATE_POWER:
				// Idle state
				break;
			} // end switch
		} else {
			Debug.Log( "Event cannot be NULL!" );
		} // end if else
	} // end PopupTutorialControlCallback

	private void PopupUIAboutToEnterCallback( PopupUIBase popup ) {
		if ( m_playerEvent != null ) {
			// The tutorial popup is hidden while the power card preview is open, so the preview
			// can be seen.
			if ( popup.PopupUIType == POPUP_TYPE.POWER_CARD_PREVIEW &&
				 m_playerEvent.m_type == TUTORIAL_EVENT_TYPE.SHOW_POWER_INFO ) {
				m_popup.gameObject.SetActive( false );
			} // end if
		} // end if
	} // PopupUIAboutToEnterCallback

	private void PopupUIAboutToExitCallback( PopupUIBase popup ) {
		if ( m_playerEvent != null ) {
			if ( popup.PopupUIType == POPUP_TYPE.MONSTER_INFO ||
				 popup.PopupUIType == POPUP_TYPE.ALIEN_INFO ||
				 popup.PopupUIType == POPUP_TYPE.POWER_CARD_PREVIEW ) {
				// Closing any info or preview popup clears the new-monster info flag. The queue
				// advances only if the current event was waiting on that popup.
				m_manager.SetShowInfoForNewMonsterPopup( false );
				if ( m_playerEvent.m_type == TUTORIAL_EVENT_TYPE.SHOW_UNIT_INFO ||
					 m_playerEvent.m_type == TUTORIAL_EVENT_TYPE.SHOW_POWER_INFO ) {
					ShowNextPlayerEvent();
				} // end if
			} // end if
		}
	} // end PopupUIAboutToExitCallback

} // end TutorialManager
