using UnityEngine;

public class PlayWalkAnim : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Play("Walk") runs on every frame and looks up the Animator each time.
		gameObject.GetComponentInChildren<Animator>().Play("Walk");
	}
}
