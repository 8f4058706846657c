/*
 * Models a wall segment on the border of a width-by-height grid, placed by a side (m_direction)
 * and a position along that side (m_index). GetGrid and GetFrontGrid turn that pair into the cell
 * just outside the board and the first cell inside it. MoveClockwise and MoveAntiClockwise step
 * the index along the border, and at a corner they switch to the next side via
 * GetStartIndexByDirection and SetWallDirection. SetSize must be called before moving the wall or
 * asking for its cells, because every bound comes from m_maxWidth and m_maxHeight. An attached
 * wall does not move on its own: it takes this wall's index, direction and sorting order.
 */
using UnityEngine;

public abstract class WallBase : MonoBehaviour
{
    /// <summary>
    /// This must be assigned before Awake runs, because Awake hides it through SetThornVisible.
    /// </summary>
    public tk2dBaseSprite m_thornSprite;

    protected tk2dSprite m_sprite;
    protected WALL_TYPE m_wallType;

    // Wall rotation and index
    protected DIRECTION m_direction;
    protected int m_index;                          // The walls index, used to tell walls order

    // Border's size
    protected int m_maxWidth;
    protected int m_maxHeight;

    // The wall that has been attached by this wall
    protected WallBase m_attachedWall;

    // Wall damage
    protected int m_thornDamage;

    /// <summary>
    /// Subclasses call this first, so the sprite lookup and the thorn reset happen before they set
    /// their own wall type.
    /// </summary>
    protected virtual void Awake()
    {
        m_sprite = GetComponent<tk2dSprite>();
        m_attachedWall = null;
        SetThornVisible(false, 0);
    }

    /// <summary>
    /// Thorn state comes only from the damage, so a thorn shown with damage 0 still reports no
    /// thorn.
    /// </summary>
    public bool HasThorn { get { return m_thornDamage > 0; } }
    public int ThornDamage { get { return m_thornDamage; } }
    public WallBase AttachedWall { get { return m_attachedWall; } }
    public DIRECTION Direction { get { return m_direction; } }
    public WALL_TYPE WallType { get { return m_wallType; } }
    public int Index { get { return m_index; } }

    public void SetAttachedWall(WallBase wall) { m_attachedWall = wall; }

    public void SetSize(int width, int height)
    { 
        m_maxWidth = width; m_maxHeight = height; 
    }
    
    public void SetIndex(int index) { m_index = index; }

    public Vector2 GetGrid() {
        return GetGrid(0);
    }

    public Vector2 GetFrontGrid() {
        return GetGrid(1);
    }
    
    /// <summary>
    /// Counter 0 gives the cell just outside the board on the wall's side, and counter 1 gives the
    /// first cell inside. For example, with width 5 and height 4, an UP wall at index 2 gives (2,4)
    /// and then (2,3), and a DOWN wall at index 2 gives (2,-1) and then (2,0).
    /// </summary>
    private Vector2 GetGrid(int counter){
        Vector2 grid = Vector2.zero;
        switch (m_direction)
        { 
            case DIRECTION.UP:
                grid.x = m_index;
                grid.y = m_maxHeight - counter;
                break;
            case DIRECTION.DOWN:
                grid.x = m_index;
                grid.y = -1 + counter;
                break;
            case DIRECTION.LEFT:
                grid.x = -1 + counter;
                grid.y = m_index;
                break;
            case DIRECTION.RIGHT:
                grid.x = m_maxWidth - counter;
                grid.y = m_index;
                break;
        }
        return grid;
    }

    // Get the walls first INDEX according to its direction, clockwise or antiClock
    private int GetStartIndexByDirection(DIRECTION dir, bool clockwise)
    {
        // This stays -1 only if dir is none of the four sides.
        int startIndex = -1;
        switch (dir)
        { 
            case DIRECTION.UP:
                if (clockwise)
                    startIndex = 0;
                else
                    startIndex = m_maxWidth - 1;     // For the index
                break;
            case DIRECTION.RIGHT:
                if (clockwise)
                    startIndex = m_maxHeight - 1;
                else
                    startIndex = 0;
                break;
            case DIRECTION.DOWN:
                if (clockwise)
                    startIndex = m_maxWidth - 1;
                else
                    startIndex = 0;
                break;
            case DIRECTION.LEFT:
                if (clockwise)
                    startIndex = 0;
                else
                    startIndex = m_maxHeight - 1;
                break;
        }
        return startIndex;
    }

