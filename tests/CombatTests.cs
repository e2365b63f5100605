/*
 * CombatTest builds a bare fight. Arena makes the camera and a GameStage with a 60-unit floor, and
 * marks the game started. Alien makes one character through GameManager.CreateAlien and places it
 * at the origin. Enemy makes a tagged soldier with the health given. Arena must run first, since
 * Alien, Enemy and Bullets find GameStage by name. CombatTests then steps the host frame by frame
 * with Until and reads bullets from GameStage's children to check targeting, travel, timeouts,
 * pausing, piercing, bursts, cover, bounces, deflection and reticles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A fight on a bare stage: the roots a play scene holds for it (main camera, GameStage with a
/// floor), an alien made by CreateAlien and brought on as OnSceneStart does, and enemies built as
/// the enemy prefabs hold them.
/// </summary>
public abstract class CombatTest : EngineTest
{
    protected static GameObject Arena()
    {
        GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(CameraTarget), typeof(AudioManager), typeof(DragonBonesManager));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        GameObject stage = new GameObject("GameStage");
        GameObject floor = new GameObject("Floor", typeof(BoxCollider2D));
        floor.layer = LayerMask.NameToLayer("Obstacles");
        // 60 units wide, so the floor lies under every x position the tests use.
        floor.GetComponent<BoxCollider2D>().size = new Vector2(60, 1);
        floor.transform.SetParent(stage.transform);
        floor.transform.position = new Vector3(0, -1.1f, 0);
        // Weapons start once the scene has started the game (OnSceneStart), past the preload.
        GameManager.Instance.GameStarted = true;
        return stage;
    }

    protected static GameObject Alien(int character)
    {
        GameObject alien = GameManager.Instance.CreateAlien(character);
        EngineHost.Step(1f / 60f);
        alien.SetActive(true);
        alien.transform.SetParent(GameObject.Find("GameStage").transform);
        alien.transform.position = Vector3.zero;
        GOMacros.SetVisible(alien, true);
        return alien;
    }

    protected static Entity Enemy(float x, float y, int health)
    {
        GameObject enemy = new GameObject("Soldier", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(CollisionControl2D), typeof(Entity));
        enemy.tag = "Enemy";
        enemy.layer = LayerMask.NameToLayer("Enemies");
        enemy.transform.SetParent(GameObject.Find("GameStage").transform);
        enemy.transform.position = new Vector3(x, y, 0);
        Entity entity = enemy.GetComponent<Entity>();
        // Set directly; the tests read it back through GetHealth.
        entity.health = health;
        entity.timeOut = -1;
        return entity;
    }

    protected static Bullet[] Bullets()
    {
        // GetComponentsInChildren leaves out inactive objects by default, so a bullet that was
        // switched off is not listed.
        return GameObject.Find("GameStage").GetComponentsInChildren<Bullet>();
    }

    /// <summary>Advances frames until the condition holds or the time is up; says whether it held.</summary>
    protected static bool Until(Func<bool> condition, float seconds)
    {
        // Checks before each step and once more at the end; Until(c, 2) takes about 120 steps of
        // 1/60 s, give or take one from float rounding.
        for (float t = 0; t < seconds; t += 1f / 60f)
        {
            if (condition()) return true;
            EngineHost.Step(1f / 60f);
        }
        return condition();
    }

    protected static void AssertNoExceptionsFrom(params string[] classes)
    {
        // The leading space and trailing dot make " Bullet." match only that class's frames, not,
        // say, a class whose name ends in Bullet.
        Assert.DoesNotContain(EngineHost.Exceptions, e => classes.Any(c => e.StackTrace.Contains(" " + c + ".")));
    }
}

public class CombatTests : CombatTest
{
    [Fact]
    public void AnAlienShootsAnEnemyInItsArcAndTheBulletTravelsHitsAndDealsItsDamage()
    {
        Arena();
        Entity enemy = Enemy(3, 0, 20);
        GameObject alien = Alien(0);

        // Within 2 s the alien fires at the enemy 3 units ahead.
        Assert.True(Until(() => Bullets().Length > 0, 2));
        Bullet bullet = Bullets()[0];
        Assert.Same(alien, bullet.Source);
        Assert.Same(enemy.gameObject, bullet.Target);
        Assert.Same(enemy.gameObject, alien.GetComponent<ShootBase>().GetCurrentTarget());
        Assert.NotNull(enemy.GetComponentInChildren<ReticleAnimations>());
        float start = bullet.transform.position.x;

        Assert.True(Until(() => enemy.GetHealth() < 20, 1));
        Assert.True(bullet.transform.position.x > start + 1);
        // Health falls by exactly one TotalDamage, so the bullet hit once.
        Assert.Equal(20 - alien.GetComponent<ShootBase>().TotalDamage(), enemy.GetHealth());
        AssertNoExceptionsFrom("Bullet", "ShootBase", "EddieShoot", "Entity");
    }

    [Fact]
    public void ABulletThatMissesTimesOutUnlessItsWeaponKeepsIt()
    {
        Arena();
        GameObject sniper = Alien(4);
        Entity enemy = Enemy(4, 0, 20);
        Assert.True(Until(() => Bullets().Length > 0, 2));
        // Moved 20 up once the shot is out, so the bullet misses.
        enemy.transform.position = new Vector3(0, 20, 0);
        Bullet beam = Bullets()[0];
        // Visible at 0.6 s, hidden by 0.8 s and destroyed by 1.2 s; Unity's == reports the
        // destroyed bullet as null.
        EngineHost.Run(0.6f);
        Assert.True(beam != null && beam.gameObject.IsVisible());
        EngineHost.Run(0.2f);
        Assert.True(beam != null && !beam.gameObject.IsVisible());
        EngineHost.Run(0.4f);
        Assert.True(beam == null);
        Assert.Equal(20, enemy.GetHealth());

        // Ehdi's orb is sent back by its timeout hook and caught near Ehdi.
        sniper.SetActive(false);
        GameObject ehdi = Alien(0);
        enemy.transform.position = new Vector3(4, 0, 0);
        Assert.True(Until(() => Bullets().Length > 0, 2));
        enemy.transform.position = new Vector3(0, 20, 0);
        Bullet orb = Bullets()[0];
        // Past the point where the sniper's beam was gone, the orb still exists and now targets
        // Ehdi.
        EngineHost.Run(1.1f);
        Assert.True(orb != null);
        Assert.Same(ehdi, orb.Target);
        Assert.True(Until(() => orb == null, 2));
        Assert.Equal(20, enemy.GetHealth());
    }

    [Fact]
    public void APausedBulletNeitherHitsNorTimesOut()
    {
        Arena();
        new GameObject("RandomMissionUILoader", typeof(RandomMissionUILoader));
        Entity enemy = Enemy(6, 0, 20);
        Alien(4);
        Assert.True(Until(() => Bullets().Length > 0, 2));
        Bullet beam = Bullets()[0];
        EngineHost.Step(1f / 60f);

        GamePauseHandler pause = GameObject.Find("CanvasUI").GetComponent<GamePauseHandler>();
        pause.PauseGameTime(true);
        // While paused the enemy is moved onto the beam, and 2 s pass with neither a hit nor a
        // timeout.
        enemy.transform.position = beam.transform.position;
        EngineHost.Run(2);
        Assert.True(beam != null);
        Assert.Equal(20, enemy.GetHealth());

        pause.PauseGameTime(false);
        EngineHost.Step(1f / 60f);
        // One frame after resuming the hit lands: 20 − 8 = 12.
        Assert.Equal(12, enemy.GetHealth());
    }

    [Fact]
    public void APiercingBulletHitsAsManyUnitsAsItHasHitPoints()
    {
        Arena();
        Alien(4);
        // Six enemies at x 2 to 7, each with 100 health.
        List<Entity> row = Enumerable.Range(2, 6).Select(x => Enemy(x, 0, 100)).ToList();

        Assert.True(Until(() => Bullets().Length > 0, 2));
        Assert.Equal(5, Bullets()[0].HP);
        Assert.True(Until(() => Bullets().Length == 0, 1.5f));
        // HP 5 means five hits of 8: the first five enemies fall to 92 and the sixth, at x 7, is
        // untouched.
        Assert.Equal(new[] { 92, 92, 92, 92, 92, 100 }, row.Select(e => e.GetHealth()));
    }

    [Fact]
    public void AWeaponFiresItsBurstThenCoolsDown()
    {
        Arena();
        Alien(1);
        Enemy(3, 0, 1000);
        HashSet<Bullet> seen = new HashSet<Bullet>();
        List<float> shots = new List<float>();
        for (int f = 0; f < 150; f++)
        {
            EngineHost.Step(1f / 60f);
            // HashSet.Add is true only the first time a bullet is seen, so each bullet records the
            // time of the frame it appeared in.
            foreach (Bullet b in Bullets().Where(b => seen.Add(b))) shots.Add(Time.time);
        }

        float[] gaps = shots.Zip(shots.Skip(1), (a, b) => b - a).ToArray();
        Assert.True(shots.Count >= 6, "shots: " + shots.Count);
        // Gaps 0, 1, 3 and 4 fall within the two bursts of three (0.14 to 0.2 s); gap 2, between
        // bursts, is the cooldown of 0.6 to 0.7 s.
        Assert.All(new[] { gaps[0], gaps[1], gaps[3], gaps[4] }, g => Assert.InRange(g, 0.14f, 0.2f));
        Assert.InRange(gaps[2], 0.6f, 0.7f);
    }

    [Fact]
    public void NoTargetBehindTheAlienOrBehindCover()
    {
        Arena();
        GameObject alien = Alien(1);
        Entity behind = Enemy(-3, 0, 20);
        Entity front = Enemy(3.5f, 0, 20);
        GameObject crate = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Crate"));
        crate.transform.SetParent(GameObject.Find("GameStage").transform);
        // The crate at x 1.5 stands between the alien at 0 and the front enemy at 3.5.
        crate.transform.position = new Vector3(1.5f, 0, 0);

        EngineHost.Run(1);
        // With the crate in the way and the other enemy behind, no target is chosen and nothing is
        // fired.
        Assert.Null(alien.GetComponent<ShootBase>().GetCurrentTarget());
        Assert.Empty(Bullets());

        UnityEngine.Object.Destroy(crate);
        // Destroy takes effect at the end of a frame, so the crate is gone from Until's first step
        // on.
        Assert.True(Until(() => front.GetHealth() < 20, 1.5f));
        Assert.Equal(20, behind.GetHealth());
    }

    [Fact]
    public void ABouncingDiscLosesAHitPointPerBounceAndHitsAgainOnTheWayBack()
    {
        Arena();
        Entity enemy = Enemy(3, 0, 1000);
        // A tall enemy at x 3 and a wall at x 5.5 that the disc bounces off before coming back
        // through the enemy.
        enemy.GetComponent<BoxCollider2D>().size = new Vector2(1, 4);
        GameObject wall = new GameObject("Wall", typeof(BoxCollider2D));
        wall.layer = LayerMask.NameToLayer("Obstacles");
        wall.GetComponent<BoxCollider2D>().size = new Vector2(1, 6);
        wall.transform.SetParent(GameObject.Find("GameStage").transform);
        wall.transform.position = new Vector3(5.5f, 0, 0);
        Alien(11);

        Assert.True(Until(() => Bullets().Length > 0, 2));
        Bullet disc = Bullets()[0];
        Assert.True(Until(() => enemy.GetHealth() < 1000, 1));
        // After the first hit the disc has 3 HP; the bounce off the wall takes it to 2, and the
        // second hit on the way back leaves 1.
        Assert.Equal(3, disc.HP);
        Assert.True(Until(() => disc.HP == 2, 1));
        Assert.True(Until(() => enemy.GetHealth() < 996, 1));
        Assert.Equal(1, disc.HP);
    }

    [Fact]
    public void InterceptingShotsDeflectEachEnemyBulletTheyMeet()
    {
        Arena();
        // The upgrade is added before the alien is made.
        SaveManager.Instance.AddUpgradeForUnit(3, 1);
        GameObject lucy = Alien(3);
        Entity enemy = Enemy(3, 0, 100);
        ShootBase enemyGun = enemy.gameObject.AddComponent<ShootBase>();
        // Two enemy bullets at x 1.3 and 1.9, between Lucy and the enemy, each with 10 damage, 1
        // HP and a 10 s timeout.
        Bullet[] incoming = new[] { 1.3f, 1.9f }.Select(x =>
        {
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Bullet"), new Vector3(x, 0, 0), Quaternion.identity);
            go.transform.SetParent(GameObject.Find("GameStage").transform);
            Bullet b = go.GetComponent<Bullet>();
            b.Source = enemy.gameObject;
            b.SourceShoot(enemyGun);
            b.TimeOut = 10;
            b.Damage = 10;
            b.HP = 1;
            return b;
        }).ToArray();

        EngineHost.Run(2);
        Assert.All(incoming, b =>
        {
            Assert.True(b != null, "an enemy bullet was shot down instead of deflected");
            Assert.Same(lucy, b.Source);
            Assert.Same(enemy.gameObject, b.Target);
            // Each one survives, now belongs to Lucy and is aimed back at the enemy, its damage
            // cut from 10 to 5.
            Assert.Equal(5, b.Damage);
        });
        AssertNoExceptionsFrom("Bullet", "ShotgunShoot");
    }

    [Fact]
    public void ABouncingBoltTakesTheFifthPickAndEndsQuietlyOnItsLastHit()
    {
        Arena();
        SaveManager.Instance.AddUpgradeForUnit(7, 2);
        Entity near = Enemy(3, 0, 1000);
        Entity hit = Enemy(3, 3, 1000);
        Alien(7);
        // Seeded with 0, the picks after the hit fall four times on the unit just hit, then on
        // the other one.
        Assert.True(Until(() => { UnityEngine.Random.InitState(0); return hit.GetHealth() < 1000; }, 2));
        Bullet bolt = Bullets()[0];
        Assert.True(Until(() => bolt.Target == near.gameObject, 0.2f));
        // Still on the unit it hit, the bolt hits it again, its last hit, and is gone before the
        // turn that hit asked for.
        Assert.True(Until(() => bolt == null, 0.2f));
        // A further 0.2 s runs past where that turn would have come, and no BuzzShoot exception
        // may appear.
        EngineHost.Run(0.2f);
        AssertNoExceptionsFrom("BuzzShoot");
    }

    [Fact]
    public void OfTwoUnitsInRangeOnlyTheTargetGetsAReticleAndACopiedAlienKeepsItsCooldownBar()
    {
        Arena();
        Entity[] pair = { Enemy(3, 0, 1000), Enemy(4, 1, 1000) };
        GameObject alien = Alien(1);
        Assert.True(Until(() => alien.GetComponent<ShootBase>().GetCurrentTarget() != null, 1));
        GameObject target = alien.GetComponent<ShootBase>().GetCurrentTarget();
        // For each enemy, having a reticle matches being the target, so only the target has one.
        Assert.Equal(pair.Select(e => e.gameObject == target), pair.Select(e => e.GetComponentInChildren<ReticleAnimations>() != null));

        alien.SetActive(false);
        // The copy is made from the deactivated alien, then activated under GameStage; it must
        // fire within 2 s without ShootBase exceptions.
        GameObject copy = (GameObject)UnityEngine.Object.Instantiate(alien);
        copy.transform.SetParent(GameObject.Find("GameStage").transform);
        copy.SetActive(true);
        Assert.True(Until(() => Bullets().Any(b => b.Source == copy), 2));
        AssertNoExceptionsFrom("ShootBase");
    }

    [Fact]
    public void AShotgunShootsLevelAtAnEnemyJustBelowItsLine()
    {
        Arena();
        GameObject lucy = Alien(3);
        // The enemy sits 2.5 to the right and 0.15 below the line of the alien's sprite offset.
        Enemy(2.5f, TargetFunctions.getSpriteOffset(lucy).y - 0.15f, 1000);
        Assert.True(Until(() => Bullets().Length > 0, 2));
        // The bullet's vertical velocity is 0 to three decimals: it flies level.
        Assert.Equal(0f, Bullets()[0].GetComponent<CollisionControl2D>().GetVelocity().y, 3);
    }
}
