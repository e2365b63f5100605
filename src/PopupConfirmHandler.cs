using UnityEngine;
using UnityEngine.UI;

//
//  PopupConfirmHandler.cs
//
//  Manages a pop-up whereby the player is asked to either confirm or
//  cancel an action
//
public class PopupConfirmHandler : MonoBehaviour
{
	//
	//	object references
	//
	private GameObject _image;
	/// <summary>
	/// Found in Awake so SetText and SetCallBacks can be called right after instantiation, before
	/// Start.
	/// </summary>
	private GameObject _title;
	private GameObject _message;
	private GameObject _dim;
	
	private System.Action _confirmCallback;
	private System.Action _cancelCallback;
	
	//
	//	Awake
	//
	//	main initialization
	//
	void Awake()
	{
		_image = gameObject.transform.Find("Image").gameObject;
		_dim = gameObject.transform.Find("Dim").gameObject;
		_title = _image.transform.Find("Title").gameObject;
		_message = _image.transform.Find("Text").gameObject;
		
		_confirmCallback = null;
		_cancelCallback = null;
	}

	//
	// Use this for initialization
	//	Start
	//
	//	We can do effects after we know the title and message and call backs
	//
	void Start()
	{
		// Opening waits until Start so the caller can set text and callbacks in the same frame the
		// popup is created.
		OpenPopup();
	}
	
	//
	// Update is called once per frame
	//	update
	//
	void Update()
	{
		
	}
	
	//
	//	OpenPopup
	//
	//	effects to pop the menu on the screen
	//
	public void OpenPopup()
	{
		_image.SetScale(0, 0, 0);
		LeanTween.scale(_image, new Vector3(1, 1, 1), 0.15f);		
	}
	
	//
	//	ClosePopup
	//
	//	close the canvas
	//
	public void ClosePopup()
	{
		// The cancel callback and destroy run only after the shrink tween ends, so the popup stays
		// visible for 0.15 s.
		LeanTween.scale(_image, new Vector3(0, 0, 0), 0.15f)
			.setOnComplete(() =>
			{
				if(_cancelCallback != null)
				{
					_cancelCallback();
				}
				Destroy(gameObject);
			});
	}
	
	//
	//	OnCancel
	//
	//	Cancel event handler
	//
	public void OnCancel()
	{
		ClosePopup();
	}
	
	//
	//	OnConfirm
	//
	//	Confirm event handler
	//
	public void OnConfirm()
	{
		// Confirm runs its callback instead of the cancel one, again after the 0.15 s shrink, then
		// destroys the popup.
		LeanTween.scale(_image, new Vector3(0, 0, 0), 0.15f)
			.setOnComplete(() =>
			{
				if(_confirmCallback != null)
				{
					_confirmCallback();
				}
				Destroy(gameObject);
			});
	}
	
	//
	//	SetText
	//
	//	Sets the popup title and message
	//
	public void SetText( string title, string message )
	{
		_title.GetComponent<Text>().text = title;
		_message.GetComponent<Text>().text = message;
	}
	
	//
	//	SetCallBacks
	//
	//	Sets the function to call upon confirmation or cancel
	//
	public void SetCallBacks( System.Action actionConfirm, System.Action actionCancel )
	{
		_confirmCallback = actionConfirm;
		_cancelCallback = actionCancel;
	}
	
	//
	//	SetCancelOut
	//
	//	set to true if the player can press off screen to cancel
	//
	public void SetCancelOut( bool enabled )
	{
		// Turning off the dim's Button keeps the dim visible but stops off-screen taps from
		// closing the popup.
		_dim.GetComponent<Button>().enabled = enabled;
	}
}
