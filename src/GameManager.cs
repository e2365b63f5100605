/*
 * Holds the state of one play session as a lazily created singleton and runs the three game modes:
 * endless, campaign and boss rush. Each StartNew method resets the generator settings, builds the
 * player alien with CreateAlien and loads a scene. OnSceneStart then either passes the settings to
 * the scene's RoomManager or prepares a handmade campaign scene, and it places every alien in
 * _aliens at the entrance. OnSceneEnd collects the live player objects back into _aliens, keeps
 * them through the next scene load, moves to the next level and loads the next scene. Difficulty
 * grows through updateGeneratorSettings and updateEnemyLevels, both keyed on LevelScale.
 * OnGameOver banks the score and clears the aliens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plain class, not a MonoBehaviour, so it lives across scene loads through the static _instance
/// rather than through a scene object.
/// </summary>
public class GameManager
{
    /// <summary>
    /// When true, finishing the Tutorial scene leads to CharacterSelect instead of MainMenu, and
    /// OnGameOver does not add the run's coins to the save.
    /// </summary>
    public static bool       WebDemoMode       = true;
    public static List<int>  WebDemoCharacters = new List<int>() { 0, 2 };
    /// <summary>
    /// Boss ids (1 to 5) already drawn in the current cycle by NextBossEnemy; it is emptied once
    /// all five have been used.
    /// </summary>
    public List<int>	     BossRushList       = new List<int>();


    private int                _startingCharacter;
    /// <summary>
    /// OnSceneEnd refills this list with every active Player-tagged object, so clones can be
    /// carried into the next scene along with the main alien.
    /// </summary>
    private List<GameObject>   _aliens; //Should only be 1, used list in case new methods require multiple
    private Scene              _currentScene;
    /// <summary>
    /// Spawn point for the current scene, taken from RoomManager.EntrancePos for generated rooms or
    /// from the "Entrance" object in handmade scenes; LastCheckpoint starts here.
    /// </summary>
    private Vector3            _entrance;


    public GameMode         Mode;
    public int              CurrentSector;
    public int              TileSet             = 1;
    public Vector3		      LastCheckpoint;

    /// <summary>
    /// Room generator settings: initRoomGen resets them, updateGeneratorSettings raises them, and
    /// generateCurrentRoom copies them onto the RoomManager just before Generate.
    /// </summary>
    public float             EnemyBias;
    public List<RoomManager.EnemySpawn> EnemyList;
    public int               SpawnMin;
    public int               SpawnMax;
    public float             SensorBias;
    public float             ReactorBias;
    public int               WidthMin;
    public int               WidthMax;
    public int               HeightMin;
    public int               HeightMax;
    public int               RoomsMin;
    public int               RoomsMax;
    public int               EnemiesMin;
    public int               EnemiesMax;
    public float             ObstacleBias;
    public float             HorizontalRoomBias;
    public float             RescueBias;

    public int               ScoutLevel;
    public int			          SoldierLevel;
    /// <summary>
    /// Enemy tiers raised by updateEnemyLevels every fourth LevelScale step; initRoomGen resets
    /// them to 0.
    /// </summary>
    public int               TankLevel;
    public int               HeliLevel;
    public int               AlarmLevel;
    public int			          CurrentLevel;
    public int               CurrentScore;
    public int               SkippedLevels;
    /// <summary>
    /// Bonus factor applied to the score in OnGameOver: SkippedLevels / 4 in endless mode and 0 in
    /// campaign and boss rush.
    /// </summary>
    public float             CoinMultiplier;

    public bool              ShowAchievements;
    /// <summary>
    /// False while a scene is loading or changing; set true at the end of OnSceneStart and false
    /// again by OnSceneEnd and the start methods.
    /// </summary>
    public bool              GameStarted = false;

    // singlton pattern
    private static GameManager _instance;




    /// <summary>
    /// Only logs. Creating a manager directly skips init, so _aliens and the generator settings
    /// stay unset until init is called; Instance does both steps.
    /// </summary>
    public GameManager()
    {
        Debug.Log("NEW GAME MANAGER");
    }


    /// <summary>
    /// Builds and initializes the manager on first access. After SelfDestruct clears the reference,
    /// the next access builds a fresh manager with default settings.
    /// </summary>
    public static GameManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameManager();
                _instance.init();
            }

            return _instance;
        }
    }



    public void SelfDestruct()
    {
        _instance = null;
    }


    public void init()
    {
        initRoomGen();

    }



    public void SetStarter( int i )
    {
        _startingCharacter = i;
    }


    /// <summary>
    /// Sets the starting difficulty and clears the level, score and enemy tiers. It also creates a
    /// new empty _aliens list, so the old list is dropped without its objects being destroyed.
    /// TileSet is drawn from 1 to 5, because the int overload of Random.Range excludes the upper
    /// bound.
    /// </summary>
    private void initRoomGen()
    {
        _aliens              = new List<GameObject>();
        EnemyBias            = 0.85f;
        EnemyList            = new List<RoomManager.EnemySpawn>();

        SpawnMin             = 1;
        SpawnMax             = 1;
        SensorBias           = -0.25f;
        ReactorBias          = -0.6f;
        WidthMin             = 18;
        WidthMax             = 18;
        HeightMin            = 2;
        HeightMax            = 8;
        RoomsMin             = 5;
        RoomsMax             = 5;
        EnemiesMin           = 3;
        EnemiesMax           = 3;
        ObstacleBias         = 0.2f;
        HorizontalRoomBias   = 0.55f;
        RescueBias           = 0.35f;

        ScoutLevel           = 0;
        SoldierLevel         = 0;
        TankLevel            = 0;
        HeliLevel            = 0;
        AlarmLevel           = 0;
        CurrentLevel         = 1;
        CurrentScore         = 0;
        TileSet              = UnityEngine.Random.Range( 1, 6 );
    }



    /// <summary>
    /// Builds a hidden, inactive alien from the PlayerSprite prefab and marks it DontDestroyOnLoad
    /// so it survives the scene load that follows. OnSceneStart later activates it and places it at
    /// the entrance. The character's look and extra behaviour come from
    /// SaveManager.CharData[index]: animator, sprite, preload folder, name and a list of component
    /// type names.
    /// </summary>
    public GameObject CreateAlien( int index )
    {
        GameObject newAlien = (GameObject)GameObject.Instantiate( Resources.Load( "PlayerSprite" ), Vector3.zero, new Quaternion());
        GOMacros.SetVisible( newAlien, false );
        GameObject.DontDestroyOnLoad( newAlien );
        newAlien.SetActive( false );
        // Removes the prefab's shooting component. The character's own components are added below
        // from its data entry.
        GameObject.Destroy( newAlien.GetComponent<ShootBase>() );

        //Setting proper sprites
        SaveManager.CharacterData data = SaveManager.Instance.CharData[ index ];
        newAlien.GetComponent<CharControl>().DataIndex = index;
        newAlien.GetComponentInChildren<Animator>(true)        .runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>( data.animator_key );
        newAlien.GetComponentInChildren<SpriteRenderer>(true)  .sprite                    = Resources.Load<Sprite>                  ( data.sprite_key );
        newAlien.GetComponent<PreloadInterface>()          .PreloadFolders            .Add                                     ( data.textures_folder );
        newAlien.name = data.name;

        //Setting unique components
        foreach( string s in data.components )
        {
            // Each entry is resolved by type name through Type.GetType, so the strings in the
            // character data have to match class names that can be loaded.
            newAlien.AddComponent( Type.GetType( s ));
        }

        newAlien.GetComponentInChildren<Animator>(true).enabled = true;

        // Indices 0 to 11 each replace the flat sprite with a DragonBones rig on the
        // HeadRotation/PlayerSprite child. The sprite is cleared so that it does not draw under
        // the rig. Only the rig path, vertical offset and scale differ per index; any other index
        // keeps the sprite loaded from its data.
        if( index == 0 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Eddie/DragonBones";
            dragonBones.OffsetPos = new Vector3( 0f, -1.25f, 0f );
            dragonBones.Scale = new Vector3( 0.8f, 0.8f, 0f );
        }


        if( index == 1 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Rifle/DragonBones";
            dragonBones.OffsetPos = new Vector3( 0f, -1.25f, 0f );
            dragonBones.Scale = new Vector3( 0.8f, 0.8f, 0f );
        }


        if( index == 2 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Missile/DragonBones";
            dragonBones.OffsetPos = new Vector3( 0f, -1.25f, 0f );
            dragonBones.Scale = new Vector3( 0.8f, 0.8f, 0f );
        }


        if( index == 3 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Tank/DragonBones";
            // This rig sits a little lower (-1.35) than the usual -1.25 offset.
            dragonBones.OffsetPos = new Vector3( 0f, -1.35f, 0f );
            dragonBones.Scale = new Vector3( 0.8f, 0.8f, 0f );
        }


        if( index == 4 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Sniper/DragonBones";
            dragonBones.OffsetPos = new Vector3( 0f, -1.25f, 0f );
            dragonBones.Scale = new Vector3( 0.8f, 0.8f, 0f );
        }


        if( index == 5 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Energy/DragonBones";
            dragonBones.OffsetPos = new Vector3( 0f, -1.3f, 0f );
            // This rig uses a smaller scale (0.6) than the usual 0.8.
            dragonBones.Scale = new Vector3( 0.6f, 0.6f, 0f );
        }


        if( index == 6 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Bomb/DragonBones";
            dragonBones.OffsetPos = new Vector3( 0f, -1.2f, 0f );
            dragonBones.Scale = new Vector3( 0.8f, 0.8f, 0f );
        }


        if( index == 7 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Buzz/DragonBones";
            dragonBones.OffsetPos = new Vector3( 0f, -1.25f, 0f );
            dragonBones.Scale = new Vector3( 0.7f, 0.7f, 0f );
        }


        if( index == 8 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Geist/DragonBones";
            dragonBones.OffsetPos = new Vector3( 0f, -1.3f, 0f );
            dragonBones.Scale = new Vector3( 0.8f, 0.8f, 0f );
        }



        if( index == 9 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Razor/DragonBones";
            dragonBones.OffsetPos = new Vector3( 0f, -1.3f, 0f );
            dragonBones.Scale = new Vector3( 0.8f, 0.8f, 0f );
        }


        if( index == 10 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Fire/DragonBones";
            dragonBones.OffsetPos = new Vector3( 0f, -1.3f, 0f );
            dragonBones.Scale = new Vector3( 0.8f, 0.8f, 0f );
        }


        if( index == 11 )
        {
            newAlien.GetComponentInChildren<SpriteRenderer>(true).sprite = null;
            DragonBonesSprite dragonBones = newAlien.transform.Find( "HeadRotation" ).Find( "PlayerSprite" ).gameObject.AddComponent<DragonBonesSprite>();

            dragonBones.DragonBonesPath = "Sprites/Aliens/Tron/DragonBones";
            dragonBones.OffsetPos = new Vector3( 0f, -1.3f, 0f );
            dragonBones.Scale = new Vector3( 0.9f, 0.9f, 0f );
        }



        return newAlien;
    }



    /// <summary>
    /// In campaign mode, turns sector and level into one running level number; for example, sector
    /// 3 level 4 gives (3 - 1) * 10 + 4 = 24. Other modes return CurrentLevel unchanged.
    /// </summary>
    public int GetGameModeLevel()
    {
        if( Mode == GameMode.CAMPAIGN )
        {
            return (( CurrentSector - 1 ) * 10 + CurrentLevel );
        }

        else return CurrentLevel;
    }




    /// <summary>
    /// Starts an endless run at level 1 and then fast-forwards through any skipped levels. Mode is
    /// set first because updateGeneratorSettings reads it through LevelScale.
    /// </summary>
    public void StartNewEndlessGame()
    {
        GameStarted = false;
        Mode = GameMode.ENDLESS;
        initRoomGen();
        updateGeneratorSettings();
        _aliens.Clear();
        _aliens.Add( CreateAlien( _startingCharacter ));
        AnalyticsManager.Instance.LogAlienStart( _aliens[0].name, (int)Mode, Mathf.Max( SkippedLevels, 1 ) );

        // The counter starts at CurrentLevel (1 after initRoomGen), and each pass runs one
        // difficulty step. For example, SkippedLevels 5 gives four passes, ending at level 5 with
        // the steps for levels 2 to 5 applied.
        for( int i = CurrentLevel; i < SkippedLevels; i++ )
        {
            CurrentLevel++;
            updateGeneratorSettings();
        }

        loadRandomRoom();
        // Skipping levels earns a larger bonus: 5 skipped levels gives 5 / 4 = 1.25, which
        // OnGameOver turns into 1.25 * 0.15 = 18.75% extra coins. SkippedLevels is then cleared so
        // that the next run starts at level 1.
        CoinMultiplier = SkippedLevels / 4f;
        SkippedLevels = 0;
		ShowAchievements = true;

    }



    /// <summary>
    /// For example, sector 2 level 7 gives "Sectors/Sector2/S2L7".
    /// </summary>
    public string GetCampaignPath( int sector, int level )
    {
        return ("Sectors/Sector" + sector + "/S" + sector + "L" + level );
    }


    /// <summary>
    /// Campaign scenes are handmade, so the generator settings are not touched; the sector number
    /// doubles as the tile set. Mode is not set here, so the analytics entry and the later scene
    /// hooks follow whatever Mode already holds.
    /// </summary>
    public void StartNewCampaignGame( int sector, int level )
    {
        CurrentSector = sector;
        CurrentLevel  = level;
        TileSet       = CurrentSector;
        CoinMultiplier = 0f;

        _aliens.Clear();
        _aliens.Add( CreateAlien( _startingCharacter ));
        AnalyticsManager.Instance.LogAlienStart( _aliens[0].name, (int)Mode, GetGameModeLevel() );

        ShowAchievements = true;

        GameObject.Find("Main Camera").GetComponent<UISceneHandler>().LoadNewSceneWithTransition(GetCampaignPath( CurrentSector, CurrentLevel ));
    }


    /// <summary>
    /// OnGameOver runs first so that the current aliens are destroyed and logged and the score is
    /// banked before a fresh alien is built for the retry. The analytics level uses the same
    /// sector/level formula as GetGameModeLevel.
    /// </summary>
    public void RestartCampaignLevel()
    {
        TileSet = CurrentSector;
        GameStarted = false;
        OnGameOver();
        _aliens.Clear();
        _aliens.Add( CreateAlien( _startingCharacter ));

        AnalyticsManager.Instance.LogAlienStart( _aliens[0].name, (int)Mode, (( CurrentSector - 1 ) * 10 + CurrentLevel ));

        ShowAchievements = true;
        GameStarted = false;
        GameObject.Find("Main Camera").GetComponent<UISceneHandler>().LoadNewSceneWithTransition(GetCampaignPath( CurrentSector, CurrentLevel ));

    }




    /// <summary>
    /// Moves one level forward and records the unlock in SagaMapManager. Within a sector it unlocks
    /// the next level and raises lastLevel only upward. Past level 10 it rolls over to level 1 of
    /// the next sector and unlocks that sector too. Each struct-like entry is read, changed and
    /// then written back into its array before SaveSectors is called.
    /// </summary>
    public void UpdateCampaignLevels()
    {
        CurrentLevel++;


        // Indices are one-based values minus one: sector 2 level 3 uses Sectors[1].levels[2].
        if( CurrentLevel <= 10 )
        {
            SagaMapManager.SectorData sector = SagaMapManager.Instance.Sectors[ CurrentSector - 1 ];
            SagaMapManager.LevelData level = sector.levels[ CurrentLevel - 1 ];

            if( !level.unlocked )
            {
                AnalyticsManager.Instance.LogCampaignUnlock( CurrentSector, CurrentLevel );
            }

            level.unlocked = true;

            if( CurrentLevel > sector.lastLevel )
            {
                sector.lastLevel = CurrentLevel;

            }

            sector.levels[ CurrentLevel - 1 ] = level;
            SagaMapManager.Instance.Sectors[ CurrentSector - 1 ] = sector;
        }


        // Sector 5 has no rollover. After its level 10, CurrentLevel becomes 11 and both blocks
        // are skipped.
        if( CurrentLevel > 10  && CurrentSector != 5)
        {
            CurrentLevel = 1;
            CurrentSector++;

            int sectorIndex = CurrentSector - 1;

            SagaMapManager.SectorData sector = SagaMapManager.Instance.Sectors[ sectorIndex ];
            SagaMapManager.LevelData level = sector.levels[ CurrentLevel - 1 ];

            if( !level.unlocked )
            {
                AnalyticsManager.Instance.LogCampaignUnlock( CurrentSector, CurrentLevel );
            }

            level.unlocked = true;
            // Guarded as in the same-sector case: replaying an earlier sector's last level must not
            // lower the next sector's lastLevel or the furthest sector reached.
            if( CurrentLevel > sector.lastLevel )
            {
                sector.lastLevel = CurrentLevel;
            }
            sector.unlocked = true;
            if( CurrentSector > SagaMapManager.Instance.LastSector )
            {
                SagaMapManager.Instance.LastSector = CurrentSector;
            }
            sector.levels[ CurrentLevel - 1 ] = level;
            SagaMapManager.Instance.Sectors[ sectorIndex ] = sector;
        }

        SagaMapManager.Instance.SaveSectors();


        // Marks the end of the campaign: sector 6 fails the CurrentSector <= 5 check in
        // OnSceneEnd, which then loads MainMenu.
        if( CurrentLevel == 11 && CurrentSector == 5 )
        {
            CurrentSector++;
        }

    }


    /// <summary>
    /// Only sets the tile set and hands over to OnSceneEnd. The scene it loads is built from
    /// CurrentSector and CurrentLevel as they stand, so UpdateCampaignLevels has to advance them
    /// first, or the same level loads again.
    /// </summary>
    public void NextCampaignLevel()
    {
        TileSet = CurrentSector;
        OnSceneEnd();
    }




    /// <summary>
    /// The room counts set after the first difficulty step only feed later increments.
    /// generateCurrentRoom overrides the boss room count to 8 on the RoomManager.
    /// </summary>
    public void StartNewBossGame()
    {
        GameStarted = false;
        Mode = GameMode.BOSSRUSH;
        CoinMultiplier = 0;

        BossRushList.Clear();


        initRoomGen();
        updateGeneratorSettings();
        _aliens.Clear();
        _aliens.Add( CreateAlien( _startingCharacter ));

        AnalyticsManager.Instance.LogAlienStart( _aliens[0].name, (int)Mode, GetGameModeLevel() );

        RoomsMin = 10;
        RoomsMax = 12;

        loadRandomRoom();
		ShowAchievements = true;


    }

    public void NextBossLevel()
    {


    }


    /// <summary>
    /// Draws a boss id from 1 to 5 that has not been used in the current cycle and returns it
    /// scaled to 0.2 to 1.0; for example, id 3 gives 0.6. The list is emptied at five entries
    /// before drawing, so at most four ids are excluded and the retry loop can always find a free
    /// one.
    /// </summary>
    public float NextBossEnemy()
    {
        if( BossRushList.Count == 5 ) BossRushList.Clear();

        int nextBoss = 0;

        do
        {
            nextBoss = UnityEngine.Random.Range( 1, 6 );
        } while( BossRushList.Contains( nextBoss ) );

        BossRushList.Add( nextBoss );

        Debug.Log("PREV BOSSES:");
        foreach( int n in BossRushList )
        {
            Debug.Log( n );
        }

        return ( nextBoss * 0.2f );
    }



    /// <summary>
    /// The scene is always RandomMission. OnSceneStart checks for that name before generating a
    /// room in endless mode.
    /// </summary>
    void loadRandomRoom()
    {
        if( Mode == GameMode.ENDLESS )
        {
            AnalyticsManager.Instance.LogScreenEnter( "SectorEndless" + CurrentLevel );
        }

        else if( Mode == GameMode.BOSSRUSH )
        {
            AnalyticsManager.Instance.LogScreenEnter( "SectorBoss" + CurrentLevel );
        }



        SceneManager.LoadScene ( "RandomMission" );
    }


    /// <summary>
    /// Expects a RoomManager on the MainCamera-tagged object and a "GameStage" object in the loaded
    /// scene. Boss rush draws its own tile set from 1 to 5 for each room instead of using TileSet.
    /// </summary>
    void generateCurrentRoom()
    {
        RoomManager rm = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<RoomManager>();

        if( Mode == GameMode.BOSSRUSH )
        {
            rm.MakeStageAssets( UnityEngine.Random.Range( 1, 6 ) );
        }

        else
        {
            rm.MakeStageAssets( TileSet );
        }

        rm.EnemyBias           = EnemyBias;
        rm.EnemyList           = EnemyList;
        rm.SpawnMin            = SpawnMin;
        rm.SpawnMax            = SpawnMax;
        rm.SensorBias          = SensorBias;
        rm.ReactorBias         = ReactorBias;
        rm.WidthMin            = WidthMin;
        rm.WidthMax            = WidthMax;
        rm.HeightMin           = HeightMin;
        rm.HeightMax           = HeightMax;
        rm.RoomsMin            = RoomsMin;
        rm.RoomsMax            = RoomsMax;
        rm.EnemiesMin          = EnemiesMin;
        rm.EnemiesMax          = EnemiesMax;
        rm.ObstacleBias        = ObstacleBias;
        rm.HorizontalRoomBias  = HorizontalRoomBias;

        // Boss rooms override the scaled settings: no spawners, no regular enemies, eight rooms, a
        // rescue bias of 1 and a fixed sensor bias.
        if( Mode == GameMode.BOSSRUSH )
        {
            rm.RescueBias          = 1f;
            rm.SpawnMin            = 0;
            rm.SpawnMax            = 0;
            rm.SensorBias          = 0.25f;
            rm.EnemiesMin          = 0;
            rm.EnemiesMax          = 0;
            rm.RoomsMin            = 8;
            rm.RoomsMax            = 8;
            rm.HorizontalRoomBias  = 0.5f;
        }

        else rm.RescueBias = RescueBias;

        rm.Generate(GameObject.Find("GameStage"));
        // The generated entrance becomes both the spawn point for the aliens and the first
        // checkpoint.
        _entrance        = rm.EntrancePos;
        LastCheckpoint   = _entrance;
    }




    /// <summary>
    /// Instantiates a copy of each held alien, each listed enemy prefab and a fixed set of shared
    /// props and particle effects, and returns the copies. The caller owns these objects and must
    /// destroy them. Null entries in _aliens are skipped, but EnemyList paths are loaded without a
    /// check.
    /// </summary>
    public List<GameObject> ListAllPreloadables()
    {
        List<GameObject> toReturn = new List<GameObject>();


        foreach( GameObject go in _aliens )
        {
            if( go != null )
            {
                toReturn.Add( GameObject.Instantiate( go ));
            }
        }


        foreach( RoomManager.EnemySpawn es in EnemyList )
        {
            toReturn.Add((GameObject)GameObject.Instantiate( Resources.Load( es.path )));
        }

        toReturn.Add((GameObject)GameObject.Instantiate( AssetManager.Instance.Load("Civilian" )));
        toReturn.Add((GameObject)GameObject.Instantiate( AssetManager.Instance.Load("DestructibleFire") ));


        toReturn.Add((GameObject)GameObject.Instantiate( AssetManager.Instance.Load("Particles/TorriNex/TorriNex") ));
        toReturn.Add((GameObject)GameObject.Instantiate( AssetManager.Instance.Load("Particles/abduct/abduct_anim") ));
        toReturn.Add((GameObject)GameObject.Instantiate( AssetManager.Instance.Load("Particles/teleport/teleport_anim") ));
        toReturn.Add((GameObject)GameObject.Instantiate( AssetManager.Instance.Load("Particles/teleport_weld/tp_anim") ));



        return toReturn;
    }


    /// <summary>
    /// Called once a scene has loaded; it sets up the level for the current mode, then places every
    /// alien from _aliens at _entrance, turns it on and points the camera and power list at the
    /// main player.
    /// </summary>
    public void OnSceneStart()
    {
        _currentScene           = SceneManager.GetActiveScene();

        if( Mode == GameMode.ENDLESS )
        {
            // Endless mode may also run on a handmade scene. There the scene's own player objects
            // are replaced by a freshly built alien and the entrance comes from the "Entrance"
            // object.
            if( SceneManager.GetActiveScene().name  == "RandomMission" )
            {
                generateCurrentRoom();
            }

            else //Playing on a handmade scene
            {


                // FindGameObjectsWithTag only returns active objects, so this removes the players
                // placed in the scene and not the inactive aliens carried over in _aliens.
                GameObject[] oldAlienObjects = GameObject.FindGameObjectsWithTag("Player");

                foreach( GameObject go in oldAlienObjects )
                {
                    GameObject.Destroy( go );
                }

                _aliens.Clear();
                _aliens.Add(CreateAlien( _startingCharacter ));
                AnalyticsManager.Instance.LogAlienStart( _aliens[0].name, (int)Mode, GetGameModeLevel() );

                _entrance = GameObject.Find("Entrance").transform.position;
                LastCheckpoint   = _entrance;

            }



            GameObject.Find("CanvasUI").transform.Find("Level").gameObject.GetComponent<Text>().text = CurrentLevel.ToString();


        }

        if( Mode == GameMode.CAMPAIGN )
        {
            _entrance = GameObject.Find("Entrance").transform.position;
            LastCheckpoint   = _entrance;

            GameObject[] oldAlienObjects = GameObject.FindGameObjectsWithTag("Player");

            foreach( GameObject go in oldAlienObjects )
            {
                GameObject.Destroy( go );
            }


            GameObject backgrounds = null;
            GameObject tmpCanvas   = null;


            // The campaign scene must have root objects named exactly "Backgrounds" and
            // "CanvasBackground". If either is missing, the calls below fail on a null reference.
            foreach( GameObject root in SceneManager.GetActiveScene().GetRootGameObjects() )
            {
                if( root.name == "Backgrounds" )
                {
                    backgrounds = root;
                }

                else if( root.name == "CanvasBackground" )
                {
                    tmpCanvas = root;
                }
            }


            backgrounds.SetActive( true );

            if( backgrounds.GetComponent<LoopingBackgrounds>() )
            {
                GameObject.Destroy( backgrounds.GetComponent<LoopingBackgrounds>() );
            }


            if( backgrounds.GetComponent<CameraParallax>() )
            {
                GameObject.Destroy( backgrounds.GetComponent<CameraParallax>() );
            }


            tmpCanvas.SetActive( true );

            tmpCanvas.transform.Find( "Image" ).gameObject.GetComponent<RectTransform>().localScale = new Vector3( 1.15f, 1.15f, 1f );
            // GetComponentsInChildren includes the Backgrounds root itself. Because "Backgrounds"
            // is on the keep list, the root survives while every child is destroyed.
            Transform[] allChildren = backgrounds.GetComponentsInChildren<Transform>();
            List<Transform> tfList = new List<Transform>();


            if( allChildren.Length > 0 )
            {
                tfList.AddRange( allChildren );
            }



            List<string> saveList = new List<string>();
            saveList.Add( "Backgrounds" );

            int i = 0;

            // i only advances when an entry is kept, because RemoveAt shifts the next entry into
            // slot i.
            while( i < tfList.Count )
            {
                if( !saveList.Contains( tfList[i].gameObject.name ))
                {
                    GameObject.Destroy( tfList[i].gameObject );
                    tfList.RemoveAt( i );
                    tfList.TrimExcess();
                }

                else
                {
                    i++;
                }
            }


            // Replaces the removed decorations with a single quad textured with the current
            // sector's room background.
            GameObject quad = (GameObject)GameObject.Instantiate( AssetManager.Instance.Load( "Sprites/Stages/roomQuad" ) );
            quad.transform.SetParent( backgrounds.transform );
            quad.transform.localPosition = new Vector3( 0f, 0f, 0f );

            quad.GetComponent<MeshRenderer>().material.mainTexture = AssetManager.Instance.LoadTexture( "Sprites/Stages/Stage" + CurrentSector + "/roomBackground" );
            quad.name = "roomQuad";

            // The HUD shows the campaign position as the sector followed by the level, for example
            // "3   -" and "4".
            GameObject.Find("CanvasUI").transform.Find("LVL").gameObject.GetComponent<Text>().text = (CurrentSector.ToString() + "   -");
            GameObject.Find("CanvasUI").transform.Find("Level").gameObject.GetComponent<Text>().text = CurrentLevel.ToString();

            GameObject.Find("Main Camera").AddComponent<AudioManager>();
        }


        if( Mode == GameMode.BOSSRUSH )
        {
            generateCurrentRoom();
            GameObject.Find("CanvasUI").transform.Find("LVL").gameObject.GetComponent<Text>().text = "BOSS";
            GameObject.Find("CanvasUI").transform.Find("Level").gameObject.GetComponent<Text>().text = CurrentLevel.ToString();

        }


        GameObject playerCharacter = null;


        // Each alien is moved under GameStage, which also takes it out of the persistent scene,
        // and all its MonoBehaviours are enabled again.
        foreach(GameObject go in _aliens)
        {
            go.GetComponent<Entity>().ResetCameraReference();
            go.SetActive(true);
            go.transform.SetParent(GameObject.Find("GameStage").transform);
            go.transform.position = _entrance;
            GOMacros.SetVisible( go, true );

            MonoBehaviour[] components = go.GetComponents<MonoBehaviour>();


            foreach(MonoBehaviour mb in components)
            {
                Renderer temp = go.GetComponent<Renderer>();
                if(mb != temp)
                {
                    mb.enabled = true;
                }
            }

            // The main player is the alien that is neither a clone nor has a clone parent. If none
            // matches, the camera and power list keep their previous targets.
            if( go.GetComponent<CharControl>().CloneParent == null &&
                go.GetComponent<CharControl>().CloneNumber == -1 )
            {
                playerCharacter = go;
            }

            go.GetComponent<ShootBase>().Reinitialize();
            Debug.Log("LOADING " + go );
        }

        // D6 pads the score to six digits; for example, 1234 shows as "001234".
        GameObject.Find("CanvasUI").transform.Find("Coins").gameObject.GetComponent<Text>().text = CurrentScore.ToString("D6");



        if( playerCharacter != null)
        {
            GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraTarget>().targetObject = playerCharacter;
            GameObject.Find("CanvasUI").transform.Find("Power List").GetComponent<PowerListHandler>().Source = playerCharacter;
            playerCharacter.GetComponent<CharControl>().cloneInit();
        }
        GameStarted = true;
        AudioManager.Instance.PlayBackground((AudioClip)AssetManager.Instance.Load("Audio/sample03"), 0.5f);

        Debug.Log("ON SCENE STARTED");
    }



    /// <summary>
    /// Saves the player objects between scenes and moves to the next level. The Tutorial scene
    /// returns early, so it gives no progress and no ClearStages count.
    /// </summary>
    public void OnSceneEnd()
    {
        GameStarted = false;

        if( SceneManager.GetActiveScene().name == "Tutorial" )
        {
            if( !GameManager.WebDemoMode )
            {
                SceneManager.LoadScene("MainMenu" );
            }

            else
            {
                SceneManager.LoadScene("CharacterSelect" );
            }

            return;
        }



        AchievementManager.Instance.AddAchievementCounter( "ClearStages", 1 );


        _aliens.Clear();
        _aliens.TrimExcess();

        // Objects are detached before DontDestroyOnLoad because Unity only keeps root objects
        // across loads. They are then hidden and deactivated until OnSceneStart places them again.
        foreach( GameObject go in GameObject.FindGameObjectsWithTag("Player"))
        {
            go.transform.SetParent(null);
            go.SetActive( false );
            GOMacros.SetVisible( go, false );

            _aliens.Add(go);
            GameObject.DontDestroyOnLoad( go );
            Debug.Log("RETRIEVING " + go );
        }

        if( Mode == GameMode.ENDLESS )
        {
            CurrentLevel++;
            updateGeneratorSettings();
            loadRandomRoom();
        }

        else if( Mode == GameMode.CAMPAIGN )
        {
            // Campaign mode does not advance the level here; only the enemy tiers step.
            // CurrentSector 6, reached after the final level, returns to MainMenu.
            updateEnemyLevels();

            if( CurrentSector <= 5 )
            {
                GameObject.Find("Main Camera").GetComponent<UISceneHandler>().LoadNewSceneWithTransition(GetCampaignPath( CurrentSector, CurrentLevel ));

            }

            else
            {
                GameObject.Find("Main Camera").GetComponent<UISceneHandler>().LoadNewSceneWithTransition("MainMenu");
            }

        }

        else if( Mode == GameMode.BOSSRUSH )
        {
            CurrentLevel++;
            updateGeneratorSettings();
            loadRandomRoom();
        }
    }




    //The main difficulty logic occurs here
    void updateGeneratorSettings()
    {

        //BACKGROUND CHANGES
        if(LevelScale() % 4 == 0 )
        {
            TileSet = UnityEngine.Random.Range( 1, 6 );
        }

        if( LevelScale() % 2 == 0 )
        {
            // Rooms grow by one on even scales, capped at 16 and 18. Starting from 5 and 5, level
            // 4 in endless mode reaches 7 and 7. The enemy maximum has no cap.
            RoomsMin    = Mathf.Min( 16, RoomsMin + 1 );
            RoomsMax    = Mathf.Min( 18, RoomsMax + 1 );
            EnemiesMax++;
        }

        if( LevelScale() % 3 == 0 )
        {
            // The cap of 0.75 is below the starting 0.85, so the first multiple of 3 sets
            // EnemyBias to 0.75 and it stays there.
            EnemyBias = Mathf.Min( 0.75f, EnemyBias + 0.1f );
        }


        if( LevelScale() % 4 == 0 )
        {
            // Starting from -0.25, this gives -0.1, 0.05, 0.2, 0.35 and then holds at 0.4.
            SensorBias = Mathf.Min( 0.4f, SensorBias + 0.15f );
        }

        if( LevelScale() % 6 == 0 )
        {
            // Width goes from 18 to 20 and then stops at 22. Height grows from 8 in steps of 2 up
            // to 18. EnemiesMin has no cap.
            WidthMax    = Mathf.Min( 22, WidthMax + 2 );
            HeightMax   = Mathf.Min( 18, HeightMax + 2 );
            EnemiesMin += 2;
        }


        updateEnemyLevels();
        /*Enemy List is an array with a bias value respectable for its index, it effectively creates a
        drop table fed into the room randomizer*/


        if( LevelScale() == 1 )
        {
            EnemyList.Clear();
            EnemyList.TrimExcess();
            EnemyList.Add( new RoomManager.EnemySpawn( 0.25f, "Enemies/SoldierCareful" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.40f, "Enemies/Soldier" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.35f, "Enemies/SwarmLeader" ));
        }

        if( LevelScale() == 4 )
        {
            EnemyList.Clear();
            EnemyList.TrimExcess();
            EnemyList.Add( new RoomManager.EnemySpawn( 0.35f, "Enemies/SoldierHunter" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.1f, "Enemies/Tank" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.15f, "Enemies/SoldierCareful" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.15f, "Enemies/ScoutHelicopter" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.25f, "Enemies/SwarmLeader" ));

        }

        if( LevelScale() == 8 )
        {
            EnemyList.Clear();
            EnemyList.TrimExcess();
            EnemyList.Add( new RoomManager.EnemySpawn( 0.12f, "Enemies/ShieldSpec" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.13f, "Enemies/SoldierHunter" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.20f, "Enemies/ScoutHelicopter" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.20f, "Enemies/Helicopter" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.20f, "Enemies/Tank" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.15f, "Enemies/SwarmLeader" ));
        }

        if( LevelScale() == 12 )
        {
            EnemyList.Clear();
            EnemyList.TrimExcess();
            EnemyList.Add( new RoomManager.EnemySpawn( 0.10f, "Enemies/ShieldSpec" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.10f, "Enemies/SoldierHunter" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.07f, "Enemies/SwordSpec" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.26f, "Enemies/ScoutHelicopter" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.07f, "Enemies/Tank" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.20f, "Enemies/Helicopter" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.20f, "Enemies/SwarmLeader" ));
        }

        if( LevelScale() == 16 )
        {
            EnemyList.Clear();
            EnemyList.TrimExcess();
            EnemyList.Add( new RoomManager.EnemySpawn( 0.07f, "Enemies/ShieldSpec" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.08f, "Enemies/SoldierHunter" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.12f, "Enemies/SwordSpec" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.25f, "Enemies/ScoutHelicopter" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.12f, "Enemies/Tank" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.20f, "Enemies/Helicopter" ));
            EnemyList.Add( new RoomManager.EnemySpawn( 0.16f, "Enemies/SwarmLeader" ));
        }

    }




    /// <summary>
    /// Raises the enemy tiers on multiples of 4. Tanks join above scale 8, and helicopters and
    /// alarms above scale 12. In campaign mode this runs on every cleared level, so a sector with
    /// scale 4 or 8 raises SoldierLevel once per level.
    /// </summary>
    void updateEnemyLevels()
    {
        if( LevelScale() % 4 == 0 )
        {
            SoldierLevel++;

            if( LevelScale() > 8 )
            {
                TankLevel++;
            }


            if( LevelScale() > 12 )
            {
                HeliLevel++;
            }

            if( LevelScale() > 12 )
            {
                AlarmLevel++;
            }

        }

    }



    /// <summary>
    /// Maps progress to one difficulty number. Campaign uses the sector times 2 (sector 3 gives 6),
    /// endless uses the level, and boss rush uses the level times 6 (level 2 gives 12). Any other
    /// mode gives 0.
    /// </summary>
    public int LevelScale()
    {
        if( Mode == GameMode.CAMPAIGN )
        {
            return ( CurrentSector * 2 );
        }

        else if( Mode == GameMode.ENDLESS )
        {
            return( CurrentLevel );
        }

        else if( Mode == GameMode.BOSSRUSH )
        {
            return( CurrentLevel * 6 );
        }

        return 0;
    }


    /// <summary>
    /// Ignored while the preloader scene is active. The coin counter is updated only when a
    /// CanvasUI exists.
    /// </summary>
    public void AddScore(int i)
    {
        if(SceneManager.GetActiveScene().name == "PreloaderScene" )
        {
            return;
        }

        CurrentScore += i;
        if( GameObject.Find("CanvasUI"))
        {
            GameObject.Find("CanvasUI").transform.Find("Coins").gameObject.GetComponent<Text>().text = CurrentScore.ToString("D6");
        }
    }


    /// <summary>
    /// Ends the run. It destroys the aliens, applies the coin bonus, banks the coins outside web
    /// demo mode, saves the last and high scores per mode and resets the score. Destroy is deferred
    /// to the end of the frame, so go.name is still readable for the analytics call that follows.
    /// </summary>
    public void OnGameOver()
    {
        Debug.Log ("GAMEOVER");



        foreach(GameObject go in _aliens)
        {
            if( go == null ) continue;

            GameObject.Destroy(go.gameObject);
            Debug.Log("Destroying " + go);
            AnalyticsManager.Instance.LogAlienEnd( go.name, (int)Mode, GetGameModeLevel() );
        }


        _aliens.Clear();
        _aliens.TrimExcess();
        // The bonus is truncated. For example, a score of 1000 with a multiplier of 1.25 adds
        // (int)187.5 = 187, giving 1187.
        CurrentScore += (int)( CurrentScore * CoinMultiplier * 0.15f );

		if( !WebDemoMode )
		{
			SaveManager.Instance.AddCoins( CurrentScore );
		}

        AnalyticsManager.Instance.LogSessionCoins( CurrentScore, (int)Mode, GetGameModeLevel() );

        // Campaign runs save no score here; only the endless and boss rush tables are updated.
        if( Mode == GameMode.ENDLESS )
        {
            SaveManager.Instance.SetLastScore( CurrentScore, CurrentLevel );
            SaveManager.Instance.SetHighScoreEndless( CurrentScore, CurrentLevel );
        }

        else if( Mode == GameMode.BOSSRUSH )
        {
            SaveManager.Instance.SetHighScoreBoss( CurrentScore, CurrentLevel );
        }



        AchievementManager.Instance.SaveAchievements();
        CurrentScore = 0;
    }



    /// <summary>
    /// Lists the character data index of every held alien followed by the indices of its clones, so
    /// one character can appear more than once.
    /// </summary>
    public List<int> AlienIndices()
    {
        List<int> toReturn = new List<int>();


        foreach( GameObject go in _aliens )
        {
            if( go != null )
            {
                CharControl cc = go.GetComponent<CharControl>();
                toReturn.Add( cc.DataIndex );


                foreach( GameObject clone in cc.CloneList )
                {
                    toReturn.Add(clone.GetComponent<CharControl>().DataIndex);
                }
            }
        }

        return toReturn;
    }




    /// <summary>
    /// Lists the index of each character in the save data that GetUnitUnlocked reports as still
    /// locked.
    /// </summary>
    public List<int> LockedAlienIndices()
    {
        List<int> toReturn = new List<int>();

        foreach( SaveManager.CharacterData cd in SaveManager.Instance.CharData )
        {
            if( !SaveManager.Instance.GetUnitUnlocked( cd.index ) )
            {
                toReturn.Add( cd.index );
            }
        }

        return toReturn;
    }




}
