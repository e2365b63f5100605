/*
 * Keeps saga-mode progress for five sectors of ten levels each, read from PlayerPrefs when the
 * lazily built singleton is first reached. initSectors reads every field under keys made by
 * sectorKey and levelKey, then marks sector 1 level 1 unlocked in memory only. SaveSectors writes
 * the in-memory list back under the same keys. ResetSectors and UnlockSectors write fixed values
 * straight to PlayerPrefs and then reload, so unsaved in-memory changes are lost. SelfDestruct
 * clears the singleton so the next Instance access rebuilds from stored values.
 */
using UnityEngine;
using System.Collections.Generic;

public class SagaMapManager {
	private static SagaMapManager _instance;
	public List<SectorData> Sectors;

	private string LAST_SECTOR = "LAST_SECTOR";
	public int LastSector;

	
	public SagaMapManager() {
		Debug.Log("NEW SAGA MANAGER");
	}
	
	public static SagaMapManager Instance {
		get  { 
			if (_instance == null)  { 
				_instance = new SagaMapManager();
				// init runs right after construction, so Sectors is filled before any caller gets
				// the instance.
				_instance.init(); 
			}
			
			return _instance; 
		}
	}


	public void SelfDestruct() {
		_instance = null;
	}
	
	public void init () {
		initSectors();
	}

	private void initSectors() {
		// Falls back to sector 1 when no value was ever saved.
		LastSector = PlayerPrefs.GetInt(LAST_SECTOR,1);

		Sectors = new List<SectorData>();
		for(int i = 0; i < 5; i++) {
			SectorData S = new SectorData();
			S.index = i+1;
			S.unlocked = (PlayerPrefs.GetInt(sectorKey(S.index, "UNLOCKED"),0) == 1);
			S.didDialog = (PlayerPrefs.GetInt(sectorKey(S.index, "DIALOG"),0) == 1);
			S.levels = new List<LevelData>();
			for (int j = 0; j < 10; j ++) {
				LevelData L = new LevelData();
				L.index = j + 1;
				L.score = PlayerPrefs.GetInt(levelKey(S.index, L.index, "SCORE"), 0);
				L.stars = PlayerPrefs.GetInt(levelKey(S.index, L.index, "STARS"), 0);
				L.time = PlayerPrefs.GetFloat(levelKey(S.index, L.index, "TIME"), 0);
				L.unlocked = (PlayerPrefs.GetInt(levelKey(S.index, L.index, "UNLOCKED"), 0) == 1);
				L.didDialog = (PlayerPrefs.GetInt(levelKey(S.index, L.index, "DIALOG"), 0) == 1);

				S.levels.Add(L);
			}
			// A sector that was never saved starts at level 1.
			S.lastLevel = PlayerPrefs.GetInt(sectorKey(S.index, "LASTLEVEL"),1);

			Sectors.Add (S);

		}

		//first sector and first level are always unlocked
		SectorData S0 = Sectors[0];
		S0.unlocked = true;

		LevelData L0 = S0.levels[0];
		L0.unlocked = true;

		// Both types are structs, so S0 and L0 are copies and the unlocks reach the list only
		// through these assignments; levels is a list reference shared by the copy and Sectors[0].
		Sectors[0] = S0;
		Sectors[0].levels[0] = L0;
	}

