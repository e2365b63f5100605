/*
 * Decides on creation whether to ask for a store rating, using the saved play count and a pending
 * flag: 0 means not yet asked, 1 means asked or deferred and 2 means done.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupRateHandler : MonoBehaviour 
{
	private GameObject _image;
	private GameObject _title;
	private GameObject _message;
	private GameObject _dim;

	private void Awake()
	{
		_image = gameObject.transform.Find("Image").gameObject;
		_dim = gameObject.transform.Find("Dim").gameObject;
		_title = _image.transform.Find("Title").gameObject;
		_message = _image.transform.Find("Text").gameObject;

		// The first prompt comes after 10 plays and later ones after 5 once deferred; a flag of 2
		// matches neither, so no further prompt appears.
		bool rateA = SaveManager.Instance.GetRatingPlays() >= 10 && SaveManager.Instance.GetRatingPending() == 0;
		bool rateB = SaveManager.Instance.GetRatingPlays() >= 5 && SaveManager.Instance.GetRatingPending() == 1;

		if (rateA || rateB) 
		{
			SaveManager.Instance.SetRatingPending(1);
		}

		// The flag above is still set to 1 even when web demo mode then removes the pop-up.
		if(!(rateA || rateB) || GameManager.WebDemoMode)
		{
			Destroy(this.gameObject);
		}
	}

	// Use this for initialization
	void Start() 
	{
		OpenPopup();
	}
	
	// Update is called once per frame
	void Update() 
	{
	}

	public void OpenPopup()
	{
		_image.SetScale(0f, 0f, 0f);
		LeanTween.scale(_image, new Vector3(1f, 1f, 1f), 0.15f);
	}

	public void ClosePopup()
	{
		LeanTween.scale(_image, new Vector3(0f, 0f, 0f), 0.15f).setOnComplete(() => 
		                                                                       {
			Destroy(this.gameObject);
		});
	}

	public void OnRate()
	{
		LeanTween.scale(_image, new Vector3(0f, 0f, 0f), 0.15f).setOnComplete(() => 
		                                                                       {
			openNativeStore();
			SaveManager.Instance.SetRatingPending(2);
			Destroy(this.gameObject);
		});
	}

	public void OnLater()
	{
		SaveManager.Instance.SetRatingPending(1);
		// Resetting the count delays the next prompt until the saved plays reach 5 again.
		SaveManager.Instance.SetRatingPlays(0);
		ClosePopup();
	}

	public void OnNever()
	{
		SaveManager.Instance.SetRatingPending(2);
		ClosePopup();
	}

	private void openNativeStore()
	{
		Application.OpenURL("http://play.google.com/store/apps/details?id=com.example.agentaliens");
	}
}
