/*
 * Runs a character picker built on a ListPositionCtrl list. Awake loads the box sprites and twelve
 * full-body sprites, hides or reveals each box's portrait by demo membership and lock state, and
 * adjusts the demo-mode buttons. Start restores the earlier choice through ButtonSelect, which
 * highlights one box and hands the index to selectItem for the info panel, the starter and the
 * large display. The static LastSelectedChar and LastListedChar carry the choice between
 * instances: OnDestroy writes them and the next Start reads them.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CharacterScrollerHandler : MonoBehaviour {

    private GameObject _charInfo;
    private GameObject _charDisplay;
    private GameObject _content;
    private int _lastSelected;
    private int _lastListed;
    /// <summary>
    /// Shared by every instance and written only in OnDestroy, so the choice outlives this object
    /// being destroyed and created again.
    /// </summary>
    public static int LastSelectedChar = 0;
    /// <summary>
    /// Start reads this as 3 - LastListedChar for moveContentBy, so the default of 1 moves the
    /// content by 2.
    /// </summary>
    public static int LastListedChar = 1;
    private Sprite _selectSprite;
    private Sprite _deselectSprite;
    /// <summary>
    /// updateDisplay indexes this list by the selected character index, so the order of the Adds
    /// fixes which sprite each index shows.
    /// </summary>
    private List<Sprite> _displays;

    void Awake () {
        _selectSprite = Resources.Load<Sprite>("UI/Version6/btn_portrait_select");
        _deselectSprite = Resources.Load<Sprite>("UI/Version6/btn_portrait_unselected");

        _displays = new List<Sprite>();
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Eddie/Character"));
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Rifle/Character"));
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Missile/Character"));
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Tank/Character"));
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Sniper/Character"));
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Energy/Character"));
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Bomb/Character"));
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Buzz/Character"));
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Geist/Character"));
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Razor/Character"));
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Fire/Character"));
        _displays.Add(Resources.Load<Sprite>("Sprites/Aliens/Tron/Character"));

        initIcons();
        demoButtons();
    }

    void initIcons() {
        GameObject content = gameObject.transform.Find("Viewport").Find("Content").gameObject;
        ListPositionCtrl listCtrl = content.GetComponent<ListPositionCtrl>();

        for(int i = 0; i < listCtrl.listBoxes.Length; i++) {

            GameObject image = listCtrl.listBoxes[i].gameObject.transform.Find("Image").gameObject;

            // A box is hidden when its index is missing from WebDemoCharacters or appears in
            // LockedAlienIndices, whether or not demo mode is on. For example, a locked index 3
            // gets its portrait scaled to zero and a "?" image added.
            if(!GameManager.WebDemoCharacters.Contains(i) || GameManager.Instance.LockedAlienIndices().Contains(i)) {
                GOMacros.SetScale(image, 0, 0, 0);

                // A box keeps the "?" it already has, so unlocking removes the only one.
                if(listCtrl.listBoxes[i].gameObject.transform.Find("?")) {
                    continue;
                }
                // The "?" image is given a zero anchored position and unit scale after it is
                // parented, then takes the native size of the help sprite.
                GameObject newImage = new GameObject();
                newImage.transform.SetParent(listCtrl.listBoxes[i].gameObject.transform);
                newImage.AddComponent<Image>();
                newImage.name = "?";
                newImage.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                GOMacros.SetScale(newImage, 1, 1, 1);
                newImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Version6/img_help");
                newImage.GetComponent<Image>().SetNativeSize();

            } else {
                // Available boxes get their portrait back and lose any "?" left from an earlier
                // call, which lets UpdateLocked reveal newly unlocked characters.
                GOMacros.SetScale(image, 1, 1, 1);
                if(listCtrl.listBoxes[i].gameObject.transform.Find("?")) {
                    Destroy(listCtrl.listBoxes[i].gameObject.transform.Find("?").gameObject);
                }
            }
        }

    }

    void demoButtons() {
        // In web demo mode on CharacterSelect, the tutorial button replaces the back button. In
        // any scene where this runs in demo mode, the buy-coins button is hidden and the coin
        // panel moves to x = -152.
        if(GameManager.WebDemoMode) {
            if(SceneManager.GetActiveScene().name == "CharacterSelect") {
                GameObject canvas = GameObject.Find("Canvas");
                Transform uTutor = canvas.transform.Find("UITutorial");
                Transform uBack = canvas.transform.Find("UIBackButton");

                uBack.gameObject.SetActive(false);
                uTutor.gameObject.SetActive(true);
            }

            GameObject coins = GameObject.Find("UICoins");
            Transform cBuy = coins.transform.Find("BuyCoins");

            RectTransform rBuy = coins.GetComponent<RectTransform>();
            Vector2 pos = rBuy.anchoredPosition;

            cBuy.gameObject.SetActive(false);
            pos.x = -152;
            rBuy.anchoredPosition = pos;

        }
    }

	void Start () {
        _content = gameObject.transform.Find("Viewport").Find("Content").gameObject;
        _charInfo = GameObject.Find("Character Info");
        LeanTween.delayedCall(0.1f, delegate () {
            Debug.Log("TWEEN START");
            initCharDisplay();
        });
        if(gameObject.GetComponent<ScrollFilmLayer>() != null) {
            Debug.Log("LAST SELECTED CHAR = " + LastSelectedChar);
            gameObject.GetComponent<ScrollFilmLayer>().SnapToIndex(LastSelectedChar);
        }
        if(gameObject.GetComponent<CarouselFilmLayer>() != null) {
            Debug.Log("LAST SELECTED CHAR = " + LastSelectedChar);
            gameObject.GetComponent<CarouselFilmLayer>().SnapToIndex(LastSelectedChar);
        }

        // ButtonSelect runs at once so the highlight and info panel match the stored choice, while
        // the list scroll waits 0.1 seconds. Both branches scroll by 3 - LastListedChar, so a
        // stored value of 5 moves the list by -2.
        if(_content.GetComponent<ListPositionCtrl>()) {
            ButtonSelect(LastSelectedChar);
            LeanTween.delayedCall(0.1f, delegate () {
                if(SceneManager.GetActiveScene().name == "CharacterSelect") {
                    _content.GetComponent<ListPositionCtrl>().moveContentBy(3 - LastListedChar);
                } else {
                    _content.GetComponent<ListPositionCtrl>().moveContentBy(3 - LastListedChar);
                }

            });
        }

        // Outside demo mode, each Start in CharacterSelect instantiates the rate popup under
        // CanvasTransition.
        if(SceneManager.GetActiveScene().name == "CharacterSelect" && !GameManager.WebDemoMode) {
            GameObject rateObj = (GameObject)Instantiate(AssetManager.Instance.Load("UI/Popup/PopupRate"), Vector3.zero, new Quaternion());
            rateObj.transform.SetParent(GameObject.Find("CanvasTransition").transform, false);
        }
    }

    void initCharDisplay() {
        _charDisplay = GameObject.Find("Character Display");
        if(_charDisplay != null) {
            // up and down start as empty delegates so that each lambda can capture the other
            // variable. After reassignment, the closures bounce the display between y = 380 and y
            // = 360 over 2 seconds each, with each tween starting the other when it completes.
            System.Action up = delegate () {

            };
            System.Action down = delegate () {

            };
            up = delegate () {
                LeanTween.move(_charDisplay.GetComponent<RectTransform>(), new Vector3(235.0f, 380.0f, 0.0f), 2).setEase(LeanTweenType.easeOutSine).setOnComplete(down);
            };
            down = delegate () {
                LeanTween.move(_charDisplay.GetComponent<RectTransform>(), new Vector3(235.0f, 360.0f, 0.0f), 2).setEase(LeanTweenType.easeOutSine).setOnComplete(up);
            };
            up();
        }
    }
	
	void Update () {
	
	}


    /// <summary>
    /// Stores the picked index for updateDisplay and OnDestroy, and stores the box's listBoxID
    /// minus one as the listed position.
    /// </summary>
    void selectItem(GameObject item, int index) {
        _lastSelected = index;
        _lastListed = item.GetComponent<ListBox>().listBoxID - 1;

        if(_charInfo == null) {
            _charInfo = GameObject.Find("Character Info");
        }

        if(_charInfo != null) {
            // DontRequireReceiver lets the info panel omit either handler without an error; the
            // starter is set only when the panel exists. SetUpgrades goes first: it scrolls the
            // upgrade list back to the top when the index differs from the one SetInfo stores.
            _charInfo.SendMessage("SetUpgrades", index, SendMessageOptions.DontRequireReceiver);
            _charInfo.SendMessage("SetInfo", index, SendMessageOptions.DontRequireReceiver);
            GameManager.Instance.SetStarter(index);
        }

        // _charDisplay is otherwise set only by the delayed initCharDisplay, so the ButtonSelect
        // call from Start finds it here instead.
        if(_charDisplay == null) {
            _charDisplay = GameObject.Find("Character Display");
        }

        if(_charDisplay != null) {
            updateDisplay();
        }
    }

    public void ButtonSelect(int index) {
        List<ListBox> boxes = new List<ListBox>();
        boxes.AddRange(_content.GetComponent<ListPositionCtrl>().listBoxes);

        GameObject item = boxes[index].gameObject;

        int cur = 0;
        int indexFound = 0;
        // Every box is reset on each call. The chosen box gets the select sprite and a portrait
        // colour of 255, 255, 255, 255; all others get the unselected sprite and 96, 96, 96, 255.
        foreach(var box in boxes) {
            if(box.gameObject == item) {
                box.gameObject.GetComponent<Image>().sprite = _selectSprite;
                GOMacros.SetColor(box.gameObject.transform.Find("Image").gameObject, 255, 255, 255, 255);
                indexFound = cur;
            } else {
                box.gameObject.GetComponent<Image>().sprite = _deselectSprite;
                GOMacros.SetColor(box.gameObject.transform.Find("Image").gameObject, 96, 96, 96, 255);
            }
            cur++;
        }

        selectItem(item, index);
    }

    private void updateDisplay() {
        if(_charDisplay == null) {
            return;
        }

        // The sprite is set before the lock check, so a locked or non-demo character still shows,
        // drawn entirely in black by the colour tint.
        _charDisplay.GetComponent<Image>().sprite = _displays[_lastSelected];
        _charDisplay.GetComponent<Image>().SetNativeSize();

        if(!GameManager.WebDemoCharacters.Contains(_lastSelected) || GameManager.Instance.LockedAlienIndices().Contains(_lastSelected)) {
            _charDisplay.GetComponent<Image>().color = Color.black;
        } else {
            _charDisplay.GetComponent<Image>().color = Color.white;
        }
    }

    public void DoUpgrade() {
        GameObject.Find("Main Camera").GetComponent<UISceneHandler>().LoadNewSceneWithTransition("UpgradeScreen");
    }

    public void DoCharSelect() {
        GameObject.Find("Main Camera").GetComponent<UISceneHandler>().LoadNewSceneWithTransition("CharacterSelect");
    }

    void OnDestroy() {
        // Hands the choice to the next instance's Start. If ButtonSelect never ran, both fields
        // are still 0, and the next Start would move the list by 3.
        LastSelectedChar = _lastSelected;
        LastListedChar = _lastListed;
    }

    /// <summary>
    /// Call this after the lock state changes. It recolours the display and re-runs initIcons,
    /// which adds or removes each box's "?".
    /// </summary>
    public void UpdateLocked() {
        updateDisplay();
        initIcons();
    }

}
