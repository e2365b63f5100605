/*
 * Drives a character info panel: it shows a unit's name, description and lock state, fills the
 * upgrade rows with levels and prices, and spends coins through SaveManager on upgrades and unit
 * unlocks. SetInfo and SetUpgrades both record the selected unit in _currentIndex, and
 * ResetUpgrades, DoUpgradeUnitSlot, unlockFromUpgrades and DoBuyUnitUnlock act on that stored
 * index, so one of the first two must run before the others. After each purchase or reset, the
 * coin label is rewritten from the saved total and the upgrade rows are redrawn. After an unlock
 * or a reset, the character scroller is also told to refresh its lock markers.
 */
using UnityEngine;

public class CharInfoHandler : MonoBehaviour {
    /// <summary>
    /// Unit currently shown. It starts at 0 and changes only in SetInfo, for a listed unit, and in
    /// SetUpgrades.
    /// </summary>
    private int _currentIndex;

	// Use this for initialization
	void Start () {
        
        // The coin count is zero-padded to six digits by the D6 format, so 1234 shows as 001234;
        // the same format is used after every coin change below.
        GameObject Canvas = GameObject.Find("Canvas");
        GameObject coins = Canvas.transform.Find("UICoins").Find("Coins").gameObject;
        coins.GetComponent<UnityEngine.UI.Text>().text = SaveManager.Instance.GetCoins().ToString("D6");
    }

    // Update is called once per frame
    void Update () {
	
	}

    /// <summary>
    /// Fills in the name, the description and the three action buttons for the unit at index.
    /// </summary>
    public void SetInfo(int index)
    {
        // A Transform converts to false when Find returns null, so a panel lacking either child is
        // skipped entirely.
        if (gameObject.transform.Find("NameBg") && gameObject.transform.Find("Description"))
        {
            UnityEngine.UI.Text Name = gameObject.transform.Find("NameBg").Find("Name").GetComponent<UnityEngine.UI.Text>();
            UnityEngine.UI.Text Desc = gameObject.transform.Find("Description").gameObject.GetComponent<UnityEngine.UI.Text>();
			GameObject upgrades = gameObject.transform.Find("Image").Find("UpgradesButton").gameObject;
			GameObject play = gameObject.transform.Find("Image").Find("PlayButton").gameObject;
			GameObject unlock = gameObject.transform.Find("Image").Find("UnlockButton").gameObject;

			// A unit gets real details only if it exists in CharData and is listed in
			// WebDemoCharacters; anything else falls to the placeholder branch.
			if (index < SaveManager.Instance.CharData.Count &&
				GameManager.WebDemoCharacters.Contains(index))
			{
				SaveManager.CharacterData data = SaveManager.Instance.CharData[index];
				int alienCost = SaveManager.Instance.GetAlienPrice();

				// Set character name
				Name.text = data.name;

				// Set character description
				Desc.text = data.description;
				// Best fit lets the description shrink down to size 2 or grow up to size 24 to
				// fill its box.
				Desc.resizeTextForBestFit = true;
				Desc.resizeTextMinSize = 2;
				Desc.resizeTextMaxSize = 24;
				// The justify component is replaced with a new instance. Destroy only takes effect
				// at the end of the frame, so both components are attached for that frame.
				Destroy (Desc.gameObject.GetComponent<UITextJustify>());
				Desc.gameObject.AddComponent<UITextJustify> ();

				// Now trigger stuff based on whether unlocked
				// get sector for the unit
				int sectorIndex = Mathf.Max(0, index-1);
				// A unit maps to the sector before it, clamped into the sector list: index 0 and 1
				// both use sector 0, index 3 uses sector 2, and an index past the end uses the
				// last sector.
				sectorIndex = Mathf.Min (SagaMapManager.Instance.Sectors.Count - 1, sectorIndex);

				// The sector counts as complete when its level at position 9 has at least one
				// star, so every sector needs at least ten levels for this lookup.
				bool isSectorUnlocked = SagaMapManager.Instance.Sectors [sectorIndex].levels [9].stars > 0;

				// Have to unlock?
				if (SaveManager.Instance.GetUnitUnlocked (index) || isSectorUnlocked)
				{
					// Either a saved unlock or a completed sector makes the unit playable, which
					// shows upgrades and play and hides unlock.
					upgrades.SetActive (true);
					play.SetActive (true);
					unlock.SetActive (false);
				} else {
					// Set up unlock panel
					upgrades.SetActive (false);
					play.SetActive (false);
					unlock.SetActive (true);

					// What is sector requirement?
					if (index <= SagaMapManager.Instance.Sectors.Count) {
						// The text uses the unit index itself, so unit 3 reads "Complete Sector 3
						// or"; it is set only while the index does not exceed the sector count.
						unlock.transform.Find ("Sector").GetComponent<UnityEngine.UI.Text> ().text = "Complete Sector " + index + " or";
					}
					// Last unit, possibly - shouldn't get here
					else {
						unlock.transform.Find ("Sector").GetComponent<UnityEngine.UI.Text> ().text = "";
					}
					// This is the same GetAlienPrice value that DoBuyUnitUnlock charges.
					unlock.transform.Find ("Price").GetComponent<UnityEngine.UI.Text> ().text = "Unlock for " + alienCost;
				}
				// Keep track of current information
				this._currentIndex = index;
			} 
			// index is invalid
			else {
				// Units that are out of range or not enabled for the demo are masked with all
				// buttons hidden, and _currentIndex keeps its previous value.
				Name.text = "???";
				Desc.text = "CLASSIFIED";

				upgrades.SetActive (false);
				play.SetActive (false);
				unlock.SetActive (false);
			}
        }
    }

