using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// J24 enemy movement and J25 enemy weapons and defences: the enemy prefabs of the spawn tables,
/// their AI kinds, weapons, the riot shield, bullet deflection, energy absorption and the enemy
/// levels.
/// </summary>
public class EnemyTests : CombatTest
{
    static GameObject Spawn(string prefab, float x, float y)
    {
        GameObject enemy = (GameObject)Object.Instantiate(Resources.Load("Enemies/" + prefab), new Vector3(x, y, 0), Quaternion.identity);
        enemy.transform.SetParent(GameObject.Find("GameStage").transform);
        enemy.GetComponent<Entity>().timeOut = -1;
        return enemy;
    }

    /// <summary>A unit the enemies take for a player: tagged Player, a box on the Players layer.</summary>
    static GameObject Target(float x, float y)
    {
        GameObject target = new GameObject("Target", typeof(BoxCollider2D));
        target.tag = "Player";
        target.layer = LayerMask.NameToLayer("Players");
        target.transform.position = new Vector3(x, y, 0);
        return target;
    }

    static GameObject Hardy(int character)
    {
        GameObject alien = Alien(character);
        alien.GetComponent<Entity>().health = 100;
        alien.GetComponent<Entity>().ResetEntity();
        return alien;
    }

    static int Life(GameObject unit)
    {
        return unit.GetComponent<Entity>().GetHealth() + unit.GetComponent<Entity>().GetShield();
    }

