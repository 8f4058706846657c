/*
 * Tracks a grid-moving object's current and last step direction and keeps the target's grid cell
 * and sprite facing in step with it. MovingTile adds movement timing, portal and bounce fields,
 * and a hover state: SetAsHover scales the tile up, adds a particle and raises its sorting, and
 * RevertFromHover undoes this and restores the previous status.
 */
using UnityEngine;
using DG.Tweening;

public class MovingObject 
{
    public TileBase            m_targetObject;
    public float               m_time;

    public MOVING_OBJECT_STATE m_state;
    public int                 m_moveX;
    public int                 m_moveY;
    public int                 m_lastMoveX;
    public int                 m_lastMoveY;

    public int                 m_isEnd;

    public Vector2             m_startPos;
    public Vector2             m_targetPos;
    public float               m_moveDuration;

    public MovingObject ()
    {
        m_targetObject = null;
        m_state = MOVING_OBJECT_STATE.FIRST_STATE;

        m_startPos = Vector2.zero;
        m_targetPos = Vector2.zero;
        // The default step duration is 0.12, which MovingTile also copies into its start and
        // target durations.
        m_moveDuration = 0.12f;

        m_time = 0.0f;
    }

    public int GetLastMoveX ()
    {
        // Returns the current step if one is set, and otherwise the last nonzero step saved by
        // StopMovingObject.
        if (m_moveX == 0)
            return m_lastMoveX;
        else
            return m_moveX;
    }

    public int GetLastMoveY ()
    {
        if (m_moveY == 0)
            return m_lastMoveY;
        else
            return m_moveY;
    }

    public void StopMovingObject ()
    {
        // Only nonzero steps are saved, so stopping twice keeps the last real direction.
        if (m_moveX != 0)
            m_lastMoveX = m_moveX;

        if (m_moveY != 0)
            m_lastMoveY = m_moveY;

        m_moveX = 0;
        m_moveY = 0;
    }

    public void SetGrid (Vector2 grid)
    {
        // The vector components are cast to int, which drops any fraction.
        SetGrid ((int)grid.x, (int)grid.y);
    }

    public void SetGrid (int x, int y)
    {
        // The target's SetGrid is only called when the cell actually changes.
        if(x != m_targetObject.X || y != m_targetObject.Y)
            m_targetObject.SetGrid (x, y);
    }

    public void UpdateMovingObjectFacing()
    {
        if (m_targetObject != null)
            m_targetObject.SetSpriteFacing (m_moveX, m_moveY);
    }
    
    public void SetMovingObjectFacing (DIRECTION dir)
    {
        m_targetObject.SetSpriteFacing (dir);
    }
 
}

public class MovingTile : MovingObject
{
    public bool                     m_touchBoundary;
    public int                      m_bounceSteps;

    public bool                     m_positionSet;
    public WallPortal               m_portalUsed;

    public MOVING_OBJECT_STATUS     m_status;

    public float                    m_startDuration;
    public float                    m_moveIncrementTime;

    public float                    m_targetDuration;
    public bool                     m_justBounced;

    public bool                     m_justStarted;

    public bool                     m_dontStop;

    public Tile                     TargetTile { get { return (Tile)m_targetObject; } }

    /// <summary>
    /// True only for alien tiles that are clones. Any other tile type gives false.
    /// </summary>
    public bool                     IsAlienClone { get {
            if (TargetTile.TileType == TILE_TYPE.ALIEN) {
                Alien temp = (Alien)TargetTile;
                return temp.IsClone;
            }

            return false;
        }
    }
    public bool                     m_justRecoveredFromHover;

    private MOVING_OBJECT_STATUS    m_prevStatus;
    private DG.Tweening.Tweener m_hoverTweener;
    private ParticleSystem m_hoverParticle;

    private int m_defaultSortingOrder;

    public MovingTile()
    {
        m_positionSet = false;
        m_portalUsed = null;

        m_status = MOVING_OBJECT_STATUS.NORMAL;

        // Runs after the base constructor has set m_moveDuration, so both durations start at 0.12.
        m_targetDuration = m_startDuration = m_moveDuration;

        m_hoverTweener = null;
        m_justRecoveredFromHover = false;
    }

    public void SetAsHover()
    {
        if (m_status != MOVING_OBJECT_STATUS.ON_HOVER) {
            // The previous status is only saved on the way into hover, so a second call cannot
            // replace it with ON_HOVER.
            m_prevStatus = m_status;    // only retain if not already hover
            m_status = MOVING_OBJECT_STATUS.ON_HOVER;

            // Stops a still-running scale tween so the new one does not compete with it.
            if(m_hoverTweener != null && m_hoverTweener.IsPlaying())
                m_hoverTweener.Kill();

            if(m_hoverParticle == null)
            {
                // The hover particle is parented to the tile at its center and reused while it
                // exists.
                m_hoverParticle = EffectManager.Instance.GetFXObject (FX.HOVER_EFFECT, true);
                m_hoverParticle.transform.parent = m_targetObject.transform;
                m_hoverParticle.transform.localPosition = Vector3.zero;
            }

            m_hoverTweener = m_targetObject.transform.DOScale (1.4f, 0.2f);

            // The current sorting order is saved before it is raised to 170, so RevertFromHover
            // can restore it.
            m_defaultSortingOrder = m_targetObject.SortingOrder;
            m_targetObject.SetSortingLayer (170);
        }

        m_justRecoveredFromHover = false;
    }

    public void RevertFromHover(bool justRecover = true)
    {
        if (m_status == MOVING_OBJECT_STATUS.ON_HOVER) {
            if(m_hoverTweener != null && m_hoverTweener.IsPlaying())
                m_hoverTweener.Kill();

            if(m_hoverParticle != null)
            {
                // The particle is handed back under the EffectManager and deactivated rather than
                // destroyed.
                m_hoverParticle.transform.parent = EffectManager.Instance.transform;
                m_hoverParticle.gameObject.SetActive (false);
                m_hoverParticle = null;
            }

            m_hoverTweener = m_targetObject.transform.DOScale (1f, 0.2f);

            m_targetObject.SetSortingLayer (m_defaultSortingOrder);
        }

        // The status is restored from the saved value even when the tile was not hovering.
        m_status = m_prevStatus;
        m_justRecoveredFromHover = justRecover;
    }
}