    /// <summary>
    /// Steps the index by dir until the next step would reach maxIndex, one past the last slot of
    /// the side. UP and LEFT count up toward width and height, while RIGHT and DOWN count down
    /// toward -1.
    /// </summary>
    public void MoveClockwise()
    {
        // Get the max index
        int maxIndex = 0;
        int dir = 1;
        switch (m_direction)
        { 
            case DIRECTION.UP:      maxIndex = m_maxWidth;  dir = 1; break;
            case DIRECTION.RIGHT:   maxIndex = -1;          dir = -1; break;
            case DIRECTION.DOWN:    maxIndex = -1;          dir = -1; break;
            case DIRECTION.LEFT:    maxIndex = m_maxHeight; dir = 1; break;
        }

        // Example with width 5: an UP wall at index 4 would reach 5, so it turns the corner
        // instead of moving.
        if (m_index + dir == maxIndex)
        {
            // Change the direction
            // Exceed max index, change rotation
            if ((int)(++m_direction) >= (int)DIRECTION.TOTAL)
            {
                // Incrementing the enum picks the next side, and reaching TOTAL wraps back to UP.
                m_direction = DIRECTION.UP;
            }
            // The new side's clockwise start is the end nearest the corner just passed; for
            // example, RIGHT starts at maxHeight-1 and then counts down.
            m_index = GetStartIndexByDirection(m_direction, true);
            // m_direction is already updated, so this call mainly rotates the transform to match
            // the new side.
            SetWallDirection(m_direction);

        }
        else
        {
            m_index += dir;
        }

        // The attached wall copies this wall's index and side instead of stepping itself, so both
        // stay on the same border slot.
        if (m_attachedWall != null)
        {
            // Update the attached wall too
            m_attachedWall.SetIndex(m_index);
            if (m_attachedWall.Direction != m_direction)
            {
                m_attachedWall.SetWallDirection(m_direction);
            }  
        }
    }

	public void MoveAntiClockwise()
	{
        // Get the max index
        int maxIndex = 0;
        int dir = -1;
        switch (m_direction)
        { 
            case DIRECTION.UP:      maxIndex = -1;          dir = -1; break;
            case DIRECTION.RIGHT:   maxIndex = m_maxHeight; dir = 1; break;
            case DIRECTION.DOWN:    maxIndex = m_maxWidth;  dir = 1; break;
            case DIRECTION.LEFT:    maxIndex = -1;          dir = -1; break;
        }
        if (m_index + dir == maxIndex)
        {
            // Change the direction
            // Exceed max index, change rotation
            if ((int)(--m_direction) < 0)
            {
                // Decrementing below zero wraps to LEFT, mirroring the clockwise wrap.
                m_direction = DIRECTION.LEFT;
            }
            // Anticlockwise start indices are the opposite ends; for example, UP starts at
            // maxWidth-1 and counts down toward -1.
            m_index = GetStartIndexByDirection(m_direction, false);
            SetWallDirection(m_direction);

        }
        else
        {
            m_index += dir;
        }

        if (m_attachedWall != null)
        {
            m_attachedWall.SetIndex(m_index);
            if (m_attachedWall.Direction != m_direction)
            {
                m_attachedWall.SetWallDirection(m_direction);
            }
        }
	}

    // ---------------------- Thorn ----------------------
    public void SetThornVisible(bool visible, int damage = 0) 
    {
        // Hiding the thorn always clears its damage, so HasThorn turns false.
        m_thornSprite.gameObject.SetActive(visible);
        if (visible)
            m_thornDamage = damage;
        else
            m_thornDamage = 0;
    }

    public void SetWallDirection(DIRECTION dir)
    {
        m_direction = dir;
        float eulerAngle = GameUtils.GetEulerAngleByDirection(dir);
        transform.localEulerAngles = new Vector3(0, 0, eulerAngle);
    }

    /// <summary>
    /// Only the transform turns, by minus 90 degrees on z. m_direction and m_index are unchanged,
    /// so GetGrid still reports the old side.
    /// </summary>
    public void RotateClockwise()
    {
        Vector3 euler = transform.localEulerAngles;
        euler.z -= 90;
        transform.localEulerAngles = euler;
    }

    public void RotateAntiClockwise()
    {
        Vector3 euler = transform.localEulerAngles;
        euler.z += 90;
        transform.localEulerAngles = euler;
    }

    /// <summary>
    /// The order is pushed down to the attached wall so that it draws on the same layer as this
    /// one.
    /// </summary>
    public virtual void SetSortingOrder(int order)
    {
        m_sprite.SortingOrder = order;
        if (m_attachedWall != null)
        {
            m_attachedWall.SetSortingOrder(order);
        }
    }
}
