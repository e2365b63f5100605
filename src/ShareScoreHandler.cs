/*
 * Opens the Android share flow when OnShare is called. It builds a plain-text ACTION_SEND intent
 * carrying a subject, a title and a link as its text, then starts it from the running Unity player
 * activity.
 */
using UnityEngine;

public class ShareScoreHandler : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnShare(){
		shareAndroid ();
	}

	private void shareAndroid(){
		AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");

		AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
		// setAction, setType and putExtra each return the Intent, so they are called with an
		// AndroidJavaObject result.
		intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<AndroidJavaObject>("ACTION_SEND"));
		intentObject.Call<AndroidJavaObject>("setType", "text/plain");
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<AndroidJavaObject>("EXTRA_SUBJECT"), "Test Sharing Subject");
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<AndroidJavaObject>("EXTRA_TITLE"), "Text Sharing Title");
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<AndroidJavaObject>("EXTRA_TEXT"), "http://play.google.com/store/apps/details?id=com.vallalor.agentaliens");

		// UnityPlayer's static currentActivity holds the activity the intent is started from.
		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");


		currentActivity.Call("startActivity", intentObject); 
	}

	private void shareIOS(){
	}
}
