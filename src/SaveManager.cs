/*
 * Holds the game's fixed character catalogue and reads and writes all player progress through
 * Unity's PlayerPrefs. A singleton is created on first use and builds a list of twelve characters,
 * each with seven upgrades. init then copies each character's level key and kill key into two
 * lists whose positions match the catalogue. The accessors below turn either a character position
 * or a fixed key string into a PlayerPrefs key, so the catalogue must exist before any
 * per-character call. Only AddCoins and BuyAlienUnlock flush to disk with PlayerPrefs.Save; the
 * other writers rely on a later Save or on Unity's write on quit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A plain class, not a MonoBehaviour, so it is created with new; the live object is kept across
/// scenes only by the static _instance reference.
/// </summary>
public class SaveManager
{
    /// <summary>
    /// The catalogue, indexed by character position. Every CharData[index] lookup below, and the
    /// UPGRADE_LEVEL and KILLS lists, assume that an entry's position equals its index field. It
    /// stays null until init runs.
    /// </summary>
    public List<CharacterData> CharData;
    /// <summary>
    /// The Instance getter sets this and SelfDestruct clears it. The next Instance read after a
    /// clear builds and initialises a fresh object.
    /// </summary>
    static SaveManager _instance = null;

    /// <summary>
    /// Rebuilds the catalogue from scratch. Each character is filled into the local struct data,
    /// its upgrades are appended, and the finished struct is added to CharData. The order of the
    /// Add calls fixes each character's position, so inserting a character anywhere but the end
    /// shifts every later position, and any position already saved or passed around would then name
    /// a different character.
    /// </summary>
    void initCharacterData()
    {
        // This replaces any earlier list instead of appending to it, so a second call still leaves
        // twelve entries, not twenty-four.
        CharData = new List<CharacterData>();

        // CharacterData is a struct, so CharData.Add stores a copy. Every field must be set before
        // the Add; later changes to data do not reach the stored entry, except through the
        // components and upgrades list objects, which the copy shares.
        var data = new CharacterData();
        // Matches the position this entry takes in CharData, 0 here. GetUnitUnlocked and the
        // upgrade lookups depend on that match.
        data.index = 0;
        // The display name is also the prefix of this character's PlayerPrefs keys, such as
        // "Ehdi_UP3" and "Ehdi_UNLOCKED". Renaming the character therefore detaches it from
        // progress already saved under the old name.
        data.name = "Ehdi";
        data.animator_key = "Sprites/Aliens/Eddie/Eddie";
        data.sprite_key = "Sprites/Aliens/Eddie/Idle/eddy_idle0001";
        // init copies this into UPGRADE_LEVEL, where it serves as the PlayerPrefs key for this
        // character's level counter. kills_key below goes into KILLS the same way.
        data.upgrade_key = "EDDIE_LEVEL";
        data.kills_key = "EDDIE_KILLS";
        data.textures_folder = "Sprites/Aliens/Eddie";
        // Flavour text and weapon name are joined into one string with blank-line breaks; nothing
        // in this class splits them apart again.
        data.description = "The aliens’ last hope of survival. Known for their high intellect and leadership skills. Has infiltrated and become the mascot of a game development company called Nimbus Pixel Works."
            + "\n\nWeapon:\nBio-defense Anti-gravity Orb";

        // Component names are kept only as strings; this class never resolves them.
        data.components = new List<string>();
        data.components.Add("EddieShoot");

        data.upgrades = new List<UpgradeData>();
        // Catalogue prices run from 0 for this first character up to 6500 for the last, with two
        // characters sharing 5000. GetAlienPrice does not read this field; it computes its own
        // price from the purchase count.
        data.price = 0;

        // One variable is reused for every upgrade. Because UpgradeData is a struct, each
        // data.upgrades.Add stores a copy, so assigning a new UpgradeData() starts a clean entry
        // and leaves those already added untouched.
        UpgradeData upData;

        //first upgrade
        upData = new UpgradeData();
        // Every character has exactly seven upgrades, with index running 0 to 6 in list order. The
        // two-argument upgrade methods take a number in this range and build keys such as
        // "Ehdi_UP0" from it.
        upData.index = 0;
        upData.name = "Intercept";
        upData.description = "Shoot down enemy bullets.";
        // In every character's list the unique upgrades come first and the regular ones follow.
        // Here that is indices 0 to 2 unique and 3 to 6 regular.
        upData.unique = true;
        upData.price = 750;
        upData.icon = "Sprites/Powerups/asset_interceptor";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "Second Shot";
        upData.description = "Fire one more projectile.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "Third Shot";
        upData.description = "Fire one more projectile.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 3;
        upData.name = "Damage Up";
        upData.description = "Increases shot damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        upData.name = "Shield Up";
        upData.description = "Increases Shield per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_shield";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        // Health Up is at index 5 for all twelve characters in this catalogue.
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);

		//regular upgrade
		upData = new UpgradeData();
		upData.index = 6;
		upData.name = "Range Up";
		upData.description = "Increases Range per level.";
		upData.unique = false;
		upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_range";
		data.upgrades.Add(upData);

		// Adds the completed copy to the catalogue. data is then reassigned to a new struct for
		// the next character, which leaves this entry unchanged.
		CharData.Add(data);

        //Raffa
        data = new CharacterData();
        data.index = 1;
        // Position 1. Its unlock check in GetUnitUnlocked reads sector 0, the same sector as
        // position 0, because index - 1 is clamped up to 0.
        data.name = "Raffa";
        data.animator_key = "Sprites/Aliens/Rifle/Rifle";
        data.sprite_key = "Sprites/Aliens/Rifle/Idle/rifle_alien_idle0001";
        data.upgrade_key = "RIFLE_LEVEL";
        data.kills_key = "RIFLE_KILLS";
        data.textures_folder = "Sprites/Aliens/Rifle";
        data.description = "Best friend of Eddy with a tendency to spit a lot. Dislikes physical exertion and only uses his talons for grooming purposes. Addicted to disco and dubstep."
            + "\n\nWeapon:\nSuper-heated Glob Projector";

        data.components = new List<string>();
        data.components.Add("AssaultRifleShoot");

        data.upgrades = new List<UpgradeData>();
        data.price = 1500;

        //first upgrade
        upData = new UpgradeData();
        upData.index = 0;
        upData.name = "Pierce";
        upData.description = "Shards pierce through the first enemy.";
        upData.unique = true;
        upData.price = 500;
		upData.icon = "Sprites/Powerups/asset_pierce";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "MultiShot";
        upData.description = "Shoots upwards.";
        upData.unique = true;
        // Unique upgrade prices vary between 500 and 1250 by character and upgrade; regular
        // upgrades cost a flat 250.
        upData.price = 1000;
		upData.icon = "Sprites/Powerups/asset_multishot";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "MultiShot 2.0";
        upData.description = "Shoots downwards.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_multishot";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 3;
        upData.name = "Damage Up";
        upData.description = "Increases shot damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        upData.name = "Quick Charge";
        upData.description = "Decreases Cooldown per level";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_cooldown";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);


		//regular upgrade
		upData = new UpgradeData();
		upData.index = 6;
		upData.name = "Range Up";
		upData.description = "Increases Range per level.";
		upData.unique = false;
		upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_range";
		data.upgrades.Add(upData);


		CharData.Add(data);

        //Queen Bey
        data = new CharacterData();
        data.index = 2;
        // The space in this name goes unchanged into keys such as "Queen Bey_UNLOCKED" and "Queen
        // Bey_UP1".
        data.name = "Queen Bey";
        data.animator_key = "Sprites/Aliens/Missile/Missile";
        data.sprite_key = "Sprites/Aliens/Missile/Idle/missle_alien_idle0001";
        data.upgrade_key = "MISSILE_LEVEL";
        data.kills_key = "MISSILE_KILLS";
        data.textures_folder = "Sprites/Aliens/Missile";
        data.description = "Stylish hive queen fashionista who loved Saturn so much, she put a ring on it. Known to be a graceful and fierce fighter. Loves drinking lemonade."
            + "\n\nWeapon:\nExplosive Peer Pressure";

        data.components = new List<string>();
        data.components.Add("MissilesShoot");

        data.upgrades = new List<UpgradeData>();
        data.price = 2000;

        //first upgrade
        upData = new UpgradeData();
        upData.index = 0;
        upData.name = "Fourth Bug";
        upData.description = "Releases one more bug.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "Fifth Bug";
        upData.description = "Releases one more bug.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "Hivemind";
        upData.description = "Releases double the amount of bugs.";
        upData.unique = true;
        upData.price = 1250;
		upData.icon = "Sprites/Powerups/asset_multishot";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        // This character has four unique upgrades, indices 0 to 3, so its regular upgrades start
        // at index 4 instead of 3.
        upData.index = 3;
        upData.name = "Recharging!";
        upData.description = "Decreases Cooldown duration.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_cooldown";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        // Damage Up is index 4 here, but index 3 for positions 0, 1, 10 and 11.
        upData.name = "Damage Up";
        upData.description = "Increases shot damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);

		//regular upgrade
		upData = new UpgradeData();
		upData.index = 6;
		upData.name = "Range Up";
		upData.description = "Increases Range per level.";
		upData.unique = false;
		upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_range";
		data.upgrades.Add(upData);

		CharData.Add(data);

        //Lucy
        data = new CharacterData();
        // Position 3, so GetUnitUnlocked looks for stars on the tenth level of sector 2, as long
        // as at least three sectors exist.
        data.index = 3;
        data.name = "Lucy";
        data.animator_key = "Sprites/Aliens/Tank/Tank";
        data.sprite_key = "Sprites/Aliens/Tank/Idle/tank_alien_idle0001";
        data.upgrade_key = "TANK_LEVEL";
        data.kills_key = "TANK_KILLS";
        data.textures_folder = "Sprites/Aliens/Tank";
        data.description = "Lawless protector of weaker aliens. Able to bench press five hundred pounds and dance the tango. Loyal to Eddy and has joined the mission despite her pacifism."
            + "\n\nWeapon:\nSuper-enhanced Strength and Durability";

        data.components = new List<string>();
        data.components.Add("ShotgunShoot");

        data.upgrades = new List<UpgradeData>();
        data.price = 3000;

        //first upgrade
        upData = new UpgradeData();
        upData.index = 0;
        upData.name = "Punch Through";
        upData.description = "Punches through the first enemy.";
        upData.unique = true;
        upData.price = 500;
		upData.icon = "Sprites/Powerups/asset_pierce";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "Deflect";
        upData.description = "Deflects enemy bullets.";
        upData.unique = true;
        upData.price = 1000;
		upData.icon = "Sprites/Powerups/asset_interceptor";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "Smash!";
        upData.description = "Slams the ground with an area attack after a Double Jump.";
        upData.unique = true;
        upData.price = 1250;
		upData.icon = "Sprites/Powerups/asset_explosion";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 3;
        upData.name = "Shield Recharge";
        upData.description = "Shields recharge faster per second.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_shield_recharge";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        upData.name = "Damage Up";
        upData.description = "Increases hit damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 6;
        // Index 6 is Shield Up here, as it is for positions 7 and 9; the other characters have
        // Range Up at index 6. Code keyed by upgrade number therefore cannot assume one meaning
        // per index.
        upData.name = "Shield Up";
        upData.description = "Increases Shield per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_shield";
		data.upgrades.Add(upData);


		CharData.Add(data);

        //Matta
        data = new CharacterData();
        // Position 4, whose unlock check reads sector 3 when the Sectors list has at least four
        // entries.
        data.index = 4;
        data.name = "Matta";
        data.animator_key = "Sprites/Aliens/Sniper/Sniper";
        data.sprite_key = "Sprites/Aliens/Sniper/Idle/sniper_alien_idle0001";
        data.upgrade_key = "SNIPER_LEVEL";
        data.kills_key = "SNIPER_KILLS";
        data.textures_folder = "Sprites/Aliens/Sniper";
        data.description = "Sharp-eyed concerned ally with obsessive-compulsive tendencies. Dislikes poor hygiene, disorder and Kpop music. Spends weekends creating sudoku puzzles based on star maps."
            + "\n\nWeapon:\nConcentrated Ocular Beam";

        data.components = new List<string>();
        data.components.Add("SniperShoot");

        data.upgrades = new List<UpgradeData>();
        data.price = 3500;

        //first upgrade
        upData = new UpgradeData();
        upData.index = 0;
        upData.name = "Hot Shot";
        upData.description = "Doubles Fire Rate.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_rapid";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "Extra Shot";
        upData.description = "Fire one more beam consecutively.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "Double Vision";
        upData.description = "Fire a beam upwards.";
        upData.unique = true;
        upData.price = 1250;
		upData.icon = "Sprites/Powerups/asset_multishot";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 3;
        upData.name = "Recharging!";
        upData.description = "Halves Cooldown.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_cooldown";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        upData.name = "Damage Up";
        upData.description = "Increases shot damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);

		//regular upgrade
		upData = new UpgradeData();
		upData.index = 6;
		upData.name = "Range Up";
		upData.description = "Increases Range per level.";
		upData.unique = false;
		upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_range";
		data.upgrades.Add(upData);

		CharData.Add(data);

        //Ballsy
        data = new CharacterData();
        // Position 5. Its unlock check reads sector 4, or the last sector if fewer than five
        // exist.
        data.index = 5;
        data.name = "Ballsy";
        data.animator_key = "Sprites/Aliens/Energy/Energy";
        data.sprite_key = "Sprites/Aliens/Energy/Idle/energy_alien_idle0001";
        data.upgrade_key = "ENERGY_LEVEL";
        data.kills_key = "ENERGY_KILLS";
        data.textures_folder = "Sprites/Aliens/Energy";
        data.description = "Shy eater with a lotta energy. Evolved from genetically weaponized tofu exposed to irradiated plasma spheres. Speaks using only single syllable words."
            + "\n\nWeapon:\nRegurgitated Plasma Emitter";

        data.components = new List<string>();
        data.components.Add("EnergyGunShoot");

        data.upgrades = new List<UpgradeData>();
        data.price = 4000;

        //first upgrade
        upData = new UpgradeData();
        upData.index = 0;
        upData.name = "Blast Radius";
        upData.description = "Increases Explosion radius.";
        upData.unique = true;
        upData.price = 1000;
		upData.icon = "Sprites/Powerups/asset_explosion";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "Shield Recharge";
        upData.description = "Shields recharge faster per second.";
        upData.unique = true;
        upData.price = 500;
		upData.icon = "Sprites/Powerups/asset_shield_recharge";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "Blast Damage";
        upData.description = "Increases Bullet and Explosion Damage.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 3;
        upData.name = "Shield Up";
        upData.description = "Increases Shield per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_shield";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        upData.name = "Damage Up";
        upData.description = "Increases shot damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);

		//regular upgrade
		upData = new UpgradeData();
		upData.index = 6;
		upData.name = "Range Up";
		upData.description = "Increases Range per level.";
		upData.unique = false;
		upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_range";
		data.upgrades.Add(upData);

		CharData.Add(data);


        //Boomer
        data = new CharacterData();
        // Position 6. From here on the unlock sector is index - 1 only while Sectors has that many
        // entries; otherwise the last sector is used. With five sectors, for example, positions 5
        // through 11 all read sector 4.
        data.index = 6;
        data.name = "Boomer";
        data.animator_key = "Sprites/Aliens/Bomb/Bomb";
        data.sprite_key = "Sprites/Aliens/Bomb/Idle";
        data.upgrade_key = "BOMB_LEVEL";
        data.kills_key = "BOMB_KILLS";
        data.textures_folder = "Sprites/Aliens/Bomb";
        data.description = "Sentient Crystalline Life form encased in an energy regulating exo-skeleton. Loves to go skinny dipping in collapsed dwarf stars.\n\nWeapon:\nUnstable Crystal Cores";

        data.components = new List<string>();
        data.components.Add("CrystalShoot");

        data.upgrades = new List<UpgradeData>();
        data.price = 4500;

        //first upgrade
        upData = new UpgradeData();
        upData.index = 0;
        upData.name = "Blast Radius";
        upData.description = "Increases Explosion radius.";
        upData.unique = true;
        upData.price = 1250;
		upData.icon = "Sprites/Powerups/asset_explosion";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "Second Grenade";
        upData.description = "Throws one more grenade.";
        upData.unique = true;
        upData.price = 500;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "Third Grenade";
        upData.description = "Throws one more grenade.";
        upData.unique = true;
        upData.price = 500;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 3;
        upData.name = "Blast Damage";
        upData.description = "Increases Bullet and Explosion Damage.";
        // Unlike the Blast Damage upgrade at position 5, this one is regular, so it costs the flat
        // 250 and sits after the unique ones.
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        upData.name = "Damage Up";
        upData.description = "Increases shot damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);

		//regular upgrade
		upData = new UpgradeData();
		upData.index = 6;
		upData.name = "Range Up";
		upData.description = "Increases Range per level.";
		upData.unique = false;
		upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_range";
		data.upgrades.Add(upData);

		CharData.Add(data);

        //Buzz
        data = new CharacterData();
        // Position 7. Its catalogue price of 5000 is the same as the next entry's.
        data.index = 7;
        data.name = "Buzz";
        data.animator_key = "Sprites/Aliens/Buzz/Buzz";
        data.sprite_key = "Sprites/Aliens/Buzz/Idle";
        data.upgrade_key = "BUZZ_LEVEL";
        data.kills_key = "BUZZ_KILLS";
        data.textures_folder = "Sprites/Aliens/Buzz";
        data.description = "Enthusiastic eternal well of positivity with an eclectic electronic taste for videogames. Finished Morty the Matador four times in one go. Wifi signals make him sneeze."
            + "\n\nWeapon:\nBio-generated Shock Charges";

        data.components = new List<string>();
        data.components.Add("BuzzShoot");

        data.upgrades = new List<UpgradeData>();
        data.price = 5000;

        //first upgrade
        upData = new UpgradeData();
        upData.index = 0;
        upData.name = "Dual Shock";
        upData.description = "Doubles bolts released.";
        upData.unique = true;
        upData.price = 1000;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "System Shock";
        upData.description = "Increases the range of chaining bolts.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_explosion";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "Charge Back";
        upData.description = "Bolts can chain back to you.";
        upData.unique = true;
        upData.price = 500;
		upData.icon = "Sprites/Powerups/asset_up_shield";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 3;
        upData.name = "Chain Up";
        upData.description = "Bolts chain once more per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_multishot";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        upData.name = "Damage Up";
        upData.description = "Increases shot damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 6;
        upData.name = "Shield Up";
        upData.description = "Increases Shield per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_shield";
        data.upgrades.Add(upData);


        CharData.Add(data);

        //Geist
        data = new CharacterData();
        data.index = 8;
        data.name = "Geist";
        data.animator_key = "Sprites/Aliens/Geist/Geist";
        data.sprite_key = "Sprites/Aliens/Geist/Idle";
        data.upgrade_key = "GEIST_LEVEL";
        data.kills_key = "GEIST_KILLS";
        data.textures_folder = "Sprites/Aliens/Geist";
        data.description = "Physically manifested Electronic Voice Projection with a brilliant Kirlian aura. One can say he’s a ghost, but that doesn’t sound scientific.\n\nWeapon:\nNano-Plasmic Particles";

        data.components = new List<string>();
        data.components.Add("GhostShoot");

        data.upgrades = new List<UpgradeData>();
        data.price = 5000;

        //first upgrade
        upData = new UpgradeData();
        upData.index = 0;
        upData.name = "Spirit Flame";
        upData.description = "Releases one more fireball.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "Possession";
        upData.description = "Causes enemy bullets to turn on their users.";
        upData.unique = true;
        upData.price = 1000;
		upData.icon = "Sprites/Powerups/asset_interceptor";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "Ghost Flame";
        upData.description = "Fireballs pass through more enemies and bullets.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_pierce";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 3;
        upData.name = "Absorption";
        upData.description = "Fireballs increase damage for each enemy and bullet hit.";
        upData.unique = true;
        upData.price = 1000;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        upData.name = "Damage Up";
        upData.description = "Increases shot damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 6;
        upData.name = "Range Up";
        upData.description = "Increases Range per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_range";
        data.upgrades.Add(upData);


        CharData.Add(data);

        //Raz
        data = new CharacterData();
        data.index = 9;
        data.name = "Raz";
        data.animator_key = "Sprites/Aliens/Razor/Razor";
        data.sprite_key = "Sprites/Aliens/Razor/Idle";
        data.upgrade_key = "RAZOR_LEVEL";
        data.kills_key = "RAZOR_KILLS";
        data.textures_folder = "Sprites/Aliens/Razor";
        data.description = "Sharp and shiny, this alien evolved his organic blades after capturing an Earth-based transmission of some movie featuring samurai.\n\nWeapon:\nEdgy Organic Blades";

        data.components = new List<string>();
        data.components.Add("RazorSlash");

        data.upgrades = new List<UpgradeData>();
        data.price = 5500;

        //first upgrade
        upData = new UpgradeData();
        upData.index = 0;
        upData.name = "Spike Jump";
        upData.description = "Double Jumping releases Spikes.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_up_jump";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "Spike Range";
        upData.description = "Increases the range of Spikes.";
        upData.unique = true;
        upData.price = 500;
		upData.icon = "Sprites/Powerups/asset_up_range";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "More Spikes";
        upData.description = "Releases more Spikes on double jumps and attacks.";
        upData.unique = true;
        upData.price = 1000;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 3;
        upData.name = "Quick Attack";
        upData.description = "Decreases Cooldown per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_cooldown";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        upData.name = "Damage Up";
        upData.description = "Increases shot damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 6;
        upData.name = "Shield Up";
        upData.description = "Increases Shield per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_shield";
        data.upgrades.Add(upData);


        CharData.Add(data);

        //Spice
        data = new CharacterData();
        data.index = 10;
        data.name = "Spice";
        data.animator_key = "Sprites/Aliens/Fire/Fire";
        data.sprite_key = "Sprites/Aliens/Fire/Idle";
        data.upgrade_key = "FIRE_LEVEL";
        data.kills_key = "FIRE_KILLS";
        data.textures_folder = "Sprites/Aliens/FIRE";
        data.description = "Social media butterfly among the aliens. Adores attention and wishes these earthlings would give her likes instead of attack. Used to be part of a group, but now solo.\n\nWeapon:\nTwin Sonic-induced Flames";

        data.components = new List<string>();
        data.components.Add("FireShoot");

        data.upgrades = new List<UpgradeData>();
        data.price = 6000;

        //first upgrade
        upData = new UpgradeData();
        upData.index = 0;
        upData.name = "Burn Through";
        upData.description = "Flames go through more Destructibles and Enemies.";
        upData.unique = true;
        upData.price = 500;
		upData.icon = "Sprites/Powerups/asset_pierce";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "Intensify";
        upData.description = "Increases Damage after every explosion.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "Burn Out";
        upData.description = "Explodes enemies when defeated.";
        upData.unique = true;
        upData.price = 1000;
		upData.icon = "Sprites/Powerups/asset_explosion";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 3;
        upData.name = "Damage Up";
        upData.description = "Increases shot damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);

        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        upData.name = "Quick Charge";
        upData.description = "Decreases Cooldown per level";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_cooldown";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);

		//regular upgrade
		upData = new UpgradeData();
		upData.index = 6;
		upData.name = "Range Up";
		upData.description = "Increases Range per level.";
		upData.unique = false;
		upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_range";
		data.upgrades.Add(upData);

		CharData.Add(data);

        //Nort
        data = new CharacterData();
        // The last entry, position 11. init copies keys for positions 0 to 11, so UPGRADE_LEVEL
        // and KILLS each end with twelve entries.
        data.index = 11;
        data.name = "Nort";
        data.animator_key = "Sprites/Aliens/Tron/Tron";
        data.sprite_key = "Sprites/Aliens/Tron/Idle";
        data.upgrade_key = "TRON_LEVEL";
        data.kills_key = "TRON_KILLS";
        data.textures_folder = "Sprites/Aliens/Tron";
        data.description = "Cool and calculated. Fearless. Knows all the angles. Misses the homeworld so much, he’s decided to help Eddy despite being his bitter rival.\n\nWeapon:\nTrigonometric Laser Disk";

        data.components = new List<string>();
        data.components.Add("TronShoot");

        data.upgrades = new List<UpgradeData>();
        data.price = 6500;

        //first upgrade
        upData = new UpgradeData();
        upData.index = 0;
        upData.name = "Stabilizer";
        upData.description = "Doubles the lifetime of disks.";
        upData.unique = true;
        upData.price = 500;
		upData.icon = "Sprites/Powerups/asset_interceptor";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 1;
        upData.name = "Amplifier";
        upData.description = "Disks bounce more times.";
        upData.unique = true;
        upData.price = 750;
		upData.icon = "Sprites/Powerups/asset_up_bullet";
        data.upgrades.Add(upData);

        //unique upgrade
        upData = new UpgradeData();
        upData.index = 2;
        upData.name = "Rebound Damage";
        upData.description = "Increases Damage when disks bounce off walls.";
        upData.unique = true;
        upData.price = 1000;
		upData.icon = "Sprites/Powerups/asset_pierce";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 3;
        upData.name = "Damage Up";
        upData.description = "Increases shot damage per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_damage";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 4;
        upData.name = "Shield Up";
        upData.description = "Increases Shield per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_shield";
        data.upgrades.Add(upData);


        //regular upgrade
        upData = new UpgradeData();
        upData.index = 5;
        upData.name = "Health Up";
        upData.description = "Increases Health per level.";
        upData.unique = false;
        upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_health";
        data.upgrades.Add(upData);

		//regular upgrade
		upData = new UpgradeData();
		upData.index = 6;
		upData.name = "Range Up";
		upData.description = "Increases Range per level.";
		upData.unique = false;
		upData.price = 250;
		upData.icon = "Sprites/Powerups/asset_up_range";
		data.upgrades.Add(upData);

		CharData.Add(data);

    }
    /// <summary>
    /// Creates the single instance on its first read and runs init on it before returning it, so
    /// callers get a filled catalogue and filled key lists.
    /// </summary>
    public static SaveManager Instance
    {
        get
        {
            // Null both before first use and after SelfDestruct; either way the whole catalogue is
            // rebuilt.
            if (_instance == null)
            {
                //initalize the data
                _instance = new SaveManager();
				// Runs after construction because the constructor only logs. Without this call,
				// CharData would stay null and the key lists empty.
				_instance.init();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Only drops the static reference. Stored PlayerPrefs values remain, and any code still
    /// holding the old object keeps using that object's lists.
    /// </summary>
    public void SelfDestruct() {
        _instance = null;
    }

    /// <summary>
    /// Builds nothing. The log appears once per construction, so a repeated message shows an
    /// instance was rebuilt, for example after SelfDestruct.
    /// </summary>
    public SaveManager () {
        Debug.Log("NEW SAVE MANAGER");
    }

    /// <summary>
    /// Calling this again on the same object rebuilds CharData but appends all twelve keys to
    /// UPGRADE_LEVEL and KILLS a second time. Positions 0 to 11 still hold the same keys.
    /// </summary>
    public void init() {
        // Must come first, because the loop below reads CharData.
        initCharacterData();

        //setup the upgrade keys
        for (int i = 0; i < CharData.Count; i++) {
            // Entry i pairs with CharData[i]; UPGRADE_LEVEL[3], for example, is the level key of
            // the character at position 3.
            UPGRADE_LEVEL.Add(CharData[i].upgrade_key);
            KILLS.Add(CharData[i].kills_key);
        }

        // The install time is written on the first start and kept after that.
        PlayerPrefs.SetString(INSTALL_TIME, GetInstallTime().Ticks.ToString());
    }

    #region SPECIALIZED

    /// <summary>
    /// Each string in these regions is a PlayerPrefs key. Changing one leaves any value saved under
    /// the old key unread.
    /// </summary>
    string COINS = "PREF_COINS";
    string LAST_SCORE = "LAST_SCORE";
    string LAST_LVL = "LAST_LVL";
    string HIGH_SCORE_ENDLESS = "HIGH_SCORE_ENDLESS";
    string HIGH_LVL_ENDLESS = "HIGH_LVL_ENDLESS";
    /// <summary>
    /// The boss score and level are stored apart from the endless pair, under their own keys, and
    /// have their own setter.
    /// </summary>
    string HIGH_SCORE_BOSS = "HIGH_SCORE_BOSS";
    string HIGH_LVL_BOSS = "HIGH_LVL_BOSS";
    /// <summary>
    /// Reads as on, the value 1, until something is written.
    /// </summary>
    string GAMEPAD = "GAMEPAD";
    /// <summary>
    /// Also treated as on, the value 1, until a 0 is stored.
    /// </summary>
    string AUDIO = "AUDIO";

	#endregion
	
	#region ALIENS

    /// <summary>
    /// init fills this with each character's upgrade_key, one per position. It is empty until then,
    /// so the index-based level methods throw ArgumentOutOfRangeException if init has not run.
    /// </summary>
    List<string> UPGRADE_LEVEL = new List<string>();
    /// <summary>
    /// Count of aliens bought, treated as 1 when unset. It drives GetAlienPrice, and
    /// ResetUpgradeForUnit puts it back to 1.
    /// </summary>
    string ALIENSBOUGHT = "ALIENS_BOUGHT";
	
	#endregion

    #region UNITS
    /// <summary>
    /// init fills this with each character's kills_key in position order, in step with
    /// UPGRADE_LEVEL.
    /// </summary>
    List<string> KILLS = new List<string>();
    #endregion

    #region GENERAL

    /// <summary>
    /// Returns 0 when no coin balance was ever stored.
    /// </summary>
    public int GetCoins() {
        var i = PlayerPrefs.GetInt(COINS, 0);
        return i;
    }

    /// <summary>
    /// Takes a signed amount and keeps the total at 0 or above: with 300 stored, AddCoins(-500)
    /// stores 0, not -200. The addition is unchecked, so a sum past int.MaxValue wraps to a
    /// negative number and is then stored as 0.
    /// </summary>
    public void AddCoins(int i) {
        var currentCoins = PlayerPrefs.GetInt(COINS, 0);
        PlayerPrefs.SetInt(COINS, Mathf.Max(currentCoins + i, 0));
        // Writes all pending PlayerPrefs changes to disk, including those left unsaved by earlier
        // setters.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Writes 0 only to the level keys at positions 0 to 5, the first six characters. The keys for
    /// positions 6 to 11 and the per-upgrade counters of the two-argument methods keep their
    /// values.
    /// </summary>
    public void ResetUpgrades() {
        PlayerPrefs.SetInt(UPGRADE_LEVEL[0], 0);
        PlayerPrefs.SetInt(UPGRADE_LEVEL[1], 0);
        PlayerPrefs.SetInt(UPGRADE_LEVEL[2], 0);
        PlayerPrefs.SetInt(UPGRADE_LEVEL[3], 0);
        PlayerPrefs.SetInt(UPGRADE_LEVEL[4], 0);
        PlayerPrefs.SetInt(UPGRADE_LEVEL[5], 0);
    }

    /// <summary>
    /// Returns the level counter of the character at this position, or 0 when it was never written.
    /// An index outside 0 to 11 throws from the list indexer.
    /// </summary>
    public int GetUpgradeForUnit(int index) {
        var i = PlayerPrefs.GetInt(UPGRADE_LEVEL[index], 0);
        return i;
    }

    /// <summary>
    /// This increments the character's level by one with no cap and no explicit Save.
    /// </summary>
    public void AddUpgradeForUnit(int index) {
        var currentLevel = PlayerPrefs.GetInt(UPGRADE_LEVEL[index], 0);
        PlayerPrefs.SetInt(UPGRADE_LEVEL[index], currentLevel + 1);
    }
	
	/// <summary>
	/// 0 until SetLastScore has run.
	/// </summary>
	public int GetLastScore() {
        var i = PlayerPrefs.GetInt(LAST_SCORE, 0);
        return i;
    }

    /// <summary>
    /// Defaults to level 1, not 0, when nothing has been stored.
    /// </summary>
    public int GetLastLvl() {
        var i = PlayerPrefs.GetInt(LAST_LVL, 1);
        return i;
    }

    /// <summary>
    /// Stores both values every time, without comparing and without Save, unlike the high-score
    /// setters, which compare first.
    /// </summary>
    public void SetLastScore(int lastScore, int level) {
        
        PlayerPrefs.SetInt(LAST_LVL, level);
        PlayerPrefs.SetInt(LAST_SCORE, lastScore);
    }

    /// <summary>
    /// Defaults to 1, like GetLastLvl.
    /// </summary>
    public int GetHighLvlEndless() {
        var i = PlayerPrefs.GetInt(HIGH_LVL_ENDLESS, 1);
        return i;
    }

    public int GetHighScoreEndless() {
        var i = PlayerPrefs.GetInt(HIGH_SCORE_ENDLESS, 0);
        return i;
    }

    /// <summary>
    /// Replaces the stored pair when either value is beaten, and writes both. With 1000 points at
    /// level 3 stored, a run of 800 points at level 4 stores 800 and 4, so the stored score can go
    /// down.
    /// </summary>
    public void SetHighScoreEndless(int lastScore, int level) {
        var oldHighScore = GetHighScoreEndless();
        var oldHighLevel = GetHighLvlEndless();
        if (lastScore > oldHighScore || level > oldHighLevel) {
            PlayerPrefs.SetInt(HIGH_LVL_ENDLESS, level);
            PlayerPrefs.SetInt(HIGH_SCORE_ENDLESS, lastScore);
        }
    }

    public int GetHighLvlBoss() {
        var i = PlayerPrefs.GetInt(HIGH_LVL_BOSS, 1);
        return i;
    }

    public int GetHighScoreBoss() {
        var i = PlayerPrefs.GetInt(HIGH_SCORE_BOSS, 0);
        return i;
    }

    /// <summary>
    /// Same rule as SetHighScoreEndless, applied to the boss keys. A first run of 0 points at level
    /// 1 writes nothing, since it beats neither default, 0 or 1.
    /// </summary>
    public void SetHighScoreBoss(int lastScore, int level) {
        var oldHighScore = GetHighScoreBoss();
        var oldHighLevel = GetHighLvlBoss();
        if (lastScore > oldHighScore || level > oldHighLevel)
        {
            PlayerPrefs.SetInt(HIGH_LVL_BOSS, level);
            PlayerPrefs.SetInt(HIGH_SCORE_BOSS, lastScore);
        }
    }

    /// <summary>
    /// Only a stored 1 reads as true. The default of 1 makes a fresh install report the gamepad
    /// setting as on.
    /// </summary>
    public bool GetGamepad() {
        var i = PlayerPrefs.GetInt(GAMEPAD, 1) == 1;
        return i;
    }

    /// <summary>
    /// Stores the int exactly as given, so any value other than 1, such as 2, later reads back as
    /// false.
    /// </summary>
    public void SetGamepad(int b) {
        PlayerPrefs.SetInt(GAMEPAD, b);
    }

    /// <summary>
    /// Reads the counter stored under name + "_UP" + upgrade number; position 1 with upgrade 2
    /// gives "Raffa_UP2". This overload does not use UPGRADE_LEVEL. upgradeIndex is not checked, so
    /// 7 reads an unset key and returns 0.
    /// </summary>
    public int GetUpgradeForUnit(int unitIndex, int upgradeIndex) {
        var data = CharData[unitIndex];
        var i = PlayerPrefs.GetInt(data.name + "_UP" + upgradeIndex, 0);
        return i;
    }

    /// <summary>
    /// Reads, adds one and writes back the same key, with no cap and no use of the unique flag. Two
    /// calls leave the counter at 2, and nothing here saves it.
    /// </summary>
    public void AddUpgradeForUnit(int unitIndex, int upgradeIndex) {
        var i = PlayerPrefs.GetInt(CharData[unitIndex].name + "_UP" + upgradeIndex, 0);
        PlayerPrefs.SetInt(CharData[unitIndex].name + "_UP" + upgradeIndex, i + 1);
    }

    /// <summary>
    /// Clears one upgrade counter and also sets the alien purchase count back to 1, so the next
    /// GetAlienPrice returns the starting 500 again.
    /// </summary>
    public void ResetUpgradeForUnit(int unitIndex, int upgradeIndex ) {
        PlayerPrefs.SetInt(CharData[unitIndex].name + "_UP" + upgradeIndex, 0);
		PlayerPrefs.SetInt(ALIENSBOUGHT, 1);
    }

    /// <summary>
    /// Uses the id itself as the key, so it shares the key space with every other key here; an id
    /// equal to "PREF_COINS" would read the coin balance.
    /// </summary>
    public int LoadAchievementProgress(string id)
    {
        var i = PlayerPrefs.GetInt(id, 0);
        return i;
    }

    /// <summary>
    /// Overwrites the stored value without comparing it to the old progress and without Save.
    /// </summary>
    public void SaveAchievementProgress(string id, int progress)
    {
        PlayerPrefs.SetInt(id, progress);
    }

    /// <summary>
    /// Unlock state is keyed by the display name plus "_UNLOCKED". Only the character at index 0
    /// defaults to unlocked, so a fresh install always starts with that one alien available. Stars
    /// on the tenth level of the unit's sector (index - 1, clamped to the five sectors) unlock it
    /// too, as the info panel tells the player.
    /// </summary>
    public bool GetUnitUnlocked(int index)
    {
        var data = CharData[index];
        // The stored flag is checked first. Position 0 defaults to 1 and every other position to
        // 0, and only a stored 1 counts as unlocked.
        var i = (PlayerPrefs.GetInt(data.name + "_UNLOCKED", index == 0 ? 1 : 0)) == 1;
        // Read on every call. SagaMapManager must already hold at least one sector: with an empty
        // list the clamp gives -1 and the indexer throws.
        var sectors = SagaMapManager.Instance.Sectors;
        // The || skips the sector lookup when the flag is already set; otherwise the chosen sector
        // needs a levels[9]. With five sectors, index 3 reads sectors[2] and index 9 reads
        // sectors[4].
        return i || sectors[Mathf.Min(sectors.Count - 1, Mathf.Max(0, index - 1))].levels[9].stars > 0;
    }

    /// <summary>
    /// Writing false does not always lock the unit, because GetUnitUnlocked still returns true when
    /// the sector check finds stars. Nothing here saves.
    /// </summary>
    public void SetUnitUnlocked(int index, bool b)
    {
        PlayerPrefs.SetInt(CharData[index].name + "_UNLOCKED", b ? 1 : 0);
    }
	
	/// <summary>
	/// Stored as 1 or 0 under AUDIO.
	/// </summary>
	public void SetAudioOn(bool b)
    {
        PlayerPrefs.SetInt(AUDIO, b ? 1 : 0);
    }
	/// <summary>
	/// Audio counts as on until a 0 is stored.
	/// </summary>
	public bool GetAudioOn()
    {
        var i = PlayerPrefs.GetInt(AUDIO, 1) == 1;
        return i;
    }
	
	/// <summary>
	/// Computes the price of the next alien from the purchase count n, which is 1 when unset. The
	/// price starts at 500; each step i from 1 to n - 1 sets it to i*500 plus 75% of the previous
	/// price, rounded up to a multiple of 250. So n = 1 gives 500, n = 2 gives 500 + 500 = 1000, n
	/// = 3 gives 1000 + 750 = 1750, and n = 4 gives 1500 + 1500 = 3000.
	/// </summary>
	public int GetAlienPrice ()
	{
		var price = 500;
		var n = PlayerPrefs.GetInt(ALIENSBOUGHT, 1);
		for (int i = 1; i < n; i++) {
			// The float price * 0.75f / 250f is rounded up before it is multiplied back by 250:
			// for 1000 that is 3 * 250 = 750, and for 1750 it is ceil(5.25) = 6, giving 1500.
			price = (i*500) + (Mathf.CeilToInt(Mathf.CeilToInt(price * 0.75f / 250f) ) *250);
		}
		
		return price;
	}
	
	/// <summary>
	/// Charges the current price, raises the purchase count by one, then saves. It charges whatever
	/// the balance: with 300 coins and a price of 500, AddCoins' floor leaves 0. It does not unlock
	/// any particular alien; SetUnitUnlocked does that.
	/// </summary>
	public void BuyAlienUnlock ()
	{
		// The price is taken before the count rises, so with n = 2 the charge is 1000 and the next
		// price becomes 1750.
		AddCoins(-GetAlienPrice());
		// Reads the count afresh, with the same default of 1 as GetAlienPrice.
		var n = PlayerPrefs.GetInt(ALIENSBOUGHT, 1);
		n+= 1;
		PlayerPrefs.SetInt(ALIENSBOUGHT, n);
		PlayerPrefs.Save();
	}

    /// <summary>
    /// Holds the install moment as DateTime ticks written as a decimal string, because PlayerPrefs
    /// stores only int, float and string values.
    /// </summary>
    string INSTALL_TIME = "INSTALL_TIME";
    /// <summary>
    /// A key of its own: Unity's PlayerPrefs holds one value per key, so sharing INSTALL_TIME's key
    /// would overwrite the install time.
    /// </summary>
    string RATING_PENDING = "RATING_PENDING";
    /// <summary>
    /// Read and written only through the rating accessors below; treated as 0 when unset.
    /// </summary>
    string RATING_PLAYS = "RATING_PLAYS";

	/// <summary>
	/// When no install time has been stored, this falls back to midnight of the current day; init
	/// writes the result back, so the first start's day is kept. long.Parse throws if the stored
	/// string is not a plain integer.
	/// </summary>
	public DateTime GetInstallTime()
	{
		var timeString = PlayerPrefs.GetString(INSTALL_TIME, DateTime.Today.Ticks.ToString());
		// Ticks round-trip exactly through the string. The rebuilt DateTime has an unspecified
		// kind, even though the fallback value came from local DateTime.Today.
		var ticks = long.Parse(timeString);
		return new DateTime(ticks);
	}
	
	/// <summary>
	/// Returns 0 when never set; stored values are not range-checked.
	/// </summary>
	public int GetRatingPending ()
	{
		var r = PlayerPrefs.GetInt(RATING_PENDING, 0);
		return r;
	}
	
	/// <summary>
	/// No Save here, like the other plain setters.
	/// </summary>
	public void SetRatingPending (int i) 
	{
		PlayerPrefs.SetInt(RATING_PENDING, i);
	}
	
	public int GetRatingPlays () 
	{
		var r = PlayerPrefs.GetInt(RATING_PLAYS, 0);
		return r;
	}
	
	/// <summary>
	/// Stores whatever count the caller passes; nothing here increments it.
	/// </summary>
	public void SetRatingPlays (int i) 
	{
		PlayerPrefs.SetInt(RATING_PLAYS, i);
	}

    #endregion

    #region STRUCTS
    /// <summary>
    /// A value type: reading CharData[i] yields a copy, so assigning to a field through the list
    /// indexer does not compile, and edits to a local copy never reach the catalogue. The
    /// components and upgrades lists, by contrast, are shared references.
    /// </summary>
    public struct CharacterData
    {
        public int index;
        public string name;
        public string animator_key;
        public string sprite_key;
        public string upgrade_key;
        public string kills_key;
        public string description;

        public string textures_folder;
        /// <summary>
        /// A list reference, so every copy of this struct points to the same list object.
        /// </summary>
        public List<string> components;
        public List<UpgradeData> upgrades;
        /// <summary>
        /// The catalogue price set in initCharacterData; GetAlienPrice does not use it.
        /// </summary>
        public int price;
    }
    /// <summary>
    /// Also a value type, so each entry in an upgrades list is a separate copy.
    /// </summary>
    public struct UpgradeData
    {
        public int index;
        public string name;
        public string description;
        /// <summary>
        /// True for the upgrades listed first in each character's list. The regular upgrades after
        /// them are all false and priced at 250.
        /// </summary>
        public bool unique;
        public int price;
        public string icon;
    }

	#endregion
}
