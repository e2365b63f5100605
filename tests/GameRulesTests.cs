/*
 * Draws three cycles of five bosses from NextBossEnemy; each cycle, sorted and rounded to one
 * decimal, must be exactly 0.2 to 1.0, so no value repeats within a cycle.
 */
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
}
