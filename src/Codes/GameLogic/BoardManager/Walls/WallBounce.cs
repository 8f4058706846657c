/*
 * A bounce wall holds a bounce count that is shown through sprite names. An optional boost doubles
 * the reported count, and a wobble tween replays on each bounce.
 */
using UnityEngine;
using DG.Tweening;

public class WallBounce : WallBase
{
    public tk2dSprite m_boostSprite;

    // Wall properties
    private int m_bounceCount;

    private bool m_isBounceBoost;

    private Tweener m_wobbleTweener;

    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();
        m_bounceCount = 0;
        m_isBounceBoost = false;
        m_wallType = WALL_TYPE.BOUNCE;
        m_wobbleTweener = null;
    }

    /// <summary>
    /// With boost on, a stored count of 3 reports 6; the stored value itself is not changed.
    /// </summary>
    public int BounceCount {
        get {
            if (!m_isBounceBoost)
                return m_bounceCount;
            else
                return m_bounceCount * 2;
        }
    }

    public bool IsBounceBoost { get { return m_isBounceBoost; } }

    public void SetWallBounceCount(int count) { 
        m_bounceCount = count;
        // The sprite name is built from the count, for example "border_bar_3", so a sprite must
        // exist for each count used.
        m_sprite.SetSprite("border_bar_" + count); 
        m_boostSprite.SetSprite("border_bar_" + count); 
    }

    public void SetIsBounceBoost(bool value) 
    { 
        m_isBounceBoost = value; 
        m_boostSprite.gameObject.SetActive(value);
    }

    public void PlayBounceAnimation()
    {
        // Finishing a running wobble first keeps two tweens from stacking on the same sprite.
        if (m_wobbleTweener != null && m_wobbleTweener.IsPlaying())
        {
            m_wobbleTweener.Complete();
        }
        m_wobbleTweener = EffectManager.Instance.WobbleSprite(m_sprite);
    }
}
