/*
 * Shows a pop-up that offers to continue play, either by watching a video ad or by paying 100
 * coins, and scales its Image in and out with LeanTween. SetCallBacks supplies the confirm and
 * cancel actions. Awake clears them, so SetCallBacks must be called after instantiation and before
 * Start for the web demo path in OpenPopup to see them. Each way out shrinks the Image, runs the
 * confirm or cancel callback, then destroys the pop-up.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupContinueHandler : MonoBehaviour 
{
	private GameObject _image;
	private GameObject _coins;

	private System.Action _confirmCallback;
	private System.Action _cancelCallback;
	// Set once the continue is paid, so a second tap while the popup shrinks pays nothing more.
	private bool _paid;

	private void Awake()
	{
		_image = gameObject.transform.Find("Image").gameObject;
		_coins = _image.transform.Find("Coins").gameObject;

		updateCoins();

		_confirmCallback = null;
		_cancelCallback = null;
	}

	// Use this for initialization
	void Start() 
	{
		OpenPopup();
	}
	
	// Update is called once per frame
	void Update() 
	{
	}

	private void updateCoins()
	{
		// "D6" zero-pads to six digits, e.g. 1234 shows as 001234; the scene's Canvas/Coins label,
		// when present, is kept in step.
		_coins.GetComponent<Text>().text = SaveManager.Instance.GetCoins().ToString("D6");
		if (GameObject.Find("Canvas") != null && GameObject.Find("Canvas").transform.Find("Coins") != null)
		{
			GameObject.Find("Canvas").transform.Find("Coins").gameObject.GetComponent<Text>().text = SaveManager.Instance.GetCoins().ToString("D6");
		}
	}

	public void OpenPopup()
	{
		// In web demo mode the pop-up is dismissed at once as a cancel, with no animation.
		if(GameManager.WebDemoMode)
		{
			if(_cancelCallback != null)
			{
				_cancelCallback();
			}
			Destroy(this.gameObject);
		}
		else
		{
			checkVideoAvailable();

			updateCoins();

			_image.SetScale(0f, 0f, 0f);
			LeanTween.scale(_image, new Vector3(1f, 1f, 1f), 0.15f);
		}
	}

	public void ClosePopup()
	{
		LeanTween.scale(_image, new Vector3(0f, 0f, 0f), 0.15f).setOnComplete(() => 
		                                                                       {
			if(_cancelCallback != null)
			{
				_cancelCallback();
			}
			Destroy(this.gameObject);
		});
	}

	public void OnCancel()
	{
		ClosePopup();
	}

	private void checkVideoAvailable()
	{
		// When no video is ready, the Ads button is greyed out, its input is turned off and its
		// label is replaced.
		if(!gameObject.GetComponent<AppAds>().IsVideoReady())
		{
			_image.transform.Find ("Ads").gameObject.GetComponent<Button>().interactable = false;
			_image.transform.Find ("Ads").gameObject.GetComponent<Button>().enabled = false;
			_image.transform.Find ("Ads").gameObject.GetComponent<GenericButton>().enabled = false;
			_image.transform.Find ("Ads").gameObject.GetComponent<Image>().color = Color.gray;
			_image.transform.Find ("Ads").Find ("Text").gameObject.GetComponent<Text>().text = "No\nads";
		}
	}

	public void OnWatch()
	{
		gameObject.GetComponent<AppAds>().ShowVideoAd(adWatchSuccess, 1);
	}

	private void adWatchSuccess(bool didSucceed)
	{
		if(didSucceed)
		{
			// A watched ad closes the pop-up as a confirm, the same as paying; a failed one
			// disables the Ads button as checkVideoAvailable does.
			LeanTween.scale(_image, new Vector3(0f, 0f, 0f), 0.15f).setOnComplete(() => 
			                                                                       {
				if(_confirmCallback != null)
				{
					_confirmCallback();
				}
				Destroy(this.gameObject);
			});
		}
		else
		{
			_image.transform.Find ("Ads").gameObject.GetComponent<Button>().interactable = false;
			_image.transform.Find ("Ads").gameObject.GetComponent<Button>().enabled = false;
			_image.transform.Find ("Ads").gameObject.GetComponent<GenericButton>().enabled = false;
			_image.transform.Find ("Ads").gameObject.GetComponent<Image>().color = Color.gray;
			_image.transform.Find ("Ads").Find ("Text").gameObject.GetComponent<Text>().text = "No\nads";
		}
	}

	public void OnPay()
	{
		if (_paid)
		{
			return;
		}
		// A balance of 99, for example, pays nothing and opens the coin shop through the Main
		// Camera's UISceneHandler, leaving this pop-up open.
		if (SaveManager.Instance.GetCoins() >= 100) 
		{
			_paid = true;
			SaveManager.Instance.AddCoins(-100);

			AnalyticsManager.Instance.LogContinue(100, (int)GameManager.Instance.Mode, GameManager.Instance.GetGameModeLevel());
			AnalyticsManager.Instance.LogShopBuy("ContinueCoins", AnalyticsManager.Instance.LevelsLabel(GameManager.Instance.GetGameModeLevel()), 100);

			updateCoins();

			LeanTween.scale(_image, new Vector3(0f, 0f, 0f), 0.15f).setOnComplete(() => 
			                                                                       {
				if(_confirmCallback != null)
				{
					_confirmCallback();
				}
				Destroy(this.gameObject);
			});
		}
		else
		{
			GameObject.Find("Main Camera").GetComponent<UISceneHandler>().BuyCoins();
		}
	}

	public void SetCallBacks(System.Action actionConfirm, System.Action actionCancel)
	{
		_confirmCallback = actionConfirm;
		_cancelCallback = actionCancel;
	}
}
