/*
 * Connects the Chartboost SDK to one AdHandlerChartboost. Initialize creates the SDK with the
 * Android app ID and signature, subscribes to eight rewarded-video events, turns on auto-caching
 * and video prefetch, and caches a first video. Caching, showing and availability checks all use
 * one location field. Only the completion event reaches the handler; the others just log or return
 * values. OnDestroy removes all eight subscriptions.
 */
using ChartboostSDK;
using UnityEngine;
using UnityEngine.UI;

public class ChartboostDelegate : MonoBehaviour
{
    public AdHandlerChartboost Handler = null;
    /// <summary>
    /// This single location is shared by RegisterLoad, RegisterShow and HasRewardedVideo, so
    /// changing it moves all three together.
    /// </summary>
    private CBLocation _adLoc = CBLocation.Default;

    public void Initialize()
    {
        Chartboost.CreateWithAppId(AppAdsSettings.AndroidIDChartboost, AppAdsSettings.AndroidSignatureChartboost);

        Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
        Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
        Chartboost.shouldDisplayRewardedVideo += shouldDisplayRewardedVideo;
        Chartboost.didDisplayRewardedVideo += didDisplayRewardedVideo;
        Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
        Chartboost.didCloseRewardedVideo += didCloseRewardedVideo;
        Chartboost.didClickRewardedVideo += didClickRewardedVideo;
        Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
        Chartboost.setAutoCacheAds(true);
        Chartboost.setMediation(CBMediation.AdMob, "1.0");
        Chartboost.cacheRewardedVideo(_adLoc);
        Chartboost.setShouldRequestInterstitialsInFirstSession(true);
        Chartboost.setShouldPrefetchVideoContent(true);

        if (!Chartboost.isInitialized())
        {
            UnityEngine.Debug.Log("[AdHandler] Chartboost Initialized");
        }
        else
        {
            UnityEngine.Debug.Log("[AdHandler] Chartboost Already initialized");
        }
    }

    // Destroy
    void OnDestroy()
    {
        Chartboost.didCacheRewardedVideo -= didCacheRewardedVideo;
        Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideo;
        Chartboost.shouldDisplayRewardedVideo -= shouldDisplayRewardedVideo;
        Chartboost.didDisplayRewardedVideo -= didDisplayRewardedVideo;
        Chartboost.didDismissRewardedVideo -= didDismissRewardedVideo;
        Chartboost.didCloseRewardedVideo -= didCloseRewardedVideo;
        Chartboost.didClickRewardedVideo -= didClickRewardedVideo;
        Chartboost.didCompleteRewardedVideo -= didCompleteRewardedVideo;
    }

    public void RegisterLoad()
    {
        Chartboost.cacheRewardedVideo(_adLoc);
    }

    public void RegisterShow()
    {
        Chartboost.showRewardedVideo(_adLoc);
    }

    public bool HasRewardedVideo()
    {
        return Chartboost.hasRewardedVideo(_adLoc);
    }

    /// <summary>
    /// Returning true lets every requested rewarded video display.
    /// </summary>
    private bool shouldDisplayRewardedVideo(CBLocation location)
    {
        UnityEngine.Debug.Log("[AdHandler] Chartboost shouldDisplayRewardedVideo");
        return true;
    }

    private void didDisplayRewardedVideo(CBLocation location)
    {
        UnityEngine.Debug.Log("[AdHandler] Chartboost didDisplayRewardedVideo");
    }

    private void didCacheRewardedVideo(CBLocation location)
    {
        UnityEngine.Debug.Log("[AdHandler] Chartboost Cached");
        // Unsubscribes itself, so only the first cache, or a load failure before it, ends the
        // logging of caches. Removing it again in OnDestroy is a no-op.
        Chartboost.didCacheRewardedVideo -= didCacheRewardedVideo;
    }

    private void didFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
    {
        UnityEngine.Debug.Log("[AdHandler] Chartboost Failed");
        Chartboost.didCacheRewardedVideo -= didCacheRewardedVideo;
    }

    private void didDismissRewardedVideo(CBLocation location)
    {
        UnityEngine.Debug.Log("[AdHandler] Chartboost didDismissRewardedVideo");
    }

    private void didCloseRewardedVideo(CBLocation location)
    {
        UnityEngine.Debug.Log("[AdHandler] Chartboost didCloseRewardedVideo");
    }

    private void didClickRewardedVideo(CBLocation location)
    {
        UnityEngine.Debug.Log("[AdHandler] Chartboost didClickRewardedVideo");
    }

    /// <summary>
    /// The SDK's reward amount is not passed on, and the handler always receives SUCCESS.
    /// </summary>
    private void didCompleteRewardedVideo(CBLocation location, int reward)
    {
        UnityEngine.Debug.Log("[AdHandler] Chartboost Success");
        Handler.OnAdComplete();
    }
}
