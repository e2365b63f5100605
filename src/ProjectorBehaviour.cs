/*
 * Opens a floating text box with a portrait when a player comes near and closes it when the player
 * moves away. FixedUpdate looks for a collider on the Players layer within DetectRadius. Once a
 * player is held, it only checks whether they have gone beyond LeaveRadius, so the box stays open
 * between the two radii. animateVisible scales the box open or shut and moves the portrait into it
 * or back above the body, where headIdle keeps it bobbing. projectionIdle bobs the text box the
 * whole time.
 */
using UnityEngine;

public class ProjectorBehaviour : MonoBehaviour {

	GameObject _textBox;
	GameObject _body;
	GameObject _player;
	GameObject _head;

	public bool IsVertical = true;

	// Radius to detect when to display text
	public float DetectRadius = 2f;
	// Radius to leave when to stop displaying text
	public float LeaveRadius = 5f;

    // Avatar/Portrait shown on the tooltip
    public string Portrait = "UI/Dialog/alienguy_proj_ex3";

    // Alternative text, swapped in when no gamepad is used
    [Multiline]
    public string AltText = "";


    // Use this for initialization
    void Start () {
		_didDetect = false;

		_textBox = gameObject.transform.Find("TextBox").gameObject;
		_body = gameObject.transform.Find ("Body").gameObject;

		// The 1.5 x offset matches the x used by the bobbing tweens, and scale 0 hides the box
		// until a player is found.
		_textBox.transform.localPosition += new Vector3 (1.5f, 0);
		_textBox.SetScale (0, 0, 0);

		_player = null;

		projectionIdle ();

		// Without a gamepad, the bubble text is swapped for AltText.
		if (!(SaveManager.Instance.GetGamepad())) {
			SwitchText ();
		}

		_head = new GameObject();
		_head.name = "Portrait";

		_head.AddComponent<SpriteRenderer>().sprite = AssetManager.Instance.LoadSprite(Portrait);

		// The portrait copies the body's sorting layer and order so it draws alongside the body.
		_head.GetComponent<SpriteRenderer> ().sortingOrder = _body.GetComponent<SpriteRenderer> ().sortingOrder;
		_head.GetComponent<SpriteRenderer>().sortingLayerName = _body.GetComponent<SpriteRenderer>().sortingLayerName;
		_head.GetComponent<SpriteRenderer>().sortingLayerID = _body.GetComponent<SpriteRenderer>().sortingLayerID;

		returnHead ();
	}

    /// <summary>
    /// Swaps the bubble text with AltText, so a second call restores the first text; an empty
    /// AltText leaves both unchanged.
    /// </summary>
    public void SwitchText()
    {
        // If an alternative text, make a swap
        if (AltText.Length > 0)
        {
            string tmp = "";
            TextMesh bubbleText = this._textBox.transform.Find("Text").GetComponent<TextMesh>();
            tmp = bubbleText.text;
            bubbleText.text = AltText;
            AltText = tmp;
        }
    }

	// Update is called once per frame
	void Update () {

	}

	bool _didDetect;

	void FixedUpdate () {
		// Detect all colliders in range of object
		if (!this._didDetect) {
			// The mask sets one bit at the Players layer's index, so only colliders on that layer
			// count.
			Collider2D closest = Physics2D.OverlapCircle (transform.position, this.DetectRadius, 1 << LayerMask.NameToLayer ("Players"));

			if (closest != null) {
				this._player = closest.gameObject;
				this._didDetect = true;

				_body.GetComponent<Animator> ().enabled = true;

				animateVisible (true);
			}
		} 
		// Once detected, confirm player still in radius
		if (_didDetect && _player != null) {
			float dist = GOMacros.getDistanceTo (gameObject, _player);

			if (dist > LeaveRadius) {
				this._didDetect = false;
				this._player = null;
				animateVisible (false);
			}
		}
	}

	/// <summary>
	/// up and down are declared before they are assigned so each lambda captures the variable
	/// rather than its empty starting value. Each tween's completion starts the other, bobbing the
	/// box between y 3 and 3.2 every 2 seconds without end.
	/// </summary>
	void projectionIdle () {
        System.Action up = () => {} ;
        System.Action down = () => {} ;

        up = () => {
			LeanTween.moveLocal (_textBox, new Vector3(1.5f, 3.2f, 0f), 2f).setEase(LeanTweenType.easeOutSine).setOnComplete (down);
		};

		down = () => {
			LeanTween.moveLocal (_textBox, new Vector3(1.5f, 3f, 0f), 2f).setEase(LeanTweenType.easeOutSine).setOnComplete (up);
		};

		up ();
	}

	void headIdle () {
        System.Action up = () => { } ;
        System.Action down = () => { } ;

        // The portrait's x is 0 for a vertical projector and 4.5 otherwise, the same x that
        // returnHead uses.
        float xpos = IsVertical ? 0 : 4.5f;

		up = () => {
			LeanTween.moveLocal (_head, new Vector3(xpos, 3.2f, 0f), 2f).setEase(LeanTweenType.easeOutSine).setOnComplete (down);
		};

		down = () => {
			LeanTween.moveLocal (_head, new Vector3(xpos, 3f, 0f), 2f).setEase(LeanTweenType.easeOutSine).setOnComplete (up);
		};

		up ();
	}

	/// <summary>
	/// Opening collapses the box on x when vertical, or on y otherwise, and then grows it to full
	/// size over 0.15 seconds. The portrait's bobbing is cancelled first so it stays in its slot
	/// inside the box.
	/// </summary>
	void animateVisible (bool b) {
		if (b == true) {
			_body.GetComponent<Animator> ().Play ("proj_open");
            Vector3 goal = new Vector3(1, 1, 1);

            if (IsVertical)
            {
                _textBox.SetScale(0, 1, 1);
            }
            else
            {
			    _textBox.SetScale(1, 0, 1);
            }

			LeanTween.cancel (_head);
			_head.transform.SetParent (_textBox.transform);
			_head.transform.localPosition = new Vector3 (-5.5f, 0f, 1f);
			_head.transform.localScale = new Vector3 (1f, 1f, 1f);

			LeanTween.scale (_textBox, goal, 0.15f);

		} else {
			_body.GetComponent<Animator> ().Play ("proj_close");
			// Closing snaps the box to full size, shrinks it along the same axis, and only then
			// returns the portrait.
			_textBox.SetScale (1, 1, 1);

            if (IsVertical)
            {
                LeanTween.scale(_textBox, new Vector3(0, 1, 1), 0.15f).setOnComplete(returnHead);
            }
            else
            {
                LeanTween.scale(_textBox, new Vector3(1, 0, 1), 0.15f).setOnComplete(returnHead);
            }

        }
	}

	void returnHead() {
		_head.transform.SetParent (gameObject.transform);
        if (!IsVertical)
        {
            _head.transform.localPosition = new Vector3(4.5f, 3f, 0);
        }
        else
        {
            _head.transform.localPosition = new Vector3(0, 3, 0);
        }
		// The portrait takes the box's local rotation and a 0.75 scale before its bobbing
		// restarts.
		_head.transform.localRotation = _textBox.transform.localRotation;
		_head.transform.localScale = new Vector3 (.75f, .75f, 1f);

		headIdle ();
	}
}
