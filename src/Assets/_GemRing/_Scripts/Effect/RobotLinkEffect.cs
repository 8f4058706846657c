/*
 * Animates one link made of a base layer and a glow layer that always share a width. Show pulses
 * the base alpha back and forth without end, and Glow flashes the glow layer once. Hide kills both
 * tweens without completing them, so colours stay where they stopped.
 */
using UnityEngine;
using DG.Tweening;

public class RobotLinkEffect : MonoBehaviour {
	public tk2dSlicedSprite m_baseLayer;
	public tk2dSlicedSprite m_glowLayer;

	public float m_baseOpacityFrom = 0.6f;
	public float m_baseOpacityTo = 0.3f;
	public float m_showDuration = 0.4f;

	public float m_glowStayDuration = 0.2f;
	public float m_glowOutDuration = 0.2f;

	private Tweener m_tweener;
	private Tweener m_glowTweener;

	void Awake() {
		m_tweener = null;
		m_glowTweener = null;

	}

	void Start() {
		// The glow layer is transparent until Glow runs.
		Color c = m_glowLayer.color;
		c.a = 0;
		m_glowLayer.color = c;
	}

	public void SetWidth(float width) {
		m_baseLayer.dimensions = new Vector2(width, m_baseLayer.dimensions.y);
		m_glowLayer.dimensions = new Vector2(width, m_glowLayer.dimensions.y);
	}

	public void Glow() {
		Color c = m_glowLayer.color;
		c.a = 1;
		m_glowLayer.color = c;
		c.a = 0;	

		// Alpha jumps to 1, holds for m_glowStayDuration and then fades linearly to 0 over
		// m_glowOutDuration, 0.2 seconds each by default.
		m_glowTweener = DOTween.To(()=>m_glowLayer.color, x=> m_glowLayer.color = x, c, m_glowOutDuration).SetEase(Ease.Linear).SetDelay(m_glowStayDuration);
	}

	public void Hide() {
		if (m_tweener != null) {
			m_tweener.Kill(false);
		}

		if (m_glowTweener != null) {
			m_glowTweener.Kill(false);
		}
	}

	public void Show() {
		Color c = m_baseLayer.color;
		c.a = m_baseOpacityFrom;
		m_baseLayer.color = c;
		c.a = m_baseOpacityTo;
		m_tweener = DOTween.To(()=> m_baseLayer.color, x=> m_baseLayer.color = x, c, m_showDuration).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
	}
}
