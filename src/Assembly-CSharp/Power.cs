/*
 * Runtime power instance that pairs display info and a PowerAttBase with the unit using it, its
 * mana cost, a target grid cell and a PowerTarget, all set through plain setters.
 */
using System;
using UnityEngine;

[Serializable]
public class Power
{
    public PowerInfo m_powerInfo;
    /// <summary>
    /// Null after construction; GetIsBoardRecordDisabled needs it assigned first.
    /// </summary>
    public PowerAttBase m_powerAtt;
    protected TileUnit m_user;
    protected int m_manaCost;
    /// <summary>
    /// Grid coordinates stored as floats; the int overload writes x and y separately.
    /// </summary>
    protected Vector2 m_targetGrid;
    protected PowerTarget m_powerTarget;

    public Power()
    {
        m_powerAtt = null;
        m_powerInfo = new PowerInfo();
        m_targetGrid = Vector2.zero;
        m_powerTarget = null;
    }

    public TileUnit GetUser()
    {
        return m_user;
    }

    public PowerTarget GetPowerTarget()
    {
        return m_powerTarget;
    }

    public void SetPowerTarget(PowerTarget target)
    {
        m_powerTarget = target;
    }

    public void SetTargetGrid(int x, int y)
    {
        m_targetGrid.x = x;
        m_targetGrid.y = y;
    }

    public void SetTargetGrid(Vector2 grid)
    {
        m_targetGrid = grid;
    }

    public Vector2 GetTargetGrid()
    {
        return m_targetGrid;
    }

    public void SetManaCost(int cost)
    {
        m_manaCost = cost;
    }

    public int GetManaCost()
    {
        return m_manaCost;
    }

    public void SetUser(TileUnit user)
    {
        m_user = user;
    }
    
    /// <summary>
    /// Delegates to the attribute object, so the answer depends on its type, e.g. true only for a
    /// DEJAVU board power.
    /// </summary>
    public virtual bool GetIsBoardRecordDisabled()
    {
        return m_powerAtt.GetIsBoardRecordDisabled();
    }
}
