/*
 * Three AdHandler subclasses put the Unity Ads, AdMob and Chartboost SDKs behind one interface for
 * readiness, loading, showing and naming. Show reports SUCCESS, FAILED or CANCELLED to a callback.
 * AdMob and Chartboost each add a delegate component to a given GameObject. That component
 * subscribes to SDK events and calls the handler's OnAdComplete, which passes the callback stored
 * by Show to its result. Unity Ads carries the callback inside the show-options closure. On AdMob
 * and Chartboost, asking IsReady also requests a video when none is loaded.
 */
using System;
using UnityEngine;

public class AdHandlerAdMob : AdHandler
{
    /// <summary>
    /// Set by Show, then read and cleared by OnAdComplete.
    /// </summary>
    private static System.Action<AdHandler.Result> _adCallback = null;

    private AdMobDelegate _delegateBehavior = null;

    /// <summary>
    /// Handler is linked before Initialize, because Initialize subscribes to SDK events whose
    /// reward handler calls back through it.
    /// </summary>
    public AdHandlerAdMob(GameObject obj) : base()
    {
        _delegateBehavior = obj.AddComponent<AdMobDelegate>();
        _delegateBehavior.Handler = this;
        _delegateBehavior.Initialize();
    }

    /// <summary>
    /// Nothing to set up here; SDK setup happens per instance in the constructor.
    /// </summary>
    public static void Initialize()
    {
    }

    /// <summary>
    /// Calls Load first, so a false answer still starts a request. The returned value reflects only
    /// what is loaded now, so a request started here will not make this call return true.
    /// </summary>
    public override bool IsReady()
    {
        Load();
        return _delegateBehavior.HasRewardedVideo();
    }

    public override void Load()
    {
        // A request is made only when no video is loaded.
        if (!_delegateBehavior.HasRewardedVideo())
        {
            _delegateBehavior.Load();
        }
    }

    public override void Reload()
    {
        Load();
    }

    public override void Show(System.Action<AdHandler.Result> callback)
    {
        // Stored before the readiness check because the reward event comes back asynchronously and
        // is routed to the last callback passed in. It is shared by every AppAds, since each one's
        // delegate hears the SDK's one reward event, and is used once.
        _adCallback = callback;
        if (!IsReady())
        {
            if (_adCallback != null)
            {
                _adCallback(Result.FAILED);
                UnityEngine.Debug.Log("[AdHandler] AdMob Failed to Show");
            }
            return;
        }

        _delegateBehavior.Show();
    }

    public override string Name()
    {
        return "AdMob";
    }

    /// <summary>
    /// The callback is cleared before it is invoked. A callback that starts another Show therefore
    /// keeps its newly stored callback, and a repeated reward event finds null and does nothing.
    /// </summary>
    public void OnAdComplete(AdHandler.Result res)
    {
        System.Action<AdHandler.Result> callback = _adCallback;
        _adCallback = null;
        if (callback != null)
        {
            callback(res);
        }
    }
}

/// <summary>
/// Follows the same pattern as AdHandlerAdMob, with its own static callback and a
/// ChartboostDelegate component.
/// </summary>
public class AdHandlerChartboost : AdHandler
{
    private static System.Action<AdHandler.Result> _adCallback = null;

    private ChartboostDelegate _delegateBehavior = null;

    public AdHandlerChartboost(GameObject obj) : base()
    {
        _delegateBehavior = obj.AddComponent<ChartboostDelegate>();
        _delegateBehavior.Handler = this;
        _delegateBehavior.Initialize();
    }

    public static void Initialize()
    {
    }

    public override bool IsReady()
    {
        Load();
        return _delegateBehavior.HasRewardedVideo();
    }

    public override void Load()
    {
        if (!_delegateBehavior.HasRewardedVideo())
        {
            UnityEngine.Debug.Log("[AdHandler] Chartboost Trying to Cache Video");
            // Asks Chartboost to cache a rewarded video at the delegate's one location.
            _delegateBehavior.RegisterLoad();
        }
    }

    public override void Reload()
    {
        Load();
    }

    public override void Show(System.Action<AdHandler.Result> callback)
    {
        _adCallback = callback;
        if (!IsReady())
        {
            if (_adCallback != null)
            {
                _adCallback(Result.FAILED);
                UnityEngine.Debug.Log("[AdHandler] Chartboost Failed to Show");
            }
            return;
        }

        UnityEngine.Debug.Log("[AdHandler] Chartboost Showing");
        _delegateBehavior.RegisterShow();
    }

