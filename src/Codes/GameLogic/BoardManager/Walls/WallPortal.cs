using UnityEngine;

/// <summary>
/// A border wall that sends units to its linked portal. It counts passes in m_turns up to
/// MAX_TURNS.
/// </summary>
public class WallPortal : WallBase
{
    protected WallPortal m_linkedWallPortal;
    protected TileStonePortal m_linkedStonePortal;
    protected int m_turns;
    protected int m_pair;

    private const int MAX_TURNS = 2;

    // Check if the portal is used when player use skill
    // If it is used, it will be active again during the next move
    // However, the unit who pass through must matches the player's direction
    protected bool m_isUsed;

    protected override void Awake()
    {
        base.Awake(); 
        m_turns = 0;
        // -1 marks that no pair has been set yet.
        m_pair = -1;
        m_wallType = WALL_TYPE.PORTAL;
        m_linkedWallPortal = null;
        m_isUsed = false;
    }

    public WallPortal LinkedWallPortal { get { return m_linkedWallPortal; } }
    public TileStonePortal LinkedStonePortal { get { return m_linkedStonePortal; } }
    public int PortalPair { get { return m_pair; } }
    public int PortalTurn { get { return m_turns; } }
    public bool IsPortalUsed { get { return m_isUsed; } }

    // ---------------------- Portal related ----------------------
    public void SetPortalPair(int value)
    {
        m_pair = value;
        UpdatePortalSprite();
    }
    // Increase the portal entering turn, increases 1 time everytime the unit passes the portal
    // Returns if reaching the max turn count
    public bool IncreasePortalTurn() 
    { 
        // This returns true only on the call that reaches MAX_TURNS. Without ResetPortalTurn,
        // later calls go past 2 and return false.
        if (++m_turns == MAX_TURNS)
            return true;
        else
            return false;
    }

    public void ResetPortalTurn() { m_turns = 0; }

    // Set the paired wall portal
    public void SetLinkedWallPortal(WallPortal portal) { m_linkedWallPortal = portal; }
    public void SetIsPortalUsed(bool value) { m_isUsed = value; }

    // Get the portal ouput direction base on portal's wall
    public void GetPortalOutDirection(out int moveX, out int moveY)
    {
        // The exit move is the reverse of the move GameUtils gives for the wall's own direction.
        // For example, (0, 1) becomes (0, -1).
        GameUtils.GetMoveFromDirection(m_direction, out moveX, out moveY);
        moveX = moveX * -1;
        moveY = moveY * -1;
    }

    public void UpdatePortalSprite()
    {
        // The sprite name follows the pair number, so pair 2 gives "border_portal_2".
        m_sprite.SetSprite("border_portal_" + m_pair);
    }
}
