/*
 * A lazily created singleton that queues dialog boxes. CreateDialog instantiates a dialog under a
 * parent, fills in its portrait and text, and keeps only the first queued dialog active, pausing
 * game time through the GamePauseHandler on CanvasUI when one exists. Unload, called as a dialog
 * closes, removes it and then either shows the next dialog in order or unpauses when the queue is
 * empty. Destroy drops the instance, so the next Instance access builds a fresh, empty stack.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DialogManager {

    private static DialogManager _instance;
    public List<GameObject> DialogStack;

    private GamePauseHandler _pauseHandler = null;


    public static DialogManager Instance {
        get {
            if(_instance == null) {
                _instance = new DialogManager();
                _instance.init();
            }
            return _instance;
        }
    }

    public void Destroy() {
        _instance = null;
    }


    public DialogManager() {
        Debug.Log("NEW DIALOG MANAGER");
    }

    public void init() {
        DialogStack = new List<GameObject>();
    }

    public void CreateDialog(GameObject parent, string portrait, string message) {

        // The pause handler is fetched again on every call, so Unload resumes time through the
        // handler found by the most recent CreateDialog.
        if(GameObject.Find("CanvasUI")) {
            _pauseHandler = GameObject.Find("CanvasUI").GetComponent<GamePauseHandler>();
        } else {
            _pauseHandler = null;
        }

        GameObject dialog = (GameObject)GameObject.Instantiate(AssetManager.Instance.Load("UI/Dialog/Dialog"));

        GameObject avatar = dialog.transform.Find("Box").Find("Avatar").gameObject;
        GameObject dText = dialog.transform.Find("Box").Find("Text").gameObject;

        avatar.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite(portrait);
        dText.GetComponent<Text>().text = message;

        dialog.transform.localScale = new Vector3(1, 1, 1);
        dialog.transform.SetParent(parent.transform, false);

        if(DialogStack.Count == 0) {
            DialogStack.Add(dialog);
            if(_pauseHandler != null) {
                _pauseHandler.PauseGameTime(true);
            }
        } else {
            // Later dialogs wait hidden. Unload activates DialogStack[0], so they appear in the
            // order they were created.
            DialogStack.Add(dialog);
            dialog.SetActive(false);
        }
        
    }

    public void Unload(GameObject dialog) {
        if(DialogStack.Contains(dialog)) {
            DialogStack.Remove(dialog);
            if(DialogStack.Count > 0) {
                DialogStack[0].SetActive(true);
            } else {
                if(_pauseHandler != null) {
                    _pauseHandler.PauseGameTime(false);
                }
            }
        }
    }
}
