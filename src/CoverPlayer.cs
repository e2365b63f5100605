/*
 * Counts down Health on each hit; when it reaches zero, the object spawns the disintegrate effect
 * as a child at its centre and is destroyed 0.8 seconds later.
 */
using UnityEngine;

public class CoverPlayer : MonoBehaviour {

    public int Health = 5;
    private Object _disintegrateAnim;
	// Use this for initialization
	void Awake ()
    {
        _disintegrateAnim = AssetManager.Instance.Load("Particles/disintegrate/Disintegrate");
	}
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void OnHit()
    {
        Health--;
        // Only the hit that lands exactly on zero triggers this, so further hits during the delay
        // do not spawn the effect again.
        if (Health == 0)
        {
            GameObject fade = (GameObject) GameObject.Instantiate(_disintegrateAnim);
            fade.transform.SetParent(this.transform);
            fade.transform.localPosition = Vector3.zero;
            GameObject.Destroy(this.gameObject,0.8f);
        }
    }
}
