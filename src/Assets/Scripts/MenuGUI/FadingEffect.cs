/*
 * On Awake, starts an endless linear yo-yo alpha tween on each tk2dBaseSprite and tk2dTextMesh on
 * this object and its active children. With m_startFadeIn, each one is first made transparent and
 * tweens up to full alpha. Otherwise it tweens from its current alpha down to zero. Each direction
 * takes m_duration seconds.
 */
using UnityEngine;
using DG.Tweening;

public class FadingEffect : MonoBehaviour {

	public bool m_startFadeIn = false;
	public float m_duration = 0.5f;

	public void Awake(){
		// The no-argument GetComponentsInChildren includes this object itself and skips inactive
		// children.
		tk2dBaseSprite[] bounceSprites = this.GetComponentsInChildren<tk2dBaseSprite>();
		for( int i = 0;i < bounceSprites.Length; ++i){
			tk2dBaseSprite s = bounceSprites[i];
			
			Color c = s.color;
			if (m_startFadeIn){
				c.a = 0f;
				// Color is a struct copy, so the sprite is made transparent first and c is then
				// reused as the opaque target.
				s.color = c;
				c.a = 1f;
			}
			else{
				c.a = 0f;
			}
			// LoopType.Yoyo with -1 loops plays forward and back forever.
			DOTween.To(() => s.color, 
			           x =>{ s.color = x;},
			           c,m_duration).SetEase( Ease.Linear).SetLoops( -1, LoopType.Yoyo);
		}
		
		tk2dTextMesh[] bounceTxts = this.GetComponentsInChildren<tk2dTextMesh>();
		for( int i = 0;i < bounceTxts.Length; ++i){
			tk2dTextMesh s = bounceTxts[i];
			
			Color c = s.color;
			if (m_startFadeIn){
				c.a = 0f;
				s.color = c;
				c.a = 1f;
			}
			else{
				c.a = 0f;
			}
			DOTween.To(() => s.color, 
			           x =>{ s.color = x;},
			           c,m_duration).SetEase( Ease.Linear).SetLoops( -1, LoopType.Yoyo);
		}
	}
}
