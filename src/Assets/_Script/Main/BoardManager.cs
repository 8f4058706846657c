/*
 * Handles tile collection, wall changes, in-game item powers and tile placement or removal for the
 * board's alien. m_tiles holds one tile reference per cell, and a multi-cell tile's reference is
 * written into every cell it covers. m_bounceWalls is indexed by [direction, index] and holds the
 * wall in each edge slot; a portal takes over a slot while the bounce wall it covers stays
 * attached to it and is hidden. Collecting a tile sends it by type to a ReceiveItemTile overload
 * that changes the alien or the game session. The tile is then cleared from the grid and passed to
 * OnTileCollected, sometimes after a tween. Destroying a tile clears its cells, drops its pair or
 * list entries, and returns it to the level manager's pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public partial class BoardManager : MonoBehaviour
{
    //  Private method =========================
    private IEnumerator LaunchRobotTowerAttackCoroutine(TileTower tower, float chargeDuration, float shootDuration)
    {
        // turn on Tower Activation
        tower.SetIsActivated(true);

        // Dealing Laser to Alien
        int totalDir = 4;
        // Casts the indices 0 to 3 to DIRECTION, so one laser is considered for each of the first
        // four direction values.
        for (int i = 0; i < totalDir; i++)
        {
            DIRECTION dir = (DIRECTION)i;
            Vector2 move = GameUtils.GetMoveFromDirection(dir);

            // Steps outward from the tower one cell at a time and counts the cells that are in
            // bounds. For example, a tower in column 2 of a 6-wide board facing right counts
            // columns 3, 4 and 5, so totalTiles is 3.
            Vector2 checkTile = tower.Grid;
            int totalTiles = 0;
            while (true)
            {
                checkTile += move;

                if (GameUtils.IsTileWithinBoundary(checkTile))
                {
                    totalTiles++;
                }
                else
                {
                    break;
                }
            }

            // A tower on an edge gets a count of 0 for the direction facing off the board and
            // fires no laser that way.
            if (totalTiles > 0)
            {
                // fire laser
                Vector3 startPos = tower.transform.localPosition;
                // Moves the laser's start point 30 local units from the tower's centre toward the
                // firing direction.
                startPos += ((Vector3)move * 30f);

                // Each laser runs as its own coroutine, so the beams play at the same time; this
                // coroutine does not wait for them to finish.
                StartCoroutine(EffectManager.Instance.ShootTowerLaserCoroutine(startPos, totalTiles, dir, chargeDuration, shootDuration));
            }
        }

        // Damage is dealt only after the charge time has passed. The shooting part of the effect
        // keeps playing in the laser coroutines.
        yield return new WaitForSeconds(chargeDuration);

        EffectManager.Instance.ShakeCamera();
        // The alien is hit whenever it shares the tower's row or column, at any distance, which
        // matches the four full-length beams.
        if (m_alien.Y == tower.Y || m_alien.X == tower.X)
        {
            m_alien.TakeDamage(tower.Damage, null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.MELEE);
        }
    }

    //  Public method ==========================
    public void SetRecordBoard(bool value)
    {
        // The record buffers are created the first time recording is switched on and are kept when
        // it is switched off. Turning recording on again reuses the same arrays and does not clear
        // them here.
        m_recordBoard = value;
        if (value)
        {
            if (m_recordedTilesData == null)
            {
                // Record TILES
                m_recordedTilesData = new TileData[GameUtils.BOARD_WIDTH, GameUtils.BOARD_HEIGHT];
            }

            if (m_recordedWallsData == null)
            {
                // Record WALLS
                int wallCount = m_bounceWalls.GetLength(1);
                // The wall buffer has four rows, one per direction, and as many slots per side as
                // the second dimension of m_bounceWalls.
                m_recordedWallsData = new WallData[4, wallCount];
            }
        }

        Debug.Log("Record Board: " + value);
    }

    #region COLLECT TILE

    //  Collect tile by tile list, collect all at the same time
    public void CollectTiles(List<Tile> tileList)
    {
        // Each tile is collected with instant set to false, so animated tiles fly toward the alien
        // at the same time.
        for (int i = 0; i < tileList.Count; i++)
        {
            CollectTile(tileList[i], false);
        }
    }

    public void CollectTile(Vector2 grid, bool instant = false)
    {
        // The grid components are truncated to ints and not bounds-checked, so grid must be a cell
        // on the board.
        CollectTile(m_tiles[(int)grid.x, (int)grid.y], instant);
    }

    //  Collect tile
    public void CollectTile(Tile tile, bool instant = false)
    {
        // A null tile is ignored, so callers can pass an empty cell without checking it first.
        if (tile == null)
        {
            return;
        }

        //  Collect tile with animation, move tile toward alien then 
        if (GameUtils.IsTileCollectible(tile))
        {
            // The item's effect is applied before the tile is removed from the grid. The gold and
            // spark receivers read the tile's X and Y to update the recorded data. A collectible
            // type that is not listed here gets no effect but is still removed and delivered
            // below.
            switch (tile.TileType)
            {
                case TILE_TYPE.POTION:
                    ReceiveItemTile((TilePotion)tile, instant);
                    break;

                case TILE_TYPE.CRYSTAL:
                    ReceiveItemTile((TileCrystal)tile, instant);
                    break;

                case TILE_TYPE.WEAPON:
                    ReceiveItemTile((TileWeapon)tile);
                    break;

                case TILE_TYPE.SMALL_GOLD:
                case TILE_TYPE.MEDIUM_GOLD:
                case TILE_TYPE.BIG_GOLD:
                    ReceiveItemTile((TileGoldBase)tile);
                    break;

                case TILE_TYPE.SMALL_SPARK:
                    ReceiveItemTile((TileSmallSpark)tile);
                    break;

                case TILE_TYPE.BIG_SPARK:
                    ReceiveItemTile((TileBigSpark)tile);
                    break;

                case TILE_TYPE.SUPREME_SPARK:
                    ReceiveItemTile((TileSupremeSpark)tile);
                    break;
            }

            // A weapon's receiver takes no animated flag, so instant does not change how a
            // weapon's effect is applied; it only changes delivery here.
            if (!instant)
            {
                if (tile.TileType != TILE_TYPE.WEAPON)
                {
                    // Move to alien position
                    int distanceCount = (int)(m_alien.Grid - tile.Grid).magnitude;
                    // OnTileCollected runs only when the tween completes. The grid cell is cleared
                    // right after the tween starts, so the cell is free while the sprite is still
                    // flying.
                    tile.transform.DOLocalMove(m_alien.transform.localPosition, TILE_MOVE_DURATION * distanceCount).OnComplete(() =>
                    {
                        // deliver the item
                        OnTileCollected(tile);
                    });

                    // Release tile reference sooner
                    RemoveTile(tile);
                }
                else
                {
                    // Weapon doesn't move
                    RemoveTile(tile);
                    // A weapon is removed and delivered in the same frame, with no tween.
                    OnTileCollected(tile);
                }
            }
            else
            {
                // deliver the item
                RemoveTile(tile);
                OnTileCollected(tile);
            }
        }
        else
        {
            // A tile that cannot be collected stays on the board unchanged, and only a warning is
            // logged.
            Debug.LogWarning(tile.TileType + " cannot be collected!");
        }
    }

    /// <summary>
    /// A poison potion hurts the alien and turns off future poison cures. Any other potion type
    /// heals, is subject to the overflow passive, and may cure poison.
    /// </summary>
    private void ReceiveItemTile(TilePotion potion, bool animated)
    {
        if (potion.PotionType != POTION_TYPE.POISON)
        {
            // Bonus
            if (potion.PotionType == POTION_TYPE.HEALING)
            {
                // The healing bonus is written into the tile's own value before the heal is worked
                // out, so the numbers below use the value with the bonus added.
                potion.SetValue(potion.Value + m_potionTileBonus);
            }

            // Potion Overflow
            int potionValue = potion.Value;
            List<CardPassive> overflowPassives = m_alien.FindCardPassives(CARD_PASSIVE_TYPE.POTION_OVERFLOW);
            if (overflowPassives.Count > 0)
            {
                // With the overflow passive and full HP, the whole potion value becomes mana and
                // no HP is healed.
                if (m_alien.HP.IsMax())
                {
                    // Nullify tile gives mana
                    potionValue = 0;
                    m_alien.HealMana(potion.Value);
                }
                else
                {
                    // The overflow is HP.m_min plus the potion value minus MaxHealth. For example,
                    // with m_min 90, MaxHealth 100 and a potion of 25, the overflow is 15, so the
                    // alien heals 10 HP and gains 15 mana.
                    int overflowAmount = m_alien.HP.m_min + potion.Value - m_alien.MaxHealth;
                    if (overflowAmount > 0)
                    {
                        // Give amount to Mana
                        potionValue = potion.Value - overflowAmount;
                        m_alien.HealMana(overflowAmount);
                    }
                }
            }

            // The fly effect and the heal happen only when some healing is left, so the full-HP
            // overflow case shows no flight to the HP bar.
            if (potionValue > 0)
            {
                // Animate a coin to HP Bar UI
                if (animated)
                {
                    EffectManager.Instance.FlyCollectibleToUI(potion.transform.localPosition, GetUITargetPos(COLLECTIBLE_TYPE.POTION), COLLECTIBLE_TYPE.POTION);
                }

                // Heal health point
                m_alien.Heal(potionValue);
            }

            // Remove all poison
            if (m_alien.IsPoisoned && m_curePoison)
            {
                // Any non-poison potion clears poison, even when all of its value went to mana,
                // but only while m_curePoison is still true.
                m_alien.RemoveStatusEffect(STATUS_EFFECT_TYPE.POISON);
            }
        }
        else
        {
            // Collecting a poison potion turns off the cure flag checked above, and nothing in
            // this file turns it back on.
            m_curePoison = false;

            // Poison alien
            int poisonValue = GameUtils.GetValueByPercentage(m_alien.MaxHealth, potion.Value);
            // The potion's value is passed as a percentage of MaxHealth to get the poison amount.
            // The -1 is passed through to StatusEffect as given.
            StatusEffect poison = new StatusEffect(STATUS_EFFECT_TYPE.POISON, -1, poisonValue);
            m_alien.AddStatusEffect(poison);
        }
    }

    private void ReceiveItemTile(TileCrystal crystal, bool animated)
    {
        // A disabled crystal gives no mana, but CollectTile still removes and delivers it.
        if (!crystal.IsDisabled)
        {
            // Animate a coin to Mana Bar UI
            if (animated)
            {
                EffectManager.Instance.FlyCollectibleToUI(crystal.transform.localPosition, GetUITargetPos(COLLECTIBLE_TYPE.CRYSTAL), COLLECTIBLE_TYPE.CRYSTAL);
            }

            m_alien.HealMana(crystal.Value);
        }
    }

    /// <summary>
    /// The weapon's damage is overwritten with the alien's current weapon damage and bonus, so any
    /// damage the tile had before is ignored.
    /// </summary>
    private void ReceiveItemTile(TileWeapon weapon)
    {
        // Adjust weapon damage
        weapon.SetDamage(m_alien.WeaponDamage);
        weapon.SetBonusDamage(m_alien.BonusWeaponDamage);

        // Consume equipped weapon bonus
        if (m_weaponTileBonusDamage > 0)
        {
            // m_weaponTileBonusDamage is added on top of the alien's damage only when it is
            // positive.
            weapon.SetDamage(weapon.Damage + m_weaponTileBonusDamage);
        }

        m_weaponManager.ActivateWeapon(weapon);
    }

    private void ReceiveItemTile(TileGoldBase gold)
    {
        // The tile is removed from the recorded board data so the saved snapshot no longer
        // contains this pickup.
        RemoveTileFromRecordedData(gold.X, gold.Y);
        // Every gold size flies to the BIG_GOLD UI target, but the collectible sprite is chosen
        // from the tile's own type.
        EffectManager.Instance.FlyCollectibleToUI(gold.transform.localPosition, GetUITargetPos(COLLECTIBLE_TYPE.BIG_GOLD), GameUtils.GetCollectibleByTileType(gold.TileType));

        int goldValue = Global.LootCollectionData.GetTileGoldValue(gold.TileType, m_levelManager.GetBaseGoldValue());
        if (!Singleton<GameSession>.Instance.GetHasRewards())
        {
            // When the session has no rewards, the gold is halved and rounded up. For example, 15
            // becomes 7.5, which rounds up to 8.
            goldValue = Mathf.CeilToInt(goldValue * 0.5f);
        }

        Singleton<GameSession>.Instance.CollectGold(goldValue);
    }

    private void ReceiveItemTile(TileSmallSpark spark)
    {
        RemoveTileFromRecordedData(spark.X, spark.Y);
        // The spark colour is cast to an int and passed as the fly effect's variant; the supreme
        // spark's SupremeType is passed the same way below.
        EffectManager.Instance.FlyCollectibleToUI(spark.transform.localPosition, GetUITargetPos(COLLECTIBLE_TYPE.SMALL_SPARK), COLLECTIBLE_TYPE.SMALL_SPARK, (int)spark.SparkColor);
        Singleton<GameSession>.Instance.CollectSmallSpark(spark.SparkColor);
    }

    private void ReceiveItemTile(TileBigSpark spark)
    {
        RemoveTileFromRecordedData(spark.X, spark.Y);
        EffectManager.Instance.FlyCollectibleToUI(spark.transform.localPosition, GetUITargetPos(COLLECTIBLE_TYPE.BIG_SPARK), COLLECTIBLE_TYPE.BIG_SPARK, (int)spark.SparkColor);
        Singleton<GameSession>.Instance.CollectBigSpark(spark.SparkColor);
    }

    private void ReceiveItemTile(TileSupremeSpark spark)
    {
        RemoveTileFromRecordedData(spark.X, spark.Y);
        EffectManager.Instance.FlyCollectibleToUI(spark.transform.localPosition, GetUITargetPos(COLLECTIBLE_TYPE.SUPREME_SPARK), COLLECTIBLE_TYPE.SUPREME_SPARK, (int)spark.SupremeType);
        Singleton<GameSession>.Instance.CollectSupremeSpark(spark.SupremeType);
    }

    #endregion COLLECT TILE


    #region WALL

    /// <summary>
    /// Tries random pairs of direction and slot index until it finds an existing wall that is not a
    /// portal. It returns a Vector2 with the direction index in x and the slot index in y.
    /// </summary>
    public Vector2 GetRandomWallForPortal()
    {
        Vector2 result = Vector2.zero;
        while(true)
        {
            DIRECTION dir = GameUtils.GetRandomDirection();
            int wallIdx = Random.Range(0, GameUtils.BOARD_WIDTH);

            // prevent portal to be spawned on existing portal wall
            if (m_bounceWalls[(int)dir, wallIdx] != null && 
                m_bounceWalls[(int)dir, wallIdx].WallType != WALL_TYPE.PORTAL)
            {
                result.x = (int)dir;
                result.y = wallIdx;
                break;
            }
        }

        return result;
    }

    public WallBase GetRandomWallForThorn()
    {
        // Makes at most 1000 random tries for a wall that has no thorn and returns null if none is
        // found, so callers must handle a null result.
        int loop = 1000;
        while(loop > 0)
        {
            DIRECTION dir = GameUtils.GetRandomDirection();
            int wallIdx = Random.Range(0, GameUtils.BOARD_WIDTH);

            // prevent thorn to be spawned on existing thorn
            if (m_bounceWalls[(int)dir, wallIdx] != null && 
                !m_bounceWalls[(int)dir, wallIdx].HasThorn)
            {
                return m_bounceWalls[(int)dir, wallIdx];
            }
            loop--;
        }

        return null;
    }

    public WallBase GetWall(DIRECTION dir, int index)
    {
        // No bounds check is made, so index must be a valid slot for that side.
        return m_bounceWalls[(int)dir, index];
    }

    /// <summary>
    /// Turns a coordinate just outside the board into its edge wall. For example, (-1, 3) gives the
    /// LEFT wall at slot 3, and (2, BOARD_HEIGHT) gives the DOWN wall at slot 2. The x test runs
    /// first, so a coordinate outside the board in both x and y is resolved as a side wall.
    /// </summary>
    public WallBase GetWall(int x, int y)
    {
        int dirIndex = 0;
        int wallIndex = 0;

        if (x < 0 || x >= GameUtils.BOARD_WIDTH)
        {
            // Left
            if (x < 0)
            {
                dirIndex = (int)DIRECTION.LEFT;
            }
            // Right
            else
            {
                dirIndex = (int)DIRECTION.RIGHT;
            }

            wallIndex = y;
        }
        else if (y < 0 || y >= GameUtils.BOARD_HEIGHT)
        {
            // Up
            if (y < 0)
            {
                dirIndex = (int)DIRECTION.UP;
            }
            // Down
            else
            {
                dirIndex = (int)DIRECTION.DOWN;
            }

            wallIndex = x;
        }
        else
        {
            Debug.LogWarning("BoardManager: Wall out of boundary!");
        }

        return m_bounceWalls[dirIndex, wallIndex];
    }

    /// <summary>
    /// Works in two passes. Every wall is first taken out and its slot set to null, then each wall
    /// is moved and put back. Without this, a wall that has already moved could overwrite a slot
    /// whose wall has not moved yet, and that wall would be lost.
    /// </summary>
    private void MoveBounceWalls(bool clockwise)
    {
        // Collect the walls
        List<WallBase> result = new List<WallBase>(GameUtils.BOARD_WIDTH * GameUtils.BOARD_HEIGHT);
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < m_bounceWalls.GetLength(1); j++)
            {
                if (m_bounceWalls[i, j] != null)
                {
                    result.Add(m_bounceWalls[i, j]);
                    m_bounceWalls[i, j] = null;
                }
            }
        }

        // move
        for (int i = 0; i < result.Count; i++)
        {
            WallBase wall = result[i];
            if (clockwise)
            {
                wall.MoveClockwise();
            }
            else
            {
                wall.MoveAntiClockwise();
            }
            // The position is worked out again from the wall's new direction and index, using
            // bounce-wall placement.
            wall.transform.localPosition = m_wallManager.GetWallPosition(wall.Direction, wall.Index, WALL_TYPE.BOUNCE);

            m_bounceWalls[(int)wall.Direction, wall.Index] = wall;
        }
    }

    /// <summary>
    /// Only walls of type BOUNCE are counted, and two are needed because a portal pair takes up two
    /// wall slots.
    /// </summary>
    public bool IsEnoughWallForPortal()
    {
        bool result = false;

        int count = 0;
        for (int i = 0; i < m_bounceWalls.GetLength(0); i++)
        {
            for (int n = 0; n < m_bounceWalls.GetLength(1); n++)
            {
                if (m_bounceWalls[i, n] != null && m_bounceWalls[i, n].WallType == WALL_TYPE.BOUNCE)
                {
                    count += 1;
                    // The break leaves only the inner loop. The outer loop keeps scanning, but
                    // result stays true once two walls have been found.
                    if (count >= 2)
                    {
                        result = true;
                        break;
                    }
                }
            }
        }

        return result;
    }
    /// <summary>
    /// Claims the first free pair index by setting its flag to false and returns it. It returns -1
    /// when every pair is in use. DestroyWallPortal frees the pair again.
    /// </summary>
    public int GetAvailableWallPortalPair()
    {
        for (int i = 0; i < m_wallPortalPairStatus.Length; i++)
        {
            if (m_wallPortalPairStatus[i] == true)
            {
                m_wallPortalPairStatus[i] = false;
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Undoes SpawnWallPortalsCoroutine for both portals of a pair. Both portals need
    /// LinkedWallPortal and AttachedWall set. Their slots are read first because the links are
    /// cleared later in this method.
    /// </summary>
    public void DestroyWallPortal(WallPortal wallPortal)
    {
        int dirIndex = (int)wallPortal.Direction;
        int wallIndex = wallPortal.Index;
        int linkedDirIndex = (int)wallPortal.LinkedWallPortal.Direction;
        int linkedWallIndex = wallPortal.LinkedWallPortal.Index;

        // Bring back wall
        wallPortal.AttachedWall.transform.localPosition = m_wallManager.GetWallPosition((DIRECTION)dirIndex, wallIndex, WALL_TYPE.PORTAL);
        wallPortal.AttachedWall.gameObject.SetActive(true);
        wallPortal.LinkedWallPortal.AttachedWall.transform.localPosition = m_wallManager.GetWallPosition((DIRECTION)linkedDirIndex, linkedWallIndex, WALL_TYPE.PORTAL);
        wallPortal.LinkedWallPortal.AttachedWall.gameObject.SetActive(true);

        // The hidden bounce walls go back into their slots, so later slot lookups see bounce walls
        // again.
        m_bounceWalls[dirIndex, wallIndex] = wallPortal.AttachedWall;
        m_bounceWalls[linkedDirIndex, linkedWallIndex] = wallPortal.LinkedWallPortal.AttachedWall;

        // Clear references
        m_bounceWalls[dirIndex, wallIndex].SetAttachedWall(null);
        m_bounceWalls[linkedDirIndex, linkedWallIndex].SetAttachedWall(null);
        wallPortal.SetAttachedWall(null);
        wallPortal.LinkedWallPortal.SetAttachedWall(null);


        // Make pair available
        m_wallPortalPairStatus[wallPortal.PortalPair] = true;

        // Reset turn
        wallPortal.ResetPortalTurn();
        // Both portals reset their turn state before going back to the pool, so they start fresh
        // when they are reused.
        wallPortal.LinkedWallPortal.ResetPortalTurn();
        
        // Remove from list
        m_wallManager.AddWallToPool(wallPortal);
        m_wallManager.AddWallToPool(wallPortal.LinkedWallPortal);
        m_wallPortalList.Remove(wallPortal);
        m_wallPortalList.Remove(wallPortal.LinkedWallPortal);
    }
    public void LinkWallPortals(WallPortal portal1, WallPortal portal2)
    {
        // The link is set both ways, so either portal can find its partner.
        portal1.SetLinkedWallPortal(portal2);
        portal2.SetLinkedWallPortal(portal1);
    }
    #endregion WALL


    #region IN-GAME ITEM

    /// <summary>
    /// list must hold exactly two (direction, slot) entries, because portals has two elements and
    /// both are used after the loop. This coroutine never waits, so it finishes on its first step
    /// unless the board has no walls.
    /// </summary>
    private IEnumerator SpawnWallPortalsCoroutine(Vector2[] list, int pair)
    {
        if (!m_wallManager.HasWall)
        {
            yield break;
        }

        // Spawn exclusive power flash
        for (int i = 0; i < list.Length; i++)
        {
            // A power flash plays on each chosen wall before the wall is replaced.
            WallBase wall = m_bounceWalls[(int)list[i].x, (int)list[i].y];

            tk2dSprite powerFlash = EffectManager.Instance.GetWallPower();
            powerFlash.transform.localPosition = wall.transform.localPosition;
            powerFlash.transform.localRotation = wall.transform.localRotation;

            EffectManager.Instance.FlashSprite(powerFlash);
        }

        WallPortal[] portals = new WallPortal[2];
        for (int i = 0; i < list.Length; i++)
        {
            int dirIndex = (int)list[i].x;
            int wallIndex = (int)list[i].y;
            DIRECTION dir = (DIRECTION)dirIndex;

            // Spawn portal
            portals[i] = m_wallManager.GetWallPortalFromPool(dir, wallIndex);
            portals[i].transform.localPosition = m_wallManager.GetWallPosition(dir, wallIndex, WALL_TYPE.PORTAL);

            // Store to wall portal
            portals[i].SetAttachedWall(m_bounceWalls[dirIndex, wallIndex]);
            m_bounceWalls[dirIndex, wallIndex].SetAttachedWall(portals[i]);

            // Hide wall
            m_bounceWalls[dirIndex, wallIndex].gameObject.SetActive(false);
            m_bounceWalls[dirIndex, wallIndex] = portals[i];
        }

        // Set pair info
        portals[0].SetPortalPair(pair);
        portals[1].SetPortalPair(pair);
        LinkWallPortals(portals[0], portals[1]);
        m_wallPortalList.Add(portals[0]);
        m_wallPortalList.Add(portals[1]);
    }
    /// <summary>
    /// Flashes every bounce wall and then turns on its bounce boost, all in one step with no
    /// waiting.
    /// </summary>
    public IEnumerator BoostWallsBounce()
    {
        if (!m_wallManager.HasWall)
        {
            yield break;
        }

        // Spawn exclusive power flash
        // Instant
        int max = Mathf.Max(GameUtils.BOARD_WIDTH, GameUtils.BOARD_HEIGHT);
        for (int i = 0; i < 4; i++)
        {
            for (int n = 0; n < max; n++)
            {
                if (m_bounceWalls[i, n] != null && m_bounceWalls[i, n].WallType == WALL_TYPE.BOUNCE)
                {
                    tk2dSprite powerFlash = EffectManager.Instance.GetWallPower();
                    powerFlash.transform.localPosition = m_bounceWalls[i, n].transform.localPosition;
                    powerFlash.transform.localRotation = m_bounceWalls[i, n].transform.localRotation;

                    EffectManager.Instance.FlashSprite(powerFlash);
                }
            }
        }

        // turn on walls
        for (int i = 0; i < 4; i++)
        {
            for (int n = 0; n < max; n++)
            {
                if (m_bounceWalls[i, n] != null && m_bounceWalls[i, n].WallType == WALL_TYPE.BOUNCE)
                {
                    // The cast depends on walls whose type is BOUNCE being WallBounce objects.
                    WallBounce wall = (WallBounce)m_bounceWalls[i, n];
                    wall.SetIsBounceBoost(true);
                }
            }
        }
    }

    /// <summary>
    /// Flashes every bounce wall, waits 0.6 seconds, then fires one dagger from each bounce wall
    /// into the board. The daggers are moved as moving objects while the board is in the WALL_POWER
    /// state.
    /// </summary>
    public IEnumerator LaunchWallDaggers()
    {
        if (!m_wallManager.HasWall)
        {
            yield break;
        }

        // Spawn exclusive power flash
        int max = Mathf.Max(GameUtils.BOARD_WIDTH, GameUtils.BOARD_HEIGHT);
        for (int i = 0; i < 4; i++)
        {
            for (int n = 0; n < max; n++)
            {
                if (m_bounceWalls[i, n] != null && m_bounceWalls[i, n].WallType == WALL_TYPE.BOUNCE)
                {
                    tk2dSprite powerFlash = EffectManager.Instance.GetWallPower();
                    powerFlash.transform.localPosition = m_bounceWalls[i, n].transform.localPosition;
                    powerFlash.transform.localRotation = m_bounceWalls[i, n].transform.localRotation;

                    EffectManager.Instance.FlashSprite(powerFlash);
                }
            }
        }

        yield return new WaitForSeconds(0.6f);

        // turn on walls
        for (int i = 0; i < 4; i++)
        {
            for (int n = 0; n < max; n++)
            {
                if (m_bounceWalls[i, n] != null && m_bounceWalls[i, n].WallType == WALL_TYPE.BOUNCE)
                {
                    WallBounce wall = (WallBounce)m_bounceWalls[i, n];

                    // Launch dagger
                    DIRECTION dir = GameUtils.GetOppositeDirection(wall.Direction);
                    Dagger dagger = EffectManager.Instance.GetDagger();
                    dagger.Reset();
                    // The sorting layer depends on the side index, so daggers from different sides
                    // draw on layers 100 to 103.
                    dagger.SetSortingLayer(i + 100);

                    dagger.transform.localPosition = wall.transform.localPosition;
                    dagger.SetDefaultPosition(wall.transform.localPosition);
                    dagger.SetMoveDirection(dir);
                    // The dagger's step count is the wall's bounce count.
                    dagger.SetTotalSteps(wall.BounceCount);
                    dagger.SetGrid(wall.GetGrid(), false);
                    // The damage is half the player's base damage, truncated to an int, then
                    // rounded up. For example, a base of 7 gives 3.5, which becomes 4.
                    int damage = Mathf.CeilToInt((int)Singleton<UserPlayer>.Instance.UnitStat.m_baseDamage * 0.5f);
                    dagger.SetDamage(damage);
                    dagger.SetIsBoosted(wall.IsBounceBoost);

                    // Turn on moving object so it will behave just like a tile
                    MovingObject obj = new MovingObject();
                    obj.m_targetObject = dagger;

                    // A boosted dagger takes 0.01 per step instead of 0.02, so it moves twice as
                    // fast.
                    if (!dagger.IsBoosted)
                    {
                        obj.m_moveDuration = 0.02f;
                    }
                    else
                    {
                        obj.m_moveDuration = 0.01f;
                    }

                    Vector2 move = GameUtils.GetMoveFromDirection(dagger.MoveDirection);
                    
                    obj.m_moveX = (int)move.x;
                    obj.m_moveY = (int)move.y;
                    obj.m_startPos = dagger.transform.localPosition;

                    // Take grid with some overshoot
                    float tmpX = dagger.X + move.x * 1.5f;
                    float tmpY = dagger.Y + move.y * 1.5f;
                    obj.m_targetPos = GameUtils.GetTilePosition(tmpX, tmpY);
                    m_movingObjectList.Add(obj);
                }
            }
        }

        // The flag is cleared and the board state is switched only after every dagger has been
        // added to m_movingObjectList.
        m_isWallDaggerRefillTiles = false;
        SetBoardState(BOARD_STATE.WALL_POWER, true, true);
    }

    public void SpawnWallThorn(WallBase wall, int damage)
    {
        // Adding a thorn only makes it visible on the wall, with the given damage.
        wall.SetThornVisible(true, damage);
    }

    public void SetDropTileType(TILE_TYPE type)
    {
        m_dropTileType = type;
        // The highlight shows for any specific drop type and is hidden for ALL_TILES.
        if (type != TILE_TYPE.ALL_TILES)
        {
            m_dropfillHighlight.gameObject.SetActive(true);
        }
        else
        {
            m_dropfillHighlight.gameObject.SetActive(false);
        }
    }

    public void SummonFourRiders()
    {
        // Makes four clones of the alien on its cell. Each clone copies the alien's stats and is
        // sent off in one of the directions 0 to 3 as a moving object, and the board then switches
        // to the MOVING state.
        for (int i = 0; i < 4; i++)
        {
            Alien alien = (Alien)GetTileFromTileManager(TILE_TYPE.ALIEN, -1, false);
            alien.SetGrid(m_alien.Grid, true);
            alien.SetIsClone(true);
            alien.InitCloneAlienStat(m_alien);
            SetTileAsMovingObject(alien, (DIRECTION)i, MOVING_OBJECT_STATUS.NORMAL, false);
        }

        SetBoardState(BOARD_STATE.MOVING, false, true);
    }

    #endregion IN-GAME ITEM

    /// <summary>
    /// Scans rows from top to bottom. A multi-cell tile fills several cells, so it is added once
    /// for each cell it covers.
    /// </summary>
    public List<Tile> GetTilesByType(TILE_TYPE type)
    {
        List<Tile> result = new List<Tile>();

        for (int y = 0; y < GameUtils.BOARD_HEIGHT; y++)
        {
            for (int x = 0; x < GameUtils.BOARD_WIDTH; x++)
            {
                if (m_tiles[x, y] != null && m_tiles[x, y].TileType == type)
                {
                    result.Add(m_tiles[x, y]);
                }
            }
        }

        return result;
    }

    #region MANAGE TILE - Place, Destroy, Remove, Move

    public Tile GetTile(Vector2 grid)
    {
        return GetTile((int)grid.x, (int)grid.y);
    }

    /// <summary>
    /// Returns null when the cell is off the board. When the cell is empty, it falls back to
    /// m_lastInteractedTile if that tile's X and Y match, so a tile lifted off the grid can still
    /// be found there.
    /// </summary>
    public Tile GetTile(int x, int y)
    {
        if (GameUtils.IsTileWithinBoundary(x, y))
        {
            if (m_tiles[x, y] != null)
            {
                return m_tiles[x, y];
            }
            else if (m_lastInteractedTile != null && m_lastInteractedTile.X == x && m_lastInteractedTile.Y == y)
            {
                return m_lastInteractedTile;
            }
        }

        return null;
    }

    private void PlaceTile(Tile tile, int newX, int newY)
    {
        PlaceTile(tile, newX, newY, false);
    }

    /// <summary>
    /// A multi-cell tile is written into every cell of its Size, starting at its top-left cell. For
    /// example, a 2x2 tile at (3,1) fills (3,1), (4,1), (3,2) and (4,2). The footprint is not
    /// bounds-checked, and only the top-left cell is stored as the tile's grid.
    /// </summary>
    private void PlaceTile(Tile tile, int newX, int newY, bool updatePosition)
    {
        if (tile.Size == Vector2.one)
        {
            m_tiles[newX, newY] = tile;
        }
        else
        {
            int startX = newX;
            int startY = newY;

            // For tile size
            for (int i = 0; i < (int)tile.Size.y; i++)
            {
                for (int n = 0; n < (int)tile.Size.x; n++)
                {
                    int x = startX + n;
                    int y = startY + i;

                    m_tiles[x, y] = tile;
                }
            }
        }

        // Update grid
        tile.SetGrid(newX, newY, updatePosition);
    }

    /// <summary>
    /// Drops the tile from its type's bookkeeping and then sends it to the pool. It never touches
    /// m_tiles, so callers must clear the tile's cells themselves.
    /// </summary>
    private void DestroyTileObject(Tile tile, DESTROYED_EFFECT_TYPE type = DESTROYED_EFFECT_TYPE.DESTROY)
    {
        // Remove portal pair
        if (tile.TileType == TILE_TYPE.PORTAL)
        {
            TilePortal portal = (TilePortal)tile;

            // Remove references
            if (portal.LinkedPortal != null)
            {
                // The partner portal is unlinked and its pair set to -1, but it stays on the
                // board.
                portal.LinkedPortal.SetLinkedPortal(null, -1);
            }

            // Return pair power
            if (portal.PortalPair >= 0)
            {
                // The pair slot is freed only when the portal had a valid pair index.
                m_portalPairStatus[portal.PortalPair] = true;
            }
            m_portalList.Remove(portal);
        }
        // Remove tower
        else if (tile.TileType == TILE_TYPE.TOWER)
        {
            m_towerList.Remove((TileTower)tile);
        }
        // Remove jumper pair
        else if (tile.TileType == TILE_TYPE.JUMP)
        {
            TileJumper jumper = (TileJumper)tile;

            // Remove references
            if (jumper.LinkedJumper != null)
            {
                jumper.LinkedJumper.SetLinkedJumper(null, -1);
            }

            // Return pair power
            if (jumper.PairIndex >= 0)
            {
                m_tileJumperPairStatus[jumper.PairIndex] = true;
            }
            m_tileJumperList.Remove(jumper);
        }
        else if(tile.TileType == TILE_TYPE.MIMIC)
        {
            TileMimic mimic = (TileMimic)tile;
            m_tileMimicList.Remove(mimic);
        }

        tile.Destroy(type);
        // The position is reset to the origin before the tile goes back to the pool.
        tile.transform.localPosition = Vector2.zero;
        m_levelManager.AddTileToPool(tile);
    }

    private IEnumerator DestroyTileObjectCoroutine(Tile tile, DESTROYED_EFFECT_TYPE type, float delay)
    {
        // Waits for the delay and then runs the normal destroy, which lets an effect finish first.
        yield return new WaitForSeconds(delay);
        DestroyTileObject(tile, type);
    }

    /// <summary>
    /// Clears the tile's cells without destroying it. It is used when the object lives on, such as
    /// during collection or a move.
    /// </summary>
    private void RemoveTile(TileBase tile)
    {
        if (tile.Size == Vector2.one)
        {
            m_tiles[tile.X, tile.Y] = null;
        }
        else
        {
            int startX = tile.X;
            int startY = tile.Y;

            // For tile size
            for (int i = 0; i < (int)tile.Size.y; i++)
            {
                for (int n = 0; n < (int)tile.Size.x; n++)
                {
                    int x = startX + n;
                    int y = startY + i;

                    m_tiles[x, y] = null;
                }
            }
        }
    }

    public void DestroyTile(Vector2 grid, DESTROYED_EFFECT_TYPE type)
    {
        // No bounds check is made on grid. An empty cell passes null, which the next method
        // ignores.
        Tile tile = m_tiles[(int)grid.x, (int)grid.y];
        DestroyTile(tile, type);
    }

    public void DestroyTile(Tile tile, DESTROYED_EFFECT_TYPE type = DESTROYED_EFFECT_TYPE.DESTROY)
    {
        if (tile == null)
        {
            return;
        }

        DestroyTile(tile, tile.Size, type);
    }

    private void DestroyTile(Tile tile, Vector2 size, DESTROYED_EFFECT_TYPE type)
    {
        if (tile == null)
        {
            return;
        }

        // A single-cell tile is skipped if it is already destroyed or cannot be destroyed.
        if (size == Vector2.one)
        {
            if (tile.TileState != TILE_STATE.DESTROYED && tile.IsDestroyable)
            {
                m_tiles[tile.X, tile.Y] = null;
                DestroyTileObject(tile, type);
            }
        }
        else
        {
            // In the multi-cell branch, every occupied cell in the footprint is cleared and any
            // other tile found there is destroyed as well. IsDestroyable is not checked in this
            // branch.
            for (int i = tile.Y; i < tile.Y + (int)size.y; i++)
            {
                for (int n = tile.X; n < tile.X + (int)size.x; n++)
                {
                    if (m_tiles[n, i] != null)
                    {
                        if (m_tiles[n, i] != tile && m_tiles[n, i].TileState != TILE_STATE.DESTROYED)
                        {
                            DestroyTileObject(m_tiles[n, i], type);
                        }
                        m_tiles[n, i] = null;
                    }
                }
            }

            if (tile.TileState != TILE_STATE.DESTROYED)
            {
                DestroyTileObject(tile, type);
            }
        }
    }

    /// <summary>
    /// Clears an area of the given size, starting at (startX, startY). It skips ignoredTile, tiles
    /// that are already destroyed, and tiles that cannot be destroyed.
    /// </summary>
    private void DestroyTile(int startX, int startY, Vector2 size, Tile ignoredTile, DESTROYED_EFFECT_TYPE type = DESTROYED_EFFECT_TYPE.DESTROY)
    {
        for (int i = startY; i < startY + (int)size.y; i++)
        {
            for (int n = startX; n < startX + (int)size.x; n++)
            {
                if (m_tiles[n, i] != null && m_tiles[n, i] != ignoredTile && m_tiles[n, i].TileState != TILE_STATE.DESTROYED && m_tiles[n, i].IsDestroyable)
                {
                    // Destroy
                    DestroyTileObject(m_tiles[n, i], type);
                    m_tiles[n, i] = null;
                }
            }
        }
    }

    /// <summary>
    /// Clears the landing area first, leaving the moving tile itself. The grid is then updated at
    /// once, so it shows the new position before any animation ends.
    /// </summary>
    public void MoveToTargetTile(Tile tile, Vector2 target, bool animated = true)
    {
        // Destroy tiles at target position
        DestroyTile((int)target.x, (int)target.y, tile.Size, tile, DESTROYED_EFFECT_TYPE.DESTROY);

        if (animated)
        {
            // Animate plank sliding
            Vector2 targetPos = GameUtils.GetTilePosition(target);
            int distanceCount = 0;
            // The move distance is the gap along the changing axis. For example, moving from (2,5)
            // to (2,1) gives 4 times TILE_MOVE_DURATION.
            if (tile.X == (int)target.x)
            {
                distanceCount = Mathf.Abs(tile.Y - (int)target.y);
            }
            else
            {
                distanceCount = Mathf.Abs(tile.X - (int)target.x);
            }

            // OnTileFinishMoved is called only in the animated case.
            tile.transform.DOLocalMove(targetPos, TILE_MOVE_DURATION * distanceCount).OnComplete(() =>
            {
                OnTileFinishMoved(tile);
            });
        }

        // New position
        RemoveTile(tile);
        // PlaceTile is called without updatePosition, so a move that is not animated does not
        // change the transform here.
        PlaceTile(tile, (int)target.x, (int)target.y);
    }

    public void EditCollectibleProperties(Tile tile, COLLECTIBLE_TYPE type, WEAPON_TYPE weaponType, POTION_TYPE potionType)
    {
        // Any type other than POTION is treated as a weapon and cast to TileWeapon.
        if (type == COLLECTIBLE_TYPE.POTION)
        {
            TilePotion potion = (TilePotion)tile;
            potion.SetPotionType(potionType);
        }
        else
        {
            TileWeapon weapon = (TileWeapon)tile;
            weapon.SetWeaponType(weaponType);
        }
    }

    public Tile ModifyTile(Vector2 grid, TILE_TYPE type, int tag = -1)
    {
        // GetTile can fall back to m_lastInteractedTile, so that tile may be the one destroyed.
        // The destroy uses effect type NONE, so no destroy effect plays before the new tile
        // spawns.
        DestroyTile(GetTile(grid), DESTROYED_EFFECT_TYPE.NONE);
        return SpawnNewTile((int)grid.x, (int)grid.y, type, tag);
    }

    public IEnumerator ModifyTileCoroutine(Vector2 grid, TILE_TYPE type, int tag, float duration, bool isMorphing)
    {
        // A tile must exist at grid, because its transform sets where the effect appears.
        Tile tile = GetTile(grid);
        if (isMorphing)
        {
            EffectManager.Instance.ShowMorphEffect(tile.transform.localPosition, duration);
            yield return new WaitForSeconds(duration);
            ModifyTile(grid, type, tag);
        }
        else
        {
            // The non-morph path halves the duration. For example, a duration of 1 gives a 0.5
            // fade and a 0.5 wait before the tile changes.
            duration *= 0.5f;
            tk2dSprite eft = EffectManager.Instance.GetTileTransformFlash();
            eft.transform.localPosition = tile.transform.localPosition;
            EffectManager.Instance.FadeInOutSprite(eft, duration, true);
            yield return new WaitForSeconds(duration);
            ModifyTile(grid, type, tag);
        }
    }

    public TileLava SpawnLavaTile(Vector2 grid, int damagePercent)
    {
        DestroyTile(GetTile(grid), DESTROYED_EFFECT_TYPE.NONE);
        // The cast depends on SpawnNewTile returning a TileLava for the LAVA type.
        TileLava lava = (TileLava)SpawnNewTile((int)grid.x, (int)grid.y, TILE_TYPE.LAVA);
        lava.SetLavaDamagePercent(damagePercent);

        AudioManager.Instance.PlaySoundEffect(Audio.TILE_FIRE);

        return lava;
    }

    public TileTower SpawnRobotTower(Tile target, int dmg)
    {
        DestroyTile(target, DESTROYED_EFFECT_TYPE.NONE);
        // The tower is spawned at target's X and Y, read after target has been destroyed.
        TileTower tower = (TileTower)SpawnNewTile(target.X, target.Y, TILE_TYPE.TOWER);
        tower.SetTowerProperties(dmg);
        tower.SetIsActivated(true);
        // Adding the tower to m_towerList lets DestroyTileObject remove it again later.
        m_towerList.Add(tower);

        AudioManager.Instance.PlaySoundEffect(Audio.TILE_FIRE);

        return tower;
    }

    public void SwapTile(Tile tile1, Tile tile2)
    {
        // tile1's coordinates are saved before SetGrid overwrites them. Only one cell is written
        // for each tile, so this swap works for single-cell tiles.
        int tile1X = tile1.X;
        int tile1Y = tile1.Y;

        tile1.SetGrid(tile2.X, tile2.Y, true);
        m_tiles[tile2.X, tile2.Y] = tile1;

        tile2.SetGrid(tile1X, tile1Y, true);
        m_tiles[tile1X, tile1Y] = tile2;
    }
    #endregion MANAGE TILE - Place, Destroy, Remove, Move
}
