using UnityEngine;

public class TrailFalloff : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
		// Shrinks the particles a little each frame; the rate depends on frame rate.
		gameObject.GetComponent<ParticleSystem>().startLifetime -= 0.001f;
		gameObject.GetComponent<ParticleSystem>().startSize -= 0.016f;
	}
}
