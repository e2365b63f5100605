using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the in-game UI prefab. Other handlers find CanvasUI, CanvasGamepad and CanvasTransition
/// by name in their Start methods.
/// </summary>
public class RandomMissionUILoader : MonoBehaviour {

    private GameObject _randomUI;

	// Use this for initialization
	void Awake ()
    {
        // Runs in Awake so the canvases exist before any other Start looks them up.
        _randomUI = (GameObject)Instantiate(Resources.Load("UI/InGame/RandomMissionUI"));
        // Renamed from "RandomMissionUI(Clone)" so GameOverHandler's GameObject.Find matches it.
        _randomUI.name = "RandomMissionUI";
        // All three canvases use screen-space overlay, so they need no camera.
        _randomUI.transform.Find("CanvasGamepad").gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        _randomUI.transform.Find("CanvasUI").gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        _randomUI.transform.Find("CanvasTransition").gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
    }

	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