	/// <summary>
	/// Resets upgrade slots 0 to 6 of the current unit and relocks it, then refreshes the coin
	/// label, the upgrade rows and the scroller's lock markers.
	/// </summary>
	public void ResetUpgrades ()
	{
		// Clears all upgrades for the current unit
		SaveManager.Instance.ResetUpgradeForUnit(_currentIndex, 0);
		SaveManager.Instance.ResetUpgradeForUnit(_currentIndex, 1);
		SaveManager.Instance.ResetUpgradeForUnit(_currentIndex, 2);
		SaveManager.Instance.ResetUpgradeForUnit(_currentIndex, 3);
		SaveManager.Instance.ResetUpgradeForUnit(_currentIndex, 4);
		SaveManager.Instance.ResetUpgradeForUnit(_currentIndex, 5);
		SaveManager.Instance.ResetUpgradeForUnit(_currentIndex, 6);

		SaveManager.Instance.SetUnitUnlocked (_currentIndex, false);

		// In web demo mode, coins are lowered by 999999 and then raised by 2000, and the unit is
		// unlocked again right after being locked.
		if (GameManager.WebDemoMode) {
			SaveManager.Instance.AddCoins(-999999);

			SaveManager.Instance.AddCoins(2000);
			SaveManager.Instance.SetUnitUnlocked (_currentIndex, true);
		}

		GameObject coins_go = GameObject.Find("Canvas").transform.Find("UICoins").Find("Coins").gameObject;
		coins_go.GetComponent<UnityEngine.UI.Text>().text = SaveManager.Instance.GetCoins().ToString("D6");
		// The index is unchanged here, so SetUpgrades does not snap the scroll view back to its
		// first row.
		SetUpgrades (_currentIndex);

		var charScroller = GameObject.Find("Canvas").transform.Find("Character Scroller").Find("Scroll View").gameObject;
		CharacterScrollerHandler handler = charScroller.GetComponent<CharacterScrollerHandler>();
		handler.UpdateLocked ();
	}

    /// <summary>
    /// Price grows linearly with level as 50 × (1 + 2 × level): level 0 costs 50, level 2 costs 250
    /// and level 4 costs 450.
    /// </summary>
    int getUpgradePrice(int level)
    {
        int startingPrice = 50;
		int levelPrice = 1 + (level * 2);
        return startingPrice * levelPrice;
    }

