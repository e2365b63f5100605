/*
 * Plays the campaign from scene to scene. A sceneLoaded handler fills each scene as it loads with
 * hand-built objects: the map, a level's camera, floor and UI, or the plain menu UI. The tests go
 * from the map's level popup into a level, walk to the exit, read the story popup and quit back to
 * the map. Reached writes progress straight into SagaMapManager.Sectors, and tests that persist it
 * call PlayerPrefs.Save and Restart before reading the reloaded managers. The helpers depend on
 * order: Play needs the map scene, ToTheExit a started level, and Story or QuitToMap the level's
 * CanvasUI.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J6 campaign: the map, a sector's levels, playing a level, the story popup and the progress kept.</summary>
public class CampaignTests : UiTest
{
    public CampaignTests()
    {
        // Registered before any scene loads, so each scene loaded during a test, including those
        // the game's own calls load, is filled as soon as it arrives.
        SceneManager.sceneLoaded += (s, mode) =>
        {
            if (s.name == "MapScreen") MapScreen();
            else if (s.name.StartsWith("Sectors/")) LevelScene();
            else MenuScene();
            // Roots named Backgrounds and CanvasBackground are set inactive and every other root
            // active.
            foreach (GameObject r in s.GetRootGameObjects()) r.SetActive(r.name != "Backgrounds" && r.name != "CanvasBackground");
            if (s.name.StartsWith("Sectors/"))
            {
                // Every level scene gets the story popup's handler on CanvasUI and an ExitDoor at
                // x 4, ahead of the entrance at 0 that ToTheExit walks from.
                GameObject.Find("CanvasUI").AddComponent<PostStoryHandler>();
                Object.Instantiate(Resources.Load("ExitDoor"), new Vector3(4, 0.5f, 0), Quaternion.identity);
            }
        };
        GameManager.Instance.Mode = GameMode.CAMPAIGN; // as the main menu's Story button leaves it
    }

    /// <summary>The map: five sector nodes, each with the path of dots to the next, and the hidden level popup.</summary>
    void MapScreen()
    {
        MenuScene();
        SagaMapHandler map = Add<SagaMapHandler>("Canvas/Map");
        for (int s = 1; s <= 5; s++)
        {
            string node = "Canvas/Map/Node" + s + "/";
            // Each node has three star images, a base image, a ring and a glow, and its path to
            // the next node has two dot images under PathN.
            foreach (string p in "Stars/1 Stars/2 Stars/3 Image".Split(' ')) Make(node + p, typeof(Image));
            Make(node + "Ring"); Make(node + "Glow");
            foreach (string p in "1 2".Split(' ')) Make("Canvas/Map/Path" + s + "/" + p, typeof(Image));
            // MapNodes index s - 1 holds sector s, which Node relies on.
            map.MapNodes.Add(Make(node.TrimEnd('/'), typeof(Button), typeof(MapNodeHandler)));
            map.MapNodes[s - 1].GetComponent<MapNodeHandler>().NextDots = Make("Canvas/Map/Path" + s);
        }
        for (int l = 1; l <= 10; l++)
        {
            string button = "Canvas/LevelSelect/Levels/Level" + l;
            foreach (string p in "1 2 3 Lock".Split(' ')) Make(button + "/" + p, typeof(Image));
            // Ten level buttons, each knowing its level number and carrying three star images and
            // a Lock.
            Make(button, typeof(Button), typeof(LevelButtonHandler)).GetComponent<LevelButtonHandler>().Level = l;
        }
        // The level popup starts inactive.
        Make("Canvas/LevelSelect", typeof(LevelSelectHandler)).SetActive(false);
    }

    /// <summary>What a hand-made level holds: camera, stage, entrance, floor, backdrops, the in-game UI and the preloader.</summary>
    void LevelScene()
    {
        GameObject cam = Make("Main Camera", typeof(Camera), typeof(CameraTarget), typeof(UISceneHandler), typeof(DragonBonesManager));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        Make("GameStage");
        Make("Entrance").transform.position = new Vector3(0, 0.1f, 0);
        GameObject floor = Make("Floor", typeof(BoxCollider2D));
        floor.layer = LayerMask.NameToLayer("Obstacles");
        floor.transform.position = new Vector3(0, -1, 0);
        floor.GetComponent<BoxCollider2D>().size = new Vector2(80, 1);
        Make("Backgrounds/Far", typeof(SpriteRenderer));
        Make("CanvasBackground/Image", typeof(Image));
        Make("RandomMissionUILoader", typeof(RandomMissionUILoader));
        Make("Preloader", typeof(PreloadManager), typeof(PreloaderFinished));
    }

    static SagaMapHandler Map() { return GameObject.Find("Map").GetComponent<SagaMapHandler>(); }
    static GameObject Node(int s) { return Map().MapNodes[s - 1]; }
    /// <summary>
    /// Reached through the map's parent with Transform.Find, because GameObject.Find does not
    /// return inactive objects such as the hidden popup.
    /// </summary>
    static LevelSelectHandler Levels() { return Map().transform.parent.Find("LevelSelect").GetComponent<LevelSelectHandler>(); }
    static Transform LevelButton(int l) { return Levels().transform.Find("Levels/Level" + l); }
    /// <summary>
    /// Gives null instead of throwing when the image has no sprite.
    /// </summary>
    static string Sprite(Transform t, string child) { Sprite s = t.Find(child).GetComponent<Image>().sprite; return s == null ? null : s.name; }
    static PostStoryHandler Story() { return GameObject.Find("CanvasUI").GetComponent<PostStoryHandler>(); }
    /// <summary>
    /// Transform.Find from CanvasTransition also reaches the popup while it is inactive.
    /// </summary>
    static GameObject StoryPopup() { return GameObject.Find("CanvasTransition").transform.Find("Popup/PostStoryPopup").gameObject; }

    /// <summary>Until the level has started (its leader placed) and its doors have opened.</summary>
    static GameObject WaitForStart()
    {
        // At most 600 steps of 1/60 s, ten seconds, until an object tagged Player exists; if none
        // appears the loop ends and the return below is null.
        for (int i = 0; i < 600 && GameObject.FindGameObjectWithTag("Player") == null; i++) EngineHost.Step(1f / 60f);
        CloseAchievements();
        EngineHost.Run(0.3f);
        return GameObject.FindGameObjectWithTag("Player");
    }

    /// <summary>From the map's popup into sector s, level l.</summary>
    static GameObject Play(int s, int l)
    {
        // The popup is opened for sector s first, then level l is loaded from it.
        Levels().PopUpLevels(s);
        Levels().LoadLevel(l);
        return WaitForStart();
    }

    /// <summary>Walks to the exit and jumps at it; the story popup opens.</summary>
    static void ToTheExit()
    {
        // About 0.45 s of walking right, then a one-frame Space press for the jump; the 2.5 s
        // after lets the story popup open.
        Input.SetKey(KeyCode.D, true);
        EngineHost.Run(0.45f);
        Input.SetKey(KeyCode.D, false);
        EngineHost.Run(0.2f);
        Input.SetKey(KeyCode.Space, true);
        EngineHost.Step(1f / 60f);
        Input.SetKey(KeyCode.Space, false);
        EngineHost.Run(2.5f);
    }

    static void QuitToMap()
    {
        // Quitting through the pause handler leads to the map; the 0.8 s covers the switch before
        // the scene name is checked.
        GameObject.Find("CanvasUI").GetComponent<GamePauseHandler>().QuitGame();
        EngineHost.Run(0.8f);
        Assert.Equal("MapScreen", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Level1PlayedToItsExitAndNextOpensLevel2WhichTheMapShows()
    {
        InScene("MapScreen");
        EngineHost.Step(0.01f);
        // With fresh progress only sector 1's node is clickable, and its ring shows.
        Assert.True(Node(1).GetComponent<Button>().interactable);
        Assert.False(Node(2).GetComponent<Button>().interactable);
        Assert.True(Node(1).transform.Find("Ring").gameObject.activeSelf);

        GameObject leader = Play(1, 1);
        Assert.Equal("Sectors/Sector1/S1L1", SceneManager.GetActiveScene().name);
        Assert.Equal(0f, leader.transform.position.x, 1);
        Assert.Equal("1   -", TextAt("CanvasUI/LVL"));
        // The Far child the scene was built with is gone and roomQuad is the only child; Single
        // fails on any other count.
        Assert.Equal("roomQuad", GameObject.Find("Backgrounds").transform.Cast<Transform>().Single().name);

        ToTheExit();
        Assert.True(StoryPopup().activeInHierarchy);
        Assert.True(StoryPopup().transform.Find("Next").gameObject.activeSelf);
        // A run with no continue or missed pod earns all three stars.
        Assert.Equal(new[] { "icon_star_full", "icon_star_full", "icon_star_full" }, new[] { "1", "2", "3" }.Select(n => Sprite(StoryPopup().transform, n)));

        Story().OnNextLevel();
        // Moving on logs the unlock: category CampaignUnlocks, action for sector 1, label for
        // level 2.
        Assert.Contains(GameObject.Find("GAv4").GetComponent<GoogleAnalyticsV4>().LoggedEvents, e => e.GetEventCategory() == "CampaignUnlocks" && e.GetEventAction() == "SectorUnlock_1" && e.GetEventLabel() == "LevelUnlock_2");
        // Same object: the leader from level 1 carries into level 2 rather than a new one being
        // made.
        Assert.Same(leader, WaitForStart());
        Assert.Equal("Sectors/Sector1/S1L2", SceneManager.GetActiveScene().name);
        QuitToMap();
        EngineHost.Step(0.01f);
        Levels().PopUpLevels(1);
        // Back on the map, level 1's button shows a full third star, level 2 is unlocked and level
        // 3 is still locked.
        Assert.Equal("asset_star_full", Sprite(LevelButton(1), "3"));
        Assert.False(LevelButton(2).Find("Lock").gameObject.activeSelf);
        Assert.True(LevelButton(3).Find("Lock").gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>Saved progress: sector s reached up to lastLevel, the levels before it cleared with these stars.</summary>
    static void Reached(int s, int lastLevel, int stars)
    {
        // Each entry is read into a local, changed and assigned back into its slot before saving.
        SagaMapManager.SectorData d = SagaMapManager.Instance.Sectors[s - 1];
        d.unlocked = true;
        d.lastLevel = lastLevel;
        for (int l = 0; l < lastLevel; l++)
        {
            SagaMapManager.LevelData level = d.levels[l];
            level.unlocked = true;
            // Levels before lastLevel get the stars given, and lastLevel itself gets 0; e.g.
            // Reached(1, 10, 3) gives levels 1 to 9 three stars and leaves level 10 unlocked with
            // none.
            level.stars = l < lastLevel - 1 ? stars : 0;
            d.levels[l] = level;
        }
        SagaMapManager.Instance.Sectors[s - 1] = d;
        // Saved so that the scene loads and any Restart that follow read the seeded progress.
        SagaMapManager.Instance.SaveSectors();
    }

    [Fact]
    public void ClearingLevel10OpensTheNextSectorAndReplayingItKeepsTheLaterProgress()
    {
        Reached(1, 10, 3);
        InScene("MapScreen");
        Play(1, 10);
        ToTheExit();
        Story().OnNextLevel();
        WaitForStart();
        // Clearing sector 1's tenth level leads straight into sector 2, level 1.
        Assert.Equal("Sectors/Sector2/S2L1", SceneManager.GetActiveScene().name);
        Assert.Equal("2   -", TextAt("CanvasUI/LVL"));
        ToTheExit();
        Story().OnNextLevel();
        WaitForStart();
        QuitToMap();
        // An extra 1.1 s lets the map's nodes and path sprites update before they are read.
        EngineHost.Run(1.1f);
        // Sector 1 cleared with its stars, sector 2 the newest (the path into it blinking), sector 3 locked.
        Assert.Equal(new[] { "icon_star_sml_full", "icon_star_sml_full", "icon_star_sml_full" }, new[] { "Stars/1", "Stars/2", "Stars/3" }.Select(n => Sprite(Node(1).transform, n)));
        Assert.True(Node(2).transform.Find("Ring").gameObject.activeSelf);
        Assert.True(Node(2).GetComponent<Button>().interactable);
        Assert.Equal(new[] { "asset_tube_glow_on", "asset_tube_glow_off" }, new[] { "1", "2" }.Select(n => Sprite(Node(1).GetComponent<MapNodeHandler>().NextDots.transform, n)));
        Assert.False(Node(3).GetComponent<Button>().interactable);
        Assert.False(Node(3).transform.Find("Stars").gameObject.activeSelf);

        // Sector 1's last level again: the next sector's level 2 stays open.
        Play(1, 10);
        ToTheExit();
        Story().OnNextLevel();
        WaitForStart();
        QuitToMap();
        EngineHost.Step(0.01f);
        // Sector 2 had reached level 2 before the replay; replaying sector 1's last level must not
        // pull it back to level 1.
        Levels().PopUpLevels(2);
        Assert.False(LevelButton(2).Find("Lock").gameObject.activeSelf);
        Assert.True(LevelButton(3).Find("Lock").gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ReplayingAnEarlierSectorLeavesTheFurthestSectorAndItsLevels()
    {
        Reached(1, 10, 1);
        Reached(2, 10, 1);
        Reached(3, 4, 1);
        SagaMapManager.Instance.LastSector = 3;
        // As if sector 1, level 10 had just been cleared: UpdateCampaignLevels moves the current
        // place on to sector 2, level 1.
        GameManager.Instance.CurrentSector = 1;
        GameManager.Instance.CurrentLevel = 10;
        GameManager.Instance.UpdateCampaignLevels();
        Assert.Equal(2, GameManager.Instance.CurrentSector);
        Assert.Equal(1, GameManager.Instance.CurrentLevel);
        PlayerPrefs.Save();
        Restart();
        // After the reload the furthest sector is still 3 and sector 2 keeps lastLevel 10, so
        // moving into sector 2 reset neither.
        Assert.Equal(3, SagaMapManager.Instance.LastSector);
        Assert.Equal(10, SagaMapManager.Instance.Sectors[1].lastLevel);
    }

    /// <summary>The demo closes the continue popup at once (its Start, the gate); here that Start is held back once.</summary>
    [Fact]
    public void AContinueAndAPodLeftCostAStarEachAndAfterTheLastDeathRestartReplaysTheLevel()
    {
        InScene("MapScreen");
        GameObject leader = Play(1, 1), popup = null;
        // Moved 2 to the right so that the continue putting the leader back at x 0 shows as a
        // change.
        leader.transform.position += new Vector3(2, 0, 0);
        leader.GetComponent<Entity>().TakeDamage(10000, null, new GameObject("Soldier(Clone)"));
        // Up to 200 frames for the continue popup to appear after the lethal hit.
        for (int i = 0; i < 200 && popup == null; i++) { EngineHost.Step(1f / 60f); popup = GameObject.Find("PopupContinue(Clone)"); }
        popup.GetComponent<PopupContinueHandler>().enabled = false;
        // 100 coins are added before OnPay is called.
        SaveManager.Instance.AddCoins(100);
        popup.GetComponent<PopupContinueHandler>().OnPay();
        EngineHost.Run(0.3f);
        // Still tagged Player, the same leader is alive again and back at x 0.
        Assert.Equal("Player", leader.tag);
        Assert.Equal(0f, leader.transform.position.x, 1);
        // A pod left unopened costs another star.
        Object.Instantiate(Resources.Load("RescuedUnit"), new Vector3(30, 0, 0), Quaternion.identity);
        ToTheExit();
        // One star left: the continue and the unopened pod each took one.
        Assert.Equal(new[] { "icon_star_full", "icon_star_empty", "icon_star_empty" }, new[] { "1", "2", "3" }.Select(n => Sprite(StoryPopup().transform, n)));

        // The demo's death: no continue, the popup without Next; Restart plays the level again with a new alien.
        Story().OnRestart();
        GameObject second = WaitForStart();
        Assert.Equal("Sectors/Sector1/S1L1", SceneManager.GetActiveScene().name);
        // Unity's == reports the destroyed first leader as null, so Restart replaced it.
        Assert.True(leader == null);
        second.GetComponent<Entity>().TakeDamage(10000, null, new GameObject("Soldier(Clone)"));
        // 2.8 s lets the death lead to the story popup, with no continue this time.
        EngineHost.Run(2.8f);
        Assert.True(StoryPopup().activeInHierarchy);
        Assert.False(StoryPopup().transform.Find("Next").gameObject.activeSelf);
        // The popup's level label reads sector 1, level 1.
        Assert.Equal("1 - 1", TextAt("CanvasTransition/Popup/PostStoryPopup/Score/Level"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AFinishedLevelsStarsAreSavedWithItWhenThePlayerQuits()
    {
        // Sector 2 reached its level 2, with level 1 on three stars.
        Reached(2, 2, 3);
        InScene("MapScreen");
        Play(2, 2);
        ToTheExit();
        // Quitting from the story popup, without pressing Next, must still save the finished
        // level's stars.
        QuitToMap();
        PlayerPrefs.Save();
        Restart();
        // Sectors[1].levels[1] is sector 2, level 2.
        Assert.Equal(3, SagaMapManager.Instance.Sectors[1].levels[1].stars);
    }

    [Fact]
    public void TheLastLevelOfSector5EndsTheCampaignAtTheMenu()
    {
        // Sector 5 at its tenth level, the last node and level the map builds.
        Reached(5, 10, 2);
        InScene("MapScreen");
        Play(5, 10);
        ToTheExit();
        Story().OnNextLevel();
        EngineHost.Run(0.8f);
        // The main menu, which the demo turns into character select.
        Assert.Equal("CharacterSelect", SceneManager.GetActiveScene().name);
        // The mode goes from CAMPAIGN, set in the constructor, to ENDLESS.
        Assert.Equal(GameMode.ENDLESS, GameManager.Instance.Mode);
        PlayerPrefs.Save();
        Restart();
        // Sectors[4].levels[9] is sector 5, level 10: its three stars were kept though the
        // campaign ended.
        Assert.Equal(3, SagaMapManager.Instance.Sectors[4].levels[9].stars);
        Assert.Empty(EngineHost.Exceptions);
    }
}
