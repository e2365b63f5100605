using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;

/// <summary>
/// Drives the end-of-run popup for endless and boss modes: saves scores, fills the result panel,
/// freezes the stage and scales the panel in.
/// </summary>
public class GameOverHandler : MonoBehaviour {
	private GameObject _lastUnit;
	private GameObject _popup;
	private GamePauseHandler _pauseHandler;
	private bool _didPopup;

	// Use this for initialization
	private void Start () {
		_popup = GameObject.Find("CanvasTransition").transform.Find("Popup").gameObject;
		_pauseHandler = GameObject.Find("CanvasUI").GetComponent<GamePauseHandler>();
		_didPopup = false;
        // Every time this handler starts counts as one more play toward the rating counter.
        SaveManager.Instance.SetRatingPlays(SaveManager.Instance.GetRatingPlays()+1);
	}

	// Update is called once per frame
	private void Update () {
	}

	/// <summary>
	/// Runs at most once per handler; later calls return early because _didPopup is never cleared
	/// here.
	/// </summary>
	public void OpenPopup(GameObject lastAlien) {
        if (_didPopup) {
            return;
        }

        _didPopup = true;
        _lastUnit = lastAlien;
		if (_lastUnit != null) {
			_lastUnit.GetComponent<CharControl>().ReleaseInput();
		}

		// All sibling panels share one Popup root, so every other panel is switched off before it
		// is shown.
		_popup.transform.Find ("PowerUpPopup").gameObject.SetActive (false);
		_popup.transform.Find ("PausePopup").gameObject.SetActive (false);
		_popup.transform.Find ("GameOverPopup").gameObject.SetActive(true);
        _popup.transform.Find ("PostStoryPopup").gameObject.SetActive (false);
		_popup.transform.Find ("PreAchievements").gameObject.SetActive (false);

		// The scores are saved before the Best texts are read, so a new record shows up in Best
		// straight away.
		if (GameManager.Instance.Mode == GameMode.ENDLESS) {
		    SaveManager.Instance.SetLastScore(GameManager.Instance.CurrentScore, GameManager.Instance.CurrentLevel);
		    SaveManager.Instance.SetHighScoreEndless(GameManager.Instance.CurrentScore, GameManager.Instance.CurrentLevel);
		} else {
		    SaveManager.Instance.SetHighScoreBoss(GameManager.Instance.CurrentScore, GameManager.Instance.CurrentLevel);
		}

		if (GameManager.Instance.Mode == GameMode.ENDLESS) {
		    _popup.transform.Find("GameOverPopup").Find("Score").Find("Level").gameObject.GetComponent<Text>().text = "LVL " + GameManager.Instance.CurrentLevel;    
		} else {
		    _popup.transform.Find("GameOverPopup").Find("Score").Find("Level").gameObject.GetComponent<Text>().text = "BOSS " + GameManager.Instance.CurrentLevel;
		}
		_popup.transform.Find("GameOverPopup").Find("Score").Find("Coins").gameObject.GetComponent<Text>().text = "" + GameManager.Instance.CurrentScore.ToString("D6");

		if (GameManager.Instance.Mode == GameMode.ENDLESS) {
            _popup.transform.Find ("GameOverPopup").Find ("Best").Find ("Level").gameObject.GetComponent<Text> ().text = "LVL " + SaveManager.Instance.GetHighLvlEndless ().ToString();    
		    _popup.transform.Find ("GameOverPopup").Find ("Best").Find ("Coins").gameObject.GetComponent<Text> ().text = "" + SaveManager.Instance.GetHighScoreEndless().ToString ("D6");
		} else {
            _popup.transform.Find ("GameOverPopup").Find ("Best").Find ("Level").gameObject.GetComponent<Text> ().text = "BOSS " + SaveManager.Instance.GetHighLvlBoss().ToString();
		    _popup.transform.Find ("GameOverPopup").Find ("Best").Find ("Coins").gameObject.GetComponent<Text> ().text = "" + SaveManager.Instance.GetHighScoreBoss().ToString ("D6");
		}

		// The bonus shown is 15% of score times multiplier, truncated; score 1000 with multiplier
		// 2 reads "001000 + 300".
		if (GameManager.Instance.CoinMultiplier > 0) {
            Text fbtext = _popup.transform.Find ("GameOverPopup").Find ("Score").Find ("Coins").gameObject.GetComponent<Text>();
            fbtext.text = fbtext.text+" + "+((int)(GameManager.Instance.CurrentScore*GameManager.Instance.CoinMultiplier*0.15f));
		}

        if(GameManager.WebDemoMode) {
            GameObject transition = GameObject.Find("CanvasTransition").GetComponent<LoadingTransition>().FadeLoad;
            transition.transform.Find("Text").gameObject.SetActive(false);
            _popup.transform.Find("GameOverPopup").Find("TitleImg").gameObject.SetActive(false);
            _popup.transform.Find("GameOverPopup").Find("Best").gameObject.SetActive(false);
            _popup.transform.Find("GameOverPopup").Find("Demo").gameObject.SetActive(true);

            RectTransform rt = _popup.transform.Find("GameOverPopup").Find("Score").GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(190,-30);

            rt = _popup.transform.Find("GameOverPopup").Find("Quit").GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(130,-185);

            rt = _popup.transform.Find("GameOverPopup").Find("Restart").GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(250,-185);
        }

		// The stage is frozen first, so the popup's own scale tween starts only after
		// LeanTween.pauseAll and keeps running.
		_pauseHandler.PauseGameTime (true);
		_popup.SetActive(true);

		// The panel starts at zero scale and grows to full size in 0.15 seconds.
		GOMacros.SetScale (_popup.transform.Find ("GameOverPopup").gameObject, 0.0f, 0.0f, 0.0f);
		LeanTween.scale (_popup.transform.Find ("GameOverPopup").gameObject, new Vector3 (1.0f, 1.0f, 1.0f), 0.15f);
	}

	/// <summary>
	/// Resumes the run at the last checkpoint; lastAlien must not be null, since only the input
	/// release is guarded.
	/// </summary>
	public void OnContinue(GameObject lastAlien) {
		_lastUnit = lastAlien;
		if (_lastUnit != null) {
			_lastUnit.GetComponent<CharControl>().ReleaseInput();
		}
		_pauseHandler.PauseGameTime (false);
		GameObject.Find ("Main Camera").GetComponent<CameraTarget> ().ResetCamera(GameManager.Instance.LastCheckpoint);

		GOMacros.SetScale (_lastUnit, 1.0f, 1.0f, 1.0f);
		_lastUnit.GetComponent<Entity>().ResetEntity();

		_lastUnit.GetComponent<CollisionControl2D> ().setUseGravity(true);
        _lastUnit.transform.position = GameManager.Instance.LastCheckpoint;
	}

	public void OnRestart() {
		// Boss scenes are reloaded whole; in other scenes the game manager restarts the current
		// mode.
		if (SceneManager.GetActiveScene ().name.Contains ("Boss")) {
			SceneManager.LoadScene (SceneManager.GetActiveScene().name);
		} else {
			GameManager.Instance.OnGameOver ();
			if (GameManager.Instance.Mode == GameMode.ENDLESS) {
				GameManager.Instance.StartNewEndlessGame ();	
			} else if (GameManager.Instance.Mode == GameMode.BOSSRUSH) {
				GameManager.Instance.StartNewBossGame ();	
			}
		}

	}
}