    [Fact]
    public void EnemiesOfAGeneratedLevelPatrolItsFloorsAndTurnAtItsEdgesAndWalls()
    {
        GameObject leader = StartEndlessRun(0);
        leader.GetComponent<ShootBase>().enabled = false;
        leader.GetComponent<Entity>().health = 1000;
        leader.GetComponent<Entity>().ResetEntity();
        GameObject soldier = GameObject.FindGameObjectsWithTag("Enemy").First(e => e.GetComponent<EnemyAIWalk>() != null);
        Assert.Equal(-1f, soldier.GetComponent<Entity>().timeOut);
        CollisionControl2D body = soldier.GetComponent<CollisionControl2D>();
        float y = soldier.transform.position.y, minX = float.MaxValue, maxX = float.MinValue;
        HashSet<float> headings = new HashSet<float>();
        for (int f = 0; f < 480; f++)
        {
            EngineHost.Step(1f / 60f);
            minX = Mathf.Min(minX, soldier.transform.position.x);
            maxX = Mathf.Max(maxX, soldier.transform.position.x);
            if (body.GetVelocity().x != 0) headings.Add(Mathf.Sign(body.GetVelocity().x));
        }
        Assert.True(maxX - minX > 3, "walked " + (maxX - minX));
        Assert.Equal(2, headings.Count);
        Assert.InRange(soldier.transform.position.y, y - 0.1f, y + 0.1f);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// Every enemy the endless spawn tables (levels 1 to 16), the generator's default table and the
    /// boss summons name is a prefab of an enemy that thinks, moves under its collision mask and
    /// (but for the scout, which only calls for help) fires.
    /// </summary>
    [Fact]
    public void EveryEnemyTheSpawnTablesNameIsAPrefabWithItsAIAndWeapon()
    {
        GameManager game = GameManager.Instance;
        HashSet<string> named = new HashSet<string> { "Enemies/Scout", "Enemies/SoldierHunter", "Enemies/AlarmDrone", "Enemies/AlarmLaser" };
        for (game.CurrentLevel = 1; game.CurrentLevel <= 16; game.CurrentLevel++)
        {
            typeof(GameManager).GetMethod("updateGeneratorSettings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(game, null);
            named.UnionWith(game.EnemyList.Select(e => e.path));
        }
        Assert.Equal(12, named.Count);
        foreach (string path in named)
        {
            GameObject enemy = (GameObject)Resources.Load(path);
            Assert.True(enemy != null, path);
            Assert.Equal(new object[] { path, "Enemy", "Enemies", true, true },
                new object[] { path, enemy.tag, LayerMask.LayerToName(enemy.layer), enemy.GetComponent<Entity>().timeOut > 0,
                    (enemy.GetComponent<CollisionControl2D>().CollisionMask.value & LayerMask.GetMask("Obstacles")) != 0 });
            Assert.True(enemy.GetComponent<EnemyAIBase>() != null || enemy.GetComponent<VisionMesh>() != null, path);
            Assert.True(enemy.GetComponent<ShootBase>() != null || path == "Enemies/Scout", path);
        }
    }

    /// <summary>
    /// Each AI kind, spawned walking (or floating up) toward a target ahead: it stops when the
    /// target comes within range; when the target is lost behind it, it walks away, chases it
    /// (slower), runs away or floats back the other way; and a later hit turns a walker or a
    /// chaser to face the last target, while a runner keeps running from it.
    /// </summary>
    [Theory]
    [InlineData("Soldier", 1, -1)]
    [InlineData("SoldierHunter", -1, -1)]
    [InlineData("SoldierCareful", 1, 1)]
    [InlineData("Scout", 1, 1)]
    [InlineData("Float", -1, -1)]
    public void EachAIKindStopsForATargetInRangeAndMovesItsOwnWayWhenItIsLost(string kind, int heading, int headingWhenHit)
    {
        Arena();
        GameObject enemy;
        if (kind == "Float")
        {
            enemy = new GameObject("Floater", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(CollisionControl2D), typeof(Entity), typeof(EnemyAIFloat));
            enemy.tag = "Enemy";
            enemy.layer = LayerMask.NameToLayer("Enemies");
            enemy.GetComponent<Entity>().health = 10;
            enemy.GetComponent<Entity>().timeOut = -1;
        }
        else
        {
            enemy = Spawn(kind, 0, 0);
            if (enemy.GetComponent<ShootBase>() != null) enemy.GetComponent<ShootBase>().enabled = false;
        }
        EnemyAIBase ai = enemy.GetComponent<EnemyAIBase>();
        CollisionControl2D body = enemy.GetComponent<CollisionControl2D>();
        System.Func<float> speed = () => kind == "Float" ? body.GetVelocity().y : body.GetVelocity().x;
        GameObject target = Target(3, 0);
        EngineHost.Step(1f / 60f);
        Assert.True(speed() > 0);

        EngineHost.Run(0.3f);
        Assert.Equal(0f, speed());

        target.transform.position = new Vector3(enemy.transform.position.x - 10, 0, 0);
        EngineHost.Run(0.3f);
        Assert.Equal(heading, (int)Mathf.Sign(speed()));
        Assert.Equal(kind == "SoldierHunter" ? 0.75f * ai.DefaultWalk : kind == "Float" ? 3 : ai.DefaultWalk, Mathf.Abs(speed()));

        EngineHost.Run(1);
        enemy.GetComponent<Entity>().TakeDamage(1, null, null);
        EngineHost.Step(1f / 60f);
        Assert.Equal(headingWhenHit, (int)Mathf.Sign(speed()));

        // Back in range ahead of it, the target stops it again; a chaser keeps after the target it
        // still holds.
        EngineHost.Run(1);
        target.transform.position = enemy.transform.position + new Vector3(kind == "Float" ? 3 : 3 * Mathf.Sign(speed()), 0, 0);
        EngineHost.Run(0.3f);
        Assert.Equal(kind == "SoldierHunter", speed() != 0);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AChaserAtAWallWithItsTargetBehindItTurnsAsItJumpsBack()
    {
        Arena();
        GameObject wall = new GameObject("Wall", typeof(BoxCollider2D));
        wall.layer = LayerMask.NameToLayer("Obstacles");
        wall.GetComponent<BoxCollider2D>().size = new Vector2(1, 20);
        wall.transform.position = new Vector3(3.5f, 0, 0);
        GameObject chaser = Spawn("SoldierHunter", 0, 0);
        chaser.GetComponent<ShootBase>().enabled = false;
        GameObject target = Target(2, 0);
        EngineHost.Run(0.3f);
        // Off up to the right, the target draws the chaser on toward the wall, then drops behind it.
        target.transform.position = new Vector3(2, 6, 0);
        EngineHost.Run(0.2f);
        target.transform.position = chaser.transform.position - new Vector3(2, 0, 0);
        Assert.True(Until(() => chaser.GetComponent<CollisionControl2D>().GetVelocity().x < 0, 2));
        Assert.True(chaser.GetComponent<SpriteRenderer>().flipX);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AScoutHitUnseenTurnsRoundAndCountsDownFiveSecondsToCallItsSummons()
    {
        Arena();
        GameObject scout = Spawn("Scout", 0, 0);
        scout.GetComponent<EnemyScoutSpawn>().Enemies.Add("Enemies/Soldier");
        EngineHost.Run(0.2f);
        scout.GetComponent<Entity>().TakeDamage(1, null, null);
        Assert.Equal(-scout.GetComponent<EnemyAIBase>().DefaultWalk, scout.GetComponent<CollisionControl2D>().GetVelocity().x);
        EngineHost.Run(0.9f);
        TextMesh warning = scout.transform.Find("Warning").GetComponent<TextMesh>();
        Assert.Equal("4", warning.text);
        GameObject summon = GameObject.Find("GameStage").transform.Cast<Transform>().Select(t => t.gameObject).Single(g => g.name == "Soldier(Clone)");
        Assert.False(summon.activeSelf);

        EngineHost.Run(4.2f);
        Assert.False(warning.gameObject.activeSelf);
        EngineHost.Run(1);
        Assert.True(summon.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// Each enemy weapon, on the prefab that carries it, aims at the alien in its range and arc
    /// and fires; its shot hurts the alien by the weapon's damage (the mech kick hurts nothing
    /// and launches the alien instead).
    /// </summary>
    [Theory]
    [InlineData("Soldier", -3, 0)]
    [InlineData("SwarmLeader", -3, 0)]
    [InlineData("Tank", -10, 0)]
    [InlineData("Helicopter", -4, 0)]
    [InlineData("ScoutHelicopter", -3, 0)]
    [InlineData("SwordSpec", -2, 0)]
    [InlineData("AlarmDrone", -8, 1)]
    [InlineData("AlarmLaser", -5, 0)]
    [InlineData("MechKick", -2, 0)]
    public void EachEnemyWeaponFiresAtTheAlienAndHurtsIt(string prefab, float x, float y)
    {
        Arena();
        GameObject alien = Hardy(0);
        alien.GetComponent<ShootBase>().enabled = false;
        GameObject enemy = Spawn(prefab == "MechKick" ? "Soldier" : prefab, x, y);
        if (prefab == "MechKick")
        {
            Object.DestroyImmediate(enemy.GetComponent<SoldierShoot>());
            enemy.AddComponent<MechKickShoot>();
        }
        // An alarm's call for help needs a room; here only its weapon is at work.
        Object.DestroyImmediate(enemy.GetComponent<AlarmDoor>());
        ShootBase weapon = enemy.GetComponent<ShootBase>();
        int life = Life(alien);

        Assert.True(Until(() => Bullets().Any(b => b.Source == enemy), 3), "no shot");
        Assert.Same(alien, weapon.GetCurrentTarget());
        if (prefab == "MechKick")
        {
            Assert.True(Until(() => alien.GetComponent<CollisionControl2D>().GetVelocity().y > 10, 0.5f));
            Assert.Equal(life, Life(alien));
        }
        else
        {
            Assert.True(Until(() => Life(alien) < life, 3), "no hit");
            Assert.Equal(weapon.TotalDamage(), life - Life(alien));
        }
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ARiotShieldTakesFrontHitsForOneUntilItsSoldierFires()
    {
        Arena();
        GameObject spec = Spawn("ShieldSpec", 0, 0);
        Entity entity = spec.GetComponent<Entity>();
        entity.health = 100;
        EngineHost.Run(0.2f);
        System.Func<float, int> hitFrom = side =>
        {
            Bullet shot = new GameObject("Shot").AddComponent<Bullet>();
            shot.transform.position = spec.transform.position + new Vector3(side, 0, 0);
            int before = entity.GetHealth();
            entity.TakeDamage(5, shot, shot.gameObject);
            return before - entity.GetHealth();
        };
        Assert.Equal(new[] { 1, 5 }, new[] { hitFrom(1), hitFrom(-1) });
        Assert.Equal(2f, spec.GetComponent<SoldierShoot>().FireRate);

        Target(spec.transform.position.x + 3, 0);
        Assert.True(Until(() => spec.GetComponent<Animator>().Played.Contains("Aim"), 2));
        Assert.Equal(5, hitFrom(1));
    }

    [Fact]
    public void ASwordSpecTurnsTheAliensBulletsBackOnIt()
    {
        Arena();
        GameObject alien = Hardy(1);
        GameObject spec = Spawn("SwordSpec", 4, 0);
        spec.GetComponent<Entity>().health = 100;
        spec.GetComponent<ShootBase>().enabled = false;
        int life = Life(alien);

        Assert.True(Until(() => Bullets().Any(b => b.Source == spec), 2));
        Bullet back = Bullets().First(b => b.Source == spec);
        Assert.Same(alien, back.Target);
        Assert.True(back.GetComponent<CollisionControl2D>().GetVelocity().x < 0);
        Assert.True(Until(() => Life(alien) < life, 2));
    }

    /// <summary>
    /// The enemy levels of GameManager (raised with the endless levels) strengthen the weapons
    /// as they are made, and a tank of level 1 up absorbs hits into a faster cooldown.
    /// </summary>
    [Theory]
    [InlineData(0, "Soldier", 7, 5, 1, 0)]
    [InlineData(2, "Soldier", 13, 9, 3, 0)]
    [InlineData(2, "SwordSpec", 9, 2.5f, 1, 0)]
    [InlineData(0, "Tank", 5, 10, 1, 0)]
    [InlineData(2, "Tank", 15, 14, 2, 0)]
    [InlineData(2, "Helicopter", 26, 10, 1, 1.66f)]
    [InlineData(2, "AlarmDrone", 20, 10, 2, 0)]
    [InlineData(2, "AlarmLaser", 20, 18, 2, 0)]
    public void EnemyLevelsRaiseTheWeaponsOfTheEnemiesMadeAtThem(int level, string prefab, int damage, float range, float burst, float homing)
    {
        Arena();
        GameManager game = GameManager.Instance;
        game.SoldierLevel = game.TankLevel = game.HeliLevel = game.AlarmLevel = level;
        ShootBase weapon = Spawn(prefab, 0, 0).GetComponent<ShootBase>();
        EngineHost.Step(1f / 60f);
        Assert.Equal(new object[] { damage, range, burst, homing }, new object[] { weapon.Damage, weapon.TargetRange, weapon.Burst, weapon.BulletHoming });

        Assert.Equal(level > 0 && prefab == "Tank", weapon.GetComponent<AbsorbEnergy>() != null);
        if (weapon.GetComponent<AbsorbEnergy>() != null)
        {
            float cooldown = weapon.TotalCooldown();
            weapon.GetComponent<Entity>().TakeDamage(1, null, null);
            Assert.Equal(cooldown - 0.5f, weapon.TotalCooldown());
            EngineHost.Run(2.1f);
            Assert.Equal(cooldown, weapon.TotalCooldown());
        }
    }

    /// <summary>
    /// A target a little below the soldier's or tank's line, on either side, is shot straight at.
    /// </summary>
    [Theory]
    [InlineData("Soldier", 1)]
    [InlineData("Soldier", -1)]
    [InlineData("Tank", 1)]
    public void ASoldierOrTankShootsLevelAtATargetJustBelowItsLine(string prefab, int side)
    {
        Arena();
        GameObject soldier = Spawn(prefab, 0, 0);
        soldier.GetComponent<SpriteRenderer>().flipX = side < 0;
        Target(3 * side, -0.1f);
        Assert.True(Until(() => Bullets().Any(b => b.Source == soldier), 3), "no shot");
        Vector3 velocity = Bullets().First(b => b.Source == soldier).GetComponent<CollisionControl2D>().GetVelocity();
        // All its speed goes sideways (a tank's shell gets its arc upward on top).
        Assert.Equal(side * soldier.GetComponent<ShootBase>().TotalBulletSpeed(), velocity.x, 3);
    }
}
