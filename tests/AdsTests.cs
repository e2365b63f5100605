/*
 * Drives AppAds and the analytics object found as GAv4 through the engine host. The first case
 * asks for rewarded videos: the network used follows a fixed preference (Unity Ads once
 * initialised, then AdMob, then Chartboost). Each result goes to the caller's callback, and one
 * analytics hit names the network. The second case moves the stored install day two days back and
 * checks the exact hits, screen and timing that a button press and an endless start produce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartboostSDK;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

/// <summary>J13 rewarded ads, J14 analytics.</summary>
public class AdsTests : UiTest
{
    /// <summary>Every event hit so far as "category|action|label|value".</summary>
    static List<string> Hits()
    {
        return GameObject.Find("GAv4").GetComponent<GoogleAnalyticsV4>().LoggedEvents
            .Select(e => e.GetEventCategory() + "|" + e.GetEventAction() + "|" + e.GetEventLabel() + "|" + e.GetEventValue()).ToList();
    }

    [Fact]
    public void AVideoComesFromTheFirstReadyNetworkAndReportsItsResult()
    {
        AppAds ads = new GameObject("Ads", typeof(AppAds)).GetComponent<AppAds>();
        EngineHost.Step(0.01f);
        List<bool> results = new List<bool>();
        Assert.False(ads.IsVideoReady());
        // With no network ready, the request returns without calling back, so results stays empty
        // until Chartboost is made ready.
        ads.ShowVideoAd(results.Add, 1);
        Chartboost.SetReadyForTest(CBLocation.Default, true);
        ads.ShowVideoAd(results.Add, 1);
        Assert.Equal(new[] { true }, results);
        Assert.Contains("Continues|Ads|Chartboost|0", Hits());

        // AdMob comes before Chartboost; Unity Ads, once initialised, before both.
        RewardBasedVideoAd.SetReadyForTest(true);
        Chartboost.SetReadyForTest(CBLocation.Default, true);
        ads.ShowVideoAd(results.Add, 2);
        Assert.Contains("IAPBuy|Ads|AdMob|0", Hits());
        AdHandlerUnityAds.Initialize();
        // A skipped Unity Ads video reports false to the callback, and Chartboost's video stays
        // ready because it was not the one shown.
        Advertisement.SetReadyForTest("rewardedVideo", ShowResult.Skipped);
        ads.ShowVideoAd(results.Add, 3);
        Assert.Equal(new[] { true, true, false }, results);
        Assert.DoesNotContain(Hits(), h => h.StartsWith("ButtonAds"));
        Assert.True(Chartboost.hasRewardedVideo(CBLocation.Default));

        // Every AppAds hears the SDK's one event: a video shown for another pays only that one.
        AppAds other = new GameObject("Ads", typeof(AppAds)).GetComponent<AppAds>();
        EngineHost.Step(0.01f);
        other.ShowVideoAd(r => { }, 1);
        Assert.Equal(new[] { true, true, false }, results);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void HitsCarryTheirCategoriesActionsLabelsAndValuesAndTheDaySinceInstall()
    {
        // The first start writes its install day; hits of a later day count from it.
        SaveManager.Instance.AddCoins(0);
        Assert.NotEmpty(PlayerPrefs.GetString("INSTALL_TIME", ""));
        // Two days before today, so the hits name DailyActivity_3, with the install day counted as
        // day 1.
        PlayerPrefs.SetString("INSTALL_TIME", DateTime.Today.AddDays(-2).Ticks.ToString());
        PlayerPrefs.Save();
        Restart();

        InScene("CharacterSelect");
        Button play = new GameObject("Play", typeof(Image), typeof(Button), typeof(GenericButton)).GetComponent<Button>();
        EngineHost.Run(1f);
        play.onClick.Invoke();
        // Starter 2 selects CharData[2], whose name appears in the AlienStart hits.
        GameManager.Instance.SetStarter(2);
        GameManager.Instance.StartNewEndlessGame();
        string queen = SaveManager.Instance.CharData[2].name;
        Assert.Equal(new[] {
            "ButtonPress|Play|CharacterSelect|0",
            "AlienStart|" + queen + "|Endless|1",
            "AlienStart_" + queen + "|Endless|1 - 4|0",
            "WeeklyActivity|DailyActivity_3||0",
            "DailyActivity_3|Endless|1 - 4|0",
            "DailyActivity_3|" + queen + "|Endless|0" }, Hits());
        GoogleAnalyticsV4 sdk = GameObject.Find("GAv4").GetComponent<GoogleAnalyticsV4>();
        Assert.Equal("SectorEndless1", sdk.LoggedScreens.Single());
        TimingHitBuilder time = sdk.LoggedTimings.Single();
        Assert.Equal("ScreenDuration|CharacterSelect", time.GetTimingCategory() + "|" + time.GetTimingName());
        // The Play button is pressed after one second of simulated time on CharacterSelect, so the
        // screen's timing comes to about 1000 ms.
        Assert.InRange(time.GetTimingInterval(), 1000, 1020);
    }
}