	/// <summary>
	/// Produces keys such as SECTOR_2_UNLOCKED; levelKey gives LEVEL_2_7_STARS, with 1-based sector
	/// and level numbers.
	/// </summary>
	private string sectorKey(int s, string field) {
		return "SECTOR_" + s + "_" + field;
	}
	private string levelKey(int s, int i, string field) {
		return "LEVEL_" + s + "_" + i + "_" + field;
	}
	/// <summary>
	/// Booleans are stored as 1 or 0; the loops expect the five sectors of ten levels that
	/// initSectors builds.
	/// </summary>
	public void SaveSectors() {
		PlayerPrefs.SetInt(LAST_SECTOR,LastSector);
		for (int i = 0; i < 5; i++) {
			SectorData S = Sectors[i];
			PlayerPrefs.SetInt(sectorKey(S.index, "UNLOCKED"), (S.unlocked) ? 1 : 0);
			PlayerPrefs.SetInt(sectorKey(S.index, "LASTLEVEL"), S.lastLevel);
			PlayerPrefs.SetInt(sectorKey(S.index, "DIALOG"), (S.didDialog) ? 1 : 0);
			for (int j = 0; j < 10; j ++) {
				LevelData L = S.levels[j];
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "SCORE"), L.score);
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "STARS"), L.stars);
				PlayerPrefs.SetFloat(levelKey(S.index, L.index, "TIME"), L.time);
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "UNLOCKED"), (L.unlocked) ? 1 : 0);
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "DIALOG"), (L.didDialog) ? 1 : 0);
			}
		}
	}

	public void ResetSectors() {
		PlayerPrefs.SetInt(LAST_SECTOR,1);
		for(int i = 0; i < 5; i++) {
			SectorData S = Sectors[i];
			PlayerPrefs.SetInt(sectorKey(S.index, "UNLOCKED"), 0);
			PlayerPrefs.SetInt(sectorKey(S.index, "LASTLEVEL"), 1);
			PlayerPrefs.SetInt(sectorKey(S.index, "DIALOG"), 0);
			for (int j = 0; j < 10; j ++) {
				LevelData L = S.levels[j];
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "SCORE"), 0);
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "STARS"), 0);
				PlayerPrefs.SetFloat(levelKey(S.index, L.index, "TIME"), 0);
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "UNLOCKED"), 0);
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "DIALOG"), 0);
			}
		}
		// Rereads the zeroed keys; sector 1 level 1 comes back unlocked in memory only.
		initSectors();
	}

	public void UnlockSectors() {
		PlayerPrefs.SetInt(LAST_SECTOR,5);
		for(int i = 0; i < 5; i++) {
			SectorData S = Sectors[i];
			PlayerPrefs.SetInt(sectorKey(S.index, "UNLOCKED"), 1);
			PlayerPrefs.SetInt(sectorKey(S.index, "LASTLEVEL"), 10);
			PlayerPrefs.SetInt(sectorKey(S.index, "DIALOG"), 0);
			for (int j = 0; j < 10; j ++) {
				LevelData L = S.levels[j];
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "SCORE"), 0);
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "STARS"), 0);
				PlayerPrefs.SetFloat(levelKey(S.index, L.index, "TIME"), 0);
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "UNLOCKED"), 1);
				PlayerPrefs.SetInt(levelKey(S.index, L.index, "DIALOG"), 0);
			}
		}
		// Reload picks up LAST_SECTOR 5 and every unlock just written.
		initSectors();
	}

	/// <summary>
	/// i is the 0-based list index; stars 3, 3, 2 plus seven zeros total 8, and 8 / 10 = 0.8 floors
	/// to 0.
	/// </summary>
	public int SectorAverageStars(int i) {
		//get the average number of stars of the sector
		float total = 0;
		SectorData S = Sectors[i];
		for (int j = 0; j < 10; j ++) {
			LevelData L = S.levels[j];
			total += L.stars;
		}

		int avg = Mathf.FloorToInt(total / 10);
		return avg;
	}
	
	public struct SectorData {
		public int index;
		public bool unlocked;
		public List<LevelData> levels;
		public int lastLevel;
		public bool didDialog;

	}

	public struct LevelData {
		public int index;
		public int stars;
		public int score;
		public float time;
		public bool unlocked;
		public bool didDialog;

		/// <summary>
		/// Keeps the higher score: with 500 stored, 400 leaves 500. Calling it on a struct copy
		/// taken from levels changes only that copy until it is written back.
		/// </summary>
		public void setHighScore(int s) {
			if (s > score)
				score = s;
		}



	}
}
