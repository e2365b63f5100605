/*
 * Holds a prioritised list of ad handlers, created once on the first Start or IsVideoReady.
 * ShowVideoAd plays a video from the first ready handler. It turns that handler's Result into a
 * bool for the caller and logs the view under a category chosen by type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AppAds : MonoBehaviour
{
    private List<AdHandler> _videoAdHandlers = null;

    private int attempts = 0;

    // Use this for initialization
    void Start()
    {
        initVideoAds();
    }

    private void initVideoAds()
    {
        // The null check lets IsVideoReady run before Start without building a second set of
        // handlers.
        if (_videoAdHandlers == null)
        {
            _videoAdHandlers = new List<AdHandler>();
            _videoAdHandlers.Add(new AdHandlerUnityAds());
            _videoAdHandlers.Add(new AdHandlerAdMob(gameObject));
            _videoAdHandlers.Add(new AdHandlerChartboost(gameObject));

            foreach (AdHandler adHandler in _videoAdHandlers)
            {
                adHandler.Load();
            }
        }
    }

    public void ShowVideoAd(Action<bool> callback, int type)
    {
        // A null callback returns before any handler is checked or shown.
        if (callback == null)
        {
            return;
        }

        // Otherwise, we are assuming ads are existing, so lets proceed to check them
        AdHandler chosenHandler = null;
        // List order is priority. If Unity Ads is not ready but AdMob is, Unity Ads gets Reload,
        // AdMob shows, and Chartboost is not checked.
        foreach (AdHandler handler in _videoAdHandlers)
        {
            if (handler.IsReady())
            {
                UnityEngine.Debug.Log("[AdHandler] " + handler.Name() + " is ready!");
                chosenHandler = handler;
                break;
            }

            UnityEngine.Debug.Log("[AdHandler] " + handler.Name() + " is not ready!");
            handler.Reload();
        }

        // If a chosen handler exists, lets try to play the video
        if (chosenHandler != null)
        {
            chosenHandler.Show(result => {
                if (result == AdHandler.Result.SUCCESS)
                {
                    callback(true);
                    
                    // Type 1 logs a continue, 2 a shop and 3 a button view. Other values log
                    // nothing but still pass true to the callback.
                    if(type == 1) { AnalyticsManager.Instance.LogContinueAds(chosenHandler.Name()); }
                    else if(type == 2) { AnalyticsManager.Instance.LogShopAds(chosenHandler.Name()); }
                    else if(type == 3) { AnalyticsManager.Instance.LogButtonAds(chosenHandler.Name()); }
                }
                else
                {
                    callback(false);
                }
            });

            return;
        }

        // Otherwise, we must have not found the correct handlers
        UnityEngine.Debug.Log("[AdHandler] No Rewarded Videos to Show");
    }

    public bool IsVideoReady()
    {
        initVideoAds();

        bool isReady = false;
        // Every handler is queried even after one is ready, so each AdMob or Chartboost IsReady
        // call can also start a load.
        foreach (AdHandler adHandler in _videoAdHandlers)
        {
            isReady = (isReady || adHandler.IsReady());
            UnityEngine.Debug.Log("[AdHander] " + adHandler.Name() + " IsReady? " + adHandler.IsReady());
        }

        return isReady;
    }
}
