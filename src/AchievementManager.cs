/*
 * Keeps a fixed set of achievements keyed by id, each with a progress count and parallel lists of
 * tier thresholds and coin rewards. The first use of Instance builds the set and then overlays
 * progress loaded from SaveManager. AddAchievementCounter raises progress, adds a tier's coins to
 * a pending total when progress lands exactly on that tier, and slides in a shared on-screen
 * notice. SaveAchievements writes every progress value back, pays the pending coins and clears
 * them. Because AchievementData is a struct, each edit is made on a copy and written back into the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AchievementManager
{
	/// <summary>
	/// A value type: a copy taken from the dictionary does not change the stored entry until it is
	/// assigned back. The tiers and rewards lists are references, so copies share them.
	/// </summary>
	public struct AchievementData
	{
		public string id;

		public string name;

		public string description;

		public string icon;

		/// <summary>
		/// Thresholds are read in list order. rewards[j] is the coin payout for tiers[j], so both
		/// lists need the same length.
		/// </summary>
		public List<int> tiers;

		public List<int> rewards;

		public int progress;

		public bool hidden;

		/// <summary>
		/// Each call replaces the list rather than appending to it, so calling it twice keeps only
		/// the second set of values.
		/// </summary>
		public void initTiers(params int[] ints)
		{
			tiers = new List<int>();
			tiers.AddRange(ints);
		}

		public void initRewards(params int[] ints)
		{
			rewards = new List<int>();
			rewards.AddRange(ints);
		}

		/// <summary>
		/// Returns the first tier not yet reached, or the last tier once all are reached. Both lists
		/// must be non-empty.
		/// </summary>
		public int nearestTier()
		{
			for (int i = 0; i < tiers.Count; i++)
			{
				if (progress < tiers[i])
				{
					return tiers[i];
				}
			}
			return tiers[tiers.Count - 1];
		}
	}

	private static AchievementManager _instance;

	/// <summary>
	/// Keys are the same strings as each entry's id field.
	/// </summary>
	private Dictionary<string, AchievementData> _achievements;

	/// <summary>
	/// Coins earned since the last SaveAchievements. Both init and SaveAchievements reset it to
	/// zero.
	/// </summary>
	private int _pendingRewards;
        
	public AchievementManager()
	{
            Debug.Log("NEW ACHIEVEMENT MANAGER");
	}

	/// <summary>
	/// Returns the manager's own dictionary, so callers see later progress changes and any edit
	/// they make changes the manager.
	/// </summary>
	public Dictionary<string, AchievementData> GetAchievements()
	{
		return _achievements;
	}

	public static AchievementManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new AchievementManager();
				_instance.init();
			}
			return _instance;
		}
	}

	/// <summary>
	/// initAchievements must run first, because loadAchievements walks the dictionary it builds.
	/// Calling init again rebuilds from saved data and drops any unsaved progress and pending
	/// coins.
	/// </summary>
	public void init()
	{
		initAchievements();
		loadAchievements();
		_pendingRewards = 0;
	}

	private void initAchievements()
	{
		// Dictionary.Add throws on a repeated id, so every id below must be distinct.
		_achievements = new Dictionary<string, AchievementData>();
		AchievementData achievementData = new AchievementData();
		achievementData.id = "Eliminate";
		achievementData.name = "Eliminate Enemies";
		achievementData.description = "A lot of enemies.";
		achievementData.icon = "UI/Version4/ui_achievement_icon_unlocked";
		achievementData.initTiers(150, 300);
		achievementData.initRewards(250, 500);
		achievementData.hidden = false;
		_achievements.Add(achievementData.id, achievementData);
		achievementData = new AchievementData();
		achievementData.id = "CollectCivs";
		achievementData.name = "Abduct Civilians";
		achievementData.description = "Don't kill them.";
		achievementData.icon = "UI/Version4/ui_achievement_icon_unlocked";
		achievementData.initTiers(75, 150);
		achievementData.initRewards(100, 250);
		achievementData.hidden = false;
		_achievements.Add(achievementData.id, achievementData);
		achievementData = new AchievementData();
		achievementData.id = "DestroyObjects";
		achievementData.name = "Destroy Destructibles";
		achievementData.description = "Property damage.";
		achievementData.icon = "UI/Version4/ui_achievement_icon_unlocked";
		achievementData.initTiers(250, 500);
		achievementData.initRewards(250, 500);
		achievementData.hidden = false;
		_achievements.Add(achievementData.id, achievementData);
		achievementData = new AchievementData();
		achievementData.id = "PickUpgrades";
		achievementData.name = "Alien UP";
		achievementData.description = "Upgrade complete.";
		achievementData.icon = "UI/Version4/ui_achievement_icon_unlocked";
		achievementData.initTiers(50, 100);
		achievementData.initRewards(250, 500);
		achievementData.hidden = false;
		_achievements.Add(achievementData.id, achievementData);
		achievementData = new AchievementData();
		achievementData.id = "PickMods";
		achievementData.name = "Fire At Will";
		achievementData.description = "HEAAVVYY MACHINE GUN!!";
		achievementData.icon = "UI/Version4/ui_achievement_icon_unlocked";
		achievementData.initTiers(50, 100);
		achievementData.initRewards(250, 500);
		achievementData.hidden = false;
		_achievements.Add(achievementData.id, achievementData);
		achievementData = new AchievementData();
		achievementData.id = "ClearStages";
		achievementData.name = "Clear Stages";
		achievementData.description = "'Still having fun?";
		achievementData.icon = "UI/Version4/ui_achievement_icon_unlocked";
		achievementData.initTiers(100, 200);
		achievementData.initRewards(250, 500);
		achievementData.hidden = false;
		_achievements.Add(achievementData.id, achievementData);
		achievementData = new AchievementData();
		achievementData.id = "BossKill";
		achievementData.name = "Defeat the Bosses";
		achievementData.description = "If you can.";
		achievementData.icon = "UI/Version4/ui_achievement_icon_unlocked";
		achievementData.initTiers(10, 25);
		achievementData.initRewards(250, 500);
		achievementData.hidden = false;
		_achievements.Add(achievementData.id, achievementData);
	}

	private void loadAchievements()
	{
		// Updated copies go into a new dictionary because assigning to _achievements while the
		// foreach runs would break its enumerator.
		Dictionary<string, AchievementData> loaded = new Dictionary<string, AchievementData>();
		foreach (KeyValuePair<string, AchievementData> achievement in _achievements)
		{
			AchievementData value = achievement.Value;
			value.progress = SaveManager.Instance.LoadAchievementProgress(achievement.Value.id);
			loaded.Add(achievement.Key, value);
		}
		_achievements = loaded;
	}

	public void SaveAchievements()
	{
		foreach (KeyValuePair<string, AchievementData> achievement in _achievements)
		{
			SaveManager.Instance.SaveAchievementProgress(achievement.Value.id, achievement.Value.progress);
		}
		// AddCoins is called even with zero, but analytics is logged only for a positive amount.
		// The reset afterwards stops a second save from paying the same coins again.
		SaveManager.Instance.AddCoins(_pendingRewards);
		if (_pendingRewards > 0)
		{
			AnalyticsManager.Instance.LogSessionCoins(_pendingRewards, (int)GameManager.Instance.Mode, GameManager.Instance.GetGameModeLevel());
		}
		_pendingRewards = 0;
	}

	public void AddAchievementCounter(string id, int i)
	{
		// Throws KeyNotFoundException for an id that is not in the set. The modified copy is
		// stored back before the tier check.
		AchievementData value = _achievements[id];
		value.progress += i;
		_achievements[id] = value;
		bool reachedTier = false;
		for (int j = 0; j < value.tiers.Count; j++)
		{
			// A tier counts only on an exact match. With steps of 1, each tier pays once; a step
			// that passes over a tier without equalling it adds nothing.
			if (value.progress == value.tiers[j])
			{
				reachedTier = true;
				_pendingRewards += value.rewards[j];
				break;
			}
		}
		// For Eliminate (tiers 150, 300): progress 20 shows a notice, and 300 shows one only
		// through reachedTier because 300 is not below the last tier. Progress 310 shows none.
		bool progressNotice = value.progress % 10 == 0 && value.progress < value.tiers[value.tiers.Count - 1];
		if (progressNotice || reachedTier)
		{
			popNotif(id, reachedTier);
		}
	}

	/// <summary>
	/// The prefab must have children named Name, Description, Icon, Coins, CoinsBG, Bar and
	/// Progress. If one is missing, Transform.Find returns null and the member access throws.
	/// </summary>
	public void UpdatePrefab(GameObject pref, string id)
	{
		AchievementData achievementData = _achievements[id];
		pref.transform.Find("Name").GetComponent<Text>().text = achievementData.name;
		pref.transform.Find("Description").GetComponent<Text>().text = achievementData.description;
		pref.transform.Find("Icon").GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite(achievementData.icon);
		for (int i = 0; i < achievementData.tiers.Count; i++)
		{
			// Shows the first tier not yet reached. At 75/150 the bar is half full. The shared notice
			// may last have shown a finished achievement, so its coin background and bar colour
			// come back.
			if (achievementData.progress < achievementData.tiers[i])
			{
				pref.transform.Find("Coins").GetComponent<Text>().text = "" + achievementData.rewards[i];
				pref.transform.Find("CoinsBG").gameObject.SetActive(true);
				GOMacros.SetColor(pref.transform.Find("Bar").gameObject, 255, 255, 255, 255);
				pref.transform.Find("Progress").GetComponent<Text>().text = "" + achievementData.progress + "/" + achievementData.tiers[i];
				GOMacros.SetScale(pref.transform.Find("Bar").gameObject, (float)achievementData.progress / (float)achievementData.tiers[i], 1f, 1f);
				break;
			}
			// Reached only when progress is at or past every tier, since an unmet tier breaks the
			// loop first. At 320 of 300, the text reads 300/300 and the bar is full and green.
			if (i == achievementData.tiers.Count - 1)
			{
				pref.transform.Find("Coins").GetComponent<Text>().text = "";
				pref.transform.Find("CoinsBG").gameObject.SetActive(false);
				int shownProgress = Mathf.Min(achievementData.progress, achievementData.tiers[i]);
				pref.transform.Find("Progress").GetComponent<Text>().text = "" + shownProgress + "/" + achievementData.tiers[i];
				GOMacros.SetScale(pref.transform.Find("Bar").gameObject, 1f, 1f, 1f);
				GOMacros.SetColor(pref.transform.Find("Bar").gameObject, 0, 255, 0, 255);
			}
		}
	}

	private void popNotif(string id, bool didAchieve)
	{
		// Snaps the notice to y 55 and slides it to y -55 in 0.33 s. The second tween starts at
		// the same time but waits 3.33 s before sliding it back to 55.
		GameObject notif = GameObject.Find("CanvasUI").transform.Find("AchievementNotif").gameObject;
		if (notif != null)
		{
			Vector2 anchoredPosition = notif.GetComponent<RectTransform>().anchoredPosition;
			anchoredPosition.y = 55f;
			notif.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
			LeanTween.move(notif.GetComponent<RectTransform>(), new Vector3(190f, -55f, 0f), 0.33f);
			LeanTween.move(notif.GetComponent<RectTransform>(), new Vector3(190f, 55f, 0f), 0.33f).setDelay(3.33f);
			UpdatePrefab(notif, id);
			notif.SetActive(true);
			if (didAchieve)
			{
				// The unlocked banner is hidden after 3.33 s, the same delay as the notice's
				// return tween.
				GameObject achieve = GameObject.Find("CanvasUI").transform.Find("AchievementUnlocked").gameObject;
				achieve.SetActive(true);
				LeanTween.delayedCall(3.33f, () => {
					achieve.SetActive(false);
				});
			}
		}
	}
}
