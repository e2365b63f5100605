/*
 * Runs the level pop-up for one saga map sector. Opening it rings that sector's node on the map
 * and marks each level button unlocked or locked against the sector's last unlocked level. The
 * first time a sector is opened, it also saves a flag and shows a one-off briefing dialog. A level
 * button then calls LoadLevel, which starts the campaign game for the stored sector and chosen
 * level.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//
//  LevelSelectHandler.cs
//
//  Handles the main menu button to select levels
//
public class LevelSelectHandler : MonoBehaviour
{
	SagaMapHandler _sagaMap = null;
	int _sector = 0;
	int _level = 0;	
	/// <summary>
	/// Highest unlocked level number in the current sector; each button's number is compared with
	/// it.
	/// </summary>
	int _lastLevel = 1;
	
	// Use this for initialization
	void Start()
	{
		_sagaMap = GameObject.Find("Map").GetComponent<SagaMapHandler>();
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}

	public void PopUpLevels(int i)
	{
		_sector = i;
		gameObject.SetActive(true);

		_lastLevel = SagaMapManager.Instance.Sectors[i - 1].lastLevel;
		// This object may stay inactive until this method activates it, so Start may not have run
		// yet and the lookup is repeated here.
		if(_sagaMap == null)
		{
			_sagaMap = GameObject.Find("Map").GetComponent<SagaMapHandler>();
		}
		_sagaMap.SelectNode(i);

		// GetComponentsInChildren returns every descendant plus Levels itself, so the parent check
		// keeps only the direct children of Levels.
		Transform[] levels = gameObject.transform.Find("Levels").gameObject.GetComponentsInChildren<Transform>();
		foreach (Transform child in levels)
		{
			if(child.parent == gameObject.transform.Find("Levels"))
			{
				LevelButtonHandler button = child.gameObject.GetComponent<LevelButtonHandler>();			
				if(button != null)
				{
					button.Sector = _sector;
					// The characters from index 5 onward are parsed as the level number. With
					// _lastLevel = 2, buttons 1 and 2 show stars and 3 onward are locked. A name
					// with no number there makes int.Parse throw.
					string levelNumber = child.gameObject.name.Substring(5);
					if(int.Parse(levelNumber) <= _lastLevel)
					{
						button.UpdateStars();
					}
					else
					{
						button.LockStars();
					}
				}
			}
		}

		// The entry is copied out, flagged and stored back before saving, which keeps the change
		// even if SectorData is a value type.
		if( SagaMapManager.Instance.Sectors[i-1].didDialog == false )
		{
			SagaMapManager.SectorData data = SagaMapManager.Instance.Sectors[i-1];
			data.didDialog = true;
			SagaMapManager.Instance.Sectors[i-1] = data;
			SagaMapManager.Instance.SaveSectors();
			
			// The lines are in sector order and picked with i-1, so the five entries cover sectors
			// 1 to 5. Random.Range(1, 6) with int arguments excludes 6, so portrait 1 to 5 is
			// chosen.
			List<string> textList = new List<string>();
			textList.Add("Break out your allies and fight your way to freedom!");
			textList.Add("Humans have been trying to reverse engineer your technology. Make them pay!");
			textList.Add("They’re building a facility to imprison more of your people. Show them no mercy!");
			textList.Add("You’ve uncovered their attempts to strengthen their armies. Destroy their hopes of winning the war!");
			textList.Add("Time to bring the battle to their leaders. Today is your independence day!");
			DialogManager.Instance.CreateDialog(gameObject.transform.parent.gameObject, "UI/Dialog/alienguy_ex" + Random.Range(1, 6), textList[i-1]);
		}
	}

	public void PopDown()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// _sector comes from the most recent PopUpLevels call.
	/// </summary>
	public void LoadLevel(int i)
	{
		_level = i;
		GameManager.Instance.StartNewCampaignGame(_sector, _level);
	}
}
