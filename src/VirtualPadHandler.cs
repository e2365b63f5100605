using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Sends on-screen pad and keyboard input to the first living non-clone Player character.
/// </summary>
public class VirtualPadHandler : MonoBehaviour {

    // Alien control
    private GameObject FirstAlien;
    
    private GameObject _controls;
    private bool _isMoving;
    /// <summary>
    /// Walk direction: -1 for left, 1 for right.
    /// </summary>
    private float _sign;

    private Image _controlImage;

    /// <summary>
    /// Pointer-enter entries let a held touch slide onto the opposite button to change direction.
    /// </summary>
    private EventTrigger.Entry _leftSwipe = null;
    private EventTrigger.Entry _rightSwipe = null;

    // Use this for initialization
    void Start ()
    {
        FirstAlien = null;
	}

    /// <summary>
    /// Init is not called from Start, so it must run before TogglePad or before _controlImage is
    /// used.
    /// </summary>
    public void Init()
    {
        _controlImage = GameObject.Find("CanvasTransition").transform.Find("Popup").Find("PausePopup").Find("Image").Find("Controls").Find("Image").gameObject.GetComponent<Image>();

        _controls = GameObject.Find("CanvasGamepad").transform.Find("Controls").gameObject;
        // Pad visibility comes from the saved setting, and the pause screen image matches it.
        _controls.SetActive(SaveManager.Instance.GetGamepad());

        if (_controls.activeSelf)
        {
            _controlImage.sprite = AssetManager.Instance.LoadSprite("UI/Version6/img_on_screen");
        }
        else
        {
            _controlImage.sprite = AssetManager.Instance.LoadSprite("UI/Version6/img_touch_screen");
        }

        // On desktop builds the pad is kept active but scaled to zero, so keyboard input still
        // drives it.
        if (!Application.isMobilePlatform && !Application.isEditor)
        {
            _controls.transform.localScale = Vector3.zero;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Supports keyboard input too.
        bool state_l = (Input.GetKey("a") || Input.GetKey(KeyCode.LeftArrow));
        bool state_r = (Input.GetKey("d") || Input.GetKey(KeyCode.RightArrow));
        bool state_u = (Input.GetKeyDown("w") || Input.GetKeyDown(KeyCode.UpArrow));
        bool state_d = (Input.GetKeyDown("s") || Input.GetKeyDown(KeyCode.DownArrow));

        if (state_l)
        {
            findAlien();
            _isMoving = true;
            _sign = -1f;
        }
        else if (state_r)
        {
            findAlien();
            _isMoving = true;
            _sign = 1f;
        }

        // Pressing up or down calls one switch, however long the key is held.
        if (state_u)
        {
            DoSwitchUp();
        }
        else if (state_d)
        {
            DoSwitchDown();
        }

        // If currently the one controlling an Alien.
        if (FirstAlien)
        {
            if (Input.GetKeyUp("a") || Input.GetKeyUp(KeyCode.LeftArrow))
            {
                // Releasing one direction stops movement only if the other direction key is not
                // still held.
                if (!state_r)
                    _isMoving = false;
            }

            if (Input.GetKeyUp("d") || Input.GetKeyUp(KeyCode.RightArrow))
            {
                if (!state_l)
                    _isMoving = false;
            }

            if (_isMoving)
            {
                FirstAlien.GetComponent<CharControl>().doButtonWalk(_sign);
                FirstAlien.GetComponent<CharControl>().doWalk();
            }
            else
                FirstAlien.GetComponent<CharControl>().stopWalkSpeed();


            // Button input is turned on every frame, including for a character that was just
            // found.
            if (FirstAlien.GetComponent<CharControl>().ReceiveButtonInput == false)
                FirstAlien.GetComponent<CharControl>().ReceiveButtonInput = true;
        }
        else
            findAlien(); // else find a new Alien to control.

        // First Instance of Swipe: so we can add/remove
        // the swipe function as the user holds the button.
        if (_leftSwipe == null && _rightSwipe == null)
        {
            _leftSwipe = new EventTrigger.Entry();
            _leftSwipe.eventID = EventTriggerType.PointerEnter;
            _leftSwipe.callback.AddListener((eventData) => { DoLeft(); });

            _rightSwipe = new EventTrigger.Entry();
            _rightSwipe.eventID = EventTriggerType.PointerEnter;
            _rightSwipe.callback.AddListener((eventData) => { DoRight(); });
        }
    }

    // Helper function which finds the first Alien to control.
    private void findAlien()
    {
        // Searches again when the current character is missing, dead, or has become a clone
        // (CloneNumber other than -1).
        if (FirstAlien == null || FirstAlien.GetComponent<Entity>().IsDead() || FirstAlien.GetComponent<CharControl>().CloneNumber != -1)
        {
            GameObject[] list = GameObject.FindGameObjectsWithTag("Player");

            foreach (GameObject o in list)
            {
                // FirstAlien stays unchanged, possibly null, when no Player qualifies; the jump and
                // switch calls below then leave it alone.
                if (o.GetComponent<CharControl>() != null && o.GetComponent<Entity>().IsDead() == false && o.GetComponent<CharControl>().CloneNumber == -1)
                {
                    FirstAlien = o;
                    break;
                }
            }
        }
    }

    // Enables/disables the control pad.
    public void TogglePad()
    {
        findAlien();

        // Looked up again each time, so this works even if Init has not run.
        _controls = GameObject.Find("CanvasGamepad").transform.Find("Controls").gameObject;

        if (_controls.activeSelf)
        {
            _controls.SetActive(false);
            FirstAlien.GetComponent<CharControl>().ReceiveButtonInput = false;

            SaveManager.Instance.SetGamepad(0); // stores in playerprefs whether to continue using control pad on next start.
        }
        else
        {
            _controls.SetActive(true);
            FirstAlien.GetComponent<CharControl>().ReceiveButtonInput = true;

            SaveManager.Instance.SetGamepad(1); // stores in playerprefs whether to continue using control pad on next start.
        }

        if (_controls.activeSelf)
        {
            _controlImage.sprite = AssetManager.Instance.LoadSprite("UI/Version6/img_on_screen");
        }
        else
        {
            _controlImage.sprite = AssetManager.Instance.LoadSprite("UI/Version6/img_touch_screen");
        }
    }

    // Library function used to stop movement of the first Alien.
    public void StopMove()
    {
        findAlien();
        _isMoving = false;

        // Lifting the finger removes both swipe entries, so passing over a button no longer
        // steers.
        transform.Find("Left").gameObject.GetComponent<EventTrigger>().triggers.Remove(_leftSwipe);
        transform.Find("Right").gameObject.GetComponent<EventTrigger>().triggers.Remove(_rightSwipe);
    }

    // Library function used to move Alien left.
    public void DoLeft()
    {
        findAlien();
        _sign = -1f;
        _isMoving = true;

        // While moving left, only the right button keeps an enter entry, so sliding onto it
        // switches direction.
        transform.Find("Left").gameObject.GetComponent<EventTrigger>().triggers.Remove(_leftSwipe);
        transform.Find("Right").gameObject.GetComponent<EventTrigger>().triggers.Add(_rightSwipe);
    }

    // Library function used to move Alien right.
    public void DoRight()
    {
        findAlien();
        _sign = 1f;
        _isMoving = true;

        transform.Find("Left").gameObject.GetComponent<EventTrigger>().triggers.Add(_leftSwipe);
        transform.Find("Right").gameObject.GetComponent<EventTrigger>().triggers.Remove(_rightSwipe);
    }

    // Library function used to do jump.
    public void DoJump()
    {
        findAlien();
        if (FirstAlien)
            FirstAlien.GetComponent<CharControl>().doJump(false);
    }

    // Library function to swap Alien control to below.
    public void DoSwitchUp()
    {
        findAlien();
        if (FirstAlien)
            FirstAlien.GetComponent<CharControl>().cloneSwap(true);
        // Searches again after the swap, because control may have passed to a different character.
        findAlien();
    }

    // Library function to swap Alien control to above.
    public void DoSwitchDown()
    {
        findAlien();
        if (FirstAlien)
            FirstAlien.GetComponent<CharControl>().cloneSwap(false);
        findAlien();
    }
}
