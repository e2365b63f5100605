/*
 * Builds UI screens out of bare GameObjects placed at the paths their scripts look up, then drives
 * those scripts as a player would. UiTest keeps every root inactive until Wake, so each Awake and
 * Start runs only once the whole tree exists. MenuScene, InfoPanel and CharacterScreen assemble
 * the common parts, and Box and Scroller read the character list back. MenuTests covers the
 * character select screen, the rate prompt and share, the title and menu animations, and the
 * scrolling item lists and carousel. The tests check texts, positions, the active children, saved
 * values, and the URLs and Android calls that were recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Builds a screen's roots by path as its code looks them up; inactive until Wake, as in a scene.</summary>
public abstract class UiTest : EngineTest
{
    /// <summary>
    /// The top-level objects Make has created; Wake activates them, and each Make drops entries
    /// that have been destroyed.
    /// </summary>
    readonly List<GameObject> _roots = new List<GameObject>();

    /// <summary>The object at "Root/child/..." (made where missing), with these components added.</summary>
    protected GameObject Make(string path, params Type[] components)
    {
        string[] names = path.Split('/');
        // A root of a scene since unloaded compares equal to null under Unity's ==, so it is
        // dropped and a later Make with that name builds a fresh one.
        _roots.RemoveAll(r => r == null); // the roots of a scene since unloaded
        GameObject go = _roots.FirstOrDefault(r => r.name == names[0]);
        // New roots start inactive, so none of the components added below wakes before Wake.
        if (go == null) (go = new GameObject(names[0], typeof(RectTransform))).SetActive(false);
        if (!_roots.Contains(go)) _roots.Add(go);
        foreach (string n in names.Skip(1))
        {
            Transform t = go.transform.Find(n);
            // transform.Find looks only at direct children by name, so each level is created where
            // missing; SetParent with false keeps the child's local position rather than its world
            // position.
            if (t == null) (t = new GameObject(n, typeof(RectTransform)).transform).SetParent(go.transform, false);
            go = t.gameObject;
        }
        // Components are added on every call, even to an existing object, so two calls on one path
        // with the same type give it two of them.
        foreach (Type c in components) go.AddComponent(c);
        return go;
    }

    /// <summary>
    /// GetComponent returns the first component of that type, which is the one just added only if
    /// the object had none before.
    /// </summary>
    protected T Add<T>(string path) where T : Component { return Make(path, typeof(T)).GetComponent<T>(); }

    /// <summary>
    /// Roots are activated in the order they were made, then one step lets Start run on each.
    /// </summary>
    protected void Wake() { foreach (GameObject r in _roots) r.SetActive(true); EngineHost.Step(0.01f); }

    /// <summary>
    /// LoadScene finishes its load during the next step, not during the call.
    /// </summary>
    protected static void InScene(string name) { SceneManager.LoadScene(name); EngineHost.Step(0.01f); }

    /// <summary>
    /// GameObject.Find returns only active objects, so this fails on text beneath anything
    /// inactive.
    /// </summary>
    protected static string TextAt(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

    /// <summary>What every menu scene holds: the camera with the scene buttons, the doors, the coin label.</summary>
    protected void MenuScene()
    {
        Make("Main Camera", typeof(Camera), typeof(UISceneHandler)).tag = "MainCamera";
        // Each door and fade part gets an Image, and FadeLoad/Text gets a Text.
        foreach (string p in "DoorLeft DoorRight FadeLoad FadeLoad/Bar FadeLoad/Dim FadeLoad/BarBG".Split(' ')) Make("CanvasTransition/" + p, typeof(Image));
        Make("CanvasTransition/FadeLoad/Text", typeof(Text));
        LoadingTransition doors = Add<LoadingTransition>("CanvasTransition");
        // The doors and the fade are assigned directly rather than left to a lookup.
        doors.DoorLeft = Make("CanvasTransition/DoorLeft");
        doors.DoorRight = Make("CanvasTransition/DoorRight");
        doors.FadeLoad = Make("CanvasTransition/FadeLoad");
        Make("Canvas/UICoins/Coins", typeof(Text));
        Make("Canvas/UICoins/BuyCoins");
    }

    protected void InfoPanel(string name)
    {
        // Every panel part gets a Text, the button entries included.
        foreach (string p in "NameBg/Name Description Image/UpgradesButton Image/PlayButton Image/UnlockButton/Sector Image/UnlockButton/Price".Split(' ')) Make(name + "/" + p, typeof(Text));
    }

    /// <summary>CharacterSelect, or UpgradeScreen with the upgrade list: twelve portraits, info panel, big portrait, Play; the scroller starts first.</summary>
    protected void CharacterScreen(bool upgrades, int remembered = 0)
    {
        const string list = "Canvas/Character Scroller/Scroll View/Viewport/Content/Box";
        // These are statics, so they keep their values between tests and are set here before the
        // screen wakes.
        CharacterScrollerHandler.LastSelectedChar = remembered;
        CharacterScrollerHandler.LastListedChar = 1;
        MenuScene();
        Make("Canvas/UITutorial").SetActive(false);
        Make("Canvas/UIBackButton");
        // Box i is the parent of the Image created at "Box" + i + "/Image"; the ListBox goes on
        // the box itself.
        ListBox[] boxes = Enumerable.Range(0, 12).Select(i => Make(list + i + "/Image", typeof(Image)).transform.parent.gameObject.AddComponent<ListBox>()).ToArray();
        // IDs start at 1: box 0 has listBoxID 1 and box 11 has 12.
        for (int i = 0; i < 12; i++) { boxes[i].listBoxID = i + 1; boxes[i].gameObject.AddComponent<Image>(); }
        Add<ListPositionCtrl>("Canvas/Character Scroller/Scroll View/Viewport/Content").listBoxes = boxes;
        Make("Canvas/Character Scroller/Scroll View", typeof(CharacterScrollerHandler));
        InfoPanel("Character Info");
        // Only the upgrade screen gets seven slots, Upgrade0 to Upgrade6, each with five level
        // images and a buy button.
        for (int k = 0; upgrades && k < 7; k++)
        {
            string slot = "Character Info/Scroll View/Viewport/Content/Upgrade" + k + "/";
            foreach (string p in "Name Description BuyUpgrade/Text BuyUpgrade/Max".Split(' ')) Make(slot + p, typeof(Text));
            foreach (string p in "Image Levels/Unique Levels/Image/1 Levels/Image/2 Levels/Image/3 Levels/Image/4 Levels/Image/5 BuyUpgrade/Image".Split(' ')) Make(slot + p, typeof(Image));
            Make(slot + "BuyUpgrade", typeof(Button));
        }
        // The upgrade list scrolls vertically.
        if (upgrades) Make("Character Info/Scroll View", typeof(ScrollRect), typeof(ScrollFilmLayer)).GetComponent<ScrollFilmLayer>().IsHorizontal = false;
        Make("Character Info", typeof(CharInfoHandler));
        Make("Character Display", typeof(Image));
        Make("Play/Image/Level", typeof(Text));
        Make("Play/Image/Coins", typeof(Text));
        Make("Play", typeof(SkipStageHandler));
        Wake();
    }

    /// <summary>
    /// Box i is found relative to the scroller, so it resolves only after CharacterScreen has built
    /// the list.
    /// </summary>
    protected static Transform Box(int i) { return Scroller().transform.Find("Viewport/Content/Box" + i); }

    protected static CharacterScrollerHandler Scroller() { return GameObject.Find("Canvas/Character Scroller/Scroll View").GetComponent<CharacterScrollerHandler>(); }
}

/// <summary>J10 character select, J15 the rate prompt and share, J16's remaining menu parts.</summary>
public class MenuTests : UiTest
{
    [Fact]
    public void CharacterSelectShowsTheDemoAliensAndPlayStartsTheRunWithTheChosenOne()
    {
        // Stars on sector 2's last level unlock alien 2.
        SagaMapManager.LevelData last = SagaMapManager.Instance.Sectors[1].levels[9];
        last.stars = 1;
        SagaMapManager.Instance.Sectors[1].levels[9] = last;
        InScene("CharacterSelect");
        CharacterScreen(false);
        // A "?" child marks a locked box; only boxes 0 and 2 have none.
        Assert.Equal(new[] { 1, 3, 4, 5, 6, 7, 8, 9, 10, 11 }, Enumerable.Range(0, 12).Where(i => Box(i).Find("?") != null));
        Assert.True(GameObject.Find("Canvas/UITutorial").activeSelf);
        Assert.Equal("Ehdi", TextAt("Character Info/NameBg/Name"));
        EngineHost.Run(0.2f);
        // Box 1, the LastListedChar set by CharacterScreen, ends at local position zero after 0.2
        // s.
        Assert.Equal(Vector3.zero, Box(1).localPosition);

        Scroller().ButtonSelect(1);
        // The locked alien shows "???", a black portrait and no active Play button, which
        // GameObject.Find then cannot see.
        Assert.Equal("???", TextAt("Character Info/NameBg/Name"));
        Assert.Null(GameObject.Find("Character Info/Image/PlayButton"));
        Assert.Equal(Color.black, GameObject.Find("Character Display").GetComponent<Image>().color);

        Scroller().ButtonSelect(2);
        Assert.Equal(SaveManager.Instance.CharData[2].name, TextAt("Character Info/NameBg/Name"));
        Assert.NotNull(GameObject.Find("Character Info/Image/PlayButton"));
        // Once another alien is chosen, box 0's image red channel is 96/255, compared to three
        // decimal places.
        Assert.Equal(96f / 255f, Box(0).Find("Image").GetComponent<Image>().color.r, 3);

        // The demo's Play starts an endless run at once, with the chosen alien.
        GameObject.Find("Play").GetComponent<SkipStageHandler>().OnPopUp();
        EngineHost.Run(0.75f);
        Assert.Equal("RandomMission", SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { 2 }, GameManager.Instance.AlienIndices());
        // Starting the run stores the chosen alien, 2, as LastListedChar.
        Assert.Equal(2, CharacterScrollerHandler.LastListedChar);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheRatePromptIsDueAfterTenPlaysRatingOpensTheStoreAndShareSendsTheLink()
    {
        // Ten plays make the prompt due; the demo destroys it in its Awake all the same.
        SaveManager.Instance.SetRatingPlays(10);
        GameObject shown = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("UI/Popup/PopupRate"));
        EngineHost.Step(0.01f);
        Assert.True(shown == null);
        // Ten plays mark one prompt as pending, and INSTALL_TIME is still unwritten, since the -1
        // default comes back.
        Assert.Equal(1, SaveManager.Instance.GetRatingPending());
        Assert.Equal(-1, PlayerPrefs.GetInt("INSTALL_TIME", -1));

        // Past the gate: the prompt with its Awake held back, the object its buttons use set as Awake sets it.
        PopupRateHandler rate = Add<PopupRateHandler>("PopupRate");
        // The handler sits under a root that Wake never activates, so its Awake does not run;
        // _image is set through reflection for its buttons.
        typeof(PopupRateHandler).GetField("_image", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(rate, Make("PopupRate/Image"));
        // Rating destroys the prompt, opens exactly one store URL and raises the pending count to
        // 2.
        rate.OnRate();
        EngineHost.Run(0.2f);
        Assert.True(rate == null);
        Assert.StartsWith("http://play.google.com/store/apps/details?id=", Application.OpenedURLs.Single());
        Assert.Equal(2, SaveManager.Instance.GetRatingPending());

        new GameObject("Share", typeof(ShareScoreHandler)).GetComponent<ShareScoreHandler>().OnShare();
        // Share builds an Android intent whose putExtra calls carry the store link, and the last
        // recorded Android call starts the activity.
        Assert.Contains(AndroidJavaObject.Calls, c => c.Contains(".putExtra(") && c.Contains(", http://play.google.com/store/apps/details?id="));
        Assert.StartsWith("com.unity3d.player.UnityPlayer.currentActivity.startActivity(", AndroidJavaObject.Calls.Last());
    }

    /// <summary>The title's first-run controls choice leads to the tutorial; the menu's parts slide in and its decorations run.</summary>
    [Fact]
    public void TheFirstStartAsksForTheControlsAndTheMenuSlidesInWithItsDecorations()
    {
        // The same six names are used twice, for the menu's center figures and for the loader's
        // dots.
        string[] chars = "Ehdi Raffa Queen Lucy Matta Ballsy".Split(' ');
        MenuScene();
        Make("Title/PopupControls").SetActive(false);
        Make("Title", typeof(ControlInit));
        // Starting at y = 20 lets the test find out whether the hover effect moved Queen, which
        // must stay between 20 and 30.
        foreach (string c in chars) Make("Menu/Center/" + c, typeof(Image)).GetComponent<RectTransform>().anchoredPosition = new Vector2(50, 20);
        foreach (string p in "Center/Title Left/Story Left/Endless Left/Boss Right/Tutorial Right/Achievements Right/More".Split(' ')) Make("Menu/" + p, typeof(Image));
        Make("Menu", typeof(MainMenuAnimator));
        foreach (string c in chars) Make("Loader/" + c, typeof(Image));
        Make("Loader", typeof(ProgressDotsHandler));
        Make("Panel", typeof(UIHexPattern));
        Make("Info", typeof(Text)).GetComponent<Text>().text = "The aliens' last hope of survival, known for their high intellect and leadership skills.";
        Make("Info", typeof(UITextJustify));
        Make("Bar", typeof(Scrollbar), typeof(ScrollbarScaleFix));
        Wake();
        RectTransform left = GameObject.Find("Menu/Left").GetComponent<RectTransform>(), queen = GameObject.Find("Menu/Center/Queen").GetComponent<RectTransform>();
        // Before any time passes, the left column sits 500 units off to the left; after 2.2 s it
        // has slid to zero.
        Assert.Equal(new Vector2(-500, 0), left.anchoredPosition);
        Assert.True(GameObject.Find("Title/PopupControls").activeSelf);

        EngineHost.Run(2.2f);
        Assert.Equal(Vector2.zero, left.anchoredPosition);
        Assert.NotNull(queen.GetComponent<UIHover>());
        Assert.InRange(queen.anchoredPosition.y, 20f, 30f);
        Assert.NotNull(GameObject.Find("Menu/Right/More/Glow"));
        Assert.Contains(chars, c => GameObject.Find("Loader/" + c).GetComponent<Image>().color.a > 0.5f);
        Assert.Equal(Image.Type.Tiled, GameObject.Find("Panel/Hexes").GetComponent<Image>().type);
        // UITextJustify wraps the text and pads spaces so the lines come out even: the first line
        // becomes "The aliens' last hope  of", with a doubled space.
        Assert.Equal("The aliens' last hope  of\nsurvival, known for their\nhigh    intellect     and\nleadership skills.\n", TextAt("Info"));
        Assert.Equal(0f, GameObject.Find("Bar").GetComponent<Scrollbar>().size);

        // Choosing touch controls saves gamepad as false and loads the Tutorial scene within 0.75
        // s.
        GameObject.Find("Title").GetComponent<ControlInit>().DoTouch();
        Assert.False(SaveManager.Instance.GetGamepad());
        EngineHost.Run(0.75f);
        Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>The item list selects its first item when it snaps, then the clicked one; a carousel shows an item and its neighbours.</summary>
    [Fact]
    public void TheItemListShowsItsSnappedAndClickedItemsInTheInfoPanel()
    {
        const string items = "Item Scroller/Scroll View/Viewport/Content/Item";
        Make("Canvas/UICoins/Coins", typeof(Text));
        InfoPanel("Item Info");
        Make("Item Info", typeof(CharInfoHandler));
        // Three items, each with a ShopButtonHandler, go under one ShopScrollerHandler list.
        for (int i = 0; i < 3; i++) Make(items + i, typeof(Image), typeof(Button), typeof(ShopButtonHandler));
        Make("Item Scroller/Scroll View", typeof(ScrollRect), typeof(ShopScrollerHandler), typeof(ScrollFilmLayer));
        for (int i = 0; i < 4; i++) Make("Film/Viewport/Content/C" + i, typeof(Image));
        Make("Film", typeof(ScrollRect), typeof(EventTrigger), typeof(CarouselFilmLayer));
        Wake();
        Assert.Equal("Ehdi", TextAt("Item Info/NameBg/Name"));

        GameObject.Find(items + 2).GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(0.2f);
        Assert.Equal(SaveManager.Instance.CharData[2].name, TextAt("Item Info/NameBg/Name"));
        // The clicked item is at full scale and the others at 0.9.
        Assert.Equal(new[] { 0.9f, 0.9f, 1f }, Enumerable.Range(0, 3).Select(i => GameObject.Find(items + i).transform.localScale.x));

        Transform film = GameObject.Find("Film/Viewport/Content").transform;
        // The carousel shows its item and the two around it in sibling order: at C0 with four
        // items it wraps to C3, giving "C0 C1 C3"; after snapNext(1) it shows C0, C1 and C2.
        Assert.Equal("C0 C1 C3", string.Join(" ", film.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)));
        GameObject.Find("Film").GetComponent<CarouselFilmLayer>().snapNext(1);
        EngineHost.Run(0.5f);
        Assert.Equal("C0 C1 C2", string.Join(" ", film.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)));
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>With the list's Start before its handler's, a snap to another item shows that item in the info panel.</summary>
    [Fact]
    public void AnItemSnappedToShowsItsOwnInfo()
    {
        Make("Canvas/UICoins/Coins", typeof(Text));
        InfoPanel("Item Info");
        Make("Item Info", typeof(CharInfoHandler));
        for (int i = 0; i < 3; i++) Make("Item Scroller/Scroll View/Viewport/Content/Item" + i, typeof(Image), typeof(Button), typeof(ShopButtonHandler));
        // ScrollFilmLayer is added before ShopScrollerHandler, which is the order the summary
        // depends on.
        ScrollFilmLayer list = Make("Item Scroller/Scroll View", typeof(ScrollRect), typeof(ScrollFilmLayer), typeof(ShopScrollerHandler)).GetComponent<ScrollFilmLayer>();
        Wake();
        // No time passes between the snap and the check, so the panel must update during the
        // snapNext call itself.
        list.snapNext(2);
        Assert.Equal(SaveManager.Instance.CharData[2].name, TextAt("Item Info/NameBg/Name"));
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>A paged list keeps its page on a tap, turns back on a drag back, and lists each item once when redrawn.</summary>
    [Fact]
    public void TheItemListTurnsOnDragsAndListsEachItemOnce()
    {
        for (int i = 0; i < 5; i++) Make("List/Viewport/Content/Item" + i, typeof(Button));
        ScrollFilmLayer list = Make("List", typeof(ScrollRect), typeof(ScrollFilmLayer)).GetComponent<ScrollFilmLayer>();
        Wake();
        ScrollRect scroll = list.GetComponent<ScrollRect>();
        RectTransform content = (RectTransform)list.transform.Find("Viewport/Content");
        list.snapNext(2);
        EngineHost.Run(1f);
        // With five items the positions are k / 4: item 2 sits at 2 / 4 = 0.5.
        Assert.Equal(0.5f, scroll.horizontalNormalizedPosition, 2);
        // The ScrollRect holds the content two item widths (100 / 3 each) to the left.
        content.anchoredPosition = new Vector2(-200f / 3, content.anchoredPosition.y);
        list.OnTouchBegan();
        // A tap with no movement leaves the list on its page.
        list.OnTouchEnded();
        EngineHost.Run(1f);
        Assert.Equal(0.5f, scroll.horizontalNormalizedPosition, 2);

        list.OnTouchBegan();
        // Dragging the content 15 units to the right moves one page back, to item 1, and 1 / 4 =
        // 0.25.
        content.anchoredPosition += new Vector2(15, 0);
        list.OnTouchMoved();
        list.OnTouchEnded();
        EngineHost.Run(1f);
        Assert.Equal(0.25f, scroll.horizontalNormalizedPosition, 2);

        Make("List/Viewport/Content/Item5", typeof(Button));
        // Item5 is added after the list woke; the redraw must list each child once, in order.
        list.DrawItems();
        Assert.Equal(content.Cast<Transform>().Select(t => t.gameObject), list.GetItems());
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>A short list that wraps back stays at its start; a vertical list reports the item it shows.</summary>
    [Fact]
    public void ShortAndVerticalListsSnapToTheirItems()
    {
        for (int i = 0; i < 2; i++) Make("Two/Viewport/Content/Item" + i);
        for (int i = 0; i < 5; i++) Make("Column/Viewport/Content/Item" + i);
        ScrollFilmLayer two = Add<ScrollFilmLayer>("Two"), column = Add<ScrollFilmLayer>("Column");
        foreach (ScrollFilmLayer l in new[] { two, column }) l.gameObject.AddComponent<ScrollRect>();
        // With two items, a start index of -1 and wrapping on, snapPrev(1) stays on Item0, and it
        // does so before any time passes.
        two.MainIndex = -1;
        two.IsInfinite = true;
        column.IsHorizontal = false;
        // The vertical list picks its item itself: after snapNext(2) and one second it reports
        // Item2.
        column.IsAutoSelect = true;
        Wake();
        two.snapPrev(1);
        Assert.Equal("Item0", two.GetCurrentItem().name);
        column.snapNext(2);
        EngineHost.Run(1f);
        Assert.Equal("Item2", column.GetAutoItem().name);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>A carousel keeps its item on a tap.</summary>
    [Fact]
    public void TheCarouselKeepsItsItemOnATap()
    {
        for (int i = 0; i < 4; i++) Make("Film/Viewport/Content/C" + i, typeof(Image));
        CarouselFilmLayer film = Make("Film", typeof(ScrollRect), typeof(EventTrigger), typeof(CarouselFilmLayer)).GetComponent<CarouselFilmLayer>();
        Wake();
        Transform content = film.transform.Find("Viewport/Content");
        film.snapNext(1);
        EngineHost.Run(0.5f);
        // After snapping to C1, a tap without a drag keeps the carousel on C1 with C0 and C2
        // around it.
        film.OnTouchBegan();
        film.OnTouchEnded();
        EngineHost.Run(0.5f);
        Assert.Equal("C0 C1 C2", string.Join(" ", content.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)));
        Assert.Empty(EngineHost.Exceptions);
    }
}
