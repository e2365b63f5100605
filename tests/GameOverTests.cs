/*
 * Exercises the end of an endless run in the RandomMission scene: the leader's death, the continue
 * popup paid by a rewarded video or by coins, the game over popup, restart, and the pause menu
 * with its sound toggle and quit. Most tests start a run through StartEndlessRun and then advance
 * the engine with EngineHost.Run or Step, so that coroutines and popup animations get time to
 * finish. Results are read from the CanvasTransition popup tree, SaveManager, the scene manager
 * and the events logged on the GAv4 analytics object.
 */
using System.Collections.Generic;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J8 death, continue and game over; J9 the pause menu. In the Player's RandomMission scene.</summary>
public class GameOverTests : EngineTest
{
    /// <summary>
    /// transform.Find also reaches inactive children, which GameObject.Find does not, so this
    /// lookup works while a popup is still closed.
    /// </summary>
    static GameObject Popup(string path) { return GameObject.Find("CanvasTransition").transform.Find("Popup/" + path).gameObject; }

    static GameObject Run()
    {
        GameObject leader = StartEndlessRun(0);
        // After the level has started, another 1.3 seconds of play pass before the test acts on
        // the leader.
        EngineHost.Run(1.3f);
        return leader;
    }

    /// <summary>
    /// Every call leaves a new GameObject named Soldier(Clone) in the scene, which is passed as
    /// TakeDamage's third argument.
    /// </summary>
    static void Kill(GameObject alien) { alien.GetComponent<Entity>().TakeDamage(10000, null, new GameObject("Soldier(Clone)")); }

    /// <summary>None but the player controls' (their assets come with another issue).</summary>
    static void NoErrors() { Assert.DoesNotContain(EngineHost.Exceptions, e => !e.StackTrace.Contains("CharControl")); }

    static bool Hit(string category, string actionOrLabel)
    {
        // A hit needs the category to match and the given text to match either the action or the
        // label, so callers need not know which of the two fields holds it.
        return GameObject.Find("GAv4").GetComponent<GoogleAnalyticsV4>().LoggedEvents.Any(e => e.GetEventCategory() == category && (e.GetEventAction() == actionOrLabel || e.GetEventLabel() == actionOrLabel));
    }

    [Fact]
    public void TheLastAliensDeathEndsTheDemoRunAndRestartStartsANewOne()
    {
        GameObject leader = Run();
        Kill(leader);
        // The score is set after the death but before the game over popup opens, so both the popup
        // and the saved high score read 120.
        GameManager.Instance.CurrentScore = 120;
        // The demo has no continue: its popup closes at once and the game over opens.
        EngineHost.Run(2.8f);
        Assert.True(Popup("GameOverPopup").activeInHierarchy);
        Assert.True(Popup("GameOverPopup/Demo").activeSelf);
        // The score label is padded with zeros to six digits: 120 shows as "000120".
        Assert.Equal("000120", Popup("GameOverPopup/Score/Coins").GetComponent<Text>().text);
        Assert.Equal(120, SaveManager.Instance.GetHighScoreEndless());
        Assert.Equal(1, SaveManager.Instance.GetRatingPlays());

        GameObject.Find("CanvasUI").GetComponent<GameOverHandler>().OnRestart();
        EngineHost.Step(0.01f);
        // Unity's overloaded == makes a destroyed object equal null; Assert.Null would see the
        // managed reference, which is still there.
        Assert.True(leader == null);
        Assert.Equal(0, SaveManager.Instance.GetCoins());
        // The restart leaves no coins but keeps 120 as the last score, and the new run holds only
        // alien index 0.
        Assert.Equal(120, SaveManager.Instance.GetLastScore());
        Assert.Equal(new[] { 0 }, GameManager.Instance.AlienIndices());
        NoErrors();
    }

