/*
 * Plays an endless run through its exits: the leader is placed at the exit, the test waits until
 * the exit is on camera, then a jump carries the squad to the next level or to the demo's end. The
 * power-up popup under CanvasTransition is filled by ShowPopUp, and an offer is picked by raising
 * PointerClick on the child whose Text matches. The Boosts table gives each offer's stat reader
 * and expected change, so a pick can be checked against every stat at once. The last test calls
 * OnSceneEnd thirty times and records the difficulty settings at each level as text for
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J4: clearing a stage, the next level and its difficulty; J28: the power-up choice.</summary>
public class StageTests : EngineTest
{
    /// <summary>The leader goes to the exit, waits until the camera sees it (the exit opens only
    /// then) and jumps.</summary>
    static PickUpExit JumpAtTheExit(GameObject leader)
    {
        // The first PickUpExit under the current GameStage.
        PickUpExit exit = GameObject.Find("GameStage").GetComponentInChildren<PickUpExit>();
        leader.transform.position = exit.transform.position;
        // Up to 600 frames of 1/60 s, ten seconds, are spent waiting for the exit's renderer to
        // become visible.
        for (int i = 0; i < 600 && !exit.GetComponent<Renderer>().isVisible; i++) EngineHost.Step(1f / 60f);
        EngineHost.Run(0.5f);
        Input.SetKey(KeyCode.Space, true);
        // Space is held for exactly one frame, a single jump press.
        EngineHost.Step(1f / 60f);
        Input.SetKey(KeyCode.Space, false);
        return exit;
    }

    static Transform Choice(string path = "")
    {
        // An empty path returns the popup itself; a path reaches into its children.
        return GameObject.Find("CanvasTransition").transform.Find("Popup/PowerUpPopup" + path);
    }

    static string[] Offered(GameObject leader)
    {
        GameObject.Find("CanvasUI").GetComponent<PowerUpScreenHandler>().ShowPopUp(leader);
        // Reads the three offer texts in order Selection1 to Selection3.
        return new[] { 1, 2, 3 }.Select(i => Choice("/Selection" + i + "/Text").GetComponent<Text>().text).ToArray();
    }

    static void Pick(string offer)
    {
        // Matches an offer by its label text and clicks it through its EventTrigger, as a pointer
        // would.
        Choice().Cast<Transform>().First(t => t.Find("Text").GetComponent<Text>().text == offer).GetComponent<EventTrigger>().Raise(EventTriggerType.PointerClick, null);
    }

    /// <summary>The demo's title screen unlocks every alien; the choice offers the demo's other one.</summary>
    static string Companion()
    {
        // Every alien is unlocked so the companion at index 2 can be offered.
        for (int i = 0; i < SaveManager.Instance.CharData.Count; i++) SaveManager.Instance.SetUnitUnlocked(i, true);
        return SaveManager.Instance.CharData[2].name;
    }

    /// <summary>What each boost raises on the leader, and by how much.</summary>
    static readonly Dictionary<string, (Func<GameObject, float> stat, float by)> Boosts = new Dictionary<string, (Func<GameObject, float>, float)>
    {
        { "+ Health", (a => a.GetComponent<Entity>().health, 3) }, { "+ Shield", (a => a.GetComponent<Entity>().shield, 3) },
        { "+ Damage", (a => a.GetComponent<ShootBase>().Damage, 2) }, { "+ Magnet", (a => a.GetComponent<CoinMagnet>() != null ? 1 : 0, 1) },
        { "+ Jumps", (a => a.GetComponent<CharControl>().MaxJumps, 1) }, { "+ Range", (a => a.GetComponent<ShootBase>().TargetRange, 1) },
        { "+ Cooldown", (a => a.GetComponent<ShootBase>().Cooldown, -0.08f) }, { "+ Projectiles", (a => a.GetComponent<ShootBase>().Burst, 1) },
        { "+ Speed", (a => a.GetComponent<ShootBase>().BulletSpeed, 1) },
    };

    [Fact]
    public void JumpingAtTheExitOnceNoEnemyIsLeftCarriesTheSquadIntoAHarderNextLevel()
    {
        GameObject leader = PickupTests.QuietRun();
        string name = Companion();
        // Offers are random, so up to 100 popups are drawn until the companion appears.
        for (int n = 0; n < 100 && !Offered(leader).Contains(name); n++) { }
        Pick(name);
        EngineHost.Run(0.5f);
        // After the companion pick the leader has exactly one follower.
        GameObject companion = leader.GetComponent<CharControl>().CloneList.Single();
        // An enemy left at the checkpoint keeps the exit shut, so the exit is still not destroyed
        // two seconds after the jump.
        GameObject enemy = PickupTests.Spawn("Enemies/Soldier", GameManager.Instance.LastCheckpoint);
        PickUpExit exit = JumpAtTheExit(leader);
        EngineHost.Run(2f);
        Assert.True(exit != null, "the exit stays shut while an enemy is left");

        Object.Destroy(enemy);
        JumpAtTheExit(leader);
        // Time runs at half speed during the exit jump, and at 1 again once the next level has
        // started.
        Assert.Equal(0.5f, Time.timeScale);
        EngineHost.Run(2f);
        // Up to ten seconds of frames wait for the next level to report GameStarted.
        for (int i = 0; i < 600 && !GameManager.Instance.GameStarted; i++) EngineHost.Step(1f / 60f);

        RoomManager rooms = GameObject.Find("Main Camera").GetComponent<RoomManager>();
        Assert.True(exit == null);
        // Level 2 shows as "2", records one ClearStages progress, and needs at least 6 rooms.
        Assert.Equal(2, GameManager.Instance.CurrentLevel);
        Assert.Equal("2", GameObject.Find("CanvasUI").transform.Find("Level").GetComponent<Text>().text);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1, PickupTests.Progress("ClearStages"));
        Assert.Equal(6, rooms.RoomsMin);
        // Leader and companion are moved under the new GameStage, active, with the leader at the
        // entrance and the camera on it.
        Assert.All(new[] { leader, companion }, a => Assert.Same(GameObject.Find("GameStage").transform, a.transform.parent));
        Assert.True(companion.activeInHierarchy);
        Assert.Equal(rooms.EntrancePos, leader.transform.position);
        Assert.Same(companion, leader.GetComponent<CharControl>().CloneList.Single());
        Assert.Same(leader, GameObject.Find("Main Camera").GetComponent<CameraTarget>().targetObject);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ClearingTheThirdLevelOpensThePowerUpChoiceAndItsPickGoesOnToLevelFour()
    {
        // With three skipped levels the run is at level 3 when its exit is taken.
        GameManager.Instance.SkippedLevels = 3;
        GameObject leader = PickupTests.QuietRun();
        GameObject stage = GameObject.Find("GameStage");
        JumpAtTheExit(leader);
        EngineHost.Run(2f);
        Assert.True(Choice().gameObject.activeInHierarchy);
        // The open popup pauses the stage, which disables the leader's control.
        Assert.False(leader.GetComponent<CharControl>().enabled, "the stage is paused");
        Assert.Equal(3, GameManager.Instance.CurrentLevel);

        string offer = Choice("/Selection1/Text").GetComponent<Text>().text;
        Pick(offer);
        EngineHost.Run(0.1f);
        // The picked boost is a level-1 buff whose icon and text also appear among the power
        // icons.
        BuffBase buff = leader.GetComponent<BuffList>().GetBuffWithGenericName(offer);
        Assert.Equal("Lv.1", buff.DisplayText);
        Assert.NotNull(buff.DisplayIcon);
        Assert.Contains((buff.DisplayIcon, "Lv.1"), PickupTests.PowerIcons());

        // Level 4's spawn table names enemy prefabs of another part, so the test stops at its load.
        EngineHost.Run(0.5f);
        // Level 4 has loaded, replacing the old GameStage, and the leader keeps the same buff
        // object.
        Assert.Equal(4, GameManager.Instance.CurrentLevel);
        Assert.True(stage == null, "the next level is loaded");
        Assert.Same(buff, leader.GetComponent<BuffList>().GetBuffWithGenericName(offer));
    }

    [Fact]
    public void TheChoiceOffersThreeDifferentBoostsOrTheDemosOtherAlienAndAppliesEachPick()
    {
        GameObject leader = PickupTests.QuietRun();
        string companion = Companion();
        HashSet<string> taken = new HashSet<string>();
        // Up to 300 popups, ending once all nine boosts and the companion are taken, which is ten
        // picks.
        for (int n = 0; n < 300 && taken.Count <= Boosts.Count; n++)
        {
            string[] offered = Offered(leader);
            Assert.Equal(3, offered.Distinct().Count());
            // A boost may be offered again after it is taken, but the companion only until it is
            // picked.
            Assert.All(offered, o => Assert.True(Boosts.ContainsKey(o) || o == companion && !taken.Contains(o), o + " offered"));
            string pick = offered.FirstOrDefault(o => !taken.Contains(o));
            if (pick == null) continue;
            // Every stat is read before the pick so the check can show that only the picked one
            // changed.
            float[] before = Boosts.Values.Select(b => b.stat(leader)).ToArray();
            Pick(pick);
            EngineHost.Run(0.3f);
            taken.Add(pick);
            // Compared to three decimals: for example a Cooldown pick expects that one value 0.08
            // lower and the others unchanged, while a companion pick changes none of them.
            Assert.Equal(Boosts.Select((b, i) => Math.Round(before[i] + (b.Key == pick ? b.Value.by : 0), 3)), Boosts.Values.Select(b => Math.Round(b.stat(leader), 3)));
            if (pick != companion) Assert.Equal("Lv.1", leader.GetComponent<BuffList>().GetBuffWithGenericName(pick).DisplayText);
        }
        Assert.Equal(Boosts.Count + 1, taken.Count);
        // The companion's pick adds alien index 2 beside the leader's 0.
        Assert.Equal(new List<int> { 0, 2 }, GameManager.Instance.AlienIndices());
    }

    [Fact]
    public void AClickWhileTheChoiceClosesGrantsNoSecondPower()
    {
        GameObject leader = PickupTests.QuietRun();
        string[] offered = Offered(leader);
        // The same offer is clicked twice and another one right after, while the popup closes;
        // only one buff results.
        Pick(offered[0]);
        Pick(offered[0]);
        Pick(offered[1]);
        EngineHost.Run(0.3f);
        Assert.Single(leader.GetComponent<BuffList>()._list);
        Assert.Equal("Lv.1", leader.GetComponent<BuffList>().GetBuffWithGenericName(offered[0]).DisplayText);
    }

    [Fact]
    public void TheDemoEndsTheEndlessRunWhenLevelFiveIsCleared()
    {
        GameObject leader = PickupTests.QuietRun();
        // Level 5's own spawn table names enemy prefabs of another part; the exit reads only the number.
        GameManager.Instance.CurrentLevel = 5;
        GameObject stage = GameObject.Find("GameStage");
        GameManager.Instance.AddScore(12);
        JumpAtTheExit(leader);
        EngineHost.Run(3f);

        Transform popup = GameObject.Find("CanvasTransition").transform.Find("Popup/GameOverPopup");
        // The demo's game-over popup shows its Demo part and hides Best.
        Assert.True(popup.gameObject.activeInHierarchy && popup.Find("Demo").gameObject.activeSelf);
        Assert.False(popup.Find("Best").gameObject.activeSelf);
        Assert.Equal("LVL 5", popup.Find("Score/Level").GetComponent<Text>().text);
        Assert.Equal("000012", popup.Find("Score/Coins").GetComponent<Text>().text);
        Assert.Equal(5, SaveManager.Instance.GetHighLvlEndless());
        // The stage is kept, not reloaded, and stays paused with the power choice hidden.
        Assert.Same(stage, GameObject.Find("GameStage"));
        Assert.False(leader.GetComponent<CharControl>().enabled, "the stage is paused");
        Assert.False(Choice().gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void EachClearedEndlessLevelStepsTheDifficultyAtItsLevels()
    {
        StartEndlessRun(0);
        GameManager game = GameManager.Instance;
        string[] seen = new string[31];
        for (int level = 1; level <= 30; level++)
        {
            Assert.Equal(level, game.CurrentLevel);
            // The spawn chances of each level add up to 1 to three decimals.
            Assert.Equal(1f, game.EnemyList.Sum(e => e.chance), 3);
            // The four digits after "levels" are the soldier, tank, helicopter and alarm levels
            // written side by side; each chance is printed as a whole percentage.
            seen[level] = string.Format(CultureInfo.InvariantCulture, "rooms {0}-{1} {2}x{3} enemies {4}-{5} bias {6:0.00} sensors {7:0.00} levels {8}{9}{10}{11}: {12}",
                game.RoomsMin, game.RoomsMax, game.WidthMax, game.HeightMax, game.EnemiesMin, game.EnemiesMax, game.EnemyBias, game.SensorBias,
                game.SoldierLevel, game.TankLevel, game.HeliLevel, game.AlarmLevel,
                string.Join(" ", game.EnemyList.Select(e => e.path.Replace("Enemies/", "") + (int)Math.Round(e.chance * 100))));
            // Ends the scene without a reload, so the next loop sees the next level's settings;
            // index 0 of seen stays unused.
            game.OnSceneEnd();
        }

        string first = "SoldierCareful25 Soldier40 SwarmLeader35", fourth = "SoldierHunter35 Tank10 SoldierCareful15 ScoutHelicopter15 SwarmLeader25";
        string last = "ShieldSpec7 SoldierHunter8 SwordSpec12 ScoutHelicopter25 Tank12 Helicopter20 SwarmLeader16";
        Assert.Equal("rooms 5-5 18x8 enemies 3-3 bias 0.85 sensors -0.25 levels 0000: " + first, seen[1]);
        Assert.Equal("rooms 6-6 18x8 enemies 3-4 bias 0.75 sensors -0.25 levels 0000: " + first, seen[3]);
        // At level 4 the soldier level becomes 1, sensors rise from -0.25 to -0.10, and a new
        // table adds Tank and ScoutHelicopter.
        Assert.Equal("rooms 7-7 18x8 enemies 3-5 bias 0.75 sensors -0.10 levels 1000: " + fourth, seen[4]);
        Assert.Equal("rooms 9-9 20x10 enemies 5-7 bias 0.75 sensors 0.05 levels 2000: ShieldSpec12 SoldierHunter13 ScoutHelicopter20 Helicopter20 Tank20 SwarmLeader15", seen[8]);
        Assert.Equal("rooms 11-11 22x12 enemies 7-9 bias 0.75 sensors 0.20 levels 3100: ShieldSpec10 SoldierHunter10 SwordSpec7 ScoutHelicopter26 Tank7 Helicopter20 SwarmLeader20", seen[12]);
        // At level 16 "4211" means soldier 4, tank 2, helicopter 1 and alarm 1; level 30 keeps the
        // same table with more rooms and enemies.
        Assert.Equal("rooms 13-13 22x12 enemies 7-11 bias 0.75 sensors 0.35 levels 4211: " + last, seen[16]);
        Assert.Equal("rooms 16-18 22x18 enemies 13-18 bias 0.75 sensors 0.40 levels 7544: " + last, seen[30]);
    }
}
