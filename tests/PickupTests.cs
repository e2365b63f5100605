/*
 * Plays pickups in a running endless level and checks their effects on score, achievements, buffs,
 * the Power List and checkpoints. QuietRun starts the run, waits out its opening transition and
 * clears enemies and civilians, so only what a test spawns reaches the leader. Spawn loads prefabs
 * from Resources under GameStage. Progress and PowerIcons read the achievement counters and the
 * shown icons the assertions compare. Timed checks advance EngineHost by set spans and compare
 * values just before and just after each limit.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J27: coins and the magnet, civilians, the random power-up and its timed buffs, the
/// checkpoint, the power-up station; BuffBase, BuffList and the Power List's icons.</summary>
public class PickupTests : EngineTest
{
    /// <summary>An endless run's first level after its opening transition, its enemies and
    /// wandering civilians taken away.</summary>
    internal static GameObject QuietRun()
    {
        GameObject leader = StartEndlessRun(0);
        EngineHost.Run(1.3f);
        foreach (GameObject enemy in GameObject.FindGameObjectsWithTag("Enemy")) Object.Destroy(enemy);
        foreach (PickUpCivilian c in GameObject.Find("GameStage").GetComponentsInChildren<PickUpCivilian>()) Object.Destroy(c.gameObject);
        // One more frame lets the Destroy calls take effect, since Unity destroys objects at the
        // end of a frame.
        EngineHost.Step(1f / 60f);
        return leader;
    }

    internal static GameObject Spawn(string path, Vector3 at)
    {
        GameObject go = (GameObject)Object.Instantiate(Resources.Load(path));
        go.transform.SetParent(GameObject.Find("GameStage").transform);
        go.transform.position = at;
        return go;
    }

    internal static int Progress(string achievement)
    {
        return AchievementManager.Instance.GetAchievements()[achievement].progress;
    }

    /// <summary>The Power List's shown icons as (sprite, text).</summary>
    internal static (Sprite, string)[] PowerIcons()
    {
        // Only active children whose names start with PowerIcon count. Each gives the sprite of
        // its Icon image and the text under Ammo.
        return GameObject.Find("CanvasUI").transform.Find("Power List").Cast<Transform>().Where(t => t.name.StartsWith("PowerIcon") && t.gameObject.activeSelf)
            .Select(t => (t.Find("Icon").GetComponent<Image>().sprite, t.Find("Ammo/Text").GetComponent<Text>().text)).ToArray();
    }

    [Fact]
    public void TheMagnetPullsACoinToTheLeaderForItsValueWhileATemporaryCoinVanishes()
    {
        GameObject leader = QuietRun();
        // The two coins start 3 units either side of the leader, out of pickup reach. After 7.5 s
        // both remain, and by 8.1 s only the temporary one is gone.
        GameObject coin = Spawn("Coins", leader.transform.position + new Vector3(3, 1, 0));
        coin.GetComponent<PickUpCoin>().Value = 2;
        GameObject temporary = Spawn("Coins", leader.transform.position + new Vector3(-3, 1, 0));
        temporary.GetComponent<PickUpCoin>().Temporary = true;
        EngineHost.Run(7.5f);
        Assert.True(temporary != null && coin != null, "coins out of reach stay");
        EngineHost.Run(0.6f);
        Assert.True(temporary == null && coin != null);

        // With the magnet added, the valued coin is drawn in within 1 s. It adds its 2 to the
        // score, shown padded to six digits.
        leader.AddComponent<CoinMagnet>();
        EngineHost.Run(1f);
        Assert.True(coin == null);
        Assert.Equal(2, GameManager.Instance.CurrentScore);
        Assert.Equal("000002", GameObject.Find("CanvasUI").transform.Find("Coins").GetComponent<Text>().text);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ARescuedCivilianCountsOnceAndLeavesSevenTemporaryCoins()
    {
        GameObject leader = QuietRun();
        // Spawned on the leader, the civilian is collected at once. It plays Death, is gone by 0.4
        // s, counts 1 towards CollectCivs and leaves 7 temporary coins.
        GameObject civilian = Spawn("Civilian", leader.transform.position);
        EngineHost.Run(0.2f);
        Assert.True(civilian.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Death"));
        EngineHost.Run(0.2f);
        Assert.True(civilian == null);
        Assert.Equal(1, Progress("CollectCivs"));
        Assert.Equal(7, GameObject.Find("GameStage").GetComponentsInChildren<PickUpCoin>().Count(c => c.Temporary));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ACivilianEffectDestroyedBeforeHalfASecondLeavesNoFaultWhileOneLeftAloneGetsItsSortingLayer()
    {
        GameObject leader = QuietRun();
        Spawn("Civilian", leader.transform.position);
        Spawn("Civilian", leader.transform.position);
        // Two civilians give two abduct_anim effects. Destroying one early must not throw, and the
        // other has the Animations sorting layer by the 1 s mark.
        EngineHost.Run(0.4f);
        ParticleSystemRenderer[] effects = GameObject.Find("GameStage").GetComponentsInChildren<ParticleSystemRenderer>().Where(r => r.name == "abduct_anim(Clone)").ToArray();
        Assert.Equal(2, effects.Length);
        Object.Destroy(effects[0].gameObject);
        EngineHost.Run(0.6f);
        Assert.Equal("Animations", effects[1].sortingLayerName);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Theory]
    [InlineData("REGEN")]
    [InlineData("RAPID FIRE")]
    [InlineData("INTERCEPTOR")]
    [InlineData("SEEKER")]
    public void APowerUpGivesItsBuffForTenSecondsWithItsIconInThePowerList(string kind)
    {
        GameObject leader = QuietRun();
        ShootBase shoot = leader.GetComponent<ShootBase>();
        BuffList buffs = leader.GetComponent<BuffList>();
        // The snapshot order is health, fire rate, cooldown, intercept as 0 or 1, and homing. The
        // expected values below index into it.
        Func<float[]> stats = () => new[] { buffs.TotalHealth(), shoot.TotalFireRate(), shoot.TotalCooldown(), shoot.BulletIntercept ? 1 : 0, shoot.BulletHoming };
        float[] before = stats();

        // The power-up rolls its kind in Start: dropped out of reach until it shows the wanted one.
        GameObject powerUp;
        while (true)
        {
            // Four units above the leader keeps the power-up from being taken while its rolled
            // label is checked.
            powerUp = Spawn("PowerUp", leader.transform.position + new Vector3(0, 4, 0));
            EngineHost.Step(1f / 60f);
            if (powerUp.GetComponentInChildren<TextMesh>().text == kind) break;
            Object.Destroy(powerUp);
        }
        // Moved onto the leader, the power-up is taken within 0.05 s.
        powerUp.transform.position = leader.transform.position;
        EngineHost.Run(0.05f);

        Assert.True(powerUp == null);
        Assert.Equal(1, Progress("PickMods"));
        float[] during = stats(), expected = (float[])before.Clone();
        switch (kind)
        {
            // REGEN sets total health to 100 / 10 = 10. RAPID FIRE halves fire rate and cooldown,
            // INTERCEPTOR turns interception on, and SEEKER adds 3 homing.
            case "REGEN": expected[0] = 100f / 10f; break;
            case "RAPID FIRE": expected[1] = before[1] / 2; expected[2] = before[2] / 2; break;
            case "INTERCEPTOR": expected[3] = 1; break;
            case "SEEKER": expected[4] = before[4] + 3; break;
        }
        Assert.Equal(expected, during);
        Assert.NotEqual(before, during);
        Sprite icon = buffs._list.Single().DisplayIcon;
        Assert.NotNull(icon);
        Assert.Equal(icon, PowerIcons().Single().Item1);

        // At 9.75 s the buff still holds. By 10.05 s every stat is back, the icon is gone and no
        // buff component is left.
        EngineHost.Run(9.7f);
        Assert.Equal(during, stats());
        EngineHost.Run(0.3f);
        Assert.Equal(before, stats());
        Assert.Empty(PowerIcons());
        Assert.Empty(leader.GetComponents<MonoBehaviour>().Where(c => c is RapidFireBuff || c is InterceptorBuff || c is SeekerBuff));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ASecondSeekerWhileOneRunsRestartsItsTimeAndHomingComesBackOnce()
    {
        GameObject leader = QuietRun();
        ShootBase shoot = leader.GetComponent<ShootBase>();
        float homing = shoot.BulletHoming;
        // The second SeekerBuff, added at 6 s, restarts the ten seconds instead of stacking. At 12
        // s homing is +3, not +6, with one icon, and it ends 10 s after the second buff, before
        // 16.2 s.
        leader.AddComponent<SeekerBuff>();
        EngineHost.Run(6f);
        leader.AddComponent<SeekerBuff>();
        EngineHost.Run(6f);
        Assert.Equal(homing + 3, shoot.BulletHoming);
        Assert.Single(PowerIcons());
        EngineHost.Run(4.2f);
        Assert.Equal(homing, shoot.BulletHoming);
        Assert.Empty(PowerIcons());
    }

    [Fact]
    public void TheCheckpointKeepsWhereTheLeaderComesBackOnContinue()
    {
        GameObject leader = QuietRun();
        Vector3 at = leader.transform.position + new Vector3(0.5f, 0, 0);
        // Scenes place checkpoints; no code loads one.
        GameObject checkpoint = new GameObject("Checkpoint", typeof(SpriteRenderer), typeof(PickUpCheckpoint));
        checkpoint.transform.SetParent(GameObject.Find("GameStage").transform);
        checkpoint.transform.position = at;
        Assert.NotEqual(at, GameManager.Instance.LastCheckpoint);
        // Touched by the leader within 0.2 s, the checkpoint records its own position, doubles its
        // scale and shows its label.
        EngineHost.Run(0.2f);
        Assert.Equal(at, GameManager.Instance.LastCheckpoint);
        Assert.Equal(new Vector3(2, 2, 2), checkpoint.transform.localScale);
        Assert.Equal("CHECKPOINT", checkpoint.GetComponentInChildren<TextMesh>().text);

        leader.transform.position += new Vector3(6, 3, 0);
        // OnContinue moves the leader back to the recorded point from wherever it has gone.
        GameObject.Find("CanvasUI").GetComponent<GameOverHandler>().OnContinue(leader);
        Assert.Equal(at, leader.transform.position);
    }

    [Fact]
    public void ThePowerUpStationOpensTheChoiceOnceAndTheStageGoesOn()
    {
        GameObject leader = QuietRun();
        // The station, spawned on the leader, opens PowerUpPopup and plays Destroyed within 0.2 s.
        GameObject station = Spawn("RescuedUnit", leader.transform.position);
        EngineHost.Run(0.2f);
        Transform popup = GameObject.Find("CanvasTransition").transform.Find("Popup/PowerUpPopup");
        Assert.True(popup.gameObject.activeInHierarchy);
        Assert.True(station.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Destroyed"));

        // Clicking the second choice closes the popup within 1 s and adds one buff and one
        // PickUpgrades count. The level stays 1 and the game keeps running.
        popup.Find("Selection2").GetComponent<EventTrigger>().Raise(EventTriggerType.PointerClick, null);
        EngineHost.Run(1f);
        Assert.False(popup.gameObject.activeInHierarchy);
        Assert.Single(leader.GetComponent<BuffList>()._list);
        Assert.Equal(1, GameManager.Instance.CurrentLevel);
        Assert.True(GameManager.Instance.GameStarted);
        Assert.Equal(1, Progress("PickUpgrades"));
        Assert.Empty(EngineHost.Exceptions);
    }
}
