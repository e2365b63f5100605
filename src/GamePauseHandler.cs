/*
 * Freezes and resumes gameplay by disabling components under the GameStage object and later
 * restoring exactly the ones it disabled. It also drives the pause menu. PauseGameTime is the
 * shared entry point, also called by the game-over and story handlers, and _paused turns repeated
 * pause or unpause calls into no-ops. Pausing records every MonoBehaviour, live ParticleSystem,
 * Animator and DragonBonesSprite it stops into four lists; unpausing restores them from those
 * lists and empties the lists. Quitting passes through a confirm dialog before loading the map or
 * the main menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GamePauseHandler : MonoBehaviour {
	private GameObject _popup;
	private Image _audioImage;
    private bool _paused = false;
    /// <summary>
    /// These lists hold only what this handler turned off, so anything already disabled before a
    /// pause stays disabled after resume.
    /// </summary>
    private List<MonoBehaviour> _pausedBehaviors = new List<MonoBehaviour>();
	private List<ParticleSystem> _pausedParticles = new List<ParticleSystem>();
	private List<Animator> _pausedAnimators = new List<Animator>();
    private List<DragonBonesSprite> _pausedDragonBones = new List<DragonBonesSprite>();

	// Use this for initialization
	private void Start () {
		_popup = GameObject.Find("CanvasTransition").transform.Find("Popup").gameObject;
		// Caches the sound icon and sets it from the saved audio flag; the virtual gamepad is also
		// initialised here.
		_audioImage = _popup.transform.Find("PausePopup").Find("Image").Find("Sound").Find("Image").GetComponent<Image>();
		updateAudioIcon();

        GameObject.Find("CanvasGamepad").transform.Find("Controls").gameObject.GetComponent<VirtualPadHandler>().Init();
	}
	
	// Update is called once per frame
	private void Update () {
	}

	public void PauseGameTime(bool pause){
		if (pause && !_paused) {
			Debug.Log ("PAUSE");
            _paused = true;

            // Lists are emptied at the start of each pause; TrimExcess also drops their spare
            // capacity.
            _pausedBehaviors.Clear();
            _pausedBehaviors.TrimExcess();

			_pausedParticles.Clear();
            _pausedParticles.TrimExcess();

			_pausedAnimators.Clear();
            _pausedAnimators.TrimExcess();

            _pausedDragonBones.Clear();
            _pausedDragonBones.TrimExcess();

			// pauseAll pauses every LeanTween tween in the scene, not only the ones on the stage.
			LeanTween.pauseAll();
			GameObject stage = GameObject.Find("GameStage");
			// Includes the GameStage root itself; by default Unity skips inactive children here.
			Transform[] stageTransforms = stage.GetComponentsInChildren<Transform>();
			foreach (Transform f in stageTransforms) {
                MonoBehaviour[] gs = f.gameObject.GetComponents<MonoBehaviour>();
			    foreach (MonoBehaviour g in gs) {
				    Renderer r = f.GetComponent<Renderer>();
				    // Only behaviours enabled at this moment are recorded and disabled, which
				    // keeps resume from enabling components that were meant to be off.
				    if (g.enabled && g != r) {
                        _pausedBehaviors.Add(g);
				        g.enabled = false;
				    }
                }
                // Only particle systems still alive are paused, so finished ones are not restarted
                // on unpause.
                ParticleSystem p = f.GetComponent<ParticleSystem>();
                if (p != null && p.IsAlive(false)) {
					// Passing true also pauses child particle systems.
					p.Pause(true);
					_pausedParticles.Add (p);
                }
				Animator a = f.GetComponent<Animator>();
				if (a != null && a.enabled) {
					_pausedAnimators.Add (a);
					a.enabled = false;
				}
                // DragonBones sprites are recorded whatever their state, and their world clock is
                // stopped.
                DragonBonesSprite db = f.GetComponent<DragonBonesSprite>();
                if (db != null)
                {
                    _pausedDragonBones.Add(db);
                    db.EnableWorldClock(false);
                }
            }
		}
		else if (!pause && _paused) {
			// Resume mirrors the pause: LeanTween first, then each list is restored and emptied.
			Debug.Log ("UNPAUSE");
			_paused = false;
			LeanTween.resumeAll();

			foreach (MonoBehaviour b in _pausedBehaviors) {
				// Components destroyed while paused compare equal to null in Unity and are
				// skipped.
				if (b != null) {
					b.enabled = true;
				}
			}

			_pausedBehaviors.Clear();
			_pausedBehaviors.TrimExcess();

			foreach (ParticleSystem p in _pausedParticles) {
				if (p != null) {
					// Play(true) restarts the system and its children from where they were paused.
					p.Play(true);
				}
			}

			_pausedParticles.Clear();
			_pausedParticles.TrimExcess();

			foreach (Animator a in _pausedAnimators) {
				if (a != null) {
					a.enabled = true;
				}
			}

			_pausedAnimators.Clear();
			_pausedAnimators.TrimExcess();

            foreach(DragonBonesSprite db in _pausedDragonBones)
            {
                if(db != null)
                {
                    db.EnableWorldClock(true);
                }
            }

            _pausedDragonBones.Clear();
            _pausedDragonBones.TrimExcess();
        }
	}

	public void OpenPopup() {
		// The player is whatever object the main camera targets; its input is released before the
		// menu opens.
		var player  = GameObject.Find("Main Camera").GetComponent<CameraTarget>().targetObject;
		player.GetComponent<CharControl> ().ReleaseInput ();
        
        _popup.transform.Find ("PowerUpPopup").gameObject.SetActive (false);
		_popup.transform.Find ("PausePopup").gameObject.SetActive (true);
		_popup.transform.Find ("GameOverPopup").gameObject.SetActive (false);
        _popup.transform.Find ("PostStoryPopup").gameObject.SetActive (false);
		_popup.transform.Find ("PreAchievements").gameObject.SetActive (false);

		// Time is paused before the popup root is activated.
		PauseGameTime (true);
		_popup.SetActive(true);

		GOMacros.SetScale (_popup.transform.Find ("PausePopup").gameObject, 0.0f, 0.0f, 0.0f);
		LeanTween.scale (_popup.transform.Find ("PausePopup").gameObject, new Vector3 (1.0f, 1.0f, 1.0f), 0.15f);
	}

	public void ClosePopup()  {
		// Unpauses first, so LeanTween is running again; the popup root is deactivated only when
		// the shrink tween completes.
		PauseGameTime (false);
		LeanTween.scale (_popup.transform.Find ("PausePopup").gameObject, new Vector3(0.0f,0.0f,0.0f), 0.15f)
			.setOnComplete(()=>{_popup.SetActive (false);});
	}

	public void QuitConfirm() {
        // The confirm dialog is created under CanvasTransition with worldPositionStays false.
        // QuitGame is its confirm callback, and the second callback is left null.
        GameObject popupConfirm = (GameObject)Instantiate(AssetManager.Instance.Load("UI/Popup/PopupConfirm"), Vector3.zero, new Quaternion());
        popupConfirm.transform.SetParent(GameObject.Find("CanvasTransition").transform, false);
        popupConfirm.GetComponent<PopupConfirmHandler>().SetText("Quit Game", "Would you like to quit the game?");
        popupConfirm.GetComponent<PopupConfirmHandler>().SetCallBacks(QuitGame, null);
    }

	public void QuitGame() {
		// ClosePopup resumes time before the scene transition starts.
		ClosePopup ();
		GameManager.Instance.OnGameOver();

        // CAMPAIGN returns to MapScreen; every other mode goes to MainMenu.
        if (GameManager.Instance.Mode == GameMode.CAMPAIGN) {
		    GameObject.Find ("Main Camera").GetComponent<UISceneHandler> ().LoadNewSceneWithTransition ("MapScreen");
        } else {
		    GameObject.Find("Main Camera").GetComponent<UISceneHandler>().LoadNewSceneWithTransition("MainMenu");
        }
	}

	public void ToggleSound() {
		AudioManager.Instance.ToggleSound();
		updateAudioIcon ();
	}

	/// <summary>
	/// ToggleSound flips the audio first, so this reads the updated saved flag.
	/// </summary>
	private void updateAudioIcon() {
		if(SaveManager.Instance.GetAudioOn()) {
			_audioImage.sprite = AssetManager.Instance.LoadSprite("UI/Version6/img_audio_on");
		} else {
			_audioImage.sprite = AssetManager.Instance.LoadSprite("UI/Version6/img_audio_off");
		}
	}
}
