// Stand-in for the three ad SDKs the game calls: Unity Ads (UnityEngine.Advertisements), Google
// Mobile Ads 3.x (GoogleMobileAds.Api, RewardBasedVideoAd) and Chartboost (ChartboostSDK); only
// the members that src calls. Plain stand-ins: they initialise, and no video is ever ready unless
// a test's own call (SetReadyForTest, one per SDK, test-only) makes one ready with a result.
// Showing a ready video reports that result through the SDK's own callback or events, at once,
// and then it is no longer ready. Loading with nothing ready reports failure through the SDK's
// failure event. ResetStandIn() on each SDK clears ready state and subscribers (fresh start).
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static bool _initialized;
        static readonly Dictionary<string, ShowResult> _ready = new Dictionary<string, ShowResult>();

        public static bool isSupported { get { return true; } }

        public static bool isInitialized { get { return _initialized; } }

        public static void Initialize(string gameId, bool testMode)
        {
            _initialized = true;
        }

        // True only after Initialize and once a test made this placement ready.
        public static bool IsReady(string placementId)
        {
            return _initialized && _ready.ContainsKey(placementId ?? "");
        }

        // Reports the ready video's result through resultCallback, or Failed when none is ready.
        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result = ShowResult.Failed;
            if (IsReady(placementId))
            {
                result = _ready[placementId ?? ""];
                _ready.Remove(placementId ?? "");
            }
            if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(result);
        }

        // TEST-ONLY: makes one video ready at this placement; showing it reports 'result'.
        public static void SetReadyForTest(string placementId, ShowResult result)
        {
            _ready[placementId ?? ""] = result;
        }

        // Engine hook for a fresh start: not initialised, nothing ready.
        public static void ResetStandIn()
        {
            _initialized = false;
            _ready.Clear();
        }
    }
}

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        private AdRequest() { }

        public class Builder
        {
            private readonly List<string> _testDevices = new List<string>();

            public Builder AddTestDevice(string deviceId)
            {
                _testDevices.Add(deviceId);
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class RewardBasedVideoAd
    {
        static RewardBasedVideoAd _instance;

        bool _loaded;
        Reward _reward;   // null: the video is watched but closed without a reward

        public static RewardBasedVideoAd Instance
        {
            get
            {
                if (_instance == null) _instance = new RewardBasedVideoAd();
                return _instance;
            }
        }

        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;

        // Keeps a video that is already loaded; otherwise no fill: OnAdFailedToLoad is raised.
        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (_loaded) return;
            if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, new AdFailedToLoadEventArgs());
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        // Plays the loaded video: OnAdRewarded when it rewards; then nothing is loaded.
        public void Show()
        {
            if (!_loaded) return;
            _loaded = false;
            Reward reward = _reward;
            _reward = null;
            if (reward != null && OnAdRewarded != null) OnAdRewarded(this, reward);
        }

        // TEST-ONLY: makes one video loaded; showing it raises OnAdRewarded with this reward when
        // 'rewarded', or closes without a reward otherwise.
        public static void SetReadyForTest(bool rewarded, string rewardType = "coins", double rewardAmount = 1)
        {
            RewardBasedVideoAd ad = Instance;
            ad._loaded = true;
            ad._reward = null;
            if (rewarded)
            {
                ad._reward = new Reward();
                ad._reward.Type = rewardType;
                ad._reward.Amount = rewardAmount;
            }
        }

        // Engine hook for a fresh start: a new instance, nothing loaded, no subscribers.
        public static void ResetStandIn()
        {
            _instance = null;
        }
    }
}

namespace ChartboostSDK
{
    public sealed class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");

        private readonly string _name;

        private CBLocation(string name) { _name = name; }

