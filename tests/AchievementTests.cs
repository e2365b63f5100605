/*
 * Checks achievements from end to end through the engine host. Counts fed to AchievementManager
 * raise a notice, built from the UI/AchievementSlot prefab, on a CanvasUI made by hand. The coins
 * for a goal reach SaveManager only at game over, and the progress survives a PlayerPrefs save and
 * a restart. A second case starts an endless game whose scene Scenes.Build makes on sceneLoaded.
 * It checks the popup of unfinished achievements and that closing it gives the leader's
 * CharControl back. A third case fills three list views, one for each SortingType, from saved
 * progress and checks their order and the contents of their slots.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AchievementTests : EngineTest
{
    // A game scene's CanvasUI: the notice (laid out like a list slot) and the "unlocked" flash, both hidden.
    static GameObject CanvasUI()
    {
        GameObject canvas = new GameObject("CanvasUI", typeof(RectTransform));
        GameObject notif = (GameObject)Object.Instantiate(Resources.Load("UI/AchievementSlot"));
        notif.name = "AchievementNotif";
        notif.transform.SetParent(canvas.transform, false);
        notif.SetActive(false);
        GameObject unlocked = new GameObject("AchievementUnlocked", typeof(RectTransform));
        unlocked.transform.SetParent(canvas.transform, false);
        unlocked.SetActive(false);
        return canvas;
    }

    // A scroll view of the menu's achievements panel: loader and film layer on it, Viewport/Content under it.
    static AchievementLoader ListView(int sorting)
    {
        GameObject view = new GameObject("Achievements", typeof(RectTransform), typeof(ScrollRect));
        GameObject viewport = new GameObject("Viewport", typeof(RectTransform));
        viewport.transform.SetParent(view.transform, false);
        new GameObject("Content", typeof(RectTransform)).transform.SetParent(viewport.transform, false);
        view.AddComponent<ScrollFilmLayer>().DrawImmediately = false; // its Awake finds Viewport/Content
        AchievementLoader loader = view.AddComponent<AchievementLoader>();
        // SortingType 0 keeps the fixed order of all seven, 1 sorts by progress and 2 picks at
        // random; in the third case, 1 and 2 each show three slots.
        loader.SortingType = sorting;
        return loader;
    }

    static string Text(Transform card, string child) { return card.Find(child).GetComponent<Text>().text; }

    /// <summary>
    /// Cast&lt;Transform&gt; walks the direct children of Content in sibling order, one for each
    /// slot the loader made.
    /// </summary>
    static Transform[] Slots(AchievementLoader loader) { return loader.transform.Find("Viewport/Content").Cast<Transform>().ToArray(); }

    /// <summary>
    /// One increment per call, so a goal is crossed inside a single AddAchievementCounter call
    /// rather than jumped over by a larger step.
    /// </summary>
    static void Count(string id, int times) { for (int i = 0; i < times; i++) AchievementManager.Instance.AddAchievementCounter(id, 1); }

    [Fact]
    public void AGoalReachedShowsTheNoticeAndItsRewardIsBankedOnce()
    {
        Transform canvas = CanvasUI().transform;
        GameObject notif = canvas.Find("AchievementNotif").gameObject, unlocked = canvas.Find("AchievementUnlocked").gameObject;
        Count("BossKill", 9);
        Assert.False(notif.activeSelf); // a notice every ten counts
        Count("BossKill", 1);
        Assert.True(notif.activeSelf);
        Assert.True(unlocked.activeSelf);
        Assert.Equal("Defeat the Bosses", Text(notif.transform, "Name"));
        Assert.Equal("If you can.", Text(notif.transform, "Description"));
        // The notice shows progress against the next goal: the count of 10 has just reached the
        // first goal and is shown out of 25. The bar is therefore 10/25 = 0.4 wide. The 500 coins
        // are what reaching 25 banks later in this case (750 − 250).
        Assert.Equal("10/25", Text(notif.transform, "Progress"));
        Assert.Equal("500", Text(notif.transform, "Coins"));
        Assert.Equal(0.4f, notif.transform.Find("Bar").localScale.x, 3);
        EngineHost.Run(1f);
        // One second in, the notice has slid down to y = -55; by four seconds the flash is hidden
        // and the notice is back at y = 55.
        Assert.Equal(-55f, notif.GetComponent<RectTransform>().anchoredPosition.y, 2);
        EngineHost.Run(3f);
        Assert.False(unlocked.activeSelf);
        Assert.Equal(55f, notif.GetComponent<RectTransform>().anchoredPosition.y, 2);
        // Nothing is paid while the notice plays; the reward is credited by OnGameOver.
        Assert.Equal(0, SaveManager.Instance.GetCoins());

        GameManager.Instance.OnGameOver();
        // The second game over adds nothing, so the 250 for the goal of 10 is paid only once.
        GameManager.Instance.OnGameOver();
        Assert.Equal(250, SaveManager.Instance.GetCoins());
        Assert.Empty(EngineHost.Exceptions);

        // Save writes the held prefs to the file; reading a progress of 10 after Restart shows
        // they came back from it.
        PlayerPrefs.Save();
        Restart();
        Assert.Equal(10, AchievementManager.Instance.GetAchievements()["BossKill"].progress);
        // Fifteen more reach 25, the second goal; its 500 coins on top of the earlier 250 make
        // 750.
        Count("BossKill", 15);
        GameManager.Instance.OnGameOver();
        Assert.Equal(750, SaveManager.Instance.GetCoins());
    }

    [Fact]
    public void AnEndlessRunOpensOnThreeUnfinishedAchievementsAndClosingThemResumesPlay()
    {
        // At 300 this achievement is finished (the third case shows 320 saved as 300/300), so the
        // popup must leave it out.
        SaveManager.Instance.SaveAchievementProgress("Eliminate", 300);
        SceneManager.sceneLoaded += (scene, mode) => Scenes.Build(scene.name);
        GameManager.Instance.StartNewEndlessGame();
        EngineHost.Run(3f);
        Transform popup = GameObject.Find("CanvasTransition").transform.Find("Popup/PreAchievements");
        Assert.True(popup.gameObject.activeInHierarchy);
        string[] shown = Slots(popup.GetComponent<AchievementLoader>()).Select(s => Text(s, "Name")).ToArray();
        Assert.Equal(3, shown.Length);
        Assert.DoesNotContain("Eliminate Enemies", shown);
        GameObject leader = GameObject.FindGameObjectWithTag("Player");
        // While the popup is open the leader's CharControl is disabled; ClosePopup turns it back
        // on within 0.2 s of simulated time.
        Assert.False(leader.GetComponent<CharControl>().enabled);

        GameObject.Find("CanvasUI").GetComponent<PreAchievementsHandler>().ClosePopup();
        EngineHost.Run(0.2f);
        Assert.False(popup.gameObject.activeInHierarchy);
        Assert.True(leader.GetComponent<CharControl>().enabled);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheListsFillFromTheSlotPrefabInTheirOrder()
    {
        SaveManager save = SaveManager.Instance;
        save.SaveAchievementProgress("Eliminate", 320);
        save.SaveAchievementProgress("CollectCivs", 75);
        save.SaveAchievementProgress("DestroyObjects", 200);
        save.SaveAchievementProgress("PickUpgrades", 100);
        save.SaveAchievementProgress("ClearStages", 10);
        save.SaveAchievementProgress("BossKill", 9);
        AchievementLoader ordered = ListView(0), byProgress = ListView(1), random = ListView(2);
        EngineHost.Run(0.1f);

        Transform[] all = Slots(ordered);
        Assert.Equal(new[] { "Eliminate Enemies", "Abduct Civilians", "Destroy Destructibles", "Alien UP", "Fire At Will", "Clear Stages", "Defeat the Bosses" },
            all.Select(s => Text(s, "Name")));
        Assert.Equal(all.Select(s => s.gameObject), ordered.GetComponent<ScrollFilmLayer>().GetItems());
        // The 320 saved is capped at 300/300, and a finished achievement shows no coin reward and
        // a green bar.
        Assert.Equal("300/300", Text(all[0], "Progress"));
        Assert.Equal("", Text(all[0], "Coins"));
        Assert.Equal(Color.green, all[0].Find("Bar").GetComponent<Image>().color);
        Assert.Equal("75/150", Text(all[1], "Progress"));

        // Highest share of the next goal first: a goal just reached counts towards the next one.
        Assert.Equal(new[] { "Eliminate Enemies", "Alien UP", "Defeat the Bosses" }, Slots(byProgress).Select(s => Text(s, "Name")));
        // The random list draws three slots and never either of the two that lead the progress
        // list.
        string[] shown = Slots(random).Select(s => Text(s, "Name")).ToArray();
        Assert.Equal(3, shown.Length);
        Assert.DoesNotContain("Eliminate Enemies", shown);
        Assert.DoesNotContain("Alien UP", shown);
        Assert.Empty(EngineHost.Exceptions);
    }
}
