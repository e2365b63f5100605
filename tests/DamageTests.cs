/*
 * Checks how damage passes through an entity's shield and health, how both regenerate, what a
 * death or a timeout leaves behind, and that the last alien's death asks for the continue popup.
 * Each test builds a stage with Arena, places units with Enemy or Alien, and moves time on with
 * EngineHost.Step, Run or Until. It then reads the entity's getters, components and child objects.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DamageTests : CombatTest
{
    [Fact]
    public void TheShieldTakesDamageBeforeHealthAndTheLifebarShowsBoth()
    {
        Arena();
        Entity enemy = Enemy(3, 0, 10);
        enemy.shield = 5;
        // The frame is stepped before the HP and SH texts are looked up, so they already hold the
        // starting 10 and 5.
        EngineHost.Step(1f / 60f);
        TextMesh hp = enemy.transform.Find("EntityLife/HP").GetComponent<TextMesh>();
        TextMesh sh = enemy.transform.Find("EntityLife/SH").GetComponent<TextMesh>();
        Assert.Equal("10", hp.text);
        Assert.Equal("5", sh.text);

        // 3 damage fits inside the 5 shield, so health stays 10 and the shield drops to 2. No
        // FlashSprite is added: a hit that never reaches health does not flash.
        enemy.TakeDamage(3, null, enemy.gameObject);
        Assert.Equal(new[] { 10, 2 }, new[] { enemy.GetHealth(), enemy.GetShield() });
        Assert.Null(enemy.GetComponent<FlashSprite>());

        // 4 damage meets only 2 shield, so the shield takes 2 and empties and the other 2 come off
        // health (10 to 8). That adds the flash and hides the SH text.
        enemy.TakeDamage(4, null, enemy.gameObject);
        Assert.Equal(new[] { 8, 0 }, new[] { enemy.GetHealth(), enemy.GetShield() });
        Assert.NotNull(enemy.GetComponent<FlashSprite>());
        Assert.Equal("8", hp.text);
        Assert.False(sh.gameObject.activeSelf);
    }

    [Fact]
    public void ARiotShieldTurnsFrontHitsToOneAndBulletlessDamageStillKills()
    {
        Arena();
        Entity enemy = Enemy(3, 0, 20);
        enemy.GetComponent<SpriteRenderer>().flipX = true;
        // Its Start tunes the SoldierShoot it sits beside; the shield is raised as SoldierShoot's
        // ShieldUp message does.
        enemy.gameObject.AddComponent<RiotShield>().enabled = false;
        enemy.SendMessage("ShieldUp");
        Alien(1);

        // Alien(1) fires on the enemy. A front hit through the raised shield costs exactly one
        // point, 20 to 19.
        Assert.True(Until(() => enemy.GetHealth() < 20, 2));
        Assert.Equal(19, enemy.GetHealth());

        // Far out of bounds, away from any room, the entity takes lethal damage without a bullet.
        enemy.transform.position = new Vector3(300, 0, 0);
        EngineHost.Step(1f / 60f);
        Assert.True(enemy.IsDead());
        AssertNoExceptionsFrom("RiotShield", "Entity");
    }

    [Fact]
    public void ShieldRegeneratesBeforeHealthAndSlowBuffsStillHeal()
    {
        Arena();
        Entity enemy = Enemy(3, 0, 10);
        enemy.shield = 6;
        enemy.shield_regen = 2;
        enemy.health_regen = 1;
        Entity buffed = Enemy(-3, 0, 10);
        buffed.gameObject.AddComponent<BuffList>();
        EngineHost.Step(1f / 60f);

        // 8 damage against 6 shield leaves health at 10 - 2 = 8 and the shield at 0.
        enemy.TakeDamage(8, null, enemy.gameObject);
        // After 1.1 s only the shield has regained anything, 0 to 2 at shield_regen 2, while
        // health waits at 8. Two more seconds fill the shield to 6, and only the second after that
        // gives health its first point, 8 to 9.
        EngineHost.Run(1.1f);
        Assert.Equal(new[] { 8, 2 }, new[] { enemy.GetHealth(), enemy.GetShield() });
        EngineHost.Run(2);
        Assert.Equal(new[] { 8, 6 }, new[] { enemy.GetHealth(), enemy.GetShield() });
        EngineHost.Run(1);
        Assert.Equal(new[] { 9, 6 }, new[] { enemy.GetHealth(), enemy.GetShield() });

        // 2 health over 4 s: half a point a second, well under a point a frame.
        buffed.TakeDamage(5, null, buffed.gameObject);
        BuffBase regen = new BuffBase();
        regen.AddHealth(2);
        regen.Apply(null, buffed.gameObject, 4);
        // By 2.1 s one whole point has built up (5 to 6). By 5.1 s, past the buff's 4 s, the
        // second has come (7), so the buff's 2 points arrive in full.
        EngineHost.Run(2.1f);
        Assert.Equal(6, buffed.GetHealth());
        EngineHost.Run(3);
        Assert.Equal(7, buffed.GetHealth());
    }

    [Fact]
    public void AKilledEnemyDropsAndGoesWhileATimedOutOneJustVanishes()
    {
        GameObject stage = Arena();
        Entity enemy = Enemy(3, 0, 5);
        Entity passing = Enemy(-3, 0, 5);
        passing.timeOut = 0.5f;
        EngineHost.Step(1f / 60f);

        // 5 damage on 5 health kills at once; the dead enemy is set to Untagged and gains a
        // Disintegrate child.
        enemy.TakeDamage(5, null, enemy.gameObject);
        Assert.True(enemy.IsDead());
        Assert.Equal("Untagged", enemy.tag);
        Assert.NotNull(enemy.transform.Find("Disintegrate(Clone)"));
        int coins = stage.GetComponentsInChildren<PickUpCoin>().Length;
        // Coins are counted among the PickUpBase components too, so the difference leaves only the
        // power-ups. The drop must be exactly one power-up or exactly five coins.
        int powerUps = stage.GetComponentsInChildren<PickUpBase>().Length - coins;
        Assert.True(powerUps == 1 && coins == 0 || powerUps == 0 && coins == 5, powerUps + " power-ups, " + coins + " coins");

        // After 1.2 s both enemies are destroyed: the killed one, and the one whose 0.5 s timeOut
        // ran out. The == comparison is what sees a destroyed object as null. The unchanged pickup
        // count shows that the timed-out enemy dropped nothing.
        EngineHost.Run(1.2f);
        Assert.True(enemy == null);
        Assert.True(passing == null);
        Assert.Equal(powerUps + coins, stage.GetComponentsInChildren<PickUpBase>().Length);
    }

    [Fact]
    public void TheLastAliensDeathAsksForTheContinuePopup()
    {
        Arena();
        new GameObject("RandomMissionUILoader", typeof(RandomMissionUILoader));
        GameObject leader = Alien(0);
        EngineHost.Step(1f / 60f);
        // The damage source is a plain object named Soldier. Once the leader dies, the continue
        // popup is awaited under CanvasTransition and the leader's CharControl must be disabled.
        leader.GetComponent<Entity>().TakeDamage(1000, null, new GameObject("Soldier"));
        Assert.True(leader.GetComponent<Entity>().IsDead());

        Assert.True(Until(() => GameObject.Find("PopupContinue(Clone)") != null, 3));
        Assert.Same(GameObject.Find("CanvasTransition").transform, GameObject.Find("PopupContinue(Clone)").transform.parent);
        Assert.False(leader.GetComponent<CharControl>().enabled);
    }

    [Fact]
    public void APermanentBuffCarryingHealthAndShieldLeavesTheTotalsWhole()
    {
        Arena();
        Entity buffed = Enemy(3, 0, 10);
        buffed.shield = 4;
        buffed.gameObject.AddComponent<BuffList>();
        EngineHost.Step(1f / 60f);
        // 6 damage against 4 shield leaves 8 health and 0 shield before the permanent buff is
        // applied.
        buffed.TakeDamage(6, null, buffed.gameObject);
        BuffBase permanent = new BuffBase();
        permanent.AddHealth(2);
        permanent.AddShield(2);
        // A duration of 0 makes this the permanent buff. Half a second later health and shield
        // still read 8 and 0 and the entity lives, so the buff's 2 and 2 neither refill nor remove
        // the current values.
        permanent.Apply(null, buffed.gameObject, 0);
        EngineHost.Run(0.5f);
        Assert.Equal(new[] { 8, 0 }, new[] { buffed.GetHealth(), buffed.GetShield() });
        Assert.False(buffed.IsDead());
    }
}
