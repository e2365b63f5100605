/*
 * Checks that SaveManager keeps coins, unlocks, upgrades, scores and settings through PlayerPrefs,
 * and that coins floor at zero. It also checks that the alien price rises with each purchase, and
 * how a high score and its level are kept together.
 */
using UnityEngine;
using Xunit;

public class SaveDataTests : EngineTest
{
    [Fact]
    public void ProgressIsKeptAcrossANewStart()
    {
        SaveManager save = SaveManager.Instance;
        save.AddCoins(2000);
        save.SetUnitUnlocked(2, true);
        save.AddUpgradeForUnit(2, 3);
        save.AddUpgradeForUnit(2, 3);
        save.SetLastScore(420, 3);
        save.SetHighScoreEndless(420, 3);
        save.SetHighScoreBoss(900, 2);
        save.SetAudioOn(false);
        save.SetGamepad(0);
        save.BuyAlienUnlock();
        PlayerPrefs.Save();

        // Restart gives a new SaveManager, so the values below come back from PlayerPrefs. 2000
        // coins less the first alien's 500 leaves 1500, two upgrades count as 2, and the next
        // alien costs 1000.
        Restart();
        SaveManager again = SaveManager.Instance;
        Assert.NotSame(save, again);
        Assert.Equal(1500, again.GetCoins());
        Assert.True(again.GetUnitUnlocked(2));
        Assert.Equal(2, again.GetUpgradeForUnit(2, 3));
        Assert.Equal(0, again.GetUpgradeForUnit(2, 2));
        Assert.Equal(420, again.GetLastScore());
        Assert.Equal(3, again.GetLastLvl());
        Assert.Equal(420, again.GetHighScoreEndless());
        Assert.Equal(900, again.GetHighScoreBoss());
        Assert.Equal(2, again.GetHighLvlBoss());
        Assert.False(again.GetAudioOn());
        Assert.False(again.GetGamepad());
        Assert.Equal(1000, again.GetAlienPrice());
    }

    [Fact]
    public void CoinsNeverGoBelowZero()
    {
        SaveManager save = SaveManager.Instance;
        save.AddCoins(300);
        // 300 - 500 floors at 0, and a purchase with no coins still leaves 0.
        save.AddCoins(-500);
        Assert.Equal(0, save.GetCoins());
        save.BuyAlienUnlock();
        Assert.Equal(0, save.GetCoins());
    }

    [Fact]
    public void AlienPriceGrowsWithEachAlienBought()
    {
        SaveManager save = SaveManager.Instance;
        save.AddCoins(10000);
        int[] prices = new int[4];
        for (int i = 0; i < 4; i++)
        {
            prices[i] = save.GetAlienPrice();
            save.BuyAlienUnlock();
        }
        // The four prices, 500 + 1000 + 1750 + 3000 = 6250, are taken from the 10000.
        Assert.Equal(new[] { 500, 1000, 1750, 3000 }, prices);
        Assert.Equal(10000 - 6250, save.GetCoins());
        // ResetUpgradeForUnit(0, 0) brings the price back down to 500.
        save.ResetUpgradeForUnit(0, 0);
        Assert.Equal(500, save.GetAlienPrice());
    }

    [Fact]
    public void HighScoresKeepScoreAndLevelAsAPair()
    {
        SaveManager save = SaveManager.Instance;
        save.SetHighScoreEndless(900, 5);
        // 800 at level 4 does not replace 900 at level 5, yet 400 at level 6 does, so a higher
        // level wins even with a lower score. The boss record is kept apart from the endless one.
        save.SetHighScoreEndless(800, 4);
        Assert.Equal(900, save.GetHighScoreEndless());
        save.SetHighScoreEndless(400, 6);
        Assert.Equal(400, save.GetHighScoreEndless());
        Assert.Equal(6, save.GetHighLvlEndless());
        save.SetHighScoreBoss(100, 3);
        Assert.Equal(400, save.GetHighScoreEndless());
        Assert.Equal(3, save.GetHighLvlBoss());
    }
}
