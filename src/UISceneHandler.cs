/*
 * Sets the frame rate and mobile resolution on Awake and shows the saved coin count on Start. Its
 * public methods serve as scene-change handlers. Each change closes the LoadingTransition doors on
 * the object named CanvasTransition. After 0.7 seconds it either loads a scene or hands a new game
 * to GameManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UISceneHandler : MonoBehaviour {


	public static string SceneAfterPreload = "";

	void Awake() {

		// The aspect ratio is read before any resolution change so the new height keeps it. For
		// example, 1920x1080 gives 1.78, and a width of 1280 gives a height of 720.
		float resAspectRatio = (float)Screen.width / (float)Screen.height;

		int width = 1280, frameRate = 60;
		
		if (Application.isMobilePlatform) {

			width = 1280;
			frameRate = 60;

			Application.targetFrameRate = frameRate;
			Screen.SetResolution(width, (int)(width / resAspectRatio), true, frameRate);

		} else {

			Application.targetFrameRate = frameRate;

		}

	}

	// Use this for initialization
	void Start() {

		if (GameObject.Find("Canvas") != null) {
			// Pads the coin count to six digits, for example 42 becomes 000042.
			GameObject.Find("Canvas").transform.Find("UICoins").Find("Coins").gameObject.GetComponent<Text>().text = SaveManager.Instance.GetCoins().ToString("D6");
		}

	}

	public void LoadNewSceneWithTransition(string name) {

		AnalyticsManager.Instance.LogScreenEnter(name);
		GameObject.Find("CanvasTransition").GetComponent<LoadingTransition>().StartTransition(false);

		// The closing fades finish after 0.3 + 0.2 = 0.5 seconds and the doors after 0.33. The
		// 0.7-second wait lets both complete before the scene loads.
		LeanTween.delayedCall(0.7f, () => {

			if (name == "MainMenu") {
				GameManager.Instance.Mode = GameMode.ENDLESS;
			}

			if (name == "MainMenu") {
				initAds();
			}

			// In web demo mode, MainMenu is redirected to CharacterSelect only after the mode and
			// ads have been set up for MainMenu.
			if (GameManager.WebDemoMode && name == "MainMenu") {
				name = "CharacterSelect";
			}

			SceneManager.LoadScene(name);

		});

	}

	public void StartEndlessGameManager() {

		GameObject.Find("CanvasTransition").GetComponent<LoadingTransition>().StartTransition(false);

		LeanTween.delayedCall(0.7f, () => {

			GameManager.Instance.StartNewEndlessGame();

		});
		
	}

	public void StartStoryManager() {

		GameManager.Instance.Mode = GameMode.CAMPAIGN;
		LoadNewSceneWithTransition("CharacterSelect");

	}

	public void StartBossCharSelect() {

		GameManager.Instance.Mode = GameMode.BOSSRUSH;
		LoadNewSceneWithTransition("CharacterSelect");

	}

	public void StartBossGameManager() {

		GameObject.Find("CanvasTransition").GetComponent<LoadingTransition>().StartTransition(false);

		LeanTween.delayedCall(0.7f, () => {

			GameManager.Instance.StartNewBossGame();

		});

	}

	public void BuyCoins() {

		// Web demo mode opens no shop. Otherwise the popup is parented to CanvasTransition without
		// keeping world position.
		if (GameManager.WebDemoMode) {
			return;
		} else {
			GameObject shopPopup = (GameObject)Instantiate(AssetManager.Instance.Load("UI/Popup/PopupShop"), Vector3.zero, new Quaternion());
			shopPopup.transform.SetParent(GameObject.Find("CanvasTransition").transform, false);
		}
		
	}

	void initAds() {

		AdHandlerAdMob.Initialize();
		AdHandlerChartboost.Initialize();
		AdHandlerUnityAds.Initialize();

	}
}