    /// <summary>
    /// Redraws every upgrade row of the unit at index. Each row is found by the name "Upgrade" plus
    /// the upgrade's own index, and nothing happens if there is no Scroll View child.
    /// </summary>
    public void SetUpgrades(int index)
    {
        if (gameObject.transform.Find("Scroll View") == null)
            return;

		// Resets scroll view to 0 when the unit changes
		if (this._currentIndex != index)
		{
			// This comparison has to run before _currentIndex is overwritten below, because it
			// spots a change of unit by comparing against the old value.
			gameObject.transform.Find ("Scroll View").gameObject.GetComponent<ScrollFilmLayer> ().SnapToIndex (0);
		}
        // Keep index up to date
        _currentIndex = index;

		// For each upgrade, adapts
		SaveManager.CharacterData data = SaveManager.Instance.CharData[_currentIndex];

		// Check if unit is locked or not
		if (GameManager.WebDemoCharacters.Contains(_currentIndex)) 
		{
			// Demo-listed units show full upgrade details; the else branch masks every row.
			foreach(SaveManager.UpgradeData upgrade in data.upgrades)
			{
                GameObject upgradeObj = gameObject.transform.Find("Scroll View").Find("Viewport").Find("Content").Find("Upgrade" + upgrade.index).gameObject;

				// Set name, description, level image and count and image
				upgradeObj.transform.Find("Name").gameObject.GetComponent<UnityEngine.UI.Text>().text = upgrade.name;
				upgradeObj.transform.Find("Description").gameObject.GetComponent<UnityEngine.UI.Text>().text = upgrade.description;
				upgradeObj.transform.Find("Image").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite> (upgrade.icon);
				upgradeObj.transform.Find("Image").gameObject.GetComponent<UnityEngine.UI.Image>().SetNativeSize ();

				// The saved level is capped at 5 because the level bar has five pips, named 1 to
				// 5.
				int level = SaveManager.Instance.GetUpgradeForUnit(_currentIndex, upgrade.index);
                level = Mathf.Min(level, 5);

				if (upgrade.unique)
				{
					upgradeObj.transform.Find("Levels").Find("Unique").gameObject.SetActive(true);
					upgradeObj.transform.Find("Levels").Find("Image").gameObject.SetActive(false);
				}
				else
				{
					upgradeObj.transform.Find("Levels").Find("Image").gameObject.SetActive(true);
					upgradeObj.transform.Find("Levels").Find("Image").Find("1").gameObject.SetActive(true);
					upgradeObj.transform.Find("Levels").Find("Image").Find("2").gameObject.SetActive(true);
					upgradeObj.transform.Find("Levels").Find("Image").Find("3").gameObject.SetActive(true);
					upgradeObj.transform.Find("Levels").Find("Image").Find("4").gameObject.SetActive(true);
					upgradeObj.transform.Find("Levels").Find("Image").Find("5").gameObject.SetActive(true);

					// Pips 1 to level get the filled sprite and the rest get the empty one. At
					// level 3, pips 1 to 3 are filled and pips 4 and 5 are empty.
					for (int i = 1; i < level + 1; i++)
					{
						upgradeObj.transform.Find ("Levels").Find ("Image").Find (i.ToString ()).gameObject.GetComponent<UnityEngine.UI.Image> ().sprite = Resources.Load<Sprite>("UI/Version6/ui_progress_bar");
					}
					for (int i = level + 1; i < 6; i++)
					{
						upgradeObj.transform.Find ("Levels").Find ("Image").Find (i.ToString ()).gameObject.GetComponent<UnityEngine.UI.Image> ().sprite = Resources.Load<Sprite>("UI/Version6/ui_progress_bar_empty");
					}

					upgradeObj.transform.Find("Levels").Find("Unique").gameObject.SetActive(false);
				}

                // The button first shows the listed price; for a levelled upgrade that is not
                // maxed, the text is overwritten below with getUpgradePrice.
                int nextPrice = upgrade.price;

                GameObject upgradeBtnObj = upgradeObj.transform.Find("BuyUpgrade").gameObject;
                // Or is unit unlocked?
				if (SaveManager.Instance.GetUnitUnlocked (_currentIndex))
				{
					upgradeBtnObj.transform.Find ("Text").gameObject.GetComponent<UnityEngine.UI.Text> ().text = nextPrice.ToString ();

					// A unique upgrade is maxed once it is bought at all, and a levelled one at
					// level 5 or above. A maxed button stays visible but cannot be clicked, and it
					// shows MAX.
					if ((upgrade.unique == true && level > 0) || (upgrade.unique == false && level > 4))
					{
						upgradeBtnObj.transform.Find("Max").gameObject.GetComponent<UnityEngine.UI.Text>().text = "MAX";

						upgradeBtnObj.SetActive(true);
						upgradeBtnObj.GetComponent<UnityEngine.UI.Button>().interactable = false;
						upgradeBtnObj.SetColor(255, 255, 255, 255);

						upgradeBtnObj.transform.Find("Max").gameObject.SetActive(true);
						upgradeBtnObj.transform.Find("Text").gameObject.SetActive(false);
						upgradeBtnObj.transform.Find("Image").gameObject.SetActive(false);
					}
					else
					{
						upgradeBtnObj.SetActive(true);
						upgradeBtnObj.GetComponent<UnityEngine.UI.Button>().interactable = true;
						upgradeBtnObj.SetColor(255, 255, 255, 255);

						upgradeBtnObj.transform.Find("Max").gameObject.SetActive(false);
						upgradeBtnObj.transform.Find("Text").gameObject.SetActive(true);
						upgradeBtnObj.transform.Find("Image").gameObject.SetActive(true);

						if (upgrade.unique == false)
						{
                            upgradeBtnObj.transform.Find ("Text").gameObject.GetComponent<UnityEngine.UI.Text> ().text = getUpgradePrice(level).ToString() ;
						}
					}
				}
				else
				{
					// For a locked unit, each button reads UNLOCK? and stays clickable;
					// DoUpgradeUnitSlot turns that click into the unlock prompt.
					upgradeBtnObj.transform.Find("Max").gameObject.GetComponent<UnityEngine.UI.Text>().text = "UNLOCK?";

					upgradeBtnObj.SetActive(true);
					upgradeBtnObj.GetComponent<UnityEngine.UI.Button>().interactable = true;
					upgradeBtnObj.SetColor(255, 255, 255, 255);

					upgradeBtnObj.transform.Find("Max").gameObject.SetActive(true);
					upgradeBtnObj.transform.Find("Text").gameObject.SetActive(false);
					upgradeBtnObj.transform.Find("Image").gameObject.SetActive(false);
				}
			}
		}
		// Units are locked, so make upgrade blank
		else 
		{
			// Masked rows get placeholder text and a help icon, and their level displays and buy
			// button are hidden.
			foreach(SaveManager.UpgradeData upgrade in data.upgrades)
			{
                GameObject upgradeObj = gameObject.transform.Find("Scroll View").Find("Viewport").Find("Content").Find("Upgrade" + upgrade.index).gameObject;

				upgradeObj.transform.Find("Name").gameObject.GetComponent<UnityEngine.UI.Text>().text = "???";
				upgradeObj.transform.Find("Description").gameObject.GetComponent<UnityEngine.UI.Text>().text = "CLASSIFIED";
				upgradeObj.transform.Find("Image").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("UI/Version6/img_help");
				upgradeObj.transform.Find("Image").gameObject.GetComponent<UnityEngine.UI.Image>().SetNativeSize ();

				int level = SaveManager.Instance.GetUpgradeForUnit(_currentIndex, upgrade.index);
                level = Mathf.Min(level, 5);

				upgradeObj.transform.Find("Levels").Find("Unique").gameObject.SetActive(false);
				upgradeObj.transform.Find("Levels").Find("Image").gameObject.SetActive(false);

				int nextPrice = upgrade.price;

				GameObject upgradeBtnObj = upgradeObj.transform.Find("BuyUpgrade").gameObject;
                upgradeBtnObj.SetActive(false);
			}
		}
    }

