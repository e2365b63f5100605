using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameRulesTests : EngineTest
{
    [Fact]
    public void EachBossComesOncePerCycle()
    {
        GameManager game = GameManager.Instance;
        for (int cycle = 0; cycle < 3; cycle++)
        {
            List<float> bosses = Enumerable.Range(0, 5).Select(i => game.NextBossEnemy()).ToList();
            Assert.Equal(new[] { 0.2f, 0.4f, 0.6f, 0.8f, 1.0f }, bosses.OrderBy(b => b).Select(b => Mathf.Round(b * 10) / 10));
        }
    }

    [Fact]
    public void CampaignProgressUnlocksLevelsAndSectorsAndIsKept()
    {
        GameManager game = GameManager.Instance;
        game.CurrentSector = 1;
        game.CurrentLevel = 1;
        game.UpdateCampaignLevels();
        Assert.Equal(2, game.CurrentLevel);
        Assert.True(SagaMapManager.Instance.Sectors[0].levels[1].unlocked);
        Assert.Equal(2, SagaMapManager.Instance.Sectors[0].lastLevel);
        Assert.False(SagaMapManager.Instance.Sectors[0].levels[2].unlocked);

        game.CurrentLevel = 10;
        game.UpdateCampaignLevels();
        Assert.Equal(2, game.CurrentSector);
        Assert.Equal(1, game.CurrentLevel);
        Assert.Equal(2, SagaMapManager.Instance.LastSector);

        GoogleAnalyticsV4 sdk = GameObject.Find("GAv4").GetComponent<GoogleAnalyticsV4>();
        Assert.Equal(new[] { "SectorUnlock_1/LevelUnlock_2", "SectorUnlock_2/LevelUnlock_1" },
            sdk.LoggedEvents.Where(e => e.GetEventCategory() == "CampaignUnlocks").Select(e => e.GetEventAction() + "/" + e.GetEventLabel()));

        PlayerPrefs.Save();
        Restart();
        SagaMapManager saga = SagaMapManager.Instance;
        Assert.Equal(2, saga.LastSector);
        Assert.True(saga.Sectors[1].unlocked);
        Assert.True(saga.Sectors[1].levels[0].unlocked);
        Assert.True(saga.Sectors[0].levels[1].unlocked);
        Assert.False(saga.Sectors[2].unlocked);
    }

    [Fact]
    public void TheLastSectorEndsTheCampaign()
    {
        GameManager game = GameManager.Instance;
        game.CurrentSector = 5;
        game.CurrentLevel = 10;
        game.UpdateCampaignLevels();
        Assert.Equal(6, game.CurrentSector);
        Assert.Equal(11, game.CurrentLevel);
    }
}
