/*
 * Checks that the game's resource data loads and holds together. Global data is checked after
 * InitOfflineGlobalGameData. Level files are checked for every zone and difficulty, plus the
 * daily, color and test sets, along with each zone's background map. Each language file must have
 * the same sheets and keys as English. Sheets reads a language file as sheet name → key → text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xunit;

public class DataTests
{
    [Fact]
    public void GlobalDataLoadsFromResources()
    {
        Global.InitOfflineGlobalGameData();

        // The first dimension of the parallel unlock table has 7 entries.
        Assert.Equal(7, Global.GameData.m_parallelUnlockCount.GetLength(0));
        Assert.NotEmpty(Global.MonsterDataList);
        // The first entries must deserialise as these concrete power types.
        Assert.IsType<MonsterActivePower>(Global.MonsterActivePowerList[0]);
        Assert.IsType<MonsterPassivePower>(Global.MonsterPassivePowerList[0]);
        Assert.All(Global.PlayerPowerList, p => Assert.NotNull(p.m_powerAtt));
        Assert.NotNull(Global.ShopCollectionData.GetVIPBundleData());
        // A bundle must be found by its store identifier.
        Assert.NotNull(Global.ShopCollectionData.GetBundleDataByIdentifier("com.evmevan.alienpath.powersuit"));
        Assert.NotEmpty(Global.ShopCollectionData.GetCurrencyDataList(true));
        Assert.NotEmpty(Global.DailyMissionList);
        Assert.Equal("alien_1", Global.AlienCollectionData.GetDefaultAlienName());
    }

    [Fact]
    public void EachZoneHasLevelsOfEachDifficulty()
    {
        // Covers every zone and every difficulty below TOTAL. The path is built from enum names,
        // for example LevelData/ZONE_0/NORMAL.
        for (int z = 0; z < (int)ZONE_TYPE.TOTAL; z++)
        {
            for (int d = 0; d < (int)ZONE_DIFFICULTY_TYPE.TOTAL; d++)
            {
                List<LevelData> levels = FileUtils.LoadAllDataFromResources<LevelData>("LevelData/" + (ZONE_TYPE)z + "/" + (ZONE_DIFFICULTY_TYPE)d);
                Assert.NotEmpty(levels);
            }
            // One background map per zone, named by ZoneManager.GetMapDataName.
            Assert.NotNull(FileUtils.LoadDataFromResources<List<UnityEngine.Vector3>>(ZoneManager.GetMapDataName((ZONE_TYPE)z), "Background/MapData"));
        }
        // Only the first daily and the first color level have their type checked.
        Assert.Equal(LEVEL_TYPE.DAILY, FileUtils.LoadAllDataFromResources<LevelData>("LevelData/DAILY")[0].m_levelType);
        Assert.Equal(LEVEL_TYPE.COLOR, FileUtils.LoadAllDataFromResources<LevelData>("LevelData/COLOR")[0].m_levelType);
        Assert.NotEmpty(FileUtils.LoadAllDataFromResources<LevelData>("LevelData/ZONE_TEST"));
    }

    [Fact]
    public void EachLanguageHasTheSheetsAndKeysOfEnglish()
    {
        Dictionary<string, Dictionary<string, string>> en = Sheets(LanguageCode.EN);
        // English is compared with itself too.
        foreach (LanguageCode code in Enum.GetValues(typeof(LanguageCode)))
        {
            Dictionary<string, Dictionary<string, string>> sheets = Sheets(code);
            // xUnit's Equal on sequences compares element by element, so the keys must also come
            // in the same order as English.
            Assert.Equal(en.Keys, sheets.Keys);
            foreach (string sheet in en.Keys) Assert.Equal(en[sheet].Keys, sheets[sheet].Keys);
        }
    }

    static Dictionary<string, Dictionary<string, string>> Sheets(LanguageCode code)
    {
        // If a language file is missing, Resources.Load returns null and reading .text fails the
        // test.
        return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(UnityEngine.Resources.Load<UnityEngine.TextAsset>("Language/" + code).text);
    }
}
