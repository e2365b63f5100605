using UnityEngine;

public class WeldBehaviourTP : MonoBehaviour 
{
	// Use this for initialization
	void Start ()
	{
		// The decal fades in after 0.6 seconds, stays, then fades out over 5 seconds; the whole
		// effect is destroyed afterward.
		// Both calls are tied to this object, since the preloader destroys its copy sooner.
		LeanTween.delayedCall(gameObject, .6f, () => {
			GameObject decal = transform.Find("decal").gameObject;
			// The decal starts fully transparent so the fade-in starts from nothing.
			GOMacros.SetColor(decal, 255, 255, 255, 0);
			LeanTween.alpha(decal, 1f, 0.5f);
			decal.SetActive(true);

			LeanTween.alpha(decal, 0, 5f).setDelay(3f).setOnComplete(() => {
				Destroy(gameObject);
			});
		});
		// Follows the decal shortly after.
		LeanTween.delayedCall(gameObject, .68f, () => {
			transform.Find("TorriNex").gameObject.SetActive(true);
	    });
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
