/*
 * Shows an animated tutorial hand that loops one of four gestures: a tap, a long press, a swipe in
 * a direction, or a drag between two points. Each Show method first calls ResetControl, turns on
 * the sprites it needs, and starts a coroutine. That coroutine repeats itself by starting a fresh
 * copy of itself at its end. Every tween it creates is stored in m_tweenerList so that the next
 * reset can stop the loop cleanly. The drag loop raises OnObjectDragToTargetCallback each time the
 * hand reaches its target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class TutorialHand : MonoBehaviour {

	public delegate void TutorialHandDelegate(TutorialHand hand);
	/// <summary>
	/// Raised once per drag cycle, right after the hand arrives at the target and turns back to the
	/// up sprite, before the pause that precedes the next cycle.
	/// </summary>
	public event TutorialHandDelegate OnObjectDragToTargetCallback = null;
	private const string HAND_UP_SPRITE = "ttr_hand_up";
	private const string HAND_DOWN_SPRITE = "ttr_hand_down";
	public tk2dSprite m_handSprite;
	public tk2dBaseSprite m_touchEftSprite;
	public tk2dBaseSprite m_swipeEftSprite;
	public float m_beforeClickDelay = 0.5f;
	public float m_clickDuration = 0.5f;
	public float m_hardClickDuration = 1.0f;
	public float m_swipeClickDuration = 0.2f;
	public float m_swipeDistance = 200;
	public float m_swipeDuration = 0.8f;
	public float m_swipeFadeDuration = 0.2f;
	public float m_dragDuration = 0.8f;
	/// <summary>
	/// When set, Update pins the hand to this transform every frame, so the hand follows a moving
	/// object instead of staying at a fixed point.
	/// </summary>
	private Transform m_relativeTrans = null;
	/// <summary>
	/// Holds every live tween so ResetControl can kill them; coroutines alone cannot stop tweens
	/// that are already running.
	/// </summary>
	private List<Tweener> m_tweenerList;

	void Awake() {
		m_tweenerList = new List<Tweener>();
		// All three sprites start hidden, so nothing shows until a Show method is called.
		m_handSprite.gameObject.SetActive( false );
		m_touchEftSprite.gameObject.SetActive( false );
		m_swipeEftSprite.gameObject.SetActive( false );
	} // end Awake

	void Update() {
		// The hand must be active for the follow to apply; this keeps a hidden hand from being
		// moved.
		if ( m_relativeTrans != null && m_handSprite.gameObject.activeSelf ) {
			m_handSprite.transform.position = m_relativeTrans.position;
		} // end if
	} // end Update

	/// <summary>
	/// Loops a press at targetPos with the growing touch effect. When relativeTarget is given,
	/// Update overrides targetPos on the next frame and keeps the hand on that transform.
	/// </summary>
	public void ShowClickControl( Vector3 targetPos, Transform relativeTarget = null ) {
		ResetControl();
		m_handSprite.gameObject.SetActive( true );
		m_touchEftSprite.gameObject.SetActive( true );
		m_handSprite.transform.position = targetPos;
		m_relativeTrans = relativeTarget;
		StartCoroutine( PlayClickAnimCoroutine( m_beforeClickDelay, 
												m_clickDuration, 
												showTouchEft: true,
												autoRestart: true ) );
	} // end ShowClickControl

	/// <summary>
	/// This is the time from the start of a drag cycle until the callback fires. With the default
	/// values it is 0.5 + 0.5 + 0.8 = 1.8 seconds. The pause after the callback is not counted.
	/// </summary>
	public float GetDragToTargetDuration() {
		return m_beforeClickDelay + m_clickDuration + m_dragDuration;
	} // end GetDragToTargetDuration

	public void ShowSwipeControl( DIRECTION dir ) {
		ResetControl();
		m_handSprite.gameObject.SetActive( true );
		m_swipeEftSprite.gameObject.SetActive( true );

		// The swipe is centred on the world origin. With m_swipeDistance = 200 and an UP move
		// vector, the hand goes from -100 to +100 along that vector. Z is zeroed so the sprite
		// stays on its plane.
		Vector3 moveDir = ( Vector3 )GameUtils.GetMoveFromDirection( dir );
		Vector3 fromPos = -moveDir * m_swipeDistance * 0.5f;
		Vector3 targetPos = moveDir * m_swipeDistance * 0.5f;
		fromPos.z = 0.0f;
		targetPos.z = 0.0f;
		Vector3 effectPos = fromPos;
		Vector3 effectTargetPos = effectPos;
		// Fixed per-direction offsets place the trail effect relative to the hand's start and end
		// points. For any other direction, the effect starts and ends at the hand's start point.
		switch ( dir ) {
		case DIRECTION.UP:
			effectPos.x += 14;
			effectPos.y += 56;
			effectTargetPos.y = targetPos.y - 79;
			effectTargetPos.x = effectPos.x;
			break;
		case DIRECTION.DOWN:
			effectPos.x += 14;
			effectPos.y -= 79;
			effectTargetPos.y = targetPos.y + 50;
			effectTargetPos.x = effectPos.x;
			break;
		case DIRECTION.LEFT:
			effectPos.x -= 47;
			effectPos.y -= 12;
			effectTargetPos.x = targetPos.x + 88;
			effectTargetPos.y = effectPos.y;
			break;
		case DIRECTION.RIGHT:
			effectPos.x += 88;
			effectPos.y -= 12;
			effectTargetPos.x = targetPos.x - 47;
			effectTargetPos.y = effectPos.y;
			break;
		} // end switch

		float eulerAngle = GameUtils.GetEulerAngleByDirection( dir );
		// The effect sprite is rotated about Z to face the swipe direction.
		m_swipeEftSprite.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, eulerAngle );
		StartCoroutine( PlaySwipeAnimCoroutine( fromPos, 
											    targetPos, 
											    effectPos, 
											    effectTargetPos, 
											    m_swipeClickDuration ) );
	} // end ShowSwipeControl

	public void ShowDragControl( Vector3 from, Vector3 to ) {
		ResetControl();
		m_handSprite.gameObject.SetActive( true );
		StartCoroutine( PlayDragAnimCoroutine( from, to ) );
	} // end ShowDragControl

	public void ShowHardClickControl( Vector3 targetPos ) {
		ResetControl();
		m_handSprite.gameObject.SetActive( true );
		m_touchEftSprite.gameObject.SetActive( true );
		m_handSprite.transform.position = targetPos;
		StartCoroutine( PlayClickAnimCoroutine( m_beforeClickDelay, 
											    m_hardClickDuration,
											    showTouchEft: true,
											    autoRestart: true ) );
	} // end ShowHardClickControl

	/// <summary>
	/// Every Show method calls this first. StopAllCoroutines ends the self-restarting loops, and
	/// the tweens are killed because they keep running on their own. Colours are restored to white
	/// because the swipe fade leaves the sprites transparent.
	/// </summary>
	public void ResetControl() {
		StopAllCoroutines();
		for ( int i = 0; i < m_tweenerList.Count; ++i ) {
			m_tweenerList[ i ].Kill();
		} // end for
		m_tweenerList.Clear();
		m_handSprite.color = Color.white;
		m_swipeEftSprite.color = Color.white;
		// The touch effect is made fully transparent so it stays invisible until PlayTouchEffect
		// sets it back to white.
		m_touchEftSprite.SetSpriteOpacity( 0.0f );
		m_handSprite.gameObject.SetActive( false );
		m_touchEftSprite.gameObject.SetActive( false );
		m_swipeEftSprite.gameObject.SetActive( false );
		m_relativeTrans = null;
	} // end ResetControl

	/// <summary>
	/// Grows the touch ring linearly from scale 1 to growSize over duration. Its 0.2 s fade-out is
	/// delayed by duration, so the fade begins only after the growth ends.
	/// </summary>
	private void PlayTouchEffect( float duration, float growSize ) {
		m_touchEftSprite.color = Color.white;
		m_touchEftSprite.scale = Vector3.one;
		var fadeOutTw = m_touchEftSprite.FadeOut( 0.2f, false, 0, Ease.OutQuad ) as Tweener;
		fadeOutTw.SetDelay( duration ).SetEase( Ease.Linear );
		Vector3 targetScale = new Vector3( growSize, growSize, growSize );
		Tweener growTw = DOTween.To(
			() => {
				return m_touchEftSprite.scale;
			},
			x => {
				m_touchEftSprite.scale = x;
			},
			targetScale,
			duration
		).SetEase( Ease.Linear );
		m_tweenerList.Add( fadeOutTw );
		m_tweenerList.Add( growTw );
	} // end PlayTouchEffect

	/// <summary>
	/// Shows the up sprite for upS seconds, then the down sprite for downS seconds. With
	/// autoRestart set, it loops by starting a new coroutine, which ResetControl's
	/// StopAllCoroutines also stops.
	/// </summary>
	private IEnumerator PlayClickAnimCoroutine( float upS, float downS, bool showTouchEft, bool autoRestart = false ) {
		m_handSprite.SetSprite( HAND_UP_SPRITE );
		yield return new WaitForSeconds( upS );
		m_handSprite.SetSprite( HAND_DOWN_SPRITE );
		if ( showTouchEft ) {
			// The ring's final scale grows with the press length. A normal click (0.5 s) reaches
			// 1.75, and a hard click (1.0 s) reaches 2.5.
			PlayTouchEffect( downS, 1.0f + downS * 1.5f );
		} // end if
		yield return new WaitForSeconds( downS );
		if ( autoRestart ) {
			StartCoroutine( PlayClickAnimCoroutine( upS, downS, showTouchEft, autoRestart ) );
		} // end if
	} // end PlayClickAnimCoroutine

	/// <summary>
	/// Each cycle presses at startPos without the touch effect and moves the hand to targetPos over
	/// m_dragDuration. It then lifts, raises the callback, pauses for m_beforeClickDelay, and
	/// restarts.
	/// </summary>
	private IEnumerator PlayDragAnimCoroutine( Vector3 startPos, Vector3 targetPos ) {
		m_handSprite.transform.position = startPos;
		// Yielding on the nested coroutine makes the move wait until the press has finished.
		yield return StartCoroutine( PlayClickAnimCoroutine( m_beforeClickDelay,
															 m_clickDuration,
															 showTouchEft: false ) );
		Tweener t1 = ShortcutExtensions.DOMove( m_handSprite.transform, 
                                                targetPos, 
                                                m_dragDuration );
		m_tweenerList.Add( t1 );
		yield return new WaitForSeconds( m_dragDuration );
		m_handSprite.SetSprite( HAND_UP_SPRITE );
		if ( OnObjectDragToTargetCallback != null ) {
			OnObjectDragToTargetCallback( this );
		} // end if
		yield return new WaitForSeconds( m_beforeClickDelay );
		StartCoroutine( PlayDragAnimCoroutine( startPos, targetPos ) );
	} // end PlayDragAnimCoroutine

	/// <summary>
	/// The hand and the trail effect both move for the full swipe plus fade time. The fade starts
	/// after m_swipeDuration, so both sprites vanish exactly as the motion ends.
	/// </summary>
	private IEnumerator PlaySwipeAnimCoroutine( Vector3 startPos, 
												Vector3 targetPos,
												Vector3 eftStartPos,
												Vector3 eftTargetPos,
												float clickDuration ) {
		// The previous cycle's FadeOut leaves the sprites transparent, so their colour is reset
		// before they are shown again.
		m_handSprite.color = Color.white;
		m_swipeEftSprite.color = Color.white;
		m_handSprite.transform.position = startPos;
		m_swipeEftSprite.transform.position = eftStartPos;
		yield return StartCoroutine( PlayClickAnimCoroutine( m_beforeClickDelay,
															 clickDuration,
															 showTouchEft: false ) );
		Tweener t1 = ShortcutExtensions.DOMove( m_handSprite.transform,
                                                targetPos,
                                                m_swipeDuration + m_swipeFadeDuration );
		Tweener t2 = ShortcutExtensions.DOMove( m_swipeEftSprite.transform,
                                                eftTargetPos,
                                                m_swipeDuration + m_swipeFadeDuration );
		m_tweenerList.Add( t1 );
		m_tweenerList.Add( t2 );
		yield return new WaitForSeconds( m_swipeDuration );
		Tweener t3 = m_handSprite.FadeOut( m_swipeFadeDuration );
		Tweener t4 = m_swipeEftSprite.FadeOut( m_swipeFadeDuration );
		m_tweenerList.Add( t3 );
		m_tweenerList.Add( t4 );
		// An extra 0.2 s pause with the sprites hidden separates one swipe from the next.
		yield return new WaitForSeconds( m_swipeFadeDuration + 0.2f );
		StartCoroutine( PlaySwipeAnimCoroutine( startPos, 
											    targetPos, 
											    eftStartPos, 
											    eftTargetPos,
											    clickDuration ) );
	} // end PlaySwipeAnimCoroutine

} // end TutorialHand
