using System.Linq;
using UnityEngine;
using Xunit;

public class AchievementTests
{
    [Fact]
    public void DailyMissionRewardClaimed()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            for (int i = 0; i < 3; i++) Singleton<SessionManager>.Instance.SetTotalLevelComplete(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL);
            Singleton<AchievementManager>.Instance.CheckAllAchievements();
            int gold = ParseManager.Instance.GetGold();
            b.Exec("tap MainMenuController.AchievementButtonClicked", "wait 1");
            AchievementContentUI mission = Object.FindObjectsOfType<AchievementContentUI>().First(c => c.AchievementData != null && c.AchievementData.m_id == "d_level_complete");
            Assert.Equal(Language.Get("ui_claim", "Common"), mission.m_buttonLabel.text);
            b.Call(mission, "ClaimButtonClicked", new GameObject("ClaimButton").AddComponent<tk2dUIItem>());
            b.Exec("wait 2");
            Assert.Equal(gold + 500, ParseManager.Instance.GetGold());
            Assert.Equal(ACHIEVEMENT_STATUS.CLAIMED, ParseManager.Instance.GetDailyMissionStatus("d_level_complete"));
            Assert.Equal(Language.Get("ui_claimed", "Common"), mission.m_buttonLabel.text);
        }
    }
}