    /// <summary>The demo closes the continue popup in its Start (the gate); here that Start is held back.</summary>
    [Fact]
    public void WatchingARewardedVideoContinuesAtTheLastCheckpoint()
    {
        GameObject leader = Run(), popup = null;
        // The leader is moved 5 units along x before it dies, so its position at death differs
        // from where it spawned.
        leader.transform.position += new Vector3(5, 0, 0);
        Kill(leader);
        // The loop polls for up to 200 frames of 1/60 s each and stops on the first frame the
        // cloned popup exists.
        for (int i = 0; i < 200 && popup == null; i++) { EngineHost.Step(1f / 60f); popup = GameObject.Find("PopupContinue(Clone)"); }
        // Disabled before its first frame, the handler's Start never runs, so the popup is not
        // closed at once.
        popup.GetComponent<PopupContinueHandler>().enabled = false;
        EngineHost.Step(0.01f);
        // With no rewarded video ready, watching changes nothing: the leader keeps the Untagged
        // tag its death left it.
        popup.GetComponent<PopupContinueHandler>().OnWatch();
        EngineHost.Run(0.2f);
        Assert.Equal("Untagged", leader.tag);

        // Once the ad reports ready, the same call ends the popup, tags the leader Player again,
        // places it within 0.5 of LastCheckpoint, re-enables its controls and logs a
        // Continues/AdMob event.
        RewardBasedVideoAd.SetReadyForTest(true);
        popup.GetComponent<PopupContinueHandler>().OnWatch();
        EngineHost.Run(0.2f);
        Assert.True(popup == null);
        Assert.Equal("Player", leader.tag);
        Assert.InRange(Vector3.Distance(GameManager.Instance.LastCheckpoint, leader.transform.position), 0f, 0.5f);
        Assert.True(leader.GetComponent<CharControl>().enabled);
        Assert.True(Hit("Continues", "AdMob"));
        NoErrors();
    }

    [Fact]
    public void TheDemoClosesTheContinueAtOnceAndPastItAContinueCostsAHundredCoins()
    {
        new GameObject("Main Camera", typeof(UISceneHandler));
        List<string> calls = new List<string>();
        // Two copies are made: the enabled one runs its Start on the next step and is destroyed,
        // while the disabled one stays open for the OnPay calls.
        PopupContinueHandler demo = ((GameObject)Object.Instantiate(Resources.Load("UI/Popup/PopupContinue"))).GetComponent<PopupContinueHandler>();
        PopupContinueHandler popup = ((GameObject)Object.Instantiate(Resources.Load("UI/Popup/PopupContinue"))).GetComponent<PopupContinueHandler>();
        popup.enabled = false;
        // Both popups report to one list, so the test can check the order of the quit and continue
        // outcomes.
        foreach (PopupContinueHandler p in new[] { demo, popup }) p.SetCallBacks(() => calls.Add("continue"), () => calls.Add("quit"));
        SaveManager.Instance.AddCoins(50);
        EngineHost.Step(0.01f);
        Assert.True(demo == null);

        // Short of coins the shop would open, but the demo has none; nothing is paid.
        popup.OnPay();
        EngineHost.Run(0.2f);
        Assert.Equal(new[] { "quit" }, calls);
        Assert.Null(GameObject.Find("PopupShop(Clone)"));
        // 50 + 100 = 150 coins; paying takes 100, leaving 50, calls continue and logs
        // ShopBuy/ContinueCoins.
        SaveManager.Instance.AddCoins(100);
        popup.OnPay();
        EngineHost.Run(0.2f);
        Assert.Equal(new[] { "quit", "continue" }, calls);
        Assert.Equal(50, SaveManager.Instance.GetCoins());
        Assert.True(Hit("ShopBuy", "ContinueCoins"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ThePauseMenuFreezesTheStageTogglesSoundAndQuitsAfterConfirming()
    {
        GameObject leader = Run();
        GamePauseHandler pause = GameObject.Find("CanvasUI").GetComponent<GamePauseHandler>();
        pause.OpenPopup();
        EngineHost.Run(0.2f);
        // After 0.2 s the pause popup's scale has reached one and the leader's controls are off.
        Assert.Equal(Vector3.one, Popup("PausePopup").transform.localScale);
        Assert.False(leader.GetComponent<CharControl>().enabled);
        // Toggling the sound from on sets AudioListener.volume to 0 and swaps the icon's sprite to
        // img_audio_off.
        pause.ToggleSound();
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal("img_audio_off", Popup("PausePopup/Image/Sound/Image").GetComponent<Image>().sprite.name);

        pause.ClosePopup();
        EngineHost.Run(0.2f);
        Assert.True(leader.GetComponent<CharControl>().enabled);
        // QuitConfirm opens a confirmation popup under CanvasTransition; only OnConfirm starts the
        // quit, and after one second CharacterSelect is active and the leader has been destroyed.
        pause.QuitConfirm();
        EngineHost.Step(0.01f);
        GameObject.Find("CanvasTransition").GetComponentInChildren<PopupConfirmHandler>().OnConfirm();
        EngineHost.Run(1f);
        Assert.True(leader == null);
        Assert.Equal("CharacterSelect", SceneManager.GetActiveScene().name);
        NoErrors();
    }
}
