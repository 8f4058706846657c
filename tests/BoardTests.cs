/*
 * Tests BoardManager's swipe, combat and wave rules on a hand-laid 7x7 board, without loading a
 * real level. Build loads a scene that creates the camera and managers. It then fills
 * BoardManager's and LevelManager's private state by reflection and hooks up the manager and alien
 * callbacks by name. A second, additive scene creates the tiles, and a final pass places them,
 * gives them stats and puts the board in PLAYER state. Swipe starts a move and steps the engine
 * until the move ends. The wave and game-over callbacks write into fields that Run polls. Dispose
 * puts back the global alien and loot data that Build replaces.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The board's rules through BoardManager on a 7x7 board laid out by hand: rows top first, '.' a plain tile,
// '>' '<' '^' 'v' arrows, 'A' the alien (10 damage), 'm' a weak robot (5 HP), 'M' a strong robot (50 HP, 5 damage), 'S' a stone;
// a row ending in '|' has a bounce wall (bounce count 1) on its right.
public class BoardTests : IDisposable
{
    /// <summary>
    /// Instance members of any visibility; Set adds DeclaredOnly so that it can check one class at
    /// a time.
    /// </summary>
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    BoardManager m_board;
    LevelManager m_level;
    /// <summary>
    /// Null until GameOverCallback fires, then true for a win and false for a loss; tests wait with
    /// Run(() =&gt; m_won != null).
    /// </summary>
    bool? m_won;
    /// <summary>
    /// Stays -1 until NewWaveCallback reports a wave number, so a wait on m_newWave &gt;= 0 ends
    /// only once a wave has started.
    /// </summary>
    int m_newWave = -1;
    /// <summary>
    /// Read in the constructor, before Build overwrites the global alien and loot data, so that
    /// Dispose can restore them.
    /// </summary>
    readonly AlienData m_keptAlien = Singleton<UserPlayer>.Instance.AlienData;
    readonly LootCollectionData m_keptLoot = Global.LootCollectionData;

    // The game's own data, as another test may have loaded it, comes back
    public void Dispose()
    {
        // When no alien data was kept, the one Build set stays in place; loot data is restored
        // either way.
        if (m_keptAlien != null) Singleton<UserPlayer>.Instance.SetAlienData(m_keptAlien);
        Global.LootCollectionData = m_keptLoot;
    }

    /// <summary>
    /// Walks from the object's runtime type up through its base types. A private field declared on
    /// a base class is not returned through the derived type, so each class is asked with
    /// DeclaredOnly. If no class in the chain declares the field, MissingFieldException fails the
    /// test at once.
    /// </summary>
    static void Set(object o, string field, object value)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, All | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(o, value); return; }
        }
        throw new MissingFieldException(o.GetType().Name, field);
    }

    /// <summary>
    /// Subscribes m_board's method of the same name as the event, so the handler name must match
    /// the event name and its signature the event's delegate type; otherwise CreateDelegate throws.
    /// m_board must already be set.
    /// </summary>
    void Wire(object source, string name)
    {
        EventInfo e = source.GetType().GetEvent(name);
        e.AddEventHandler(source, Delegate.CreateDelegate(e.EventHandlerType, m_board, name));
    }

    /// <summary>
    /// Creates a new GameObject named after the component type and returns the component added to
    /// it.
    /// </summary>
    static T Root<T>() where T : Component { return new GameObject(typeof(T).Name).AddComponent<T>(); }

    /// <summary>
    /// Every tile object gets a tk2dSprite, added before the tile component itself.
    /// </summary>
    static T NewTile<T>() where T : Tile
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.AddComponent<tk2dSprite>();
        return go.AddComponent<T>();
    }

    /// <summary>
    /// rows lists seven strings, top row first; waves sets the level's total waves and alienHP the
    /// alien's health. The steps run in order: the manager scene loads first, the private state is
    /// filled next, the tile scene loads, and then the tiles are placed.
    /// </summary>
    void Build(int waves, int alienHP, params string[] rows)
    {
        // Fresh global alien and loot data for the board; the previous values come back in
        // Dispose.
        Singleton<UserPlayer>.Instance.SetAlienData(new AlienData { m_spriteName = "alien_1" });
        Global.LootCollectionData = new LootCollectionData();
        LevelManager level = null;
        // level and m_board are only assigned once this scene loads and the engine steps a frame.
        SceneManager.Register(95, "Board", () =>
        {
            Root<Camera>().gameObject.tag = "MainCamera";
            Root<EffectManager>();
            Root<AudioManager>();
            level = Root<LevelManager>();
            m_board = Root<BoardManager>();
        });
        SceneManager.LoadScene(95);
        // One frame lets scene 95 load, so that m_board and level exist before anything below
        // touches them.
        EngineLoop.Step();

        List<Stack<Tile>> pools = new List<Stack<Tile>>();
        // One stack per TILE_TYPE below TOTAL. The TILE stack gets 49 plain tiles, one for each
        // cell of the 7x7 board.
        for (int i = 0; i < (int)TILE_TYPE.TOTAL; i++) pools.Add(new Stack<Tile>());
        for (int i = 0; i < 49; i++) pools[(int)TILE_TYPE.TILE].Push(NewTile<Tile>());
        Set(level, "m_tilePools", pools);
        Set(level, "m_levelData", new LevelData { m_totalWaves = waves });
        m_level = level;
        // The first manager reference is left null; only the level manager is given.
        m_board.SetManagerReferences(null, level);
        m_board.m_alien.InitAlienStat();
        // The alien gets the requested health and 10 damage per hit.
        m_board.m_alien.SetStat(alienHP, 10);
        m_board.SetDropTileType(TILE_TYPE.TILE);
        m_board.NewWaveCallback += (wave, last) => m_newWave = wave;
        m_board.m_monsterManager.SetReferences(m_board);
        m_board.GameOverCallback += win => m_won = win;
        // The handlers that InitBoardManager hangs on the managers and the alien
        Wire(m_board.m_monsterManager, "MonsterAttackAlienCallback");
        Wire(m_board.m_monsterManager, "MonsterAttackMonsterCallback");
        Wire(m_board.m_monsterManager, "MonstersRemoveCallback");
        Wire(m_board.m_weaponManager, "MonsterDestroyedCallback");
        Wire(m_board.m_alien, "AlienDiedCallback");

        // Indexed [x, y], with x the column from the left and y the row from the bottom.
        Tile[,] tiles = new Tile[7, 7];
        Set(m_board, "m_tiles", tiles);
        // The first index is a DIRECTION value and the second a row or column; only the RIGHT
        // entries are filled here.
        WallBase[,] walls = new WallBase[4, 7];
        Set(m_board, "m_bounceWalls", walls);
        // Each list field gets a new empty instance of its declared type, which must have a
        // parameterless constructor.
        foreach (string f in new[] { "m_movingTileList", "m_movingObjectList", "m_hitMonsterList", "m_trapperList", "m_activePowerMonsterList", "m_towerList", "m_portalList", "m_wallPortalList", "m_tileJumperList", "m_tileMimicList" })
        {
            FieldInfo fi = typeof(BoardManager).GetField(f, All);
            fi.SetValue(m_board, Activator.CreateInstance(fi.FieldType));
        }
        // Both arrays hold one slot per TILE_TYPE below TOTAL.
        Set(m_board, "m_travelledTiles", new int[(int)TILE_TYPE.TOTAL]);
        Set(m_board, "m_refillTileStates", new bool[(int)TILE_TYPE.TOTAL]);

        // The tiles come in as a scene's objects, so that the robots get their bars and labels
        SceneManager.Register(96, "Tiles", () =>
        {
            for (int y = 0; y < 7; y++)
            {
                // Rows are listed top first but y counts from the bottom, so y = 0 reads rows[6].
                // Removing spaces turns "A . m . . M ." (rows[3], so y = 3) into "A.m..M.", which
                // puts A at x = 0, m at x = 2 and M at x = 5.
                string row = rows[6 - y].Replace(" ", "");
                for (int x = 0; x < 7; x++)
                {
                    switch (row[x])
                    {
                        // 'A' places the board's own alien object instead of a new tile.
                        case 'A': tiles[x, y] = m_board.m_alien; break;
                        case 'm': case 'M': tiles[x, y] = NewTile<TileMonster>(); break;
                        case 'S': tiles[x, y] = NewTile<TileObstacle>(); break;
                        case '>': case '<': case '^': case 'v': tiles[x, y] = NewTile<TileDirection>(); break;
                        // '.' and any other unlisted character become a plain tile.
                        default: tiles[x, y] = NewTile<Tile>(); break;
                    }
                }
                // After spaces are removed, "A . . . . . . |" has '|' as its eighth character.
                if (row.EndsWith("|"))
                {
                    GameObject go = new GameObject("WallBounce");
                    go.AddComponent<tk2dSprite>();
                    walls[(int)DIRECTION.RIGHT, y] = go.AddComponent<WallBounce>();
                }
            }
        });
        // Loaded additively, so the cameras and managers from scene 95 stay loaded.
        SceneManager.LoadScene(96, LoadSceneMode.Additive);
        EngineLoop.Step();

        // A second pass, run after the tile scene has loaded, parents each tile, activates it,
        // sets its grid position and applies its stats or direction.
        for (int y = 0; y < 7; y++)
        {
            string row = rows[6 - y].Replace(" ", "");
            for (int x = 0; x < 7; x++)
            {
                Tile tile = tiles[x, y];
                tile.transform.parent = m_board.m_tileRoot;
                tile.SetTileState(TILE_STATE.ACTIVE);
                tile.SetGrid(x, y, true);
                if (tile is TileMonster)
                {
                    ((TileMonster)tile).SetStat(row[x] == 'm' ? 5 : 50, 5);
                    // Registered with the monster manager, so MonsterCount includes it.
                    m_board.m_monsterManager.AddMonster((TileMonster)tile);
                }
                else if (tile is TileDirection)
                {
                    ((TileDirection)tile).SetDirection(row[x] == '>' ? DIRECTION.RIGHT : row[x] == '<' ? DIRECTION.LEFT : row[x] == '^' ? DIRECTION.UP : DIRECTION.DOWN);
                }
            }
            // Rows without a wall hold null, and casting null gives null.
            WallBounce wall = (WallBounce)walls[(int)DIRECTION.RIGHT, y];
            if (wall != null)
            {
                // The wall spans a 7x7 board, faces right and sits on row y.
                wall.SetSize(7, 7);
                wall.SetWallDirection(DIRECTION.RIGHT);
                wall.SetIndex(y);
                wall.SetWallBounceCount(1);
            }
        }
        // MoveAlien is called while the board is in PLAYER state.
        Set(m_board, "m_boardState", BOARD_STATE.PLAYER);
    }

    /// <summary>
    /// Steps frames until the condition holds or 600 frames pass. Running out of frames does not
    /// fail anything itself; the assertions that follow do.
    /// </summary>
    void Run(Func<bool> until)
    {
        for (int i = 0; i < 600 && !until(); i++) EngineLoop.Step();
    }

    /// <summary>
    /// Returns once the board has left MOVING, or after 600 frames.
    /// </summary>
    void Swipe(DIRECTION dir)
    {
        m_board.MoveAlien(dir);
        Run(() => m_board.BoardState != BOARD_STATE.MOVING);
    }

    [Fact]
    public void SwipeRunsOverTilesToTheWallAndTurnsOnArrows()
    {
        Build(1, 100,
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .",
              ". A . . ^ . .",
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .");
        // From (1,3) the alien runs right to the up arrow at (4,3), turns and stops at the top
        // edge at (4,6). Cells it passed, such as (2,3) and (4,5), are left empty, while (5,3)
        // beyond the arrow keeps its tile.
        Swipe(DIRECTION.RIGHT);
        Assert.Equal(new Vector2(4, 6), m_board.Alien.Grid);
        Assert.Null(m_board.Tiles[2, 3]);
        Assert.Null(m_board.Tiles[4, 5]);
        Assert.NotNull(m_board.Tiles[5, 3]);
    }

    [Fact]
    public void ABounceWallSendsTheAlienBackItsBounceCountAndOne()
    {
        Build(1, 100,
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .",
              "A . . . . . . |",
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . M");
        Swipe(DIRECTION.RIGHT);
        // Starting at (0,3), the alien moves right toward the wall on row 3 and ends at (5,3). The
        // strong robot in the corner is not on its path.
        Assert.Equal(new Vector2(5, 3), m_board.Alien.Grid);
    }

    [Fact]
    public void TheAlienKillsAWeakRobotOnItsWayAndStopsAtAStrongOne()
    {
        Build(1, 100,
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .",
              "A . m . . M .",
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .");
        // The robot is read before the swipe so its health can still be checked after the move
        // changes the board.
        TileMonster strong = (TileMonster)m_board.Tiles[5, 3];
        Swipe(DIRECTION.RIGHT);
        // The weak robot at (2,3) dies to one 10-damage hit (5 HP) and its cell empties. The alien
        // stops at (4,3) next to the strong robot, which drops from 50 to 40 and is the one
        // monster left.
        Assert.Equal(new Vector2(4, 3), m_board.Alien.Grid);
        Assert.Null(m_board.Tiles[2, 3]);
        Assert.Equal(1, m_board.m_monsterManager.MonsterCount);
        Assert.Equal(40, strong.Health);
    }

    [Fact]
    public void AStoneStopsTheAlienAndBreaks()
    {
        Build(1, 100,
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .",
              "A . . S . . M",
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .");
        Tile stone = m_board.Tiles[3, 3];
        Swipe(DIRECTION.RIGHT);
        // The alien stops at (2,3), just before the stone at (3,3), and the stone ends DESTROYED.
        Assert.Equal(new Vector2(2, 3), m_board.Alien.Grid);
        Assert.Equal(TILE_STATE.DESTROYED, stone.TileState);
    }

    [Fact]
    public void KillingTheWaveBringsTheNextWave()
    {
        Build(2, 100,
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .",
              "A . m . . . .",
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .");
        Swipe(DIRECTION.RIGHT);
        // With two waves, killing the only robot leads NewWaveCallback to report wave 1, and the
        // level's CurrentWave matches it; no game-over has fired.
        Run(() => m_newWave >= 0);
        Assert.Equal(1, m_newWave);
        Assert.Equal(1, m_level.CurrentWave);
        Assert.Null(m_won);
    }

    [Fact]
    public void KillingTheLastWaveWins()
    {
        Build(1, 100,
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .",
              "A . m . . . .",
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .");
        Swipe(DIRECTION.RIGHT);
        // With one wave, killing the only robot ends the game as a win and leaves the board in
        // GAME_END.
        Run(() => m_won != null);
        Assert.True(m_won);
        Assert.Equal(BOARD_STATE.GAME_END, m_board.BoardState);
    }

    [Fact]
    public void TheAlienKilledByTheRobotsLoses()
    {
        // The alien's 3 health is below the strong robot's 5 damage, so a single attack leaves it
        // dead and the game lost.
        Build(1, 3,
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .",
              "A . M . . . .",
              ". . . . . . .",
              ". . . . . . .",
              ". . . . . . .");
        Swipe(DIRECTION.RIGHT);
        Run(() => m_won != null);
        Assert.False(m_won);
        Assert.True(m_board.Alien.IsDied);
    }
}
