/*
 * Shows and hides the PreAchievements panel inside the shared CanvasTransition popup, using scale
 * tweens in both directions. Start must run first to find the container and the pause handler.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PreAchievementsHandler : MonoBehaviour
{
    private GameObject _popup;
    private GamePauseHandler _pauseHandler;

    // Use this for initialization
    void Start ()
    {
        _popup = GameObject.Find("CanvasTransition").transform.Find("Popup").gameObject;
        _pauseHandler = GameObject.Find("CanvasUI").GetComponent<GamePauseHandler>();
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    /// <summary>
    /// Three sibling panels are hidden, but PostStoryPopup is left as it is; this method does not
    /// pause game time.
    /// </summary>
    public void OpenPopup()
    {
        _popup.transform.Find("PowerUpPopup").gameObject.SetActive(false);
        _popup.transform.Find("PausePopup").gameObject.SetActive(false);
        _popup.transform.Find("GameOverPopup").gameObject.SetActive(false);
        _popup.transform.Find("PreAchievements").gameObject.SetActive(true);

        _popup.SetActive(true);

        GOMacros.SetScale(_popup.transform.Find("PreAchievements").gameObject, 0f, 0f, 0f);
        LeanTween.scale(_popup.transform.Find("PreAchievements").gameObject, new Vector3(1f, 1f, 1f), 0.15f);
    }

    /// <summary>
    /// Time resumes at once, before the 0.15 s shrink, while the panel and its container are hidden
    /// only when the shrink finishes.
    /// </summary>
    public void ClosePopup()
    {
        _pauseHandler.PauseGameTime(false);
        LeanTween.scale(_popup.transform.Find("PreAchievements").gameObject, new Vector3(0f, 0f, 0f), 0.15f).setOnComplete(() =>
        {
            _popup.transform.Find("PreAchievements").gameObject.SetActive(false);
            _popup.SetActive(false);
        });
    }
}
