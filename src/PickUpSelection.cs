/*
 * Runs a power-up pickup that floats a "POWER UP" label over itself. It lets the PickUpBase
 * FixedUpdate run only until doPickup fires, then zooms the camera, hides the label, opens the
 * power-up screen for the picking character, plays the "Destroyed" animation and adds to the
 * upgrade counter.
 */
using UnityEngine;

public class PickUpSelection : PickUpBase {

	/// <summary>
	/// Cleared by doPickup so the base FixedUpdate is not run again after this pickup.
	/// </summary>
	bool _willUpdate;
	PowerUpScreenHandler _powerHandler;

	GameObject _alienText;

	// Use this for initialization
	void Start () {
		_willUpdate = true;
		_alienText = Instantiate(AssetManager.Instance.Load("UI/InGame/FloatingText"), 
			                                  gameObject.transform.position + new Vector3(0, 0, 0), 
			                                  default(Quaternion)) as GameObject;
		_alienText.GetComponent<FloatingTextScript>().Initialize(gameObject, "POWER UP",-1.0f);
		_powerHandler = GameObject.Find("CanvasUI").GetComponent<PowerUpScreenHandler>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void FixedUpdate () {
		if(_willUpdate)
			base.FixedUpdate();
	}

	protected override void doPickup(GameObject go){
		// Removing the tag keeps this object out of later searches by its old tag.
		gameObject.tag = "Untagged";
		_willUpdate = false;
		GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraTarget>().ZoomCamera(4.0f, 0.33f, gameObject);
		_owner = go;

		AudioManager.Instance.PlayOneShot((AudioClip) AssetManager.Instance.Load("Audio/powerup"), 1.0f);
		GOMacros.SetVisible(_alienText, false);
		// The false argument differs from the exit's ShowPopUp call, which passes true.
		_powerHandler.ShowPopUp(_owner,false);
		gameObject.GetComponentInChildren<Animator>().Play("Destroyed");

		AchievementManager.Instance.AddAchievementCounter("PickUpgrades",1);
	}
}
