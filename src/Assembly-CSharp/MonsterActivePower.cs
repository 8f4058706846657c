/*
 * Monster power that fires after a random number of turns. GenerateActiveTurnDelay picks the delay
 * from the range given by SetActivateTurnRange, StepActivePower advances a turn counter once per
 * turn, and IsPrepareToActivate and IsCharged read that counter against the delay. Reset restarts
 * the counter and draws a new delay.
 */
using UnityEngine;

public class MonsterActivePower : MonsterPowerBase
{
    public ACTIVE_MONSTER_POWER_TYPE m_activeType;
    public bool m_isDynamic;
    public TILE_TYPE m_fromType;
    public TILE_TYPE m_toType;
    public RangeExtend m_range;
    public bool m_hasCombinedRange;
    public RangeExtend m_range2;
    public int m_value1;
    public int m_value2;
    public int m_bulletCount;
    public int m_bossBulletCount;

    /// <summary>
    /// Inclusive min and max turn delay held as x and y; zero until SetActivateTurnRange is called,
    /// and not copied by the copy constructor.
    /// </summary>
    private Vector2 m_activeTurnRange;
    private int m_activeTurnDelay;
    private int m_currentTurn;

    public MonsterActivePower()
    {
        m_type = MONSTER_POWER_TYPE.ACTIVE;
        m_activeTurnRange = Vector2.zero;
        m_activeTurnDelay = 0;
        m_currentTurn = 0;
        m_value1 = 0;
        m_value2 = 0;
        m_bulletCount = 1;
        m_bossBulletCount = 2;
        m_hasCombinedRange = false;
        m_range = new RangeExtend();
        // Null means no second range; the copy constructor keeps it null rather than allocating
        // one.
        m_range2 = null;
    }

    public MonsterActivePower(MonsterActivePower power) : base(power)
    {
        m_activeType = power.m_activeType;
        m_isDynamic = power.m_isDynamic;
        m_fromType = power.m_fromType;
        m_toType = power.m_toType;
        m_range = new RangeExtend(power.m_range);
        m_hasCombinedRange = power.m_hasCombinedRange;
        if (power.m_range2 != null)
        {
            m_range2 = new RangeExtend(power.m_range2);
        }
        else
        {
            m_range2 = null;
        }
        // A copy starts with a fresh turn state and zero range, so it needs SetActivateTurnRange
        // and Reset before its delay means anything.
        m_activeTurnRange = Vector2.zero;
        m_activeTurnDelay = 0;
        m_currentTurn = 0;
        m_value1 = power.m_value1;
        m_value2 = power.m_value2;
        m_bulletCount = power.m_bulletCount;
        m_bossBulletCount = power.m_bossBulletCount;
    }

    public override bool HasRedEyes()
    {
        return true;
    }

    /// <summary>
    /// Compares the counter before incrementing it; with a delay of 2 the calls return false,
    /// false, then true, leaving the counter at 3.
    /// </summary>
    public bool StepActivePower()
    {
        if (m_currentTurn++ >= m_activeTurnDelay)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True once the firing step has run, since that step leaves the counter one past the delay.
    /// </summary>
    public bool IsCharged()
    {
        return m_currentTurn > m_activeTurnDelay;
    }

    /// <summary>
    /// True in the turn before firing; with a delay of 2 this holds after two steps.
    /// </summary>
    public bool IsPrepareToActivate()
    {
        return m_currentTurn == m_activeTurnDelay;
    }

    public void GenerateActiveTurnDelay()
    {
        // Random.Range excludes its int maximum, so the +1 makes y reachable; a range of (1,3)
        // yields 1, 2 or 3.
        m_activeTurnDelay = Random.Range((int)m_activeTurnRange.x, (int)m_activeTurnRange.y + 1);
        Debug.Log("ACTIVE POWER TURN: " + m_id + " | " + m_activeTurnDelay);
    }

    public void SetActivateTurnRange(Vector2 range)
    {
        m_activeTurnRange = range;
    }

    public override void Reset()
    {
        base.Reset();
        // The counter is zeroed before the new delay is drawn so both describe the same activation
        // cycle.
        m_currentTurn = 0;
        GenerateActiveTurnDelay();
    }
}
