/*
 * Tests enemy spawning in a generated endless level: waves that arrive when the player enters or
 * leaves a room, hidden enemies that reveal themselves, a scout's summons, an alarm that shuts and
 * reopens a room, and the off-screen locator arrows. Most tests take a room away from the
 * entrance, remove its own spawn runtime, and add one set up with fixed spawn counts. The player
 * is moved by setting the leader's transform, and time is advanced with EngineHost so the spawn
 * delays can be checked. Enemies are told apart from existing ones by comparing tagged entities
 * before and after.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J26: enemy waves, ambushes, scout and alarm summons, the enemy locator.</summary>
public class SpawnTests : EngineTest
{
    /// <summary>A room of the generated level other than the entrance's, without its own wave.</summary>
    static RoomBehaviour QuietRoom()
    {
        // The first room without the entrance door, so the leader does not start inside it; First
        // throws if every room has one.
        RoomBehaviour room = GameObject.Find("Main Camera").GetComponent<RoomManager>().RoomList
            .Select(r => r.GetComponent<RoomBehaviour>()).First(r => !r.HasEntranceDoor);
        // DestroyImmediate removes the room's own runtime at once, rather than at the end of the
        // frame, so only the runtime a test adds afterwards acts on the room.
        Object.DestroyImmediate(room.GetComponent<RoomSpawnRuntime>());
        return room;
    }

    static List<Entity> Enemies(Component under)
    {
        // The tag filter leaves out the squad; inactive children are skipped by
        // GetComponentsInChildren, so only active enemies are counted.
        return under.GetComponentsInChildren<Entity>().Where(e => e.tag == "Enemy").ToList();
    }

    static GameObject Soldier(Vector3 at)
    {
        GameObject soldier = (GameObject)Object.Instantiate(Resources.Load("Enemies/Soldier"), at, Quaternion.identity);
        // -1 is the same timeOut the first test expects on enemies that a wave brings.
        soldier.GetComponent<Entity>().timeOut = -1;
        return soldier;
    }

    [Fact]
    public void AWaveTeleportsInWhenThePlayerFirstEntersARoomEachEnemyWithAnArrow()
    {
        GameObject leader = StartEndlessRun(0);
        Vector3 entrance = leader.transform.position;
        RoomBehaviour room = QuietRoom();
        // Equal minimum and maximum fix the wave at exactly two enemies.
        room.Manager.SpawnMin = room.Manager.SpawnMax = 2;
        room.gameObject.AddComponent<RoomSpawnRuntime>().SpawnOnEnter = true;
        // One second lets the level settle before the snapshot; the wave is then found with Except
        // against it.
        EngineHost.Run(1f);
        List<Entity> before = Enemies(room);

        leader.transform.position = room.transform.position;
        EngineHost.Run(0.5f);
        // Half a second after entry nothing has arrived yet; by one second exactly two new enemies
        // are present.
        Assert.Equal(before.Count, Enemies(room).Count);
        EngineHost.Run(0.5f);
        List<Entity> wave = Enemies(room).Except(before).ToList();
        Assert.Equal(2, wave.Count);
        Assert.All(wave, e => Assert.Equal(-1f, e.timeOut));
        EnemyLocator[] arrows = GameObject.Find("CanvasUI").transform.Find("Locators").GetComponentsInChildren<EnemyLocator>();
        // Locator arrows exist for the wave enemies only, in the same order as they were spawned.
        Assert.Equal(wave.Select(e => e.gameObject), arrows.Select(a => a.Target));

        // Leaving and entering again brings no second wave: the count stays at before + 2.
        leader.transform.position = entrance;
        EngineHost.Run(0.5f);
        leader.transform.position = room.transform.position;
        EngineHost.Run(1f);
        Assert.Equal(before.Count + 2, Enemies(room).Count);
        // Only exceptions from the spawn runtime or the locator fail the test.
        Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("RoomSpawnRuntime") || e.StackTrace.Contains("EnemyLocator"));
    }

    [Fact]
    public void ARollPastTheChancesOfTheSpawnTableStillBringsAnEnemy()
    {
        GameObject leader = StartEndlessRun(0);
        RoomBehaviour room = QuietRoom();
        room.Manager.SpawnMin = room.Manager.SpawnMax = 3;
        // The table's only entry has chance 0.3, so a roll above 0.3 falls past every entry; all
        // three enemies must still come.
        room.Manager.EnemyList = new List<RoomManager.EnemySpawn> { new RoomManager.EnemySpawn(0.3f, "Enemies/Soldier") };
        room.gameObject.AddComponent<RoomSpawnRuntime>().SpawnOnEnter = true;
        EngineHost.Run(1f);
        int before = Enemies(room).Count;

        leader.transform.position = room.transform.position;
        EngineHost.Run(1f);
        Assert.Equal(before + 3, Enemies(room).Count);
        Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("RoomSpawnRuntime"));
    }

    [Fact]
    public void AnExitWaveComesOnceThePlayerLeavesTheMiddleOfTheRoom()
    {
        GameObject leader = StartEndlessRun(0);
        RoomBehaviour room = QuietRoom();
        room.Manager.SpawnMin = room.Manager.SpawnMax = 1;
        room.gameObject.AddComponent<RoomSpawnRuntime>().SpawnOnExit = true;
        EngineHost.Run(1f);
        int before = Enemies(room).Count;

        leader.transform.position = room.transform.position;
        // Standing at the centre does not start an exit wave.
        EngineHost.Run(1f);
        Assert.Equal(before, Enemies(room).Count);
        // Half the width minus 2 puts the leader 2 units inside the right edge, which counts as
        // leaving the middle.
        leader.transform.position = room.transform.position + new Vector3(room.Size.x / 2 - 2, 0, 0);
        EngineHost.Run(1f);
        Assert.Equal(before + 1, Enemies(room).Count);
    }

    [Fact]
    public void AHiddenEnemyShowsItselfWhenAPlayerComesNearOrWhenThePlayerLeaves()
    {
        GameObject leader = StartEndlessRun(0);
        // The ambush starts 40 units above the leader; the rearguard starts 2 units above with
        // OnEnter false, so it waits for the player to go.
        GameObject ambush = Soldier(leader.transform.position + new Vector3(0, 40, 0));
        ambush.AddComponent<EnemyLateSpawn>();
        GameObject rearguard = Soldier(leader.transform.position + new Vector3(0, 2, 0));
        rearguard.AddComponent<EnemyLateSpawn>().OnEnter = false;
        EngineHost.Run(0.5f);
        // After half a second both are hidden, with Entity and SpriteRenderer disabled.
        Assert.All(new[] { ambush, rearguard }, h => Assert.False(h.GetComponent<Entity>().enabled || h.GetComponent<SpriteRenderer>().enabled));

        // The two swap distances: the ambush is brought to 3 units away and the rearguard is sent
        // 40 units off.
        ambush.transform.position = leader.transform.position + new Vector3(3, 0, 0);
        rearguard.transform.position = leader.transform.position + new Vector3(0, 40, 0);
        EngineHost.Run(0.5f);
        // The ambush is still hidden at 0.5 s and shown by 1.2 s; the rearguard shows once the
        // player is far from it.
        Assert.False(ambush.GetComponent<Entity>().enabled);
        EngineHost.Run(0.7f);
        Assert.True(ambush.GetComponent<Entity>().enabled);
        Assert.True(ambush.GetComponent<SpriteRenderer>().enabled);
        Assert.True(rearguard.GetComponent<Entity>().enabled);
    }

    [Fact]
    public void AScoutsReadySummonsAppearBesideItOnceEach()
    {
        GameObject leader = StartEndlessRun(0);
        // The leader's shooting is switched off so the scout is not shot while the summons arrive.
        leader.GetComponent<ShootBase>().enabled = false;
        GameObject scout = Soldier(leader.transform.position + new Vector3(2, 0, 0));
        // Summon positions are compared with the scout's final position, so its collision control
        // is switched off.
        scout.GetComponent<CollisionControl2D>().enabled = false;
        EnemyScoutSpawn call = scout.AddComponent<EnemyScoutSpawn>();
        call.Summoned = 2;
        call.Enemies.Add("Enemies/SoldierCareful");
        // On the first frame the scout makes both summons ahead of time as inactive SoldierCareful
        // clones under GameStage.
        EngineHost.Step(1f / 60f);
        Transform stage = GameObject.Find("GameStage").transform;
        List<GameObject> summons = stage.Cast<Transform>().Where(t => t.name == "SoldierCareful(Clone)").Select(t => t.gameObject).ToList();
        Assert.Equal(2, summons.Count);
        Assert.All(summons, s => Assert.False(s.activeSelf));

        call.Summon(leader);
        Dictionary<GameObject, Vector3> cameAt = new Dictionary<GameObject, Vector3>();
        // 90 frames of 1/60 s give 1.5 s; each summon's position is recorded on its first active
        // frame.
        for (int f = 0; f < 90; f++)
        {
            EngineHost.Step(1f / 60f);
            foreach (GameObject s in summons.Where(s => s.activeSelf && !cameAt.ContainsKey(s))) cameAt[s] = s.transform.position;
        }
        foreach (GameObject s in summons)
        {
            Assert.True(s.activeSelf);
            // Each summon appears within 1 unit of the scout in x and 0.35 above it.
            Assert.InRange(cameAt[s].x - scout.transform.position.x, -1f, 1f);
            Assert.Equal(scout.transform.position.y + 0.35f, cameAt[s].y, 2);
        }
        // One teleport effect is made for each summon, within 1.5 units of the scout.
        Assert.Equal(2, stage.Cast<Transform>().Count(t => t.name == "teleport_anim(Clone)" && Vector3.Distance(t.position, scout.transform.position) < 1.5f));
    }

    [Fact]
    public void AnAlarmThatSeesThePlayerShutsTheRoomAndCallsHelpAndOpensItWhenThePlayerGoes()
    {
        GameObject leader = StartEndlessRun(0);
        RoomBehaviour room = QuietRoom();
        // The room's CoverPlayer objects are removed so they cannot affect what the alarm sees.
        foreach (CoverPlayer crate in room.GetComponentsInChildren<CoverPlayer>()) Object.DestroyImmediate(crate.gameObject);
        leader.transform.position = room.transform.position;
        EngineHost.Run(1f);
        // The enemy count after one settled second is the baseline for the single enemy the alarm
        // calls.
        int called = room.EnemyCount;
        GameObject alarm = (GameObject)Object.Instantiate(Resources.Load("Enemies/Alarm"));
        alarm.GetComponent<Entity>().timeOut = -1;
        alarm.transform.SetParent(room.transform);
        alarm.transform.position = leader.transform.position + new Vector3(2.5f, 0, 0);
        // Gravity is off so the alarm stays at the leader's height; the vision start angle is set
        // to 180 with the leader on the alarm's left.
        alarm.GetComponent<CollisionControl2D>().setUseGravity(false);
        alarm.GetComponent<VisionMesh>().StartAngle = 180;
        List<Entity> before = Enemies(room);
        // Inactive children are included because the doors are inactive while the room is open.
        List<GameObject> doors = room.GetComponentsInChildren<WallProperties>(true).Where(w => w.IsDoor).Select(w => w.gameObject).ToList();
        Assert.NotEmpty(doors);

        // Within one second the doors are active (shut), the room records the leader as its
        // player, and exactly one enemy is added.
        EngineHost.Run(1f);
        Assert.All(doors, d => Assert.True(d.activeSelf));
        Assert.Same(leader, room.Player);
        Assert.Equal(called + 1, room.EnemyCount);
        Assert.Single(Enemies(room).Except(before));
        Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("Vision") || e.StackTrace.Contains("Alarm") || e.StackTrace.Contains("Scout"));

        // 12 units left of the alarm the leader is out of its sight; within 2.5 s the doors are
        // inactive again.
        leader.transform.position = alarm.transform.position - new Vector3(12, 0, 0);
        EngineHost.Run(2.5f);
        Assert.All(doors, d => Assert.False(d.activeSelf));
    }

    [Fact]
    public void AnArrowPointsAtTheEdgeTowardAnOffScreenEnemyAndGoesWithIt()
    {
        StartEndlessRun(0);
        Transform cam = GameObject.Find("Main Camera").transform;
        GameObject enemy = Soldier(cam.position + new Vector3(20, 0, 10));
        GameObject arrow = (GameObject)Object.Instantiate(Resources.Load("UI/InGame/EnemyPointer"));
        arrow.transform.SetParent(GameObject.Find("CanvasUI").transform.Find("Locators"));
        // AutoUpdate is off and the target is set by hand, so the arrow follows only this enemy.
        arrow.GetComponent<EnemyLocator>().AutoUpdate = false;
        arrow.GetComponent<EnemyLocator>().Target = enemy;
        RectTransform rect = arrow.GetComponent<RectTransform>();

        // z 10 keeps the enemy at the same depth offset; x 20 puts it off screen to the right and
        // y 20 off screen above.
        foreach (Vector3 off in new[] { new Vector3(20, 0, 10), new Vector3(0, 20, 10) })
        {
            enemy.transform.position = cam.position + off;
            EngineHost.Step(1f / 60f);
            Assert.True(arrow.GetComponent<Image>().enabled);
            // The arrow must sit within 5 units of (384, 0) for an enemy on the right and of (0,
            // 216) for one above.
            Vector2 edge = off.x > 0 ? new Vector2(384, 0) : new Vector2(0, 216);
            Assert.True(Vector2.Distance(edge, rect.anchoredPosition) < 5, rect.anchoredPosition.ToString());
        }
        // At 3 units to the right the enemy is on screen and the arrow's image is disabled.
        enemy.transform.position = cam.position + new Vector3(3, 0, 10);
        EngineHost.Step(1f / 60f);
        Assert.False(arrow.GetComponent<Image>().enabled);
        // Destroying the target destroys the arrow within 0.1 s.
        Object.Destroy(enemy);
        EngineHost.Run(0.1f);
        Assert.True(arrow == null);
    }
}
