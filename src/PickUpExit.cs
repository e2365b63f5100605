/*
 * Runs a level-exit pickup. While visible on screen, FixedUpdate waits for a player-controlled
 * character to come within 5 units, and in endless mode also for no objects to be tagged "Enemy";
 * it then records that character as owner and attaches a glow. doExit can succeed only after that
 * pickup, and only once, because _didPickup and _gameEnded gate it. It plays the stage-clear
 * effects and starts three coroutines: two tween the "Clear" banner in and out, and didExit opens
 * the next screen for the current game mode.
 */
using UnityEngine;
using System.Collections;

public class PickUpExit : PickUpBase {
	
	/// <summary>
	/// Set once a player reaches the exit; doExit refuses to run until then.
	/// </summary>
	bool _didPickup;
	/// <summary>
	/// Set by the first successful doExit so later calls return false.
	/// </summary>
	bool _gameEnded;
	Object _disintegrateAnim;
	private Renderer _renderer;
	
	// Use this for initialization
	void Start () {
		_didPickup = false;
		_gameEnded = false;
		_disintegrateAnim = AssetManager.Instance.Load("Particles/disintegrate/Disintegrate");
		_renderer = gameObject.GetComponent<Renderer> ();
	}

	void FixedUpdate () {
		// Renderer.isVisible is true while any camera renders the object, so an off-screen exit
		// cannot be picked up.
		if (!_renderer.isVisible)
			return;

		if (!_didPickup) {
			GameObject [] enemies = GameObject.FindGameObjectsWithTag("Enemy");
			
			// The mask is a bit shifted to the index of the "Players" layer, so only colliders on
			// that layer count.
			Collider2D hitObject = Physics2D.OverlapCircle(gameObject.transform.position, 5.0f, 1 << LayerMask.NameToLayer("Players"));
			
			bool not_endless = GameManager.Instance.Mode != GameMode.ENDLESS;
			// Campaign and boss-rush exits open at once, while an endless exit stays closed until
			// the enemy count reaches zero.
			if(not_endless || enemies.Length == 0){
				// A character that is not taking player input never triggers the exit, even when
				// it overlaps the circle.
				if (hitObject != null 
				    && (hitObject.gameObject.GetComponent<CharControl>()) 
				    && hitObject.gameObject.GetComponent<CharControl>().ReceivePlayerInput) {
					_didPickup = true;
					_owner = hitObject.gameObject;
					GameObject glow = (GameObject) Instantiate(AssetManager.Instance.Load("LightFlare"));
					glow.transform.SetParent(gameObject.transform);
					GOMacros.SetScale(glow, 2, 2, 1);
					GOMacros.SetColor(glow, 255, 32, 0, 255);
					glow.transform.localPosition = new Vector3(0, -2.0f, 0);
				}
			}
		}

	}
	
	/// <summary>
	/// Returns true only when it starts the exit sequence, so callers can tell whether the exit
	/// happened.
	/// </summary>
	public bool doExit() {
		if (!_didPickup || _gameEnded)
			return false;
		
		_gameEnded = true;

		if(GameObject.Find("CanvasTransition"))
			GameObject.Find("CanvasTransition").GetComponent<LoadingTransition>().StartTransition(false);

		GameObject clear = GameObject.Find("CanvasTransition").transform.Find("Clear").gameObject;
		clear.SetActive(true);
		// The banner is flattened to Y scale 0 here so stageClear can tween it open from nothing.
		GOMacros.SetScale(clear, 1, 0, 1);
		
		GameObject anim = (GameObject) Instantiate(_disintegrateAnim);
		// Within "Characters" the exit and the hole draw at order -2, behind the animation body
		// and glow at -1.
		gameObject.GetComponent<Renderer> ().sortingLayerName = "Characters";
		gameObject.GetComponent<Renderer> ().sortingOrder = -2;
		
		anim.GetComponent<Renderer> ().sortingLayerName = "Characters";
		anim.GetComponent<Renderer> ().sortingOrder = -1;
		anim.transform.Find("Glow").gameObject.GetComponent<Renderer> ().sortingLayerName = "Characters";
		anim.transform.Find("Glow").gameObject.GetComponent<Renderer> ().sortingOrder = -1;
		anim.transform.Find("Hole").gameObject.GetComponent<Renderer> ().sortingLayerName = "Characters";
		anim.transform.Find("Hole").gameObject.GetComponent<Renderer> ().sortingOrder = -2;
		
		anim.transform.SetParent(gameObject.transform);
		anim.transform.localPosition = new Vector3(0, -1.5f, 0);
		GOMacros.SetScale(anim, 2, 2, 2);
		
		// Halves game speed for the exit effect, and didExit sets it back to 1.
		Time.timeScale = 0.5f;
		
		GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraTarget>().ZoomCamera(4.0f, 0.33f, gameObject.transform.Find("Text").gameObject);
		StartCoroutine (stageClear ());
		StartCoroutine (stageClearEnd ());
		StartCoroutine(didExit());
		
		AudioManager.Instance.PlayOneShot((AudioClip) AssetManager.Instance.Load("Audio/powerup"), 1.0f);
		return true;
	}

