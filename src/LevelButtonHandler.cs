/*
 * Shows one level button on the sector pop-up, either unlocked with its earned stars filled in or
 * locked behind the "Lock" child. LevelSelectHandler sets Sector and picks which of the two public
 * methods to call.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//
//  LevelButtonHandler.cs
//
public class LevelButtonHandler : MonoBehaviour
{
	/// <summary>
	/// These are one-based sector and level numbers: UpdateStars subtracts one from each to index
	/// SagaMapManager's lists, so a value of 0 would index -1.
	/// </summary>
	public int Sector = 0;
	public int Level = 0;
	
	// Use this for initialization
	void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}

	public void UpdateStars()
	{
		string path = GameManager.Instance.GetCampaignPath(Sector, Level);
		SagaMapManager.SectorData sector = SagaMapManager.Instance.Sectors[Sector-1];
		SagaMapManager.LevelData level = sector.levels[Level - 1];

		// The unlocked look is restored first, because this same button may have been locked by
		// LockStars during an earlier pop-up.
		gameObject.transform.Find("1").gameObject.SetActive(true);
		gameObject.transform.Find("2").gameObject.SetActive(true);
		gameObject.transform.Find("3").gameObject.SetActive(true);
		gameObject.transform.Find("Lock").gameObject.SetActive(false);
		
		// All three stars are reset to empty so filled stars from another sector don't linger. The
		// loop then fills the first level.stars of them; for example, stars = 2 fills "1" and "2"
		// and leaves "3" empty.
		gameObject.transform.Find("1").gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Map/asset_star_empty");
		gameObject.transform.Find("2").gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Map/asset_star_empty");
		gameObject.transform.Find("3").gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Map/asset_star_empty");

		for(int i = 0; i < level.stars; i++)
		{
			string idx = "" + (i+1);
			gameObject.transform.Find(idx).gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Map/asset_star_full");
		}

		gameObject.GetComponent<Button>().interactable = true;
		Debug.Log(path);
	}

	/// <summary>
	/// Disabling the button as well as hiding the stars keeps a locked level from being started.
	/// </summary>
	public void LockStars()
	{
		gameObject.transform.Find("1").gameObject.SetActive(false);
		gameObject.transform.Find("2").gameObject.SetActive(false);
		gameObject.transform.Find("3").gameObject.SetActive(false);
		gameObject.transform.Find("Lock").gameObject.SetActive(true);
		gameObject.GetComponent<Button>().interactable = false;
	}
}
