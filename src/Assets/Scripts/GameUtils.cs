/*
 * Builds and tests cell coordinates on a rectangular board and turns them into local positions,
 * directions, move steps, random rolls and damage values, and maps between related enum families.
 * Range queries take a start cell, a shape and a radius, and build the shape from four basic lines
 * (horizontal, vertical and two diagonals) or from square and diamond fills, always clipped to the
 * board. BOARD_WIDTH and BOARD_HEIGHT are mutable statics that every range, bound and random-grid
 * method reads at call time, so changing them changes those results at once. Cell coordinates
 * travel as Vector2 and are truncated to int wherever they are used as indices. Slow motion is
 * done by tweening Time.timeScale with DOTween, and all random rolls use UnityEngine.Random.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Assertions;
using System.Linq;

public static class GameUtils
{
    /// <summary>
    /// Local units per cell: GetTilePosition multiplies by it and ConvertPositionToTile divides by
    /// it, so cell (2,3) sits at (164, 246, 0).
    /// </summary>
    public const int TILE_SIZE = 82;
    /// <summary>
    /// Static and writable rather than const; it also stands in for an unlimited range, so a radius
    /// of -1 becomes this width even for vertical lines.
    /// </summary>
    public static int BOARD_WIDTH = 7;
    public static int BOARD_HEIGHT = 7;

    /// <summary>
    /// GetFrozenDamage adds the rounded-up half on top of the base, so 7 damage becomes 7 + 4 = 11.
    /// </summary>
    private const float FROZEN_DMG_MULTIPLIER = 0.5f;
    private const int CRITICAL_DMG_MULTIPLIER = 2;

    /// <summary>
    /// GetGridListByRangeType replaces it with BOARD_WIDTH before building a shape;
    /// GetGridListByBasicRangeType does not, so -1 passed straight to it gives a line with no
    /// cells.
    /// </summary>
    private const int MAX_RANGE = -1; //It will be check by this value, when it's be set to get all grids that related to grid type

    /// <summary>
    /// Starts two tweens at once: one eases Time.timeScale down to timeScale over durationToSlowMo
    /// after delay, the other waits delay + durationToSlowMo + durationSlowMo and then eases it
    /// back to 1 over durationToSlowMo. SetUpdate(true) runs both on unscaled time so they are not
    /// slowed by the value they change. With defaults the scale reaches 0.18 at 0.05 s and is
    /// restored between 1.05 s and 1.1 s.
    /// </summary>
    public static void BeginSlowMo(float timeScale = 0.18f, float durationToSlowMo = 0.05f, float durationSlowMo = 1f, float delay = 0f)
    {
        DOTween.To(() => Time.timeScale, x => Time.timeScale = x, timeScale, durationToSlowMo).SetDelay(delay).SetEase(Ease.OutElastic).SetUpdate(true);
        DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1, durationToSlowMo).SetDelay(durationToSlowMo + durationSlowMo + delay).SetEase(Ease.InCirc).SetUpdate(true);
    }

    /// <summary>
    /// Passes DIRECTION.TOTAL as facing, so BESIDE gives a horizontal row here.
    /// </summary>
    public static List<Vector2> GetGridListByRangeType(int startX, int startY, RANGE_TYPE type, int maxRange, bool includeSelf)
    {
        return GetGridListByRangeType(startX, startY, type, maxRange, DIRECTION.TOTAL, includeSelf);
    }

    /// <summary>
    /// Returns a new list of cells clipped to the board; shapes made of two lines pass includeSelf
    /// only to the first, so the start cell appears at most once. Unknown types give an empty list
    /// and a warning.
    /// </summary>
    public static List<Vector2> GetGridListByRangeType(int startX, int startY, RANGE_TYPE type, int maxRange, DIRECTION facing, bool includeSelf)
    {
        List<Vector2> grids = new List<Vector2>();

        if (maxRange == MAX_RANGE)
        {
            maxRange = GameUtils.BOARD_WIDTH;
        }

        switch (type)
        {
            case RANGE_TYPE.BESIDE: //Neibors around the tile
                {
                    // BESIDE takes the line across the facing: a left or right facing gives the
                    // column through the start, any other facing the row.
                    if (facing == DIRECTION.LEFT || facing == DIRECTION.RIGHT)
                    {
                        grids = GetGridListByBasicRangeType(startX, startY, RANGE_TYPE.VERTICAL, maxRange, includeSelf);
                    }
                    else
                    {
                        grids = GetGridListByBasicRangeType(startX, startY, RANGE_TYPE.HORIZONTAL, maxRange, includeSelf);
                    }
                }
                break;
            case RANGE_TYPE.HORIZONTAL:
                {
                    grids = GetGridListByBasicRangeType(startX, startY, RANGE_TYPE.HORIZONTAL, maxRange, includeSelf);
                }
                break;
            case RANGE_TYPE.VERTICAL:
                {
                    grids = GetGridListByBasicRangeType(startX, startY, RANGE_TYPE.VERTICAL, maxRange, includeSelf);
                }
                break;
            case RANGE_TYPE.DIAGONAL_LEFT:
                {
                    grids = GetGridListByBasicRangeType(startX, startY, RANGE_TYPE.DIAGONAL_LEFT, maxRange, includeSelf);
                }
                break;
            case RANGE_TYPE.DIAGONAL_RIGHT:
                {
                    grids = GetGridListByBasicRangeType(startX, startY, RANGE_TYPE.DIAGONAL_RIGHT, maxRange, includeSelf);
                }
                break;
            case RANGE_TYPE.CROSS:
                {
                    grids.AddRange(GetGridListByBasicRangeType(startX, startY, RANGE_TYPE.HORIZONTAL, maxRange, includeSelf));
                    // False here because the horizontal pass already decided whether the start
                    // cell is included.
                    grids.AddRange(GetGridListByBasicRangeType(startX, startY, RANGE_TYPE.VERTICAL, maxRange, false));
                }
                break;
            case RANGE_TYPE.X_CROSS:
                {
                    grids.AddRange(GetGridListByBasicRangeType(startX, startY, RANGE_TYPE.DIAGONAL_LEFT, maxRange, includeSelf));
                    // Same as CROSS: the second diagonal skips the start so it isn't added twice.
                    grids.AddRange(GetGridListByBasicRangeType(startX, startY, RANGE_TYPE.DIAGONAL_RIGHT, maxRange, false));
                }
                break;
            // Fills a diamond of Manhattan radius maxRange column by column: each column gets its
            // cell on the start row plus half_hor cells above and below, with half_hor growing by
            // one per column up to maxRange and then shrinking. For start (3,3) and radius 2 the
            // columns 1 to 5 get half-heights 0, 1, 2, 1, 0.
            case RANGE_TYPE.SPECIAL_SQUARE:
                {
                    int right = Mathf.Min(GameUtils.BOARD_WIDTH - 1, startX + maxRange);
                    int left = Mathf.Max(0, startX - maxRange);
                    int up = Mathf.Min(GameUtils.BOARD_HEIGHT - 1, startY + maxRange);
                    int down = Mathf.Max(0, startY - maxRange);

                    // When the left edge is clipped by the board, half_hor starts at the number of
                    // missing columns, as if they had been walked. Start x 0 with radius 2 begins
                    // at 2, the widest column.
                    int half_hor = 0;
                    if (startX - maxRange < 0)
                    {
                        half_hor = Mathf.Abs(startX - maxRange);
                    }
                    int inc = 1;
                    for (int x = left; x <= right; x++)
                    {
                        // Only the start row cell is gated by includeSelf; the other cells in the
                        // start column are always added, so without self exactly (startX, startY)
                        // is left out.
                        if (includeSelf || x != startX)
                        {
                            grids.Add(new Vector2(x, startY));
                        }

                        for (int i = 1; i <= half_hor; i++)
                        {
                            int temp_up = startY + i;
                            if (temp_up <= up)
                            {
                                grids.Add(new Vector2(x, temp_up));
                            }
                            int temp_down = startY - i;
                            if (temp_down >= down)
                            {
                                grids.Add(new Vector2(x, temp_down));
                            }
                        }
                        
                        // The widest column flips the step to -1; with radius 0 that happens on
                        // the first column, so only one column is filled.
                        if (half_hor == maxRange)
                        {
                            inc = -1;
                        }
                        half_hor = half_hor + inc;
                    }
                }
                break;
            // Every cell within Chebyshev distance maxRange, clipped to the board and added row by
            // row from the bottom; radius 1 at (0,0) gives 4 cells, or 3 without self.
            case RANGE_TYPE.SQUARE:
                {
                    int right = Mathf.Min(GameUtils.BOARD_WIDTH - 1, startX + maxRange);
                    int left = Mathf.Max(0, startX - maxRange);
                    int up = Mathf.Min(GameUtils.BOARD_HEIGHT - 1, startY + maxRange);
                    int down = Mathf.Max(0, startY - maxRange);

                    for (int y = down; y <= up; y++)
                    {
                        for (int x = left; x <= right; x++)
                        {
                            if (!includeSelf && x == startX && y == startY)
                            {
                                continue;
                            }

                            grids.Add(new Vector2(x, y));
                        }
                    }
                }
                break;
            // The whole board in row-major order from y = 0; maxRange and facing are ignored.
            case RANGE_TYPE.ALL:
                {
                    for (int y = 0; y < GameUtils.BOARD_HEIGHT; y++)
                    {
                        for (int x = 0; x < GameUtils.BOARD_WIDTH; x++)
                        {
                            if (!includeSelf && x == startX && y == startY)
                            {
                                continue;
                            }

                            grids.Add(new Vector2(x, y));
                        }
                    }
                }
                break;
            default:
                Debug.LogWarning(type + " isn't implemented in GameUtils GetGridList");
                break;
        }

        return grids;
    }

    /// <summary>
    /// Returns a new list holding all of list1 in order, then each list2 cell not found in list1.
    /// Only list1 is checked, so duplicates inside list2 itself are all kept; neither input is
    /// changed.
    /// </summary>
    public static List<Vector2> CombineTwoGridLists(List<Vector2> list1, List<Vector2> list2)
    {
        List<Vector2> grids = new List<Vector2>(list1);

        for (int i = 0; i < list2.Count; i++)
        {
            bool isDuplicated = false;

            for (int j = 0; j < list1.Count; j++)
            {
                if (list2[i].x == list1[j].x && list2[i].y == list1[j].y)
                {
                    isDuplicated = true;
                    break;
                }
            }

            if (!isDuplicated)
            {
                grids.Add(list2[i]);
            }
        }

        return grids;
    }

    /// <summary>
    /// Handles only VERTICAL, HORIZONTAL, DIAGONAL_LEFT and DIAGONAL_RIGHT; any other type returns
    /// an empty list without a warning.
    /// </summary>
    public static List<Vector2> GetGridListByBasicRangeType(int startX, int startY, RANGE_TYPE type, int maxRange, bool includeSelf)
    {
        List<Vector2> grids = new List<Vector2>();

        if (type == RANGE_TYPE.VERTICAL)
        {
            // Clamps the line to the board, so start y 5 with radius 3 on a height of 7 runs from
            // y 2 to y 6.
            int up = Mathf.Min(GameUtils.BOARD_HEIGHT - 1, startY + maxRange);
            int down = Mathf.Max(0, startY - maxRange);

            for (int y = down; y <= up; y++)
            {
                if (!includeSelf && y == startY)
                {
                    continue;
                }

                grids.Add(new Vector2(startX, y));
            }
        }
        else if (type == RANGE_TYPE.HORIZONTAL)
        {
            int right = Mathf.Min(GameUtils.BOARD_WIDTH - 1, startX + maxRange);
            int left = Mathf.Max(0, startX - maxRange);

            for (int x = left; x <= right; x++)
            {
                if (!includeSelf && x == startX)
                {
                    continue;
                }

                grids.Add(new Vector2(x, startY));
            }
        }
        else if (type == RANGE_TYPE.DIAGONAL_LEFT)
        {
            // Walks from the upper-left end (startX - r, startY + r) down and to the right,
            // skipping points off the board instead of clamping the start. Start (1,1) with radius
            // 2 visits (-1,3) skipped, (0,2), (1,1), (2,0), then stops when y drops below 0.
            int x = startX - maxRange;
            int y = startY + maxRange;
            while (true)
            {
                if (includeSelf || x != startX || y != startY)
                {
                    if (x >= 0 && x < GameUtils.BOARD_WIDTH && y >= 0 && y < GameUtils.BOARD_HEIGHT)
                    {
                        grids.Add(new Vector2(x, y));
                    }
                }

                ++x;
                --y;

                // Stops at the right or bottom board edge or once past the far end of the radius.
                if (x >= GameUtils.BOARD_WIDTH || y < 0 || x > startX + maxRange)
                {
                    break;
                }
            }
        }
        else if (type == RANGE_TYPE.DIAGONAL_RIGHT)
        {
            // Walks from the upper-right end (startX + r, startY + r) down and to the left, again
            // skipping points off the board.
            int x = startX + maxRange;
            int y = startY + maxRange;
            while (true)
            {
                if (includeSelf || x != startX || y != startY)
                {
                    if (x >= 0 && x < GameUtils.BOARD_WIDTH && y >= 0 && y < GameUtils.BOARD_HEIGHT)
                    {
                        grids.Add(new Vector2(x, y));
                    }
                }

                --x;
                --y;

                // Stops at the left or bottom board edge or once past the far end of the radius.
                if (x < 0 || y < 0 || x < startX - maxRange)
                {
                    break;
                }
            }
        }

        return grids;
    }

    /// <summary>
    /// Linear search comparing both float components exactly, so whole-number cells are expected.
    /// </summary>
    public static bool IsGridInGridList(Vector2 grid, List<Vector2> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].x == grid.x && list[i].y == grid.y)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when any listed cell lies inside the tile's footprint, columns X to X + SizeX - 1 and
    /// rows Y to Y + SizeY - 1. A 2x2 tile at (3,3) matches a list holding (4,4).
    /// </summary>
    public static bool IsTileInGridList(Tile tile, List<Vector2> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            int x = (int)list[i].x;
            int y = (int)list[i].y;

            if (x >= tile.X && x < tile.X + tile.SizeX && y >= tile.Y && y < tile.Y + tile.SizeY)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A null tile is never targeted, an empty list targets every tile, and ALL_TILES anywhere in
    /// the list matches any tile type.
    /// </summary>
    public static bool IsTileTargeted(Tile tile, List<TILE_TYPE> targetedList)
    {
        if(tile == null)
        {
            return false;
        }
        if(targetedList.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < targetedList.Count; i++)
        {
            if(targetedList[i] == TILE_TYPE.ALL_TILES)
            {
                return true;
            }
            if(tile.TileType == targetedList[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// UP and RIGHT test the far edge of the footprint, so a tile 2 cells tall at y 5 on a height
    /// of 7 touches the top (5 + 2 - 1 = 6); DOWN and LEFT test the origin. Any other direction
    /// gives false.
    /// </summary>
    public static bool IsTileAtBorder(Vector2 grid, DIRECTION dir, Vector2 size)
    {
        switch (dir)
        {
            case DIRECTION.UP:
                {
                    return (int)grid.y + (int)size.y - 1 == (GameUtils.BOARD_HEIGHT - 1);
                }
            case DIRECTION.DOWN:
                {
                    return (int)grid.y == 0;
                }
            case DIRECTION.LEFT:
                {
                    return (int)grid.x == 0;
                }
            case DIRECTION.RIGHT:
                {
                    return (int)grid.x + (int)size.x - 1 == (GameUtils.BOARD_WIDTH - 1);
                }
        }

        return false;
    }

    public static bool IsTileWithinBoundary(Vector2 grid)
    {
        return IsTileWithinBoundary((int)grid.x, (int)grid.y);
    }
    
    public static bool IsTileWithinBoundary(Tile tile)
    {
        return IsTileWithinBoundary(tile.X, tile.Y);
    }

    public static bool IsTileWithinBoundary(int x, int y)
    {
        return x >= 0 && x < GameUtils.BOARD_WIDTH && y >= 0 && y < GameUtils.BOARD_HEIGHT;
    }

    /// <summary>
    /// True only when every cell the footprint covers is on the board; a zero size covers no cells
    /// and gives true.
    /// </summary>
    public static bool IsTileWithinBoundary(int x, int y, Vector2 size)
    {
        for (int j = y; j < y + (int)size.y; j++)
        {
            for (int i = x; i < x + (int)size.x; i++)
            {
                if(!IsTileWithinBoundary(i, j))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// An empty cell (null) counts as destroyable; only ALIEN and MONSTER tiles do not.
    /// IsSpawnableTile applies the same test.
    /// </summary>
    public static bool IsTileDestroyable(Tile tile)
    {
        if (tile == null)
        {
            return true;
        }

        return tile.TileType != TILE_TYPE.ALIEN && tile.TileType != TILE_TYPE.MONSTER;
    }

    public static bool IsTileCollectible(Tile tile)
    {
        if(tile == null)
        {
            return false;
        }

        return IsTileCollectible(tile.TileType);
    }

    /// <summary>
    /// The same ten types that GetCollectibleByTileType maps.
    /// </summary>
    public static bool IsTileCollectible(TILE_TYPE type)
    {
        return type == TILE_TYPE.POTION || type == TILE_TYPE.WEAPON || type == TILE_TYPE.CRYSTAL || type == TILE_TYPE.SMALL_SPARK
            || type == TILE_TYPE.BIG_SPARK || type == TILE_TYPE.SUPREME_SPARK || type == TILE_TYPE.SMALL_GOLD || type == TILE_TYPE.MEDIUM_GOLD
            || type == TILE_TYPE.BIG_GOLD || type == TILE_TYPE.COLLECTION;
    }

    /// <summary>
    /// The collectibles other than POTION, WEAPON and CRYSTAL.
    /// </summary>
    public static bool IsLootItem(TILE_TYPE type)
    {
        return type == TILE_TYPE.SMALL_SPARK || type == TILE_TYPE.BIG_SPARK || type == TILE_TYPE.SUPREME_SPARK || 
            type == TILE_TYPE.SMALL_GOLD || type == TILE_TYPE.MEDIUM_GOLD || type == TILE_TYPE.BIG_GOLD || type == TILE_TYPE.COLLECTION;
    }

    public static bool IsSpawnableTile(Tile tile)
    {
        if (tile == null)
        {
            return true;
        }

        return tile.TileType != TILE_TYPE.ALIEN && tile.TileType != TILE_TYPE.MONSTER;
    }

    /// <summary>
    /// Counts the on-board cells after fromGrid when stepping in dir relative to facing, excluding
    /// the start. From (2,3) stepping up while facing up on a height of 7 gives 3. Both directions
    /// must be one of the four, since a zero step never leaves an on-board start.
    /// </summary>
    public static int GetMaxTileLength(Vector2 fromGrid, DIRECTION dir, DIRECTION facing)
    {
        int maxLength = 0;
        Vector2 realDirection = GetMoveFromDirectionWithFacing(dir, facing);

        Vector2 currentGrid = fromGrid;
        while(true)
        {
            currentGrid += realDirection;

            if(IsTileWithinBoundary(currentGrid))
            {
                ++maxLength;
            }
            else
            {
                break;
            }
        }

        return maxLength;
    }

    /// <summary>
    /// Keeps fractional cell values, unlike the Vector2 overload, which truncates them.
    /// </summary>
    public static Vector3 GetTilePosition(float x, float y)
    {
        return new Vector3(x * GameUtils.TILE_SIZE, y * GameUtils.TILE_SIZE, 0);
    }

    public static Vector3 GetTilePosition(int x, int y)
    {
        return new Vector3(x * GameUtils.TILE_SIZE, y * GameUtils.TILE_SIZE, 0);
    }

    public static Vector3 GetTilePosition(Vector2 grid)
    {
        int x = (int)grid.x;
        int y = (int)grid.y;

        return new Vector3(x * GameUtils.TILE_SIZE, y * GameUtils.TILE_SIZE, 0);
    }

    /// <summary>
    /// Centres a multi-cell tile over its footprint by adding half a tile for each extra cell: a
    /// 2x2 tile at (1,1) is placed at (123, 123, 0).
    /// </summary>
    public static Vector3 GetTilePosition(int x, int y, Vector2 size)
    {
        float posX = x * GameUtils.TILE_SIZE + (size.x - 1) * GameUtils.TILE_SIZE / 2f;
        float posY = y * GameUtils.TILE_SIZE + (size.y - 1) * GameUtils.TILE_SIZE / 2f;

        return new Vector3(posX, posY, 0);
    }

    public static Vector3 GetTilePosition(Vector2 grid, Vector2 size)
    {
        float posX = (int)grid.x * GameUtils.TILE_SIZE + (size.x - 1) * GameUtils.TILE_SIZE / 2f;
        float posY = (int)grid.y * GameUtils.TILE_SIZE + (size.y - 1) * GameUtils.TILE_SIZE / 2f;

        return new Vector3(posX, posY, 0);
    }

    public static Vector3 GetTilePosition(TileBase tile)
    {
        return GetTilePosition(tile.X, tile.Y, tile.Size);
    }

    /// <summary>
    /// Inverse of GetTilePosition, rounding to the nearest cell with no bound check, so x 100
    /// becomes cell 1 and a point left of the board gives a negative index.
    /// </summary>
    public static void ConvertPositionToTile(Vector3 localPos, out int x, out int y)
    {
        x = Mathf.RoundToInt(localPos.x / GameUtils.TILE_SIZE);
        y = Mathf.RoundToInt(localPos.y / GameUtils.TILE_SIZE);
    }
    
    /// <summary>
    /// Steps to the next enum value and wraps the value just before TOTAL back to UP.
    /// </summary>
    public static DIRECTION RotateDirectionCW (DIRECTION dir)
    {
        dir = dir + 1;
        if((int)dir == (int)DIRECTION.TOTAL)
        {
            dir = DIRECTION.UP;
        }

        return dir;
    }

    /// <summary>
    /// Steps to the previous enum value and wraps UP, value 0, round to LEFT.
    /// </summary>
    public static DIRECTION RotateDirectionCCW(DIRECTION dir)
    {
        dir = dir - 1;
        if ((int)dir == -1)
        {
            dir = DIRECTION.LEFT;
        }

        return dir;
    }

    /// <summary>
    /// Takes degrees with 0 pointing right and 90 up, as from Atan2. Each band includes its lower
    /// bound, so 45 is UP, -45 is RIGHT, 135 is LEFT and -135 is DOWN. Every real angle falls in a
    /// band; only NaN reaches TOTAL.
    /// </summary>
    public static DIRECTION GetTouchDirectionFromAngle(float angle)
    {
        if (angle >= -45 && angle < 45)
        {
            return DIRECTION.RIGHT;
        }
        else if (angle >= 45 && angle < 135)
        {
            return DIRECTION.UP;
        }
        else if (angle >= 135 || angle < -135)
        {
            return DIRECTION.LEFT;
        }
        else if (angle >= -135 && angle < -45)
        {
            return DIRECTION.DOWN;
        }

        return DIRECTION.TOTAL;
    }

    /// <summary>
    /// Anything other than the four directions gives UP.
    /// </summary>
    public static DIRECTION GetOppositeDirection(DIRECTION dir)
    {
        switch (dir)
        {
            case DIRECTION.UP:
                return DIRECTION.DOWN;
            case DIRECTION.DOWN:
                return DIRECTION.UP;
            case DIRECTION.LEFT:
                return DIRECTION.RIGHT;
            case DIRECTION.RIGHT:
                return DIRECTION.LEFT;
            default:
                return DIRECTION.UP;
        }
    }

    /// <summary>
    /// The integer Random.Range excludes its upper bound, so TOTAL itself is never returned.
    /// </summary>
    public static DIRECTION GetRandomDirection()
    {
        int index = UnityEngine.Random.Range(0, (int)DIRECTION.TOTAL);
        return (DIRECTION)index;
    }

    /// <summary>
    /// Counter-clockwise positive: LEFT is 90, RIGHT is -90, and any other value gets 0, the same
    /// as UP.
    /// </summary>
    public static float GetEulerAngleByDirection(DIRECTION dir)
    {
        float angle = 0;

        switch (dir)
        {
            case DIRECTION.UP:
                {
                    angle = 0;
                }
                break;
            case DIRECTION.DOWN:
                {
                    angle = 180;
                }
                break;
            case DIRECTION.LEFT:
                {
                    angle = 90;
                }
                break;
            case DIRECTION.RIGHT:
                {
                    angle = -90;
                }
                break;
        }

        return angle;
    }

    public static DIRECTION GetMoveDirection(Vector2 moveVec)
    {
        // Components are truncated, so a move of (0.9, 0) counts as no move.
        return GetMoveDirection((int)moveVec.x, (int)moveVec.y);
    }

    /// <summary>
    /// Horizontal movement wins, so (1,1) gives RIGHT; (0,0) gives TOTAL.
    /// </summary>
    public static DIRECTION GetMoveDirection(int moveX, int moveY)
    {
        if (moveX != 0)
        {
            if (moveX > 0)
            {
                return DIRECTION.RIGHT;
            }
            else if (moveX < 0)
            {
                return DIRECTION.LEFT;
            }
        }
        else if (moveY != 0)
        {
            if (moveY > 0)
            {
                return DIRECTION.UP;
            }
            else if (moveY < 0)
            {
                return DIRECTION.DOWN;
            }
        }
        return DIRECTION.TOTAL;
    }

    /// <summary>
    /// Unit step with y growing upward; any other value leaves both at 0.
    /// </summary>
    public static void GetMoveFromDirection(DIRECTION dir, out int moveX, out int moveY)
    {
        moveX = 0;
        moveY = 0;

        switch (dir)
        {
            case DIRECTION.UP:
                {
                    moveY = 1;
                }
                break;
            case DIRECTION.RIGHT:
                {
                    moveX = 1;
                }
                break;
            case DIRECTION.DOWN:
                {
                    moveY = -1;
                }
                break;
            case DIRECTION.LEFT:
                {
                    moveX = -1;
                }
                break;
        }
    }

    public static Vector2 GetMoveFromDirection(DIRECTION dir)
    {
        int moveX, moveY;
        GetMoveFromDirection(dir, out moveX, out moveY);

        return new Vector2(moveX, moveY);
    }

    /// <summary>
    /// Treats dir as relative to facing and returns the board step. Facing UP leaves dir as is,
    /// facing DOWN reverses it, and facing RIGHT turns UP into +x and LEFT into +y. Any facing
    /// outside the four gives (0,0).
    /// </summary>
    public static Vector2 GetMoveFromDirectionWithFacing(DIRECTION dir, DIRECTION facing)
    {
        int moveX = 0;
        int moveY = 0;

        switch (facing)
        {
            case DIRECTION.UP:
                {
                    if(dir == DIRECTION.UP)
                    {
                        moveY = 1;
                    }
                    else if (dir == DIRECTION.DOWN)
                    {
                        moveY = -1;
                    }
                    else if (dir == DIRECTION.LEFT)
                    {
                        moveX = -1;
                    }
                    else if (dir == DIRECTION.RIGHT)
                    {
                        moveX = 1;
                    }
                }
                break;
            case DIRECTION.RIGHT:
                {
                    if (dir == DIRECTION.UP)
                    {
                        moveX = 1;
                    }
                    else if (dir == DIRECTION.DOWN)
                    {
                        moveX = -1;
                    }
                    else if (dir == DIRECTION.LEFT)
                    {
                        moveY = 1;
                    }
                    else if (dir == DIRECTION.RIGHT)
                    {
                        moveY = -1;
                    }
                }
                break;
            case DIRECTION.DOWN:
                {
                    if (dir == DIRECTION.UP)
                    {
                        moveY = -1;
                    }
                    else if (dir == DIRECTION.DOWN)
                    {
                        moveY = 1;
                    }
                    else if (dir == DIRECTION.LEFT)
                    {
                        moveX = 1;
                    }
                    else if (dir == DIRECTION.RIGHT)
                    {
                        moveX = -1;
                    }
                }
                break;
            case DIRECTION.LEFT:
                {
                    if (dir == DIRECTION.UP)
                    {
                        moveX = -1;
                    }
                    else if (dir == DIRECTION.DOWN)
                    {
                        moveX = 1;
                    }
                    else if (dir == DIRECTION.LEFT)
                    {
                        moveY = -1;
                    }
                    else if (dir == DIRECTION.RIGHT)
                    {
                        moveY = 1;
                    }
                }
                break;
        }

        return new Vector2(moveX, moveY);
    }

    /// <summary>
    /// Picks by squared distance on truncated offsets, and the strict comparisons keep the first of
    /// equal candidates. NEAREST starts at 10000, far above the largest squared distance on a 7 by
    /// 7 board, which is 72. An empty list logs a warning and returns grid itself.
    /// </summary>
    public static Vector2 GetGridByDistance(DISTANCE_TYPE type, Vector2 grid, List<Vector2> others)
    {
        int currentGridIndex = -1;
        int currentDistance = 10000;
        if (type == DISTANCE_TYPE.FARTHEST)
        {
            currentDistance = -1;
        }

        for (int i = 0; i < others.Count; i++)
        {
            int dx = (int)(others[i].x - grid.x);
            int dy = (int)(others[i].y - grid.y);

            int distance = dx * dx + dy * dy;
            if (type == DISTANCE_TYPE.NEAREST)
            {
                if (distance < currentDistance)
                {
                    currentGridIndex = i;
                    currentDistance = distance;
                }
            }
            else
            {
                if (distance > currentDistance)
                {
                    currentGridIndex = i;
                    currentDistance = distance;
                }
            }
        }

        if (currentGridIndex >= 0)
        {
            return others[currentGridIndex];
        }

        Debug.LogWarning("Couldn't get any distance grid!");

        return grid;
    }

    /// <summary>
    /// Rounds up, so 30 percent of 7 (2.1) gives 3.
    /// </summary>
    public static int GetValueByPercentage(int referenceValue, int percentage)
    {
        return Mathf.CeilToInt(referenceValue * ((float)percentage / 100));
    }

    public static int GetFrozenDamage(int damage)
    {
        return damage + Mathf.CeilToInt(damage * GameUtils.FROZEN_DMG_MULTIPLIER);
    }

    /// <summary>
    /// The roll is 0 to 99 and true means the power failed, so rate is the failure chance: 0 never
    /// fails, 100 always does.
    /// </summary>
    public static bool IsMonsterActivePowerFailed(int rate)
    {
        int passRate = UnityEngine.Random.Range(0, 100);
        if (passRate < rate)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same roll: rate 25 succeeds on 25 of the 100 values.
    /// </summary>
    public static bool IsDodgeSucceed(int rate)
    {
        int passRate = UnityEngine.Random.Range(0, 100);
        if (passRate < rate)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same roll as the dodge check, with rate as the critical chance in percent.
    /// </summary>
    public static bool IsCriticalHit(int rate)
    {
        int passRate = UnityEngine.Random.Range(0, 100);
        if (passRate < rate)
        {
            return true;
        }
        return false;
    }

    public static int GetCriticalDamage(int damage)
    {
        // Doubles the damage, so 7 becomes 14.
        return damage * GameUtils.CRITICAL_DMG_MULTIPLIER;
    }

    /// <summary>
    /// Anything not listed logs a warning and gives TILE_TYPE.TILE.
    /// </summary>
    public static TILE_TYPE GetTileTypeByCollectible(COLLECTIBLE_TYPE type)
    {
        switch (type)
        {
            case COLLECTIBLE_TYPE.BIG_SPARK:
                return TILE_TYPE.BIG_SPARK;
            case COLLECTIBLE_TYPE.COLLECTION:
                return TILE_TYPE.COLLECTION;
            case COLLECTIBLE_TYPE.CRYSTAL:
                return TILE_TYPE.CRYSTAL;
            case COLLECTIBLE_TYPE.SMALL_GOLD:
                return TILE_TYPE.SMALL_GOLD;
            case COLLECTIBLE_TYPE.MEDIUM_GOLD:
                return TILE_TYPE.MEDIUM_GOLD;
            case COLLECTIBLE_TYPE.BIG_GOLD:
                return TILE_TYPE.BIG_GOLD;
            case COLLECTIBLE_TYPE.POTION:
                return TILE_TYPE.POTION;
            case COLLECTIBLE_TYPE.SMALL_SPARK:
                return TILE_TYPE.SMALL_SPARK;
            case COLLECTIBLE_TYPE.SUPREME_SPARK:
                return TILE_TYPE.SUPREME_SPARK;
            case COLLECTIBLE_TYPE.WEAPON:
                return TILE_TYPE.WEAPON;
            default:
                Debug.LogWarning(type + " is not a Collectible type");
                return TILE_TYPE.TILE;
        }
    }

    /// <summary>
    /// Inverse of GetSupremeTypeByStatType over the same seven pairs; anything else logs a warning
    /// and gives TOTAL.
    /// </summary>
    public static CARD_STAT_TYPE GetStatTypeBySupremeType(SUPREME_SPARK_TYPE type)
    {
        switch (type)
        {
            case SUPREME_SPARK_TYPE.ARROW_SPARK:
                return CARD_STAT_TYPE.ARROW_DAMAGE;
            case SUPREME_SPARK_TYPE.ATTACK_SPARK:
                return CARD_STAT_TYPE.BASE_DAMAGE;
            case SUPREME_SPARK_TYPE.CRYSTAL_SPARK:
                return CARD_STAT_TYPE.CRYSTAL_VALUE;
            case SUPREME_SPARK_TYPE.ENERGY_SPARK:
                return CARD_STAT_TYPE.ENERGY;
            case SUPREME_SPARK_TYPE.HP_SPARK:
                return CARD_STAT_TYPE.HP;
            case SUPREME_SPARK_TYPE.POTION_SPARK:
                return CARD_STAT_TYPE.POTION_VALUE;
            case SUPREME_SPARK_TYPE.WEAPON_SPARK:
                return CARD_STAT_TYPE.WEAPON_DAMAGE;
        }
        Debug.LogWarning(type + " supreme not found!");
        return CARD_STAT_TYPE.TOTAL;
    }

    /// <summary>
    /// Stat types with no spark give TOTAL without a warning.
    /// </summary>
    public static SUPREME_SPARK_TYPE GetSupremeTypeByStatType(CARD_STAT_TYPE type)
    {
        switch (type)
        {
            case CARD_STAT_TYPE.ARROW_DAMAGE:
                return SUPREME_SPARK_TYPE.ARROW_SPARK;
            case CARD_STAT_TYPE.BASE_DAMAGE:
                return SUPREME_SPARK_TYPE.ATTACK_SPARK;
            case CARD_STAT_TYPE.CRYSTAL_VALUE:
                return SUPREME_SPARK_TYPE.CRYSTAL_SPARK;
            case CARD_STAT_TYPE.ENERGY:
                return SUPREME_SPARK_TYPE.ENERGY_SPARK;
            case CARD_STAT_TYPE.HP:
                return SUPREME_SPARK_TYPE.HP_SPARK;
            case CARD_STAT_TYPE.POTION_VALUE:
                return SUPREME_SPARK_TYPE.POTION_SPARK;
            case CARD_STAT_TYPE.WEAPON_DAMAGE:
                return SUPREME_SPARK_TYPE.WEAPON_SPARK;
        }
        
        return SUPREME_SPARK_TYPE.TOTAL;
    }

    /// <summary>
    /// Anything that isn't a collectible logs a warning and still gives BIG_SPARK, so run
    /// IsTileCollectible first to tell a real BIG_SPARK from that default.
    /// </summary>
    public static COLLECTIBLE_TYPE GetCollectibleByTileType(TILE_TYPE type)
    {
        switch (type)
        {
            case TILE_TYPE.BIG_SPARK:
                return COLLECTIBLE_TYPE.BIG_SPARK;
            case TILE_TYPE.COLLECTION:
                return COLLECTIBLE_TYPE.COLLECTION;
            case TILE_TYPE.CRYSTAL:
                return COLLECTIBLE_TYPE.CRYSTAL;
            case TILE_TYPE.SMALL_GOLD:
                return COLLECTIBLE_TYPE.SMALL_GOLD;
            case TILE_TYPE.MEDIUM_GOLD:
                return COLLECTIBLE_TYPE.MEDIUM_GOLD;
            case TILE_TYPE.BIG_GOLD:
                return COLLECTIBLE_TYPE.BIG_GOLD;
            case TILE_TYPE.POTION:
                return COLLECTIBLE_TYPE.POTION;
            case TILE_TYPE.SMALL_SPARK:
                return COLLECTIBLE_TYPE.SMALL_SPARK;
            case TILE_TYPE.SUPREME_SPARK:
                return COLLECTIBLE_TYPE.SUPREME_SPARK;
            case TILE_TYPE.WEAPON:
                return COLLECTIBLE_TYPE.WEAPON;
            default:
                Debug.LogWarning(type + " is not a Collectible type");
                return COLLECTIBLE_TYPE.BIG_SPARK;
        }
    }

    /// <summary>
    /// Only the three spark items map; every other item logs a warning and gives BIG_SPARK.
    /// </summary>
    public static COLLECTIBLE_TYPE GetCollectibleByItemType(SHOP_ITEM_TYPE type)
    {
        switch (type)
        {
            case SHOP_ITEM_TYPE.BIG_SPARK:
                return COLLECTIBLE_TYPE.BIG_SPARK;
            case SHOP_ITEM_TYPE.SMALL_SPARK:
                return COLLECTIBLE_TYPE.SMALL_SPARK;
            case SHOP_ITEM_TYPE.SUPREME_SPARK:
                return COLLECTIBLE_TYPE.SUPREME_SPARK;
           
           default:
                Debug.LogWarning(type + " is not a Collectible type");
                return COLLECTIBLE_TYPE.BIG_SPARK;
        }
    }

    /// <summary>
    /// Each of the four types comes up with chance 1 in 4.
    /// </summary>
    public static TILE_TYPE GetRandomTileType()
    {
        TILE_TYPE[] array = new TILE_TYPE[4];

        array[0] = TILE_TYPE.CRYSTAL;
        array[1] = TILE_TYPE.DIRECTION;
        array[2] = TILE_TYPE.POTION;
        array[3] = TILE_TYPE.WEAPON;

        int index = UnityEngine.Random.Range(0, array.Length);
        return array[index];
    }

    /// <summary>
    /// Each on-board cell is equally likely, because the integer Random.Range excludes BOARD_WIDTH
    /// and BOARD_HEIGHT.
    /// </summary>
    public static Vector2 GetRandomGrid()
    {
        Vector2 grid = Vector2.zero;

        grid.x = UnityEngine.Random.Range(0, GameUtils.BOARD_WIDTH);
        grid.y = UnityEngine.Random.Range(0, GameUtils.BOARD_HEIGHT);

        return grid;
    }
    
    /// <summary>
    /// Reads as value1 compared with value2; an unknown comparison logs a warning and gives false.
    /// </summary>
    public static bool CompareIntValue(int value1, int value2, COMPARISON_TYPE type)
    {
        switch (type)
        {
            case COMPARISON_TYPE.BIGGER_OR_EQUAL_THAN:
                return value1 >= value2;
            case COMPARISON_TYPE.BIGGER_THAN:
                return value1 > value2;
            case COMPARISON_TYPE.EQUAL_TO:
                return value1 == value2;
            case COMPARISON_TYPE.NOT_EQUAL_TO:
                return value1 != value2;
            case COMPARISON_TYPE.SMALLER_OR_EQUAL_THAN:
                return value1 <= value2;
            case COMPARISON_TYPE.SMALLER_THAN:
                return value1 < value2;
        }
        Debug.LogWarning("Comparison " + type + " not found!");
        return false;
    }

    /// <summary>
    /// Fisher-Yates shuffle in place: each pass swaps the last unshuffled slot with a random slot
    /// from 0 to n inclusive, which the exclusive upper bound n + 1 gives. Lists of zero or one
    /// element are left unchanged.
    /// </summary>
    public static void Shuffle<T>(List<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = UnityEngine.Random.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
