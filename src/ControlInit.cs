/*
 * Asks once for a control scheme. PopupControls opens in Start only while the GAMEPAD pref is
 * unset (-1), and each choice stores 1 for keys or 0 for touch, closes the popup and loads
 * Tutorial.
 */
using UnityEngine;

public class ControlInit : MonoBehaviour {

    private GameObject _popup;

	void Start () {
        _popup = gameObject.transform.Find("PopupControls").gameObject;
        if(PlayerPrefs.GetInt("GAMEPAD", -1) == -1) {
            _popup.SetActive(true);
        }
	}

    public void DoKey() {
        PlayerPrefs.SetInt("GAMEPAD", 1);
        _popup.SetActive(false);
        GameObject.Find("Main Camera").GetComponent<UISceneHandler>().LoadNewSceneWithTransition("Tutorial");
    }

    public void DoTouch() {
        PlayerPrefs.SetInt("GAMEPAD", 0);
        _popup.SetActive(false);
        GameObject.Find("Main Camera").GetComponent<UISceneHandler>().LoadNewSceneWithTransition("Tutorial");
    }
}
