using System.Linq;
using UnityEngine;
using Xunit;

public class WeaponTests : CombatTest
{
    /// <summary>
    /// Each character's weapon, as CreateAlien adds it by name, fires at an enemy and hurts it; one
    /// upgrade of SaveManager's table, bought before the alien is made, shows in the shot: its
    /// bullets, their hit points, damage or life, the damage dealt, or the unit's health.
    /// </summary>
    [Theory]
    [InlineData(0, "EddieShoot", 2.5f, 0, 1, "HP", 2)]           // Intercept: the orb survives a second hit
    [InlineData(1, "AssaultRifleShoot", 2.5f, 1, 1, "Shots", 2)] // MultiShot: a second shard upwards
    [InlineData(2, "MissilesShoot", 2.5f, 2, 1, "Shots", 2)]     // Hivemind: double the bugs
    [InlineData(3, "ShotgunShoot", 2.5f, 0, 1, "HP", 2)]         // Punch Through
    [InlineData(4, "SniperShoot", 2.5f, 2, 1, "Shots", 2)]       // Double Vision: a beam upwards
    [InlineData(5, "EnergyGunShoot", 2.5f, 2, 1, "Damage", 8)]   // Blast Damage
    [InlineData(6, "CrystalShoot", 5f, 3, 2, "Damage", 13)]      // Blast Damage, two levels
    [InlineData(7, "BuzzShoot", 2.5f, 3, 2, "HP", 4)]            // Chain Up, two levels: two more chains
    [InlineData(8, "GhostShoot", 2.5f, 3, 1, "Hurt", 6)]         // Absorption: +2 damage on the hit
    [InlineData(9, "RazorSlash", 2.5f, 5, 1, "Health", 13)]      // Health Up
    [InlineData(10, "FireShoot", 2.5f, 0, 1, "HP", 5)]           // Burn Through
    [InlineData(11, "TronShoot", 2.5f, 0, 1, "TimeOut", 10)]     // Stabilizer: twice the life
    public void EachWeaponFiresAndHurtsAndItsUpgradeChangesTheShot(int character, string weapon, float distance, int upgrade, int level, string effect, float expected)
    {
        Arena();
        for (int i = 0; i < level; i++) SaveManager.Instance.AddUpgradeForUnit(character, upgrade);
        Entity enemy = Enemy(distance, 0, 1000);
        GameObject alien = Alien(character);
        Assert.Equal(weapon, alien.GetComponent<ShootBase>().GetType().Name);

        Assert.True(Until(() => Bullets().Length > 0, 2), "no shot");
        Bullet first = Bullets()[0];
        float[] shot = { Bullets().Length, first.HP, first.Damage, first.TimeOut };
        Assert.True(Until(() => enemy.GetHealth() < 1000, 3), "no hit");

        float seen = 0;
        switch (effect)
        {
            case "Shots": seen = shot[0]; break;
            case "HP": seen = shot[1]; break;
            case "Damage": seen = shot[2]; break;
            case "TimeOut": seen = shot[3]; break;
            case "Hurt": seen = 1000 - enemy.GetHealth(); break;
            case "Health": seen = alien.GetComponent<Entity>().GetMaxHealth(); break;
        }
        Assert.Equal(expected, seen, 3);
        AssertNoExceptionsFrom("Bullet", "ShootBase", weapon, "Entity");
    }
}
