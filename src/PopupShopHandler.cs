/*
 * Shows the coin shop pop-up, which displays the balance and credits coins from a rewarded video
 * or one of three packs without closing. Opening scales the Image in with LeanTween and logs a
 * shop-open event. Closing logs shop-close at once and destroys the pop-up after the 0.15-second
 * shrink.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupShopHandler : MonoBehaviour 
{
	private GameObject _image;
	private GameObject _coins;

	private void Awake()
	{
		_image = gameObject.transform.Find("Image").gameObject;
		_coins = _image.transform.Find("Coins").gameObject;
		updateCoins();
	}

	// Use this for initialization
	void Start() 
	{
		OpenPopup();
	}

	private void updateCoins()
	{
		_coins.GetComponent<Text>().text = SaveManager.Instance.GetCoins().ToString("D6");
		// Mirrors the balance onto the scene's Canvas/UICoins/Coins label, which requires any
		// Canvas found to have a UICoins child.
		if (GameObject.Find("Canvas") != null && GameObject.Find("Canvas").transform.Find("UICoins").Find("Coins") != null)
		{
			GameObject.Find("Canvas").transform.Find("UICoins").Find("Coins").gameObject.GetComponent<Text>().text = SaveManager.Instance.GetCoins().ToString("D6");
		}
	}
	
	// Update is called once per frame
	void Update() 
	{
	}

	public void OpenPopup()
	{
		checkVideoAvailable();

		_image.SetScale(0f, 0f, 0f);
		LeanTween.scale(_image, new Vector3(1f, 1f, 1f), 0.15f);
		
		AnalyticsManager.Instance.LogShopUp();
	}
	
	public void ClosePopup()
	{
		LeanTween.scale(_image, new Vector3(0f, 0f, 0f), 0.15f).setOnComplete(() => 
		                                                                       {
			Destroy(this.gameObject);
		});
		
		AnalyticsManager.Instance.LogShopDown();
	}

	public void OnCancel()
	{
		ClosePopup();
	}
	
	private void checkVideoAvailable()
	{
		// When no video is ready, the GameObject/Ads button is greyed out and its input is turned
		// off; the same is done after a failed ad.
		if(!gameObject.GetComponent<AppAds>().IsVideoReady())
		{
			_image.transform.Find ("GameObject").Find ("Ads").gameObject.GetComponent<Button>().interactable = false;
			_image.transform.Find ("GameObject").Find ("Ads").gameObject.GetComponent<Button>().enabled = false;
			_image.transform.Find ("GameObject").Find ("Ads").gameObject.GetComponent<GenericButton>().enabled = false;
			_image.transform.Find ("GameObject").Find ("Ads").gameObject.GetComponent<Image>().color = Color.gray;
			_image.transform.Find ("GameObject").Find ("Ads").Find ("Text").gameObject.GetComponent<Text>().text = "No\nads";
		}
	}

	public void OnWatch()
	{
		gameObject.GetComponent<AppAds>().ShowVideoAd(adWatchSuccess, 2);
	}

	private void adWatchSuccess(bool didSucceed)
	{
		// A watched ad adds 100 coins, logged as ad session coins, and refreshes both labels; the
		// shop stays open for further purchases.
		if(didSucceed)
		{
			Debug.Log("UNITY ADS SUCCESS");
			
			AnalyticsManager.Instance.LogSessionCoins(100, (int)SessionCoinsType.Ads, GameManager.Instance.GetGameModeLevel());
			
			SaveManager.Instance.AddCoins(100);
			updateCoins();
		}
		else
		{
			_image.transform.Find ("GameObject").Find ("Ads").gameObject.GetComponent<Button>().interactable = false;
			_image.transform.Find ("GameObject").Find ("Ads").gameObject.GetComponent<Button>().enabled = false;
			_image.transform.Find ("GameObject").Find ("Ads").gameObject.GetComponent<GenericButton>().enabled = false;
			_image.transform.Find ("GameObject").Find ("Ads").gameObject.GetComponent<Image>().color = Color.gray;
			_image.transform.Find ("GameObject").Find ("Ads").Find ("Text").gameObject.GetComponent<Text>().text = "No\nads";
		}
	}

	public void OnBuyPack1()
	{
		// Each pack credits its coin amount straight to the save, logs the purchase with the pack
		// id and amount, then refreshes the labels; packs 2 and 3 give 12000 and 50000.
		SaveManager.Instance.AddCoins(3000);
		AnalyticsManager.Instance.LogIAPBuy(AnalyticsManager.IAPPack1, 3000);

		updateCoins();
	}

	public void OnBuyPack2()
	{
		SaveManager.Instance.AddCoins(12000);
		AnalyticsManager.Instance.LogIAPBuy(AnalyticsManager.IAPPack2, 12000);

		updateCoins();
	}

	public void OnBuyPack3()
	{
		SaveManager.Instance.AddCoins(50000);
		AnalyticsManager.Instance.LogIAPBuy(AnalyticsManager.IAPPack3, 50000);

		updateCoins();
	}
}
