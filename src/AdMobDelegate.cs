/*
 * Connects the Google Mobile Ads rewarded-video singleton to one AdHandlerAdMob. Initialize
 * subscribes to the load-failure and reward events and requests a video, and OnDestroy removes
 * both subscriptions. A reward forwards SUCCESS to Handler, which must already be set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AdMobDelegate : MonoBehaviour
{
    public AdHandlerAdMob Handler = null;

    public void Initialize()
    {
        GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdFailedToLoad += onRewardBasedVideoFailedToLoad;
        GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdRewarded += onRewardBasedVideoRewarded;
        Load();
        UnityEngine.Debug.Log("[AdHandler] AdMob Initialized");
    }

    // Destroy
    void OnDestroy()
    {
        GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdFailedToLoad -= onRewardBasedVideoFailedToLoad;
        GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdRewarded -= onRewardBasedVideoRewarded;
    }

    public bool HasRewardedVideo()
    {
        return GoogleMobileAds.Api.RewardBasedVideoAd.Instance.IsLoaded();
    }

    public void Load()
    {
        string adUnitId = AppAdsSettings.AndroidAdUnitIDAdMob;

        // Marks "SIMULATOR" as a test device and loads the Android ad unit from AppAdsSettings.
        GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder().AddTestDevice("SIMULATOR").Build();
        GoogleMobileAds.Api.RewardBasedVideoAd.Instance.LoadAd(request, adUnitId);
    }

    public void Show()
    {
        GoogleMobileAds.Api.RewardBasedVideoAd.Instance.Show();
        UnityEngine.Debug.Log("[AdHandler] AdMob Showing");
    }

    /// <summary>
    /// Only logs; nothing reaches the handler, so a show never started stays unreported.
    /// </summary>
    public void onRewardBasedVideoFailedToLoad(object sender, GoogleMobileAds.Api.AdFailedToLoadEventArgs args)
    {
        UnityEngine.Debug.Log("[AdHandler] AdMob Failed");
    }

    public void onRewardBasedVideoRewarded(object sender, GoogleMobileAds.Api.Reward args)
    {
        string type = args.Type;
        double amount = args.Amount;
        Handler.OnAdComplete(AdHandler.Result.SUCCESS);
        UnityEngine.Debug.Log("[AdHandler] AdMob Success");
    }
}
