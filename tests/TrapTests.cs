/*
 * Drives the game's traps, moving platforms, jump pads, props and cover through EngineHost, which
 * steps or runs simulated time, and checks the results. MakeTraps sets the level, runs every
 * room's trap pass, and diffs the stage hierarchy to return only the new objects named "... Trap".
 * The tests check health, velocity, beam state and object destruction at set times. Sturdy gives a
 * unit a known 100 health, so damage can be checked as exact sums.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J29: traps, obstacles, destructibles and cover.</summary>
public class TrapTests : EngineTest
{
    /// <summary>The generator's trap pass over every room, as at the given level; the traps it added.</summary>
    static List<GameObject> MakeTraps(int level, int rounds)
    {
        // The level is set before the pass because the trap kinds produced depend on it, as the
        // level test below shows.
        GameManager.Instance.CurrentLevel = level;
        Transform stage = GameObject.Find("GameStage").transform;
        // This snapshot includes inactive children, so traps left by earlier calls are excluded
        // from the result.
        HashSet<Transform> before = new HashSet<Transform>(stage.GetComponentsInChildren<Transform>(true));
        foreach (GameObject room in GameObject.Find("Main Camera").GetComponent<RoomManager>().RoomList)
            for (int i = 0; i < rounds; i++) room.GetComponent<RoomBehaviour>().MakeTraps();
        return stage.GetComponentsInChildren<Transform>(true).Where(t => t.name.EndsWith(" Trap") && !before.Contains(t)).Select(t => t.gameObject).ToList();
    }

    static Entity Sturdy(GameObject unit)
    {
        Entity life = unit.GetComponent<Entity>();
        life.health = 100;
        // Health is set first and then ResetEntity is called, so GetHealth reads 100 before any
        // damage.
        life.ResetEntity();
        return life;
    }

    [Fact]
    public void ASpikeHurtsAPlayerThatTouchesItOnceASecond()
    {
        GameObject leader = StartEndlessRun(0);
        Entity life = Sturdy(leader);
        // At level 4, only the "SpikeVertical Trap" kind is produced, so the first trap is a
        // spike.
        GameObject spike = MakeTraps(4, 10).First();
        GameObject soldier = (GameObject)Object.Instantiate(Resources.Load("Enemies/Soldier"), spike.transform.position, Quaternion.identity);

        leader.transform.position = spike.transform.position;
        // This steps at most ten 1/60 s frames and stops at the first damage.
        for (int i = 0; i < 10 && life.GetHealth() == 100; i++) EngineHost.Step(1f / 60f);
        Assert.Equal(90, life.GetHealth());
        Assert.Equal(4f, leader.GetComponent<CollisionControl2D>().GetVelocity().y);
        // The soldier standing on the same spike stays at full health.
        Assert.Equal(soldier.GetComponent<Entity>().health, soldier.GetComponent<Entity>().GetHealth());

        // Touching again within the second does nothing; after it, the spike hurts again.
        foreach (float wait in new[] { 0.2f, 1f })
        {
            // The leader is lifted 3 units clear, waits, then lands back on the spike. After the
            // 0.2 s wait nothing happens, but after the 1 s wait a second hit lands, so health
            // goes 100, 90, 90, 80.
            leader.transform.position = spike.transform.position + new Vector3(0, 3, 0);
            EngineHost.Run(wait);
            leader.transform.position = spike.transform.position;
            EngineHost.Run(0.05f);
        }
        Assert.Equal(80, life.GetHealth());
        // No logged exception may come from obstacle code.
        Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("Obstacle"));
    }

    [Fact]
    public void TrapKindsJoinTheLevelsAtFourEightTwelveAndSixteen()
    {
        StartEndlessRun(0);
        Assert.Empty(MakeTraps(3, 10));
        string[] kinds = { "SpikeVertical Trap", "SpikeHorizontal Trap", "Laser Trap", "Saw Trap" };
        for (int k = 1; k <= 4; k++)
        {
            // Level 4k yields exactly the first k kinds. For example, k = 3 at level 12 gives
            // SpikeVertical, SpikeHorizontal and Laser. Both sides are sorted and de-duplicated,
            // so the order of creation does not matter.
            List<GameObject> traps = MakeTraps(4 * k, 10);
            Assert.Equal(kinds.Take(k).OrderBy(n => n), traps.Select(t => t.name).Distinct().OrderBy(n => n));
            Assert.All(traps, t => Assert.Equal(10, t.GetComponentInChildren<ObstacleDamage>(true).Damage));
        }
        // The last round ran at level 16, so a "Saw Trap" exists.
        GameObject saw = GameObject.Find("GameStage").GetComponentsInChildren<Transform>().First(t => t.name == "Saw Trap").gameObject;
        Assert.Equal("Sprites/Stages/Stage" + GameManager.Instance.TileSet + "/Traps/saw", saw.GetComponent<DragonBonesSprite>().DragonBonesPath);
        Assert.NotNull(saw.transform.Find("Armature"));
    }

    [Fact]
    public void ALaserBeamFiresAfterItsDelayHurtsWhileOnAndGoesOut()
    {
        GameObject leader = StartEndlessRun(0);
        EngineHost.Run(0.5f);
        Entity life = Sturdy(leader);
        // Standing on the floor, beam up, as the generator places it.
        GameObject laser = (GameObject)Object.Instantiate(Resources.Load("Traps/LaserVariable"), leader.transform.position - new Vector3(0, 5, 0), Quaternion.Euler(0, 0, 90));
        laser.GetComponent<ObstacleLaser>().Delay = 1;
        laser.GetComponent<ObstacleLaser>().ActiveTime = 1;
        GameObject beam = laser.transform.Find("Beam").gameObject;
        // The beam is scaled so it reaches the leader, who stands 5 units above the laser.
        beam.transform.localScale = new Vector3(6, 1.7f, 1);
        beam.GetComponent<ObstacleDamage>().Damage = 10;

        // Timeline with Delay 1 and ActiveTime 1: off at 0.9 s, on by 1.3 s with one 10-point hit,
        // and out again by 2.5 s.
        EngineHost.Run(0.9f);
        Assert.False(beam.activeSelf);
        Assert.Equal(100, life.GetHealth());
        EngineHost.Run(0.4f);
        Assert.True(beam.activeSelf);
        Assert.Equal(90, life.GetHealth());
        EngineHost.Run(1.2f);
        Assert.False(beam.activeSelf);
    }

    [Fact]
    public void AMovingPlatformTravelsToItsEndAndBackCarryingWhatStandsOnIt()
    {
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        GameObject platform = new GameObject("Platform", typeof(BoxCollider2D));
        platform.tag = "MovingPlatform";
        platform.layer = LayerMask.NameToLayer("Obstacles");
        platform.GetComponent<BoxCollider2D>().size = new Vector2(4, 1);
        ObstacleMove move = platform.AddComponent<ObstacleMove>();
        move.EndPoint = new Vector3(6, 0, 0);
        move.Period = 1;
        move.RestTime = 0.5f;
        GameObject rider = (GameObject)Object.Instantiate(Resources.Load("Enemies/Soldier"), new Vector3(0, 1.1f, 0), Quaternion.identity);
        // The rider's AI is disabled and gravity is on, so the only thing moving it sideways is
        // the platform.
        rider.GetComponent<Entity>().timeOut = -1;
        rider.GetComponent<CollisionControl2D>().setUseGravity(true);
        rider.GetComponent<EnemyAIBase>().enabled = false;

        // With Period 1, the platform reaches x = 6 by 1.2 s while still resting. By 2.7 s, the
        // rest ends at 1.5 s and the trip back finishes at 2.5 s, so both bodies are at x = 0.
        EngineHost.Run(1.2f);
        Assert.Equal(6f, platform.transform.position.x, 1);
        Assert.Equal(6f, rider.transform.position.x, 1);
        Assert.Equal(1.1f, rider.transform.position.y, 1);
        EngineHost.Run(1.5f);
        Assert.Equal(0f, platform.transform.position.x, 1);
        Assert.Equal(0f, rider.transform.position.x, 1);
    }

    [Fact]
    public void AJumpPadLaunchesAndStunsAPlayer()
    {
        GameObject leader = StartEndlessRun(0);
        GameObject pad = new GameObject("JumpPad", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(ObstacleForce));
        pad.transform.position = leader.transform.position;
        // A single frame is enough for the pad to set an upward velocity of 32, use up one jump,
        // and spawn one damage particle at the stage root.
        EngineHost.Step(1f / 60f);
        Assert.Equal(new Vector3(0, 32, 0), leader.GetComponent<CollisionControl2D>().GetVelocity());
        Assert.Equal(1, leader.GetComponent<CharControl>().CurrentJumps);
        Assert.Single(GameObject.Find("GameStage").transform.Cast<Transform>(), t => t.name == "ObstacleDamageParticle");
    }

    [Fact]
    public void PropsBreakIntoCoinsOnTheFourthHitAndCoverCrumblesOnTheFifth()
    {
        StartEndlessRun(0);
        Transform stage = GameObject.Find("GameStage").transform;
        DestructibleLife prop = stage.GetComponentsInChildren<DestructibleLife>().First(d => d.name.StartsWith("Destructible_"));
        CoverPlayer crate = ((GameObject)Object.Instantiate(Resources.Load("Crate"))).GetComponent<CoverPlayer>();
        int coins = stage.GetComponentsInChildren<PickUpCoin>().Length;

        for (int hit = 1; hit <= 4; hit++)
        {
            prop.OnHit();
            crate.OnHit();
            // The sprite index is (hit - 1) / 2, so hits 1 and 2 show Sprites[0] and hit 3 shows
            // Sprites[1].
            if (hit <= 3) Assert.Same(prop.Sprites[(hit - 1) / 2], prop.GetComponent<SpriteRenderer>().sprite);
        }
        // The fourth hit breaks the prop, leaving three particle systems, three new coins and one
        // step of DestroyObjects progress.
        Assert.Equal(3, prop.GetComponentsInChildren<ParticleSystem>().Length);
        Assert.Equal(coins + 3, stage.GetComponentsInChildren<PickUpCoin>().Length);
        Assert.Equal(1, AchievementManager.Instance.GetAchievements()["DestroyObjects"].progress);
        EngineHost.Run(1f);
        // This uses Unity's == null, which is true once the object has been destroyed. The crate
        // has taken four hits and is still standing.
        Assert.True(prop == null);
        Assert.True(crate != null);

        crate.OnHit();
        Assert.NotNull(crate.transform.Find("Disintegrate(Clone)"));
        // After the fifth hit, the crate still exists at 0.7 s and is gone by 0.9 s.
        EngineHost.Run(0.7f);
        Assert.True(crate != null);
        EngineHost.Run(0.2f);
        Assert.True(crate == null);
    }

    [Fact]
    public void APropMadeWithItsSpritesSetShowsThemAndBurnsWhenHit()
    {
        StartEndlessRun(0);
        DestructibleLife prop = GameObject.Find("GameStage").GetComponentsInChildren<DestructibleLife>().First(d => d.name.StartsWith("Destructible_"));
        // The copy made with Instantiate keeps the prop's Sprites. Its first hit shows Sprites[0]
        // and adds one particle system.
        DestructibleLife copy = Object.Instantiate(prop);
        Assert.Equal(prop.Sprites, copy.Sprites);
        copy.OnHit();
        Assert.Same(prop.Sprites[0], copy.GetComponent<SpriteRenderer>().sprite);
        Assert.Single(copy.GetComponentsInChildren<ParticleSystem>());
    }
}
