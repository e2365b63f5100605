/*
 * Sends gameplay and UI analytics hits through a GoogleAnalyticsV4 component, using one shared
 * lazily created instance. Every public logging call goes through Instance, which first makes sure
 * that component exists by finding or spawning it, and then builds an event or timing hit. Screen
 * and shop-popup durations are measured by storing Time.time when a screen or the popup opens and
 * sending the elapsed milliseconds when it closes. Alien sessions, alien upgrades, campaign
 * unlocks and watched ads also send a per-day activity event, where the day is counted from the
 * install time kept by SaveManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;


/*
 * This is the Analytics Manager
 */

public class AnalyticsManager {
    
    //Singleton instance
    private static AnalyticsManager _instance;
    /// <summary>
    /// Stays null until grabAnalyticsObject finds or creates the component; every logging method
    /// dereferences it without checking.
    /// </summary>
    private GoogleAnalyticsV4 _sdk = null;
    /// <summary>
    /// Time.time when the last screen duration was sent; because it starts at 0, the first duration
    /// is measured from the start of the game.
    /// </summary>
    private float _prevTime;
    /// <summary>
    /// Time.time when the shop popup last opened or closed, used by LogShopDown.
    /// </summary>
    private float _shopTime;
    
    //public vars
    public static string CatScreenDuration = "ScreenDuration";
    public static string CatButtonPress = "ButtonPress";
    public static string CatCoinsFromGame = "CoinsFromGame";
    public static string CatShopBuy = "ShopBuy";
    public static string CatIAPBuy = "IAPBuy";
    public static string CatPowerups = "Powerups";
    public static string CatRescues = "Rescues";
    public static string CatContinues = "Continues";
    public static string CatAlienStart = "AlienStart";
    public static string CatAlienDeath = "AlienDeath";
    public static string CatAlienEnd = "AlienEnd";
    public static string CatCampaignUnlock = "CampaignUnlocks";
    public static string CatWeekly = "WeeklyActivity";
    /// <summary>
    /// Prefixes ending in an underscore get a number appended, such as "DailyActivity_3" or
    /// "SectorUnlock_2".
    /// </summary>
    public static string CatDaily = "DailyActivity_";
    public static string CatButtonAds = "ButtonAds";
    public static string CatTotalAds = "TotalAds";
    public static string ActSectorUnlock = "SectorUnlock_";
    public static string ActLevelUnlock = "LevelUnlock_";
    public static string ActAds = "Ads";
    public static string ShopFreeCoins = "AdsCoins";
    public static string ShopSkipLevels = "SkipCoins";
    public static string LabelAds = "Ads";
    public static string LabelEndless = "Endless";
    public static string LabelCampaign = "Campaign";
    public static string LabelBoss = "Boss";
	public static string IAPPack1 = "IAPPack1";
	public static string IAPPack2 = "IAPPack2";
	public static string IAPPack3 = "IAPPack3";
    

    //private vars
    private string _currentScene = "";
    /// <summary>
    /// True between LogShopUp and LogShopDown, so that reopening the popup first closes the earlier
    /// timing.
    /// </summary>
    private bool _shopUp = false;

    //Main init
    public AnalyticsManager ()
    {
        Debug.Log("NEW ANALYTICS MANAGER");
    }

    /// <summary>
    /// Reuses a scene object named "GAv4" if one exists, and otherwise instantiates the UI/GAv4
    /// prefab from Resources.
    /// </summary>
    public void grabAnalyticsObject()
    {
        if (_sdk == null)
        {
            if (GameObject.Find("GAv4") != null)
            {
                _sdk = GameObject.Find("GAv4").GetComponent<GoogleAnalyticsV4>();
            }
            
            if (_sdk == null)
            {
                _sdk = ((GameObject)Object.Instantiate(Resources.Load("UI/GAv4"))).GetComponent<GoogleAnalyticsV4>();
                // Instantiate gives the clone a "(Clone)" suffix, so renaming it lets later
                // GameObject.Find calls locate it instead of spawning another copy.
                _sdk.name = "GAv4";
            }
        }
    }

