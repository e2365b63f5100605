/*
 * Boss fights are run through the real game code on a two-room stage. BossRoom builds a generated
 * first room, with camera, RoomManager and HUD loader, and joins a pregenerated boss room to its
 * exit. Player drops a near-unkillable alien into that room. The tests then advance the engine
 * with Run, Step and Until and read the results: the doors, HUD objects and boss children, Phase
 * read by reflection, new shots from NewShot and coins from Coins. BossRoom must come first,
 * because Player places the alien relative to the room it returns, and HitTo credits its hits to
 * whatever is tagged Player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Boss fights (J31) and the boss rush (J5), from behind the demo gate: a boss room is built as the
/// generator joins it, and the bosses' own code does the rest.
/// </summary>
public class BossTests : CombatTest
{
    /// <summary>A first room, the boss room off its exit, their walls; camera on it, the HUD loaded.</summary>
    static GameObject BossRoom(string name)
    {
        // The camera carries the RoomManager, audio and animation managers; the MainCamera tag is
        // what the engine looks up as the main camera.
        GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(CameraTarget), typeof(AudioManager), typeof(DragonBonesManager), typeof(RoomManager));
        cam.tag = "MainCamera";
        GameObject stage = new GameObject("GameStage");
        new GameObject("RandomMissionUILoader", typeof(RandomMissionUILoader));
        RoomManager manager = cam.GetComponent<RoomManager>();
        manager.HorizontalRoomBias = 1;
        manager.EnemyList.Add(new RoomManager.EnemySpawn(1f, "Enemies/Soldier"));
        // The first room gets a child named Static before create runs, and IsFirst marks it as the
        // start of the level.
        RoomBehaviour prev = new GameObject("Room", typeof(RoomBehaviour)).GetComponent<RoomBehaviour>();
        new GameObject("Static").transform.SetParent(prev.transform);
        prev.transform.SetParent(stage.transform);
        prev.Manager = manager;
        prev.IsFirst = true;
        prev.create(Vector2.zero, new Vector2(20, 8));
        // The boss room comes whole from a prefab and is attached to the first room by
        // createPregenerated(prev), after its Manager is set.
        GameObject room = (GameObject)UnityEngine.Object.Instantiate(AssetManager.Instance.Load("PregenRooms/" + name));
        RoomBehaviour boss = room.GetComponent<RoomBehaviour>();
        room.transform.SetParent(stage.transform);
        boss.Manager = manager;
        boss.createPregenerated(prev);
        // Walls are made for both rooms only after the boss room has been attached to the first
        // room.
        prev.MakeWalls();
        boss.MakeWalls();
        // The first test finds ROOM_1 by this name to walk the player back out.
        prev.name = "ROOM_1";
        room.name = "ROOM_2";
        // Moving the camera back to z = -10 keeps the z = 0 play plane in front of it.
        cam.transform.position = room.transform.position + new Vector3(0, 0, -10);
        GameManager.Instance.GameStarted = true;
        return room;
    }

    /// <summary>The player, sturdy enough to outlast a fight, on the floor of the room at x.</summary>
    static GameObject Player(GameObject room, float x)
    {
        GameObject alien = Alien(0);
        alien.GetComponent<Entity>().health = 100000;
        // The alien is placed relative to the room's centre, so x = 1 is just right of centre and
        // the -6 offset puts it low in the room.
        alien.transform.position = room.transform.position + new Vector3(x, -6, 0);
        return alien;
    }

    /// <summary>
    /// The Xeno room holds two units, index 0 the male and 1 the female; every other boss room is
    /// used only at index 0.
    /// </summary>
    static GameObject Unit(GameObject room, int i) { return room.GetComponent<BossRoomLock>().BossUnits[i]; }

    /// <summary>Until the room has shown the boss and the boss has started.</summary>
    static bool Revealed(GameObject boss)
    {
        return Until(() => boss.activeSelf && boss.GetComponent<Entity>().GetHealth() > 0, 12);
    }

    static int Phase(GameObject boss)
    {
        // No boss phase class shares a base type here, so the first component whose type name ends
        // in Phases is taken and its public Phase field is read by reflection; First throws if no
        // such component exists.
        MonoBehaviour phases = boss.GetComponents<MonoBehaviour>().First(m => m.GetType().Name.EndsWith("Phases"));
        return (int)phases.GetType().GetField("Phase").GetValue(phases);
    }

    /// <summary>One hit without a bullet (a slam) that leaves the boss the given health.</summary>
    static void HitTo(GameObject boss, int health)
    {
        // The damage dealt is shield plus health minus the target. For example, with shield 30 and
        // health 150, HitTo(boss, 120) deals 60. The null bullet makes it a non-bullet hit.
        Entity e = boss.GetComponent<Entity>();
        e.TakeDamage(e.GetShield() + e.GetHealth() - health, null, GameObject.FindGameObjectWithTag("Player"));
    }

    /// <summary>Whether a bullet of the boss's, or a marker its weapons leave in the room, comes.</summary>
    static Func<bool> NewShot(GameObject boss)
    {
        // A shot is a bullet whose Source is the boss, or an EnemyShootParticle child of the
        // boss's room.
        Func<IEnumerable<GameObject>> shots = () => Bullets().Where(b => b.Source == boss).Select(b => b.gameObject)
            .Concat(boss.transform.parent.Cast<Transform>().Where(t => t.name == "EnemyShootParticle").Select(t => t.gameObject));
        // Shots already present when NewShot is called are remembered, so the returned check only
        // turns true for ones made afterwards. It must therefore be created before the wait
        // starts.
        HashSet<GameObject> before = new HashSet<GameObject>(shots());
        return () => shots().Any(s => !before.Contains(s));
    }

    static int Coins()
    {
        // This counts coin objects, not their value: only temporary coins of value 5 anywhere
        // under GameStage.
        return GameObject.Find("GameStage").GetComponentsInChildren<PickUpCoin>().Count(c => c.Value == 5 && c.Temporary);
    }

    static void AssertNoFaults()
    {
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ABossRoomSealsWhenThePlayerEntersOpensWhenHeLeavesAndOpensForGoodWhenItsBossesDie()
    {
        GameObject room = BossRoom("XenoBossEndless");
        GameObject male = Unit(room, 0), female = Unit(room, 1);
        GameObject bar = GameObject.Find("CanvasUI").transform.Find("BossLife").gameObject;
        GameObject warning = GameObject.Find("CanvasTransition").transform.Find("Warning").gameObject;
        // Passing true includes inactive walls, so the doors are found while they are still hidden
        // and open.
        GameObject[] doors = room.GetComponentsInChildren<WallProperties>(true).Where(w => w.IsDoor).Select(w => w.gameObject).ToArray();
        EngineHost.Run(4);
        // Four seconds with nobody in the room must show neither boss, bar nor warning, and the
        // room must have at least one door.
        Assert.False(male.activeSelf || female.activeSelf || bar.activeSelf || warning.activeSelf || doors.Length == 0);

        // In he comes, out of the male's sight: the warning, the doors shut, the bosses teleport in.
        GameObject player = Player(room, 7.5f);
        Assert.True(Until(() => warning.activeSelf, 1));
        EngineHost.Run(1.5f);
        Assert.All(doors, d => Assert.True(d.activeSelf && d.transform.localScale.x > 2));
        // Each comes through a weld, which later goes.
        Func<GameObject[]> weldsNow = () => SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.name == "tp_anim(Clone)").ToArray();
        Assert.True(Until(() => weldsNow().Length == 2, 2));
        // The welds are captured now so that, once they are destroyed, Unity's == null check on
        // them holds.
        GameObject[] welds = weldsNow();
        Assert.True(Until(() => male.activeSelf && female.activeSelf, 5));

        // A hit shows the bar for the boss hit; she dies, and the room stays sealed for him.
        EngineHost.Run(0.5f);
        Assert.False(bar.activeSelf);
        // The female is taken to 120 health and one frame is stepped so the bar can appear. The HP
        // scale is then compared to three decimal places.
        HitTo(female, 120);
        EngineHost.Step(1f / 60f);
        Assert.True(bar.activeSelf);
        Assert.Equal(0.8f, bar.transform.Find("Window/HP").localScale.x, 3);
        HitTo(female, 0);
        EngineHost.Run(1);
        // With the female dead and the male still alive, every door must stay active.
        Assert.All(doors, d => Assert.True(d.activeSelf));

        // He leaves: the room opens and the male is put away; back in, the male takes up his AI
        // again and walks after the player who stands off.
        player.transform.position = GameObject.Find("ROOM_1").transform.position + new Vector3(0, -2, 0);
        Assert.True(Until(() => !male.activeSelf, 5));
        Assert.True(Until(() => doors.All(d => !d.activeSelf), 1));
        Assert.False(bar.activeSelf);
        player.transform.position = room.transform.position + new Vector3(4, -6, 0);
        Assert.True(Until(() => male.activeSelf, 8));
        Assert.All(welds, w => Assert.True(w == null));
        EngineHost.Run(1);
        // The male's x is recorded after a second of standing, so the chase below is measured from
        // rest.
        float stand = male.transform.position.x;
        player.transform.position = room.transform.position + new Vector3(8.5f, -6, 0);
        Assert.True(Until(() => male.transform.position.x > stand + 1, 3));

        // Both dead: their coins and kills, wrecks left where they fell, and the room open for good.
        int coins = Coins();
        // The coin count is checked with no frame in between, so the killing hit itself must drop
        // the extra 10 coins.
        HitTo(male, 0);
        Assert.Equal(coins + 10, Coins());
        Assert.True(Until(() => doors.All(d => !d.activeSelf), 6));
        // BossKill counts one per boss, so the female and male together make 2.
        Assert.Equal(2, AchievementManager.Instance.GetAchievements()["BossKill"].progress);
        // Dead bosses stay in the scene with their Entity disabled, moved to the Destructibles
        // layer.
        Assert.All(new[] { male, female }, b => Assert.True(b != null && !b.GetComponent<Entity>().enabled && b.layer == LayerMask.NameToLayer("Destructibles")));
        AssertNoFaults();
    }

    [Theory]
    [InlineData("DroneBossEndless", 0, new[] { 130, 110, 80, 50, 30 })]
    [InlineData("GunshipBossEndless", 0, new[] { 260, 220, 160, 100, 60 })]
    [InlineData("HunterBossEndless", 0, new[] { 130, 110, 80, 50 })]
    [InlineData("MechBossEndless", 0, new[] { 130, 110, 80, 50, 30 })]
    [InlineData("XenoBossEndless", 0, new[] { 120, 90, 50 })]
    [InlineData("XenoBossEndless", 1, new[] { 120, 90, 50 })]
    public void EachBossFiresMovesAndSwitchesPhaseAtItsThresholds(string name, int unit, int[] thresholds)
    {
        GameObject room = BossRoom(name);
        GameObject boss = Unit(room, unit);
        GameObject player = Player(room, 1);
        Assert.True(Revealed(boss));
        Assert.True(Until(NewShot(boss), 4), "no shot in phase 1");
        Vector3 start = boss.transform.position;
        // Find returns null if the boss has no forcefield child, and then .gameObject throws.
        GameObject field = boss.transform.Find("ForcefieldSprite(Clone)").gameObject;

        // Thresholds run downward. At each one, a hit to one above it must keep phase i + 1 and a
        // hit to it must reach phase i + 2. For the Xeno thresholds 120, 90, 50, the hits go 121
        // and 120, then 91 and 90, then 51 and 50, ending in phase 4.
        for (int i = 0; i < thresholds.Length; i++)
        {
            HitTo(boss, thresholds[i] + 1);
            Assert.Equal(i + 1, Phase(boss));
            HitTo(boss, thresholds[i]);
            Assert.Equal(i + 2, Phase(boss));
            // The field: the shield, down to nothing, is back at once.
            Assert.True(field.activeSelf);
            EngineHost.Run(0.1f);
            Assert.True(boss.GetComponent<Entity>().GetShield() > 0);
            // The pause lets the new phase's field run between thresholds; it is skipped after the
            // last threshold, where the chase check follows.
            if (i < thresholds.Length - 1) EngineHost.Run(2.5f);
        }
        // The last phase's weapons fire, and the boss goes after a player who stands off.
        Func<bool> shot = NewShot(boss);
        // The player stands 12 units from the room's centre on the side away from where the boss
        // started. For example, a boss that started left of centre puts the player at +12.
        player.transform.position = room.transform.position + new Vector3(start.x < room.transform.position.x ? 12 : -12, -6, 0);
        Assert.True(Until(() => shot() && Vector3.Distance(start, boss.transform.position) > 1, 8));
        AssertNoFaults();
    }

    [Fact]
    public void AGunshipMissileStopsHomingAfterTwoSecondsAndOneDestroyedSoonerLeavesNoFault()
    {
        GameObject room = BossRoom("GunshipBossEndless");
        GameObject boss = Unit(room, 0);
        Player(room, 1);
        Assert.True(Revealed(boss));
        // 260 is the gunship's first threshold, so this single hit puts it in phase 2; its
        // missiles are the boss's bullets with Homing above zero.
        HitTo(boss, 260);
        Func<Bullet[]> missiles = () => Bullets().Where(b => b.Source == boss && b.Homing > 0).ToArray();
        Assert.True(Until(() => missiles().Length > 1, 8));
        Bullet[] fired = missiles();
        // One destroyed at once, one still flying when its 2 s are up.
        UnityEngine.Object.Destroy(fired[0].gameObject);
        EngineHost.Run(2.1f);
        Assert.True(fired[1] != null && fired[1].Homing == 0);
        AssertNoFaults();
    }

    /// <summary>
    /// One hit past thresholds: the phase it takes the boss to fires its own weapon, and none that
    /// a phase passed on the way would switch on two seconds later.
    /// </summary>
    [Theory]
    [InlineData("XenoBossEndless", 0, 50, "LaunchHold", new[] { "ShotHold", "SMGHold" })]
    [InlineData("XenoBossEndless", 1, 50, "KunaiAttack", new[] { "BoomerangAttack" })]
    [InlineData("DroneBossEndless", 0, 50, "Attack1", new[] { "Attack2" })]
    [InlineData("DroneBossEndless", 0, 30, "Attack2", new[] { "Attack1" })]
    [InlineData("HunterBossEndless", 0, 110, "Missiles", new[] { "Guns" })]
    [InlineData("GunshipBossEndless", 0, 220, "GunR", new[] { "MissileR", "MissileL" })]
    public void ABossFiresOnlyThePhaseOneHitTakesItTo(string name, int unit, int health, string fires, string[] never)
    {
        GameObject room = BossRoom(name);
        GameObject boss = Unit(room, unit);
        Player(room, 1);
        Assert.True(Revealed(boss));
        // Played lists the names the boss's animator has played; only entries added after index
        // from are judged.
        List<string> played = boss.GetComponent<Animator>().Played;
        // A single hit may cross several thresholds. For example, taking the Xeno male straight to
        // 50 passes 120 and 90 as well.
        HitTo(boss, health);
        // A shot already under way when hit may still go.
        EngineHost.Run(0.5f);
        int from = played.Count;
        EngineHost.Run(8);
        Assert.Contains(fires, played.Skip(from));
        Assert.Empty(played.Skip(from).Intersect(never));
        AssertNoFaults();
    }

    [Fact]
    public void TheDronesSummonsComeAtTheBossLevelsWhichAreThenRestored()
    {
        GameObject room = BossRoom("DroneBossEndless");
        GameObject drone = Unit(room, 0);
        Player(room, 1);
        Assert.True(Revealed(drone));
        int level = GameManager.Instance.CurrentLevel, alarm = GameManager.Instance.AlarmLevel;
        // The level and alarm must start below what the summons use, so the restore checks below
        // can tell a restore from a value left unchanged.
        Assert.True(level < 9 && alarm < 3);

        // One summon, then three at once (phases 3 and 6 in one hit).
        HitTo(drone, 130);
        EngineHost.Run(1);
        // From 130, this hit crosses 110, 80, 50 and 30 in one go.
        HitTo(drone, 30);
        EngineHost.Run(1);
        AlarmLaserShoot laser = room.GetComponentInChildren<AlarmLaserShoot>();
        AlarmDroneShoot[] drones = room.GetComponentsInChildren<AlarmDroneShoot>();
        // The expected laser damage is 10 + 3 × 5 = 25.
        Assert.Equal(10 + 3 * 5, laser.Damage);
        // Level 9 gives +9 health through each of the shooter and the alarm door.
        Assert.Equal(10 + 2 * 9, laser.GetComponent<Entity>().GetMaxHealth());
        Assert.Equal(3, drones.Length);
        Assert.All(drones, d => Assert.Equal(10 + 2 * 9, d.GetComponent<Entity>().GetMaxHealth()));
        Assert.Equal(level, GameManager.Instance.CurrentLevel);
        Assert.Equal(alarm, GameManager.Instance.AlarmLevel);
    }

    [Fact]
    public void TheMechKnocksAClosePlayerUpAndAwayWithItsSound()
    {
        GameObject room = BossRoom("MechBossEndless");
        GameObject mech = Unit(room, 0);
        GameObject player = Player(room, -4.5f);
        Assert.True(Revealed(mech));
        // The alien starts at room y - 6, so rising above y - 4 within 2 seconds means it was
        // thrown upward. Starting at x = -4.5, it must also end up right of -4.
        Assert.True(Until(() => player.transform.position.y > room.transform.position.y - 4, 2));
        Assert.True(player.transform.position.x > room.transform.position.x - 4);
        // The sound may come from any AudioSource on the camera, so all their played clips are
        // searched.
        Assert.Contains(GameObject.Find("Main Camera").GetComponents<AudioSource>().SelectMany(a => a.Played), c => c.name == "alienshoot");
        AssertNoFaults();
    }

    [Fact]
    public void TheHuntersOffScreenRocketsComeInTurnedAQuarter()
    {
        GameObject room = BossRoom("HunterBossEndless");
        GameObject hunter = Unit(room, 0);
        Player(room, 1);
        Assert.True(Revealed(hunter));
        // 50 is the hunter's last threshold, so the hit takes it straight to its final phase.
        HitTo(hunter, 50);
        // The rocket is told apart from the hunter's other bullets by its collider width of 3.25.
        Func<Bullet> rocket = () => Bullets().FirstOrDefault(b => b.Source == hunter && b.GetComponent<BoxCollider2D>().size.x == 3.25f);
        Assert.True(Until(() => rocket() != null, 8));
        Assert.True(Mathf.Abs(rocket().transform.position.x - hunter.transform.position.x) > 20);
        // Adding 360 before the modulo maps the angle into 0 to 360; the check allows one decimal
        // place.
        Assert.Equal(270f, (rocket().transform.eulerAngles.z + 360) % 360, 1);
    }

    [Fact]
    public void AGuardBossTeleportsEveryTenHitsAndCallsInHelpWhenItSpotsThePlayer()
    {
        // The drone room only supplies the manager, HUD and stage; the guard is assembled from
        // components and dropped into it.
        GameObject room = BossRoom("DroneBossEndless");
        GameObject guard = new GameObject("Guard", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(CollisionControl2D), typeof(Entity), typeof(VisionMesh), typeof(BossTeleport), typeof(BossVisionSpawn));
        Entity entity = guard.GetComponent<Entity>();
        guard.GetComponent<VisionMesh>().VisionMat = Resources.Load<Material>("Materials/VisionCone");
        entity.health = 100;
        entity.timeOut = -1;
        // Passing false keeps the guard at local position zero, which the check below relies on to
        // show that the teleport moved it.
        guard.transform.SetParent(room.transform, false);
        // One frame lets the new components start before the hits.
        EngineHost.Step(1f / 60f);

        // Nine hits leave the guard active; the tenth sends it away with its collider and Entity
        // off, and both return within 3.1 seconds.
        for (int i = 0; i < 9; i++) entity.TakeDamage(1, null, guard);
        Assert.True(entity.enabled);
        entity.TakeDamage(1, null, guard);
        Assert.False(guard.GetComponent<BoxCollider2D>().enabled || entity.enabled);
        EngineHost.Run(3.1f);
        Assert.True(guard.GetComponent<BoxCollider2D>().enabled && entity.enabled);
        Vector3 at = guard.transform.localPosition;
        // The new spot must lie within 13 units of the room's centre sideways and between 4 below
        // and 2 above it.
        Assert.True(at != Vector3.zero && Mathf.Abs(at.x) <= 13 && at.y >= -4 && at.y <= 2);

        guard.SendMessage("OnVisionLocked", guard);
        EngineHost.Run(1);
        // Two Soldier clones are expected under the room.
        Assert.Equal(2, room.GetComponentsInChildren<Entity>().Count(e => e.name == "Soldier(Clone)"));

        entity.TakeDamage(1000, null, guard);
        // The drone boss is still alive, so the one BossKill and the 10 coins come from the guard
        // alone.
        Assert.Equal(1, AchievementManager.Instance.GetAchievements()["BossKill"].progress);
        Assert.Equal(10, Coins());
    }

    [Fact]
    public void APhaseFieldKeepsTheShieldFullForTwentySeconds()
    {
        Arena();
        Entity boss = Enemy(4, 0, 100);
        boss.shield = 30;
        boss.gameObject.AddComponent<BuffList>();
        BossForceField field = boss.gameObject.AddComponent<BossForceField>();
        EngineHost.Step(1f / 60f);
        // The forcefield sprite is only looked up after the one frame has been stepped.
        GameObject sprite = boss.transform.Find("ForcefieldSprite(Clone)").gameObject;
        // The 30 damage empties the 30-point shield first, then the field is switched on.
        boss.TakeDamage(30, null, boss.gameObject);
        field.Activate(true);
        Assert.True(sprite.activeSelf);
        // At 19.9 seconds the field is still up with the shield refilled to 30; at 20.1 it is
        // gone.
        EngineHost.Run(19.9f);
        Assert.True(sprite.activeSelf && boss.GetShield() == 30);
        EngineHost.Run(0.2f);
        Assert.False(sprite.activeSelf);
        // With the field down, 30 damage empties the shield again, the shield stays empty and
        // health stays at 100.
        boss.TakeDamage(30, null, boss.gameObject);
        EngineHost.Run(0.5f);
        Assert.Equal(0, boss.GetShield());
        Assert.Equal(100, boss.GetHealth());
    }

    [Fact]
    public void AMaterialSharingItsPathWithAPrefabLoadsAsEach()
    {
        // The third load checks that loading a material from the same path leaves Load still
        // returning the GameObject.
        Assert.IsType<GameObject>(AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp"));
        Assert.NotNull(AssetManager.Instance.LoadMaterial("Particles/TorriNex/EnemyBulletExp"));
        Assert.IsType<GameObject>(AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp"));
    }

    [Fact]
    public void ABossRushGivesEachLevelAnotherOfTheFiveBossesBehindTheDemoGate()
    {
        // Each scene load rebuilds its root objects through Scenes.Build, which this test needs to
        // reach the started game.
        SceneManager.sceneLoaded += (scene, mode) => Scenes.Build(scene.name);
        GameManager.Instance.SetStarter(0);
        GameManager.Instance.StartNewBossGame();
        Assert.True(Until(() => GameManager.Instance.GameStarted, 10));
        RoomManager manager = GameObject.Find("Main Camera").GetComponent<RoomManager>();
        Assert.Equal(GameMode.BOSSRUSH, GameManager.Instance.Mode);
        Assert.Equal("BOSS", GameObject.Find("CanvasUI").transform.Find("LVL").GetComponent<Text>().text);
        // The boss-rush level starts with 8 rooms, none of them with a BossRoomLock.
        Assert.Equal(8, manager.RoomList.Count);
        Assert.DoesNotContain(manager.RoomList, r => r.GetComponent<BossRoomLock>() != null);

        // The level drew its boss, the next four draws (one a level) the other four; each draw's
        // room holds that boss.
        string[] rooms = { "DroneBossEndless", "HunterBossEndless", "GunshipBossEndless", "MechBossEndless", "XenoBossEndless" };
        Type[] bosses = { typeof(DroneBossPhases), typeof(HunterBossPhases), typeof(GunshipBossPhases), typeof(MechBossPhases), typeof(XMaleBossPhases) };
        float draw = 0;
        // Only the fourth draw's value is kept for the check below.
        for (int i = 0; i < 4; i++) draw = GameManager.Instance.NextBossEnemy();
        List<int> ids = GameManager.Instance.BossRushList;
        // After these draws the list holds the ids 1 to 5, each once, in some order.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, ids.OrderBy(b => b));
        // The last draw equals the id at index 4 scaled by 0.2. For example, id 3 gives 0.6.
        Assert.Equal(ids[4] * 0.2f, draw);
        foreach (int id in ids)
        {
            // Id n maps to rooms[n - 1] and bosses[n - 1]. For example, id 5 is the Xeno room,
            // whose unit 0 must carry XMaleBossPhases.
            GameObject room = (GameObject)AssetManager.Instance.Load("PregenRooms/" + rooms[id - 1]);
            Assert.True(room.GetComponent<RoomBehaviour>().Pregenerated);
            Assert.NotNull(Unit(room, 0).GetComponent(bosses[id - 1]));
        }
        // A fifth draw must leave a single id in the list.
        GameManager.Instance.NextBossEnemy();
        Assert.Single(GameManager.Instance.BossRushList);

        // The stage cleared, the rush goes on to level 2.
        GameManager.Instance.OnSceneEnd();
        Assert.Equal(2, GameManager.Instance.CurrentLevel);
        Assert.Equal(GameMode.BOSSRUSH, GameManager.Instance.Mode);
    }
}
