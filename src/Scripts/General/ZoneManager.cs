/*
 * Keeps a single persistent record of which world, zone and difficulty the player has selected,
 * and uses it to supply level counts, level data and asset names. Zone and difficulty are written
 * to PlayerPrefs by SetZone and read back by GetZone and GetZoneDifficulty, while world type,
 * level type and the selected color world live in fields. InitZoneManager has to finish before
 * level counts or offline level data are requested: online it fills a per-zone, per-difficulty
 * table of level totals from a Parse query, and offline it loads level assets from Resources. The
 * asset-name methods combine the current world type, zone and difficulty into sprite names or
 * resource paths. The ChangeTo methods call SetZone before setting the level type, because SetZone
 * always resets the level type to NORMAL.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse;

public class ZoneManager : MonoBehaviour
{
    /// <summary>
    /// Backing field for Instance, set either by the first object to run Awake or by the lazy scene
    /// lookup.
    /// </summary>
    static ZoneManager m_instance = null;
    /// <summary>
    /// Level totals indexed [zone, difficulty], filled only by the online branch of
    /// InitZoneManager; a zone with no matching query row keeps zeros.
    /// </summary>
    int[, ] m_zoneTotalLevels;
    /// <summary>
    /// TOTAL here and in m_newUnlockedDifficulty means no unlock is pending.
    /// </summary>
    ZONE_TYPE m_newUnlockedZone;
    ZONE_DIFFICULTY_TYPE m_newUnlockedDifficulty;
    /// <summary>
    /// Awake does not set this, so it holds the enum's default value until Reset or
    /// SetSelectedColorWorld runs.
    /// </summary>
    POWER_CARD_COLOR m_selectedColorWorld;
    List<LevelData> m_testLevelList;

    /// <summary>
    /// Offline level data: zone enum name, then a list indexed by difficulty value, then levels
    /// sorted by level index. Stays null unless the offline branch of InitZoneManager has run.
    /// </summary>
    Dictionary<string, List<List<LevelData>>> m_levelDataDict;
    List<LevelData> m_dailyLevelList;
    List<LevelData> m_colorLevelList;

    LEVEL_TYPE m_levelType;
    WORLD_TYPE m_worldType;

    /// <summary>
    /// Searches the scene on first access and can return null when no ZoneManager exists; a found
    /// object is kept alive across scene loads.
    /// </summary>
    public static ZoneManager Instance {
        get {
            if (m_instance == null) {
                m_instance = FindObjectOfType<ZoneManager>();

                //Tell unity not to destroy this object when loading a new scene!
                if (m_instance != null) {
                    DontDestroyOnLoad(m_instance.gameObject);
                }
            }
            return m_instance;
        }
    }

    void Awake()
    {
        // The second condition matters when the Instance getter has already found this object
        // before its Awake ran; it must still initialize.
        if (m_instance == null || m_instance == this) {
            //If I am the first instance, make me the Singleton
            m_instance = this;

            m_testLevelList = new List<LevelData>();
            m_dailyLevelList = new List<LevelData>();
            m_colorLevelList = new List<LevelData>();
            m_newUnlockedZone = ZONE_TYPE.TOTAL;
            m_newUnlockedDifficulty = ZONE_DIFFICULTY_TYPE.TOTAL;
            // The TOTAL members serve as counts, so only real zones and difficulties are valid
            // indices and TOTAL itself is out of range.
            m_zoneTotalLevels = new int[(int)ZONE_TYPE.TOTAL, (int)ZONE_DIFFICULTY_TYPE.TOTAL];
            m_levelDataDict = null;

            // Overwrites any zone saved in PlayerPrefs from an earlier session with TOTAL; world
            // type is left untouched because the zone is TOTAL.
            SetZone(ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL);

            DontDestroyOnLoad(this);
        }
        else
        {
            //If a Singleton already exists and you find
            //another reference in scene, destroy it!
            if(this != m_instance)
                Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// SetWorldType(NONE) must be called explicitly, because SetZone with TOTAL does not change the
    /// world type; the level type also ends up NORMAL.
    /// </summary>
    public void Reset()
    {
        m_selectedColorWorld = POWER_CARD_COLOR.TOTAL;
        SetZone(ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL);
        SetWorldType(WORLD_TYPE.NONE);
        ResetNewUnlock();
    }

    // Setter

    public void SetSelectedColorWorld(POWER_CARD_COLOR color)
    {
        m_selectedColorWorld = color;
    }

    public void SetNewUnlockZone(ZONE_TYPE zone)
    {
        m_newUnlockedZone = zone;
    }

    public void SetNewUnlockZoneDifficulty(ZONE_DIFFICULTY_TYPE type)
    {
        m_newUnlockedDifficulty = type;
    }

    public void ResetNewUnlock()
    {
        m_newUnlockedZone = ZONE_TYPE.TOTAL;
        m_newUnlockedDifficulty = ZONE_DIFFICULTY_TYPE.TOTAL;
    }

    // Zone Start Init

    public IEnumerator InitZoneManager(ParseQueryResults r = null)
    {
        // A caller can pass its own results object to inspect the query outcome afterwards;
        // otherwise a private one is created.
        if (ParseManager.Instance.GetIsOnline()) {
            if (r == null) {
                r = new ParseQueryResults();
            }
            // The query runs as a separate coroutine, and this loop yields once per frame until it
            // reports completion.
            StartCoroutine(ParseManager.Instance.QueryZoneData(r));
            while (!r.IsCompleted) {
                yield return null;
            }

            if (r.Success) {
                // Each row's ZoneName is matched against the enum names, and that zone's totals
                // are read from columns named after each difficulty. For example, a row named
                // "ZONE_2" fills m_zoneTotalLevels[2, d] for every difficulty d; rows with
                // unmatched names are ignored.
                foreach (ParseObject o in r.Results) {
                    string zoneName = o.Get<string>("ZoneName");

                    for (int zoneIndex = 0; zoneIndex < (int)ZONE_TYPE.TOTAL; zoneIndex++) {
                        if (zoneName == ((ZONE_TYPE)zoneIndex).ToString()) {
                            for (int diffIndex = 0; diffIndex < (int)ZONE_DIFFICULTY_TYPE.TOTAL; diffIndex++) {
                                string diffText = ((ZONE_DIFFICULTY_TYPE)diffIndex).ToString();
                                m_zoneTotalLevels[zoneIndex, diffIndex] = o.Get<int>(diffText);
                            }
                            break;
                        }
                    }
                }
                Debug.Log("Successully fetched Zone Data");
            } else {
                Debug.Log("Failed to fetched Zone Data");
            }
        } else {
            // Init Level Data Offline
            m_levelDataDict = new Dictionary<string, List<List<LevelData>>>();
            for (int zoneIndex = 0; zoneIndex < (int)ZONE_TYPE.TOTAL; zoneIndex++) {
                string zoneName = ((ZONE_TYPE)zoneIndex).ToString();
                List<List<LevelData>> levelList = new List<List<LevelData>>();
                for (int typeIndex = 0; typeIndex < (int)ZONE_DIFFICULTY_TYPE.TOTAL; typeIndex++) {
                    string levelType = ((ZONE_DIFFICULTY_TYPE)typeIndex).ToString();

                    // Loads from a path built from enum names, for example
                    // "LevelData/ZONE_2/EXTREME", then sorts so that list position follows level
                    // index.
                    List<LevelData> tmp_levelList = FileUtils.LoadAllDataFromResources<LevelData>("LevelData/" + zoneName + "/" + levelType);
                    tmp_levelList.Sort(LevelData.SortByLevelIndex());
                    levelList.Add(tmp_levelList);
                }
                // Zone enum names are distinct, so Add never sees a duplicate key here.
                m_levelDataDict.Add(zoneName, levelList);
            }

            m_dailyLevelList = FileUtils.LoadAllDataFromResources<LevelData>("LevelData/DAILY");
            m_dailyLevelList.Sort(LevelData.SortByLevelIndex());

            // Unlike the other lists, this one is not sorted, so _GetOfflineColorLevelData returns
            // whichever asset loads first.
            m_colorLevelList = FileUtils.LoadAllDataFromResources<LevelData>("LevelData/COLOR");

            Debug.Log("Loaded Level Data");
        }

        // Test levels are loaded whether the game is online or offline.
        yield return StartCoroutine(FetchTestLevelData());
    }

    /// <summary>
    /// Loads synchronously; it is written as a coroutine only so that InitZoneManager can yield on
    /// it.
    /// </summary>
    public IEnumerator FetchTestLevelData()
    {
        m_testLevelList = FileUtils.LoadAllDataFromResources<LevelData>("LevelData/ZONE_TEST");
        Debug.Log("Loaded Test Level Data");
        yield break;
    }

    // Background / Background Image

    public string GetInGameBackgroundSpriteName()
    {
        string spriteName = string.Empty;

        // Main World or Parallel World
        if (GetWorldType() == WORLD_TYPE.MAIN_WORLD || GetWorldType() == WORLD_TYPE.PARALLEL_WORLD) {
            ZONE_TYPE zone = GetZone();
            ZONE_DIFFICULTY_TYPE diff = GetZoneDifficulty();
            switch (zone) {
                case ZONE_TYPE.ZONE_0:
                // ZONE_0 and ZONE_1 share the same zone-1 assets here and in the other name
                // lookups.
                case ZONE_TYPE.ZONE_1:
                    spriteName = "z01_planet_bg";
                    break;
                case ZONE_TYPE.ZONE_2:
                    spriteName = "z02_planet_bg";
                    break;
                case ZONE_TYPE.ZONE_3:
                    spriteName = "z03_planet_bg";
                    break;
                case ZONE_TYPE.ZONE_4:
                    spriteName = "z04_planet_bg";
                    break;
                case ZONE_TYPE.ZONE_5:
                    spriteName = "z05_planet_bg";
                    break;
                case ZONE_TYPE.ZONE_6:
                    spriteName = "z06_planet_bg";
                    break;
            }

            // A zone with no case, such as TOTAL, leaves the name empty, so only the suffix or the
            // bare folder path is returned.
            if (diff == ZONE_DIFFICULTY_TYPE.EXTREME) {
                spriteName += "_hell";
            }
        // Daily World
        } else if (GetWorldType() == WORLD_TYPE.DAILY_WORLD) {
            spriteName = "z01_mid_planet_bg";
        // Color World
        } else if (GetWorldType() == WORLD_TYPE.COLOR_WORLD) {
            spriteName = "color_planet_bg";
        // Event World
        } else if (GetWorldType() == WORLD_TYPE.EVENT_WORLD) {
            spriteName = "robotship_christmas_bg";
        // Others (may be not supported fornow)
        } else {
            spriteName = "color_planet_bg";
            Debug.LogWarning(GetWorldType() + ": Map background material not found!");
        }

        return "Background/GameBackground/" + spriteName;
    }

    /// <summary>
    /// Outside the main and parallel worlds, the name stays empty: short form returns "" and long
    /// form returns only the folder path.
    /// </summary>
    public string GetPlanetMapMaterialName(bool isShortName)
    {
        string materialName = string.Empty;

        // Main World or Parallel World
        if (GetWorldType() == WORLD_TYPE.MAIN_WORLD || GetWorldType() == WORLD_TYPE.PARALLEL_WORLD) {
            ZONE_TYPE zone = GetZone();
            ZONE_DIFFICULTY_TYPE diff = GetZoneDifficulty();
            switch (zone) {
                case ZONE_TYPE.ZONE_0:
                case ZONE_TYPE.ZONE_1:
                    materialName = "mat_bg01_map";
                    break;
                case ZONE_TYPE.ZONE_2:
                    materialName = "mat_bg02_map";
                    break;
                case ZONE_TYPE.ZONE_3:
                    materialName = "mat_bg03_map";
                    break;
                case ZONE_TYPE.ZONE_4:
                    materialName = "mat_bg04_map";
                    break;
                case ZONE_TYPE.ZONE_5:
                    materialName = "mat_bg05_map";
                    break;
                case ZONE_TYPE.ZONE_6:
                    materialName = "mat_bg06_map";
                    break;
                // This branch also catches TOTAL, for example when the world type says MAIN_WORLD
                // but no zone is saved.
                default:
                    materialName = "mat_bg01_map";
                    Debug.LogWarning("Material for this map is not defined");
                    break;
            }
            if (diff == ZONE_DIFFICULTY_TYPE.EXTREME) {
                materialName += "_ex";
            }
        // Others (may be not supported for now)
        } else {
            Debug.LogWarning(GetWorldType().ToString() + " planet map material not found!");
        }

        if (isShortName) {
            return materialName;
        }

        return "Background/MapBackground/" + materialName;
    }

    /// <summary>
    /// Builds a name without a folder prefix; for example, ZONE_2 at a non-extreme difficulty with
    /// isUpDir true gives "z02_map_tile_up".
    /// </summary>
    public string GetPlanetMapTileSpriteName(bool isUpDir)
    {
        string spriteName = string.Empty;

        // Main World or Parallel World
        if (GetWorldType() == WORLD_TYPE.MAIN_WORLD || GetWorldType() == WORLD_TYPE.PARALLEL_WORLD) {
            ZONE_TYPE zone = GetZone();
            ZONE_DIFFICULTY_TYPE diff = GetZoneDifficulty();
            switch (zone) {
                case ZONE_TYPE.ZONE_0:
                case ZONE_TYPE.ZONE_1:
                    spriteName = "z01_map";
                    break;
                case ZONE_TYPE.ZONE_2:
                    spriteName = "z02_map";
                    break;
                case ZONE_TYPE.ZONE_3:
                    spriteName = "z03_map";
                    break;
                case ZONE_TYPE.ZONE_4:
                    spriteName = "z04_map";
                    break;
                case ZONE_TYPE.ZONE_5:
                    spriteName = "z05_map";
                    break;
                case ZONE_TYPE.ZONE_6:
                    spriteName = "z06_map";
                    break;
                default:
                    spriteName = "z01_map_tile";
                    Debug.LogWarning("Material for this map is not defined");
                    break;
            }

            if (diff == ZONE_DIFFICULTY_TYPE.EXTREME) {
                spriteName += "_hell_tile";
            } else {
                spriteName += "_tile";
            }
        // Others (may be not supported for now)
        } else {
            Debug.LogWarning(GetWorldType() + " map tile not found!");
        }

        // The direction suffix is appended in every world, so non-main worlds return just "_up" or
        // "_down".
        if (isUpDir) {
            spriteName += "_up";
        } else {
            spriteName += "_down";
        }

        return spriteName;
    }

    // Level / Map

    public static string GetMapDataName(ZONE_TYPE zone)
    {
        // Uses the enum's numeric value, so ZONE_3 becomes "map_data_3".
        return "map_data_" + ((int)zone);
    }

    // Title

    public static string GetZoneTitle(WORLD_TYPE world, ZONE_TYPE zone = ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE type = ZONE_DIFFICULTY_TYPE.TOTAL) 
    {
        string keyId = string.Empty;

        if (world == WORLD_TYPE.MAIN_WORLD || world == WORLD_TYPE.PARALLEL_WORLD) {
            if (zone != ZONE_TYPE.TOTAL) {
                // The two numbers are joined with no separator, so zone 2 with difficulty 1 gives
                // the key "planet_21".
                keyId = "planet_" + ((int)zone) + ((int)type);
            } else {
                Debug.LogWarning("Zone shouldn't be TOTAL in Main World!");
            }
        } else if (world == WORLD_TYPE.DAILY_WORLD) {
            // Daily event levels below 2 each have their own key, such as "planet_daily_1"; every
            // higher level shares "planet_daily".
            if (ParseManager.Instance.GetDailyEventLevel() < 2) {
                keyId = "planet_daily_" + ParseManager.Instance.GetDailyEventLevel().ToString();
            } else {
                keyId = "planet_daily";
            }
        } else if (world == WORLD_TYPE.COLOR_WORLD) {
            keyId = "planet_color";
        } else if (world == WORLD_TYPE.EVENT_WORLD) {
            keyId = string.Format("planet_event_{0}", EventLevelManager.Instance.GetEventId());
        } else {
            Debug.LogWarning(world + " not found!");
        }

        // When a branch above only logs a warning, keyId is still empty at this point.
        return Language.Get(keyId, "Planet");
    }

    /// <summary>
    /// Returns an empty string for any zone without a sprite, including TOTAL.
    /// </summary>
    public static string GetPlanetSpriteName(ZONE_TYPE zone)
    {
        switch (zone) {
            case ZONE_TYPE.ZONE_0:
            case ZONE_TYPE.ZONE_1:
                return "z01_planet";
            case ZONE_TYPE.ZONE_2:
                return "z02_planet";
            case ZONE_TYPE.ZONE_3:
                return "z03_planet";
            case ZONE_TYPE.ZONE_4:
                return "z04_planet";
            case ZONE_TYPE.ZONE_5:
                return "z05_planet";
            case ZONE_TYPE.ZONE_6:
                return "z06_planet";
            default:
                Debug.LogWarning(zone + " isn't available!");
                break;
        }
        return string.Empty;
    }

    public ZONE_TYPE GetZone()
    {
        // -1 is returned only when nothing was ever saved; a stored TOTAL comes back as TOTAL. Any
        // non-negative stored value is cast with no range check.
        int zoneId = PlayerPrefs.GetInt("player_zone_type", -1);
        if (zoneId >= 0) {
            return (ZONE_TYPE)zoneId;
        }
        else {
            return ZONE_TYPE.TOTAL;
        }
    }
        
    public ZONE_DIFFICULTY_TYPE GetZoneDifficulty()
    {
        int diffId = PlayerPrefs.GetInt("player_zone_difficulty", -1);
        if (diffId >= 0) {
            return (ZONE_DIFFICULTY_TYPE)diffId;
        }
        else {
            return ZONE_DIFFICULTY_TYPE.TOTAL;
        }
    }

    public string GetZoneTitle()
    {
        return GetZoneTitle(GetWorldType(), GetZone(), GetZoneDifficulty());
    }

    public string GetStageName(int levelIndex)
    {
        // Displayed numbers are one-based: levelIndex 0 is formatted as stage 1.
        return string.Format(Language.Get("planet_stage_name", "Planet"), levelIndex + 1); 
    }

    public string GetColorStageName(POWER_CARD_COLOR color)
    {
        string colorName = PowerCardFactory.GetColorNameInText(color);
        return string.Format(Language.Get("planet_color_district", "Planet"), colorName);
    }

    // Getter

    public ZONE_TYPE GetNewUnlockedZone()
    {
        return m_newUnlockedZone;
    }

    public ZONE_DIFFICULTY_TYPE GetNewUnlockedDifficulty()
    {
        return m_newUnlockedDifficulty;
    }

    public LEVEL_TYPE GetCurrentLevelType()
    {
        return m_levelType;
    }

    public POWER_CARD_COLOR GetSelectedColorWorld()
    {
        return m_selectedColorWorld;
    }

    public WORLD_TYPE GetWorldType()
    {
        return m_worldType;
    }

    public int GetZoneTotalLevels(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type)
    {
        // Requires a real zone and difficulty. Online it reads the fetched table, and offline it
        // counts the loaded list, so it needs the matching InitZoneManager branch to have run.
        if (ParseManager.Instance.GetIsOnline()) {
            return m_zoneTotalLevels[(int)zone, (int)type];
        } else {
            List<List<LevelData>> levelList = m_levelDataDict[zone.ToString()];
            return levelList[(int)type].Count;
        }
    }

    // Class Functions

    public void ChangeToDailyEventZone()
    {
        // SetZone comes first because it resets m_levelType to NORMAL; setting DAILY afterwards
        // makes it stick. The two methods below follow the same order.
        SetZone(ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL);
        SetWorldType(WORLD_TYPE.DAILY_WORLD);
        m_levelType = LEVEL_TYPE.DAILY;
    }

    public void SetZone(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type)
    {
        // Every call, including the ones from the ChangeTo methods, starts from NORMAL.
        m_levelType = LEVEL_TYPE.NORMAL;

        // Only a real zone forces MAIN_WORLD, so PARALLEL_WORLD has to be set with SetWorldType
        // after this call.
        if (zone != ZONE_TYPE.TOTAL) {
            SetWorldType(WORLD_TYPE.MAIN_WORLD);
        }

        // Saved to PlayerPrefs rather than a field, so the selection is read back from there by
        // GetZone and persists between sessions.
        PlayerPrefs.SetInt("player_zone_type", (int)zone);
        PlayerPrefs.SetInt("player_zone_difficulty", (int)type);
    }

    public void ChangeToColorPlanet()
    {
        SetZone(ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL);
        SetWorldType(WORLD_TYPE.COLOR_WORLD);
        m_levelType = LEVEL_TYPE.COLOR;
    }

    public void ChangeToEventPlanet()
    {
        SetZone(ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL);
        SetWorldType(WORLD_TYPE.EVENT_WORLD);
        m_levelType = LEVEL_TYPE.EVENT;
    }

    public void SetWorldType(WORLD_TYPE type)
    {
        m_worldType = type;
    }

    /// <summary>
    /// Offline only; index is a position in the list sorted by level index, not the m_levelIndex
    /// value itself.
    /// </summary>
    public LevelData _GetOfflineLevelData(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type, int index)
    {
        List<List<LevelData>> levelList = m_levelDataDict[zone.ToString()];
        return levelList[(int)type][index];
    }

    public LevelData _GetOfflineDailyLevelData()
    {
        int playerLevel = ParseManager.Instance.GetDailyPlayerLevel();
        Debug.Log("Getting Daily - Player Level: " + playerLevel);
        // Returns the first level whose inclusive range [m_fromLevel, m_toLevel] contains the
        // player level. For example, level 12 against ranges 1–10 and 11–20 matches the second; if
        // no range matches, it returns null.
        for (int i = 0; i < m_dailyLevelList.Count; i++) {
            if (playerLevel >= m_dailyLevelList[i].m_fromLevel && playerLevel <= m_dailyLevelList[i].m_toLevel) {
                return m_dailyLevelList[i];
            }
        }
        Debug.LogError("Couldn't find matching Daily Event for Level " + playerLevel);
        return null;
    }

    public LevelData _GetOfflineColorLevelData()
    {
        return m_colorLevelList[0];
    }

    /// <summary>
    /// Looks up by position in load order, since the test list is never sorted; compare with the
    /// next method, which matches on m_levelIndex.
    /// </summary>
    public LevelData _GetTestLevelDataByIndex(int levelIndex)
    {
        return m_testLevelList[levelIndex];
    }

    public LevelData _GetTestLevelDataByLevelIndex(int levelIndex)
    {
        // Linear search; returns the first entry with this level index, or null after logging an
        // error.
        for (int i = 0; i < m_testLevelList.Count; i++) {
            if (m_testLevelList[i].m_levelIndex == levelIndex) {
                return m_testLevelList[i];
            }
        }
        Debug.LogError("Test Level Index " + levelIndex + " not found!");
        return null;
    }

    public int _GetTotalTestLevels()
    {
        return m_testLevelList.Count;
    }
}
