/*
 * Spawns trail prefabs as children on wake, each given a random velocity scaled by this object's
 * local scale and a sorting order of 9 or 10.
 */
using UnityEngine;

public class TorriNexExp : MonoBehaviour
{
	public GameObject _trailPrefab;
	public int MinTrail = 5, MaxTrail = 8;

	// Use this for initialization
	void Awake () 
	{
		// Random.Range is drawn again on every loop test, and MaxTrail is exclusive.
		for(int i=0; i < Random.Range(MinTrail, MaxTrail); i++) {
			GameObject t = GameObject.Instantiate(_trailPrefab);
			t.transform.SetParent(gameObject.transform);
			t.transform.localPosition = Vector3.zero;
			t.transform.localScale = gameObject.transform.localScale;
			t.GetComponent<CollisionControl2D>().AddVelocity(new Vector3(Random.Range(-5,5) * gameObject.transform.localScale.x, Random.Range(-5,5) * gameObject.transform.localScale.y, Random.Range(-5,5) * gameObject.transform.localScale.z));
			t.GetComponentInChildren<ParticleSystemRenderer>().sortingOrder = Random.Range(9,11);
		}

	}
	
	void OnEnable () 
	{
	
	}

	void Update() {
		
	}
}
