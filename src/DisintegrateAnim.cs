using UnityEngine;

public class DisintegrateAnim : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		// Needs a parent whose sprite it copies and swaps to the disintegrate mask material.
		if(gameObject.transform.parent == null) {
			return;
		} 

		SpriteRenderer r = gameObject.transform.parent.gameObject.GetComponentInChildren<SpriteRenderer>();
		gameObject.GetComponent<SpriteRenderer>().sprite = r.sprite;
		r.material = AssetManager.Instance.LoadMaterial("Particles/disintegrate/disInMask");
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