    // Global Access point
    public static AnalyticsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AnalyticsManager();
                _instance.init();
            }
            // Runs on every access, not only the first, so a GAv4 object destroyed with a scene is
            // recreated before the next hit is sent.
            _instance.grabAnalyticsObject();

            return _instance;
        }
    }

    public void init ()
    {
    }

    /// <summary>
    /// Keeps only the text after the last slash, for example "Scenes/Menu/Main" becomes "Main";
    /// names without a slash are returned unchanged.
    /// </summary>
    private string splitName(string name)
    {
        if (name.Contains("/"))
        {
            string[] _sceneLevels = name.Split('/');
            return _sceneLevels[_sceneLevels.Length -1];
        }
        else
        {
            return name;
        }
    }

    public void LogScreenEnter (string name)
    {
        grabAnalyticsObject();
        
        // A different screen closes the current one first, which sends its duration and clears
        // _currentScene.
        if (name != _currentScene)
        {
            LogScreenExit(_currentScene);
        }

        _currentScene = splitName(name);

        _sdk.LogScreen(_currentScene);
        Debug.Log("[Analytics] " + _currentScene + " Log");
    }

    /// <summary>
    /// The name argument is not used for the hit, which always reports _currentScene; an empty
    /// _currentScene is filled from the active Unity scene so the timing still has a name.
    /// </summary>
    public void LogScreenExit(string name)
    {
        if (_currentScene == "")
        {
            //prob coming from the splash screen
             _currentScene = splitName(SceneManager.GetActiveScene().name);
            name = _currentScene;
        }

        logScreenDuration();
        _currentScene = "";
    }

    private void logScreenDuration()
    {
        // Reset on every call, so consecutive screen timings cover back-to-back spans: 2.5 s since
        // the last reset is sent as 2500 ms.
        float _diffTime = Time.time - _prevTime;
        _prevTime = Time.time;

        _sdk.LogTiming(new TimingHitBuilder().SetTimingCategory(CatScreenDuration).SetTimingInterval((long)(_diffTime *1000)).SetTimingName(_currentScene));
        
        Debug.Log("[Analytics] " + CatScreenDuration + " " + _currentScene + " > " + _diffTime);

    }

    /// <summary>
    /// Uses the literal category "ButtonPress" and the unsplit active scene name as the label,
    /// while the debug line shows the split scene name joined to the button name.
    /// </summary>
    public void LogButtonEvent (string name)
    {
        string _sceneName = splitName(SceneManager.GetActiveScene().name) + "_" + name;
        
        _sdk.LogEvent (new EventHitBuilder().SetEventCategory("ButtonPress").SetEventLabel(SceneManager.GetActiveScene().name).SetEventAction(name));
        
        Debug.Log("[Analytics] " + CatButtonPress + " > " + _sceneName);
    }

    public void LogAdEvent (string name)
    {
        return;
    }

    /// <summary>
    /// If the popup is already marked open, its timing is closed before the new open is recorded.
    /// </summary>
    public void LogShopUp()
    {
        if (_shopUp)
        {
            LogShopDown();
        }

        _sdk.LogScreen("ShopPopup");

        _shopUp = true;
        _shopTime = Time.time;
    }

    /// <summary>
    /// Sends the seconds since _shopTime as milliseconds under the timing name "ShopPopup".
    /// </summary>
    public void LogShopDown()
    {
        float _diffTime = Time.time - _shopTime;
        _shopTime = Time.time;

        _sdk.LogTiming(new TimingHitBuilder().SetTimingCategory(CatScreenDuration).SetTimingInterval((long)(_diffTime *1000)).SetTimingName("ShopPopup"));
        
        Debug.Log("[Analytics] " + CatScreenDuration + " " + _currentScene + " " + _diffTime);

        _shopUp = false;
    }

    /// <summary>
    /// sessionType indexes the list, 0 Endless, 1 Campaign, 2 Boss, 3 Ads; any other value throws
    /// ArgumentOutOfRangeException. The same number is also cast to GameMode for the debug text.
    /// </summary>
    public void LogSessionCoins (int coins, int sessionType, int level)
    {
        List<string> _sessionModes = new List<string>();
        _sessionModes.Add(LabelEndless);
        _sessionModes.Add(LabelCampaign);
        _sessionModes.Add (LabelBoss);
        _sessionModes.Add (LabelAds);

        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatCoinsFromGame).SetEventAction(_sessionModes[sessionType]).SetEventLabel(LevelsLabel(level)).SetEventValue(coins));

        Debug.Log("[Analytics] " + CatCoinsFromGame + " > " + (GameMode)sessionType + " > " + LevelsLabel(level) + " > " + coins);

    }

    public void LogShopBuy (string name, string label, int price)
    {
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatShopBuy).SetEventAction(name).SetEventLabel(label).SetEventValue(price));

        Debug.Log("[Analytics] " + CatShopBuy + " > " + name + " > " + price);
    }

    public void LogAlienBuy (string name, string label, int price)
    {
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatShopBuy).SetEventAction(name).SetEventLabel(label).SetEventValue(price));
        Debug.Log("[Analytics] " + CatShopBuy + " > " + name + " > " + label + " > " + price);
        logWeeklyActivityAlienUpgrade(name, label, price);
    }

    public void LogIAPBuy (string name, int price)
    {
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatIAPBuy).SetEventAction(name).SetEventValue(price));
        Debug.Log("[Analytics] " + CatIAPBuy + " " + name + " > " + price);
    }

    public void LogPowerup (string name, int level)
    {
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatPowerups).SetEventAction(name).SetEventLabel(LevelsLabel(level)));
        Debug.Log("[Analytics] " + CatPowerups + " > " + name + " > " + LevelsLabel(level));
    }

    public void LogPowerupAlien (string name, int level)
    {
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatRescues).SetEventAction(name).SetEventLabel(LevelsLabel(level)));
        Debug.Log("[Analytics] " + CatRescues + " > " + name + " > " + LevelsLabel(level));
    }


    /// <summary>
    /// Groups levels into bands of four ending on a multiple of four, for example level 5 gives
    /// ceil(5/4)=2, 2*4=8, so "5 - 8", and level 4 gives "1 - 4".
    /// </summary>
    public string LevelsLabel (int level)
    {
        string _returnLevel = "0";
        float _nearest = 4f;

        // Dividing by a float keeps the fraction so that CeilToInt can round up; integer division
        // would drop it first.
        int _newRange = (Mathf.CeilToInt((level / _nearest))) * (int)_nearest;

        // Level 0 and negative levels fall in bands such as "-3 - 0".
        _returnLevel = (_newRange - 3) + " - " + _newRange;
        return _returnLevel;
    }

    public void LogContinue (int cost, int sessionType, int level)
    {
        List<string> _sessionModes = new List<string>();
        _sessionModes.Add(LabelEndless);
        _sessionModes.Add(LabelCampaign);
        _sessionModes.Add (LabelBoss);
        _sessionModes.Add (LabelAds);
        // A zero-cost continue is reported under the Ads entry at index 3, whatever sessionType
        // was passed.
        if (cost == 0)
        {
            sessionType = 3;
        }

        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatContinues).SetEventAction(_sessionModes[sessionType]).SetEventLabel(LevelsLabel(level)).SetEventValue(cost));
        Debug.Log("[Analytics] " + CatContinues + " > " + _sessionModes[sessionType] + " > " + LevelsLabel(level));
    }

    /// <summary>
    /// Alien mode lists hold only Endless, Campaign and Boss, so sessionType must be 0 to 2 here.
    /// </summary>
    public void LogAlienStart (string name, int sessionType, int level)
    {
        List<string> _sessionModes = new List<string>();
        _sessionModes.Add(LabelEndless);
        _sessionModes.Add(LabelCampaign);
        _sessionModes.Add (LabelBoss);

        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatAlienStart).SetEventAction(name).SetEventLabel(_sessionModes[sessionType]).SetEventValue(level));
        // The second hit uses a category per alien name, with the mode as action and the level
        // band as label.
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatAlienStart + "_" + name).SetEventAction(_sessionModes[sessionType]).SetEventLabel(LevelsLabel(level)));
		Debug.Log("[Analytics] " + CatAlienStart + " > " + name + " > " + (GameMode)sessionType + " > " + level);
		Debug.Log("[Analytics] " + CatAlienStart + "_" + name + " > " + (GameMode)sessionType + " > " + LevelsLabel(level));

        // Also counts the session toward today's activity.
        logWeeklyActivityAlienSession(name, sessionType, level);
    }

    public void LogAlienEnd (string name, int sessionType, int level)
    {
        List<string> _sessionModes = new List<string>();
        _sessionModes.Add(LabelEndless);
        _sessionModes.Add(LabelCampaign);
        _sessionModes.Add (LabelBoss);

        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatAlienEnd).SetEventAction(name).SetEventLabel(_sessionModes[sessionType]).SetEventValue(level));
         _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatAlienEnd + "_" + name).SetEventAction(_sessionModes[sessionType]).SetEventLabel(LevelsLabel(level)));
        Debug.Log("[Analytics] " + CatAlienEnd + " > " + name + " > " + (GameMode)sessionType + " > " + level);
        Debug.Log("[Analytics] " + CatAlienEnd + "_" + name + " > " + (GameMode)sessionType + " > " + LevelsLabel(level));
    }

    /// <summary>
    /// Sends three hits: death by cause with the raw level as value, plus per-alien cause and
    /// per-alien mode breakdowns labelled by level band.
    /// </summary>
    public void LogAlienDeath (string name, string cause, int sessionType, int level)
    {
        List<string> _sessionModes = new List<string>();
        _sessionModes.Add(LabelEndless);
        _sessionModes.Add(LabelCampaign);
        _sessionModes.Add (LabelBoss);

        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatAlienDeath).SetEventAction(name).SetEventLabel(cause).SetEventValue(level));
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatAlienDeath + "Cause_" + name).SetEventAction(cause).SetEventLabel(LevelsLabel(level)));
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatAlienDeath + "Mode_" + name).SetEventAction(_sessionModes[sessionType]).SetEventLabel(LevelsLabel(level)));
        Debug.Log("[Analytics] " + CatAlienDeath + " > " + name + " > " + cause + " > " + level);
        Debug.Log("[Analytics] " + CatAlienDeath + "Cause_" + name + " > " + cause + " > " + LevelsLabel(level));
        Debug.Log("[Analytics] " + CatAlienDeath + "Mode_" + name + " > " + _sessionModes[sessionType] + " > " + LevelsLabel(level));
    }

    /// <summary>
    /// Sector and level are appended to their prefixes, for example sector 2 and level 7 become
    /// "SectorUnlock_2" and "LevelUnlock_7".
    /// </summary>
    public void LogCampaignUnlock (int sector, int level)
    {
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatCampaignUnlock).SetEventAction(ActSectorUnlock + sector).SetEventLabel(ActLevelUnlock + level));
        logWeeklyActivityCampaignUnlock(sector, level);

        Debug.Log("[Analytics] " + CatCampaignUnlock + " > " + ActSectorUnlock + sector + " > " + ActLevelUnlock + level);
    }

    /// <summary>
    /// Counts the install day as day 1: a whole-day difference of 0 returns 1, and 2 returns 3.
    /// </summary>
    private int dayDifference()
    {
        System.DateTime _installTime = SaveManager.Instance.GetInstallTime();
        System.DateTime _now = System.DateTime.Today;
        System.TimeSpan _diffTime = _now - _installTime;
        int _difference = _diffTime.Days + 1;

        return _difference;
    }

    /// <summary>
    /// Sends a shared "WeeklyActivity" hit whose action names the day, such as "DailyActivity_3".
    /// </summary>
    private void logWeeklyActivity()
    {
        int _difference = dayDifference();
        
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatWeekly).SetEventAction(CatDaily + _difference));
        Debug.Log("[Analytics] " + CatWeekly + " > " + CatDaily + _difference);
    }

    /// <summary>
    /// After the shared weekly hit, sends two hits under that day's own category: mode by level
    /// band, and alien name by mode.
    /// </summary>
    private void logWeeklyActivityAlienSession (string name, int sessionType, int level)
    {
        logWeeklyActivity();
        
        int _difference = dayDifference();
        
        List<string> _sessionModes = new List<string>();
        _sessionModes.Add(LabelEndless);
        _sessionModes.Add(LabelCampaign);
        _sessionModes.Add (LabelBoss);

        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatDaily + _difference).SetEventAction(_sessionModes[sessionType]).SetEventLabel(LevelsLabel(level)));
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatDaily + _difference).SetEventAction(name).SetEventLabel(_sessionModes[sessionType]));
        Debug.Log("[Analytics] " + CatDaily + _difference + " > " + name + " > " + _sessionModes[sessionType] + " > " + LevelsLabel(level));
    }

    /// <summary>
    /// Mirrors the alien purchase under the day's category, keeping the price as the event value.
    /// </summary>
    private void logWeeklyActivityAlienUpgrade(string name, string label, int price)
    {
        logWeeklyActivity();
        
        int _difference = dayDifference();
        
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatDaily + _difference).SetEventAction(name).SetEventLabel(label).SetEventValue(price));
        Debug.Log("[Analytics] " + CatDaily + _difference + " > " + name + " > " + label + " > " + price);
    }

    /// <summary>
    /// Mirrors the campaign unlock under the day's category.
    /// </summary>
    private void logWeeklyActivityCampaignUnlock(int sector, int level)
    {
        logWeeklyActivity();
        
        int _difference = dayDifference();
        
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatDaily + _difference).SetEventAction(ActSectorUnlock + sector).SetEventLabel(ActLevelUnlock + level));

        Debug.Log("[Analytics] " + CatDaily + _difference + " > " + ActSectorUnlock + sector + " > " + ActLevelUnlock + level);
    }

    /// <summary>
    /// Counts every ad view, labelled by provider, regardless of where the ad was shown.
    /// </summary>
    private void logTotalAds(string provider)
    {
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatTotalAds).SetEventAction(ActAds).SetEventLabel(provider));
    }

    /// <summary>
    /// Shared by the three public ad methods, so each watched ad sends the total, the weekly and
    /// the daily hit before its own placement event.
    /// </summary>
    private void logWeeklyActivityAds(string provider)
    {
        logTotalAds(provider);
        logWeeklyActivity();
        
        int _difference = dayDifference();
        
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatDaily + _difference).SetEventAction(ActAds).SetEventLabel(provider));
    }

    /// <summary>
    /// The placement event is filed under Continues, with action Ads and the provider as label.
    /// </summary>
    public void LogContinueAds(string provider)
    {
        logWeeklyActivityAds(provider);
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatContinues).SetEventAction(ActAds).SetEventLabel(provider));
    }

    /// <summary>
    /// The placement event is filed under ButtonAds.
    /// </summary>
    public void LogButtonAds(string provider)
    {
        logWeeklyActivityAds(provider);
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatButtonAds).SetEventAction(ActAds).SetEventLabel(provider));
    }

    /// <summary>
    /// The placement event for ads in the shop is filed under the IAPBuy category, with Ads as the
    /// action.
    /// </summary>
    public void LogShopAds(string provider)
    {
        logWeeklyActivityAds(provider);
        _sdk.LogEvent(new EventHitBuilder().SetEventCategory(CatIAPBuy).SetEventAction(ActAds).SetEventLabel(provider));
    }
}
