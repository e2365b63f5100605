/*
 * Static ad-network IDs, signatures, AdMob ad units and Unity zone names. AdHandlerUnityAds,
 * AdMobDelegate and ChartboostDelegate read the Android entries and the rewarded zone name.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppAdsSettings
{
    public static string AndroidIDUnity = "YOUR_UNITY_ADS_ANDROID_GAME_ID";
    public static string IOSIDUnity = "YOUR_UNITY_ADS_IOS_GAME_ID";

    public static string DefaultZoneIdUnity = "video";
    public static string RewardedZoneIdUnity = "rewardedVideo";

    public static string AndroidIDChartboost = "YOUR_CHARTBOOST_ANDROID_APP_ID";
    public static string IOSIDChartboost = "YOUR_CHARTBOOST_IOS_APP_ID";

    public static string AndroidSignatureChartboost = "YOUR_CHARTBOOST_ANDROID_APP_SIGNATURE";
    public static string IOSSignatureChartboost = "YOUR_CHARTBOOST_IOS_APP_SIGNATURE";

    public static string AndroidIDAdMob = "YOUR_ADMOB_ANDROID_APP_ID";
    public static string IOSIDAdMob = "YOUR_ADMOB_IOS_APP_ID";

    public static string AndroidAdUnitIDAdMob = "YOUR_ADMOB_ANDROID_AD_UNIT_ID";
    public static string IOSAdUnitIDAdMob = "YOUR_ADMOB_IOS_AD_UNIT_ID";
}
