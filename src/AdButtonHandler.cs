/*
 * Hides its own button unless a rewarded video is ready, and on click asks the AppAds on the same
 * GameObject to play one. A finished view adds 100 coins, logs them and refreshes the coin label.
 * The button hides after any result.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdButtonHandler : MonoBehaviour {
	// Use this for initialization
	void Start () {
		checkVideoAvailable ();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void checkVideoAvailable(){
		if (!gameObject.GetComponent<AppAds> ().IsVideoReady ()) {
			gameObject.SetActive (false);
		}
	}

	public void OnWatch(){
		gameObject.GetComponent<AppAds> ().ShowVideoAd (adWatchSuccess, 3);
	}

	void adWatchSuccess(bool didSucceed){
		if (didSucceed) {
			Debug.Log ("[AdHandler] REWARD SUCCESS");
			SaveManager.Instance.AddCoins (100);
			AnalyticsManager.Instance.LogSessionCoins(100, (int)SessionCoinsType.Ads, GameManager.Instance.GetGameModeLevel());
			updateCoins ();
		} else {
			Debug.Log ("[AdHandler] REWARD FAILED");
		}
		gameObject.SetActive (false);
	}

	void updateCoins(){
		if(GameObject.Find("Canvas") != null && GameObject.Find("Canvas").transform.Find("UICoins").Find("Coins") != null) {
			// D6 pads the total to six digits, so 100 coins shows as 000100.
			GameObject.Find("Canvas").transform.Find("UICoins").Find("Coins").gameObject.GetComponent<Text>().text = SaveManager.Instance.GetCoins().ToString ("D6");
		}
	}
}
