/*
 * Drives the menu scene handler through scene changes, rebuilding each loaded scene's camera, door
 * transition and coin label from code on every sceneLoaded event. Each test advances time with
 * EngineHost.Run or Step and checks the door timing, the active scene, the game mode, the ads and
 * analytics state and the coin text. The later tests check the main menu's best-score label read
 * back from PlayerPrefs, and the title looper's scrolling rooms and its reset of the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J16: the title, menus and scene navigation through the loading transition.</summary>
public class SceneNavigationTests : EngineTest
{
    /// <summary>
    /// Names of the scenes loaded after the starting one; StartIn clears it after the first load,
    /// so tests compare only the scenes reached by navigation.
    /// </summary>
    readonly List<string> _loaded = new List<string>();

    /// <summary>The roots every menu scene holds: the camera with the scene buttons, the door transition, the coin label.</summary>
    static void BuildMenuScene()
    {
        // Tests reach this camera by the name "Main Camera" and call the scene buttons on its
        // UISceneHandler.
        GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(UISceneHandler));
        camera.tag = "MainCamera";
        GameObject canvas = new GameObject("CanvasTransition", typeof(Canvas));
        // The door fields are assigned directly, and FadeLoad receives the image and text children
        // built below, so the transition has every part in place on the scene's first frame.
        LoadingTransition doors = canvas.AddComponent<LoadingTransition>();
        doors.DoorLeft = Ui("DoorLeft", canvas, typeof(Image));
        doors.DoorRight = Ui("DoorRight", canvas, typeof(Image));
        doors.FadeLoad = Ui("FadeLoad", canvas, typeof(Image));
        foreach (string part in new[] { "Dim", "Bar", "BarBG" }) Ui(part, doors.FadeLoad, typeof(Image));
        Ui("Text", doors.FadeLoad, typeof(Text));
        // Nested so the label resolves at the path Canvas/UICoins/Coins, where the first test
        // reads the six-digit coin count.
        Ui("Coins", Ui("UICoins", new GameObject("Canvas", typeof(Canvas)), typeof(Image)), typeof(Text));
    }

    /// <summary>
    /// Parents with worldPositionStays false, so the child keeps its default local transform under
    /// the parent, and returns the child so calls can be nested.
    /// </summary>
    static GameObject Ui(string name, GameObject parent, Type component)
    {
        GameObject go = new GameObject(name, component);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Found by name on every call, because each scene load builds a new canvas; a reference kept
    /// from an earlier scene would point at the replaced one.
    /// </summary>
    static LoadingTransition Doors() { return GameObject.Find("CanvasTransition").GetComponent<LoadingTransition>(); }
    /// <summary>
    /// 448 is the exact value seen while the doors are shut at the start of a scene; the first test
    /// reads this to tell closing from open.
    /// </summary>
    static float DoorX() { return Doors().DoorRight.GetComponent<RectTransform>().anchoredPosition.x; }

    /// <summary>Each scene's roots are built on sceneLoaded, as Unity would load them from the scene.</summary>
    UISceneHandler StartIn(string scene)
    {
        // Runs on every later load too, so each scene a test reaches gets fresh roots and its name
        // appended to _loaded.
        SceneManager.sceneLoaded += (s, mode) => { _loaded.Add(s.name); BuildMenuScene(); };
        SceneManager.LoadScene(scene);
        // One short step completes the load and lets the new roots start before the list is
        // cleared.
        EngineHost.Step(0.01f);
        _loaded.Clear();
        return GameObject.Find("Main Camera").GetComponent<UISceneHandler>();
    }

    [Fact]
    public void TheTitleButtonClosesTheDoorsAndOpensCharacterSelectInTheDemo()
    {
        // 42 coins appear later as "000042", padded to six digits.
        SaveManager.Instance.AddCoins(42);
        UISceneHandler title = StartIn("TitleScreen");
        // One second lets the opening transition finish; an inactive left door means the doors are
        // open.
        EngineHost.Run(1f);
        Assert.False(Doors().DoorLeft.activeSelf);

        title.LoadNewSceneWithTransition("MainMenu");
        // At 0.4 s the doors are almost shut (448 to 455) and the overlay shows, but the old scene
        // is still active, ads are not yet initialized, and the requested MainMenu screen is
        // already logged to analytics.
        EngineHost.Run(0.4f);
        Assert.InRange(DoorX(), 448f, 455f);
        Assert.True(Doors().FadeLoad.activeSelf);
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
        Assert.False(UnityEngine.Advertisements.Advertisement.isInitialized);
        Assert.Contains("MainMenu", GameObject.Find("GAv4").GetComponent<GoogleAnalyticsV4>().LoggedScreens);

        // By 0.75 s the demo has loaded CharacterSelect instead of MainMenu, exactly once, in
        // ENDLESS mode, and has initialized ads.
        EngineHost.Run(0.35f);
        Assert.True(GameManager.WebDemoMode);
        Assert.Equal(new[] { "CharacterSelect" }, _loaded);
        Assert.Equal("CharacterSelect", SceneManager.GetActiveScene().name);
        Assert.Equal(GameMode.ENDLESS, GameManager.Instance.Mode);
        Assert.True(UnityEngine.Advertisements.Advertisement.isInitialized);

        // The new scene starts behind closed doors and opens them.
        EngineHost.Step(0.01f);
        // The new scene's first step has written the 42 saved coins into its own label.
        Assert.Equal("000042", GameObject.Find("Canvas/UICoins/Coins").GetComponent<Text>().text);
        Assert.Equal(448f, DoorX());
        Assert.True(Doors().DoorLeft.activeSelf);
        // The new scene's doors open within 0.6 s and the loading overlay hides.
        EngineHost.Run(0.6f);
        Assert.False(Doors().DoorLeft.activeSelf);
        Assert.False(Doors().FadeLoad.activeSelf);
        // No exception was recorded by the host during the whole sequence.
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ModeButtonsLeadToCharacterSelectAndPlayStartsTheRun()
    {
        // StartStoryManager sets CAMPAIGN and reaches CharacterSelect within 0.75 s.
        UISceneHandler menu = StartIn("MainMenu");
        menu.StartStoryManager();
        EngineHost.Run(0.75f);
        Assert.Equal(GameMode.CAMPAIGN, GameManager.Instance.Mode);
        Assert.Equal("CharacterSelect", SceneManager.GetActiveScene().name);

        // The camera is looked up again because the load replaced it; plain navigation keeps the
        // mode at CAMPAIGN.
        GameObject.Find("Main Camera").GetComponent<UISceneHandler>().LoadNewSceneWithTransition("UpgradeScreen");
        EngineHost.Run(0.75f);
        Assert.Equal(GameMode.CAMPAIGN, GameManager.Instance.Mode);

        // StartBossCharSelect switches to BOSSRUSH; _loaded shows all three loads in order.
        GameObject.Find("Main Camera").GetComponent<UISceneHandler>().StartBossCharSelect();
        EngineHost.Run(0.75f);
        Assert.Equal(GameMode.BOSSRUSH, GameManager.Instance.Mode);
        Assert.Equal(new[] { "CharacterSelect", "UpgradeScreen", "CharacterSelect" }, _loaded);

        // The coin shop is not opened in the demo.
        GameObject.Find("Main Camera").GetComponent<UISceneHandler>().BuyCoins();
        // CanvasTransition still holds only the three children BuildMenuScene made (two doors and
        // FadeLoad), so BuyCoins added nothing there.
        Assert.Equal(3, GameObject.Find("CanvasTransition").transform.childCount);

        // Play in the demo starts an endless run, carrying the chosen alien into RandomMission.
        GameManager.Instance.SetStarter(2);
        GameObject.Find("Main Camera").GetComponent<UISceneHandler>().StartEndlessGameManager();
        EngineHost.Run(0.6f);
        // At 0.6 s the load has not yet happened; by 0.75 s RandomMission is active.
        Assert.Equal("CharacterSelect", SceneManager.GetActiveScene().name);
        EngineHost.Run(0.15f);
        Assert.Equal("RandomMission", SceneManager.GetActiveScene().name);
        Assert.Equal(GameMode.ENDLESS, GameManager.Instance.Mode);
        // _aliens is a private instance field, so it is read through reflection.
        var aliens = (List<GameObject>)typeof(GameManager).GetField("_aliens", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameManager.Instance);
        GameObject alien = aliens.Single();
        // Compared with != rather than Assert.NotNull, because Unity's overloaded equality treats
        // a destroyed object as null.
        Assert.True(alien != null);
        Assert.Equal(SaveManager.Instance.CharData[2].name, alien.name);
        // The carried alien is held inactive at this point.
        Assert.False(alien.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void MainMenuShowsTheSavedBestEndlessScore()
    {
        // Level 7 and score 1234 must come back as "LVL 7 - 001234", with the score padded to six
        // digits.
        SaveManager.Instance.SetHighScoreEndless(1234, 7);
        // Saved before Restart so the label has to read the score back from stored prefs.
        PlayerPrefs.Save();
        Restart();
        // MainMenuScores gets one child named High whose Text it fills.
        GameObject scores = new GameObject("Scores", typeof(RectTransform), typeof(MainMenuScores));
        Ui("High", scores, typeof(Text));
        EngineHost.Step(0.01f);
        Assert.Equal("BEST SCORE:\nLVL 7 - 001234", scores.transform.Find("High").GetComponent<Text>().text);
    }

    [Fact]
    public void TitleRoomsScrollLeftAndWrapWhileTheDemoResetsTheSave()
    {
        // Coins and an upgrade are added first so the demo's reset is visible: the coins go to
        // 2000, the upgrade to 0, and unit 11 is unlocked.
        SaveManager.Instance.AddCoins(50);
        SaveManager.Instance.AddUpgradeForUnit(2, 1);
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        GameObject stage = new GameObject("GameStage");
        // Three rooms named Room1 to Room3 and three more children named 4 to 6, which the looper
        // scrolls at different rates.
        foreach (string part in new[] { "Room1", "Room2", "Room3", "4", "5", "6" })
            new GameObject(part).transform.SetParent(stage.transform, false);
        stage.AddComponent<TitleLooper>();
        EngineHost.Step(0.01f);
        Transform room = stage.transform.Find("Room1"), backdrop = stage.transform.Find("4");
        // The looper adds a RoomBehaviour to its rooms on the first step.
        Assert.NotNull(room.GetComponent<RoomBehaviour>());
        Assert.Equal(2000, SaveManager.Instance.GetCoins());
        Assert.Equal(0, SaveManager.Instance.GetUpgradeForUnit(2, 1));
        Assert.True(SaveManager.Instance.GetUnitUnlocked(11));
        float x = room.localPosition.x, bx = backdrop.localPosition.x;

        // Stepped in 0.125 s frames: after 1 s Room1 has moved 5 units left, that is 5 units per
        // second.
        EngineHost.Run(1f, 0.125f);
        Assert.Equal(x - 5f, room.localPosition.x, 3);
        EngineHost.Run(3f, 0.125f);
        // By 4 s Room1 has wrapped into the range 27 to 32, while child "4" has moved 20 units in
        // all without wrapping.
        Assert.InRange(room.localPosition.x, 32f - 5f, 32f);
        Assert.Equal(bx - 20f, backdrop.localPosition.x, 2);
        Assert.Empty(EngineHost.Exceptions);
    }
}