    public override string Name()
    {
        return "Chartboost";
    }

    /// <summary>
    /// Takes no result because ChartboostDelegate calls it only from the completion event, so it
    /// always reports SUCCESS.
    /// </summary>
    public void OnAdComplete()
    {
        System.Action<AdHandler.Result> callback = _adCallback;
        _adCallback = null;
        if (callback != null)
        {
            callback(Result.SUCCESS);
        }
    }
}

/// <summary>
/// Has no delegate component and no static callback; each Show captures its own callback in a
/// closure.
/// </summary>
public class AdHandlerUnityAds : AdHandler
{
    public AdHandlerUnityAds() : base()
    {
    }

    /// <summary>
    /// Initializes the SDK once with the Android game ID; on an unsupported platform or when
    /// already initialized it only logs.
    /// </summary>
    public static void Initialize()
    {
        if (UnityEngine.Advertisements.Advertisement.isSupported)
        {
            string gameId = null;
            gameId = AppAdsSettings.AndroidIDUnity;
            if (!UnityEngine.Advertisements.Advertisement.isInitialized)
            {
                // The second argument, test mode, is off, so real ads are served.
                UnityEngine.Advertisements.Advertisement.Initialize(gameId, false);
                UnityEngine.Debug.Log("[AdHandler] UNITY ADS INITIALIZED");
            }
            else
            {
                UnityEngine.Debug.Log("[AdHandler]  UNITY ADS ALREADY INITIALIZED");
            }
        }
        else
        {
            UnityEngine.Debug.Log("[AdHandler] UNITY ADS NOT SUPPORTED");
        }
    }

    /// <summary>
    /// Readiness covers only the rewarded zone named in AppAdsSettings.
    /// </summary>
    public override bool IsReady()
    {
        return UnityEngine.Advertisements.Advertisement.IsReady(AppAdsSettings.RewardedZoneIdUnity);
    }

    /// <summary>
    /// Nothing to do here, because readiness is read straight from the SDK.
    /// </summary>
    public override void Load()
    {
    }

    public override void Reload()
    {
    }

    public override void Show(System.Action<AdHandler.Result> callback)
    {
        if (!IsReady())
        {
            if (callback != null)
            {
                callback(Result.FAILED);
            }
            UnityEngine.Debug.Log("[AdHandler] UNITY ADS Failed to Show");
            return;
        }

        // The closure keeps this call's callback, so each show reports to its own caller.
        UnityEngine.Advertisements.ShowOptions options = new UnityEngine.Advertisements.ShowOptions
        {
            resultCallback = result => {
                OnFinishAd(result, callback);
            }
        };

        UnityEngine.Debug.Log("[AdHandler] UNITY ADS Showing");
        UnityEngine.Advertisements.Advertisement.Show(AppAdsSettings.RewardedZoneIdUnity, options);
    }

    public override string Name()
    {
        return "UnityAds";
    }

    /// <summary>
    /// Maps Finished to SUCCESS, Skipped to CANCELLED and Failed to FAILED. Any other value, or a
    /// null callback, makes no call.
    /// </summary>
    private void OnFinishAd(UnityEngine.Advertisements.ShowResult result, System.Action<AdHandler.Result> callback)
    {
        if (callback != null)
        {
            if (result == UnityEngine.Advertisements.ShowResult.Failed)
            {
                callback(Result.FAILED);
                UnityEngine.Debug.Log("[AdHandler] UNITY ADS Failed");
            }
            else if (result == UnityEngine.Advertisements.ShowResult.Finished)
            {
                callback(Result.SUCCESS);
                UnityEngine.Debug.Log("[AdHandler] UNITY ADS Success");
            }
            else if (result == UnityEngine.Advertisements.ShowResult.Skipped)
            {
                callback(Result.CANCELLED);
                UnityEngine.Debug.Log("[AdHandler] UNITY ADS Cancelled");
            }
        }
    }
}

/// <summary>
/// Shared contract the AppAds list iterates over; Name labels log lines and analytics events.
/// </summary>
public abstract class AdHandler
{
    public enum Result
    {
        SUCCESS,
        FAILED,
        CANCELLED
    }

    public abstract bool IsReady();

    public abstract void Load();

    public abstract void Reload();

    public abstract void Show(System.Action<AdHandler.Result> callback);

    public abstract string Name();
}
