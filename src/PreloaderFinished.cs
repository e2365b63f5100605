/*
 * Starts play once preloading ends. StartGame signals scene start to GameManager. After one
 * second, the transition coroutine marks the tutorial as started, pauses game time and plays the
 * opening transition. After 0.2 s more it opens the achievements popup if requested, and otherwise
 * resumes game time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PreloaderFinished : MonoBehaviour
{

	GamePauseHandler _pauseHandler;
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	public void StartGame()
	{
		_pauseHandler = GameObject.Find("CanvasUI").GetComponent<GamePauseHandler>();
		GameManager.Instance.OnSceneStart ();
		StartCoroutine (transition ());
	}

	IEnumerator transition ()
	{
		yield return new WaitForSeconds(1.0f);
		if(SceneManager.GetActiveScene().name == "Tutorial")
		{
			GameManager.Instance.GameStarted = true;
		}
		_pauseHandler.PauseGameTime(true);
		GameObject.Find("CanvasTransition").GetComponent<LoadingTransition>().StartTransition(true);
		yield return new WaitForSeconds(0.2f);

		// Game time stays paused while the achievements popup opens, and resumes only on the other
		// branch.
		if (GameManager.Instance.ShowAchievements && GameObject.Find ("CanvasUI").GetComponent<PreAchievementsHandler> () != null) {
			GameObject.Find ("CanvasUI").GetComponent<PreAchievementsHandler> ().OpenPopup ();
		} else {
			_pauseHandler.PauseGameTime(false);
		}

		// Cleared on both branches, so the request to show achievements is used up on this start.
		GameManager.Instance.ShowAchievements = false;
	

		yield break;
	}
}