    /// <summary>
    /// Buys one level of upgrade slot index for the current unit, or opens the unlock prompt while
    /// the unit is locked. The slot is looked up by its position in the upgrades list.
    /// </summary>
    public void DoUpgradeUnitSlot(int index)
    {
		if (!SaveManager.Instance.GetUnitUnlocked (_currentIndex))
		{
			this.unlockFromUpgrades ();
			return;
		}

        int level = SaveManager.Instance.GetUpgradeForUnit(_currentIndex, index);
        int coins = SaveManager.Instance.GetCoins();
        
        GameObject Canvas = GameObject.Find("Canvas");
        SaveManager.CharacterData chardata = SaveManager.Instance.CharData[_currentIndex];
        SaveManager.UpgradeData upgrade = SaveManager.Instance.CharData[_currentIndex].upgrades[index];

        // A levelled upgrade costs according to its current level, while a unique one always costs
        // its listed price.
        int nextPrice = getUpgradePrice(level);
        // Override for unique items (which need to be full price to unlock
        if (upgrade.unique)
        {
            nextPrice = upgrade.price;
        }

        // And check if it's affordable
        if (coins >= nextPrice )
        {
            SaveManager.Instance.AddUpgradeForUnit(_currentIndex, index);
            SaveManager.Instance.AddCoins(-nextPrice);

            AnalyticsManager.Instance.LogAlienBuy(chardata.name, upgrade.name, nextPrice);

            GameObject coins_go = Canvas.transform.Find("UICoins").Find("Coins").gameObject;
            coins_go.GetComponent<UnityEngine.UI.Text>().text = SaveManager.Instance.GetCoins().ToString("D6");

            SetUpgrades(_currentIndex);
        }
        else {
            // Add coins
            GameObject.Find("Main Camera").GetComponent<UISceneHandler>().BuyCoins();
        }
    }