        public override string ToString() { return _name; }
    }

    public sealed class CBMediation
    {
        public static readonly CBMediation AdMob = new CBMediation("AdMob");

        private readonly string _name;

        private CBMediation(string name) { _name = name; }

        public override string ToString() { return _name; }
    }

    public enum CBImpressionError
    {
        // Reported when a cache or show is asked for before CreateWithAppId.
        SessionNotStarted,
        // Reported when no video is ready (no fill).
        NoAdFound
    }

    public class Chartboost
    {
        struct ReadyVideo
        {
            public bool completes;
            public int reward;
        }

        static Chartboost _instance;
        static bool _autoCache;
        static readonly Dictionary<CBLocation, ReadyVideo> _ready = new Dictionary<CBLocation, ReadyVideo>();

        private Chartboost() { }

        public static event Action<CBLocation> didCacheRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
        public static event Func<CBLocation, bool> shouldDisplayRewardedVideo;
        public static event Action<CBLocation> didDisplayRewardedVideo;
        public static event Action<CBLocation> didDismissRewardedVideo;
        public static event Action<CBLocation> didCloseRewardedVideo;
#pragma warning disable 0067, 0414
        public static event Action<CBLocation> didClickRewardedVideo;   // never raised: nobody clicks
#pragma warning restore 0067, 0414
        public static event Action<CBLocation, int> didCompleteRewardedVideo;

        public static Chartboost CreateWithAppId(string appId, string appSignature)
        {
            if (_instance == null) _instance = new Chartboost();
            return _instance;
        }

        public static bool isInitialized()
        {
            return _instance != null;
        }

        public static void setAutoCacheAds(bool autoCacheAds)
        {
            _autoCache = autoCacheAds;
        }

        public static void setMediation(CBMediation mediator, string version) { }

        public static void setShouldRequestInterstitialsInFirstSession(bool shouldRequest) { }

        public static void setShouldPrefetchVideoContent(bool shouldPrefetch) { }

        public static bool hasRewardedVideo(CBLocation location)
        {
            return isInitialized() && location != null && _ready.ContainsKey(location);
        }

        // didCacheRewardedVideo when a video is ready here, else didFailToLoadRewardedVideo.
        public static void cacheRewardedVideo(CBLocation location)
        {
            if (hasRewardedVideo(location))
            {
                if (didCacheRewardedVideo != null) didCacheRewardedVideo(location);
            }
            else
            {
                Fail(location);
            }
        }

        // Shows the ready video if shouldDisplayRewardedVideo allows it: didDisplay, then
        // didComplete (when the video completes), didDismiss, didClose; with auto caching on, a new
        // cache is then asked for. With no video ready: didFailToLoadRewardedVideo.
        public static void showRewardedVideo(CBLocation location)
        {
            if (!hasRewardedVideo(location))
            {
                Fail(location);
                return;
            }
            if (shouldDisplayRewardedVideo != null)
            {
                foreach (Func<CBLocation, bool> ask in shouldDisplayRewardedVideo.GetInvocationList())
                {
                    if (!ask(location)) return;   // not shown; the video stays ready
                }
            }
            ReadyVideo video = _ready[location];
            _ready.Remove(location);
            if (didDisplayRewardedVideo != null) didDisplayRewardedVideo(location);
            if (video.completes && didCompleteRewardedVideo != null) didCompleteRewardedVideo(location, video.reward);
            if (didDismissRewardedVideo != null) didDismissRewardedVideo(location);
            if (didCloseRewardedVideo != null) didCloseRewardedVideo(location);
            if (_autoCache) cacheRewardedVideo(location);
        }

        static void Fail(CBLocation location)
        {
            CBImpressionError error = isInitialized() ? CBImpressionError.NoAdFound : CBImpressionError.SessionNotStarted;
            if (didFailToLoadRewardedVideo != null) didFailToLoadRewardedVideo(location, error);
        }

        // TEST-ONLY: makes one rewarded video ready at this location; showing it raises
        // didCompleteRewardedVideo(location, reward) when 'completes', else it closes unfinished.
        public static void SetReadyForTest(CBLocation location, bool completes, int reward = 1)
        {
            ReadyVideo video;
            video.completes = completes;
            video.reward = reward;
            _ready[location] = video;
        }

        // Engine hook for a fresh start: not initialised, nothing ready, no subscribers.
        public static void ResetStandIn()
        {
            _instance = null;
            _autoCache = false;
            _ready.Clear();
            didCacheRewardedVideo = null;
            didFailToLoadRewardedVideo = null;
            shouldDisplayRewardedVideo = null;
            didDisplayRewardedVideo = null;
            didDismissRewardedVideo = null;
            didCloseRewardedVideo = null;
            didClickRewardedVideo = null;
            didCompleteRewardedVideo = null;
        }
    }
}