	/// <summary>
	/// Waits until the end of the frame so the zero Y scale set in doExit is in place before the
	/// 0.1 s tween up to full height starts.
	/// </summary>
	IEnumerator stageClear(){
		yield return new WaitForEndOfFrame ();
		if (GameObject.Find ("CanvasTransition").transform.Find ("Clear"))
		{
			GameObject clear = GameObject.Find ("CanvasTransition").transform.Find ("Clear").gameObject;
			LeanTween.scaleY (clear, 1, 0.1f);
		}
		yield break;
	}

	IEnumerator stageClearEnd(){
		// WaitForSeconds counts scaled time, so with timeScale at 0.5 this waits longer in real
		// time.
		yield return new WaitForSeconds(0.4f);
		if (GameObject.Find ("CanvasTransition").transform.Find ("Clear"))
		{
			GameObject clear = GameObject.Find ("CanvasTransition").transform.Find ("Clear").gameObject;
			LeanTween.scaleY (clear, 0, 0.1f);
		}
		yield break;
	}
	
	
	/// <summary>
	/// Keeps game time paused during the 0.9 s wait. In endless mode it opens the power-up screen
	/// every fourth level, for example when CurrentLevel is 3, 7 or 11 because (level+1)%4 is 0;
	/// otherwise it ends the scene. The web demo instead shows the game-over popup at level 5.
	/// Campaign opens the post-story popup, boss rush ends the scene, and any other mode does
	/// nothing.
	/// </summary>
	IEnumerator didExit() {
		GamePauseHandler pauseHandler = GameObject.Find("CanvasUI").GetComponent<GamePauseHandler>();
		pauseHandler.PauseGameTime(true);
		yield return new WaitForSeconds(0.9f);
		
		pauseHandler.PauseGameTime(false);
		
		Time.timeScale = 1.0f;
		
		if (GameManager.Instance.Mode == GameMode.ENDLESS) {
			if ((GameManager.Instance.CurrentLevel+1)%4 == 0) {
				PowerUpScreenHandler handler = GameObject.Find("CanvasUI").GetComponent<PowerUpScreenHandler>();
				handler.ShowPopUp(_owner,true);
			} else {
				if(GameManager.WebDemoMode && GameManager.Instance.CurrentLevel == 5){
					GameOverHandler handler = GameObject.Find("CanvasUI").GetComponent<GameOverHandler>();
					handler.OpenPopup(_owner);					
				} else {			
					GameManager.Instance.OnSceneEnd ();				
				}
			}
		} else if (GameManager.Instance.Mode == GameMode.CAMPAIGN) {
			GameObject.Find("CanvasUI").GetComponent<PostStoryHandler>().OpenPopup(_owner,true);
		} else if (GameManager.Instance.Mode == GameMode.BOSSRUSH) {
			GameManager.Instance.OnSceneEnd ();
		}
	}
}