	/// <summary>
	/// Shows a confirmation popup offering the current unit at the alien price. Confirming calls
	/// DoBuyUnitUnlock, and the cancel callback is null.
	/// </summary>
	void unlockFromUpgrades ()
	{
        SaveManager.CharacterData chardata = SaveManager.Instance.CharData[_currentIndex];
        int alienCost = SaveManager.Instance.GetAlienPrice();
		GameObject confirmPopup = (GameObject) Instantiate(AssetManager.Instance.Load ("UI/Popup/PopupConfirm"), Vector3.zero, new Quaternion());

		// Passing false keeps the popup's local position, rotation and scale as they are under the
		// new parent.
		confirmPopup.transform.SetParent (GameObject.Find ("CanvasTransition").transform, false);
		confirmPopup.GetComponent<PopupConfirmHandler>().SetText ("Unlock Alien", "Would you like to unlock this Alien for " + alienCost + " coins?");

		confirmPopup.GetComponent<PopupConfirmHandler> ().SetCallBacks (DoBuyUnitUnlock, null);
	}

	/// <summary>
	/// The balance is checked again when the popup is confirmed, rather than only when the popup
	/// was opened.
	/// </summary>
	public void DoBuyUnitUnlock()
	{
		int coins = SaveManager.Instance.GetCoins();
        
        GameObject Canvas = GameObject.Find("Canvas");
		SaveManager.CharacterData chardata = SaveManager.Instance.CharData[_currentIndex];

        int alienCost = SaveManager.Instance.GetAlienPrice();

        if (coins >= alienCost)
        {
			// Log transaction
			AnalyticsManager.Instance.LogAlienBuy(chardata.name, "Unlock", alienCost);

            // Remove coins
            SaveManager.Instance.BuyAlienUnlock();

			// Unlock
			SaveManager.Instance.SetUnitUnlocked(_currentIndex, true);

			// First update coins
			GameObject coins_go = Canvas.transform.Find("UICoins").Find("Coins").gameObject;
			coins_go.GetComponent<UnityEngine.UI.Text>().text = SaveManager.Instance.GetCoins().ToString("D6");

            // Update language and unlocked/locked
            SetInfo(_currentIndex);
			// SetInfo runs first so the unlock button is swapped for play and upgrades before
			// SetUpgrades redraws the rows.
			SetUpgrades(_currentIndex);

			// Update locked/unlocked
			var charScroller = GameObject.Find("Canvas").transform.Find("Character Scroller").Find("Scroll View").gameObject;
			CharacterScrollerHandler handler = charScroller.GetComponent<CharacterScrollerHandler>();
			handler.UpdateLocked ();
        }
        else {
            // Add coins
            GameObject.Find("Main Camera").GetComponent<UISceneHandler>().BuyCoins();
        }
	}
}
