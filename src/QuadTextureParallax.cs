/*
 * Makes a quad follow the camera while scrolling its texture in the same direction as the camera
 * moves. The camera's movement on each physics step is scaled into the texture offset. For
 * example, with a step of 0.02 s and the camera moving 1 unit in both X and Y, the offset grows by
 * 0.06 in X and 0.12 in Y.
 */
using UnityEngine;

public class QuadTextureParallax : MonoBehaviour
{
	private CameraTarget _camTarget;
	private Material _material;
	private Vector2 _offset;
	private Vector3 _prevPos;
	private Vector3 _delta;
	
	// Use this for initialization
	void Start () {
		_camTarget = GameObject.Find("Main Camera").GetComponent<CameraTarget>();
		_material = gameObject.GetComponent<Renderer>().material;
		// Starting from the current position keeps the first delta to the camera's first move away
		// from it.
		_prevPos = gameObject.transform.localPosition;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	void FixedUpdate ()
	{
		// Attach position to camera
		gameObject.transform.localPosition = _camTarget.gameObject.transform.position;
		_delta = gameObject.transform.localPosition - _prevPos;
		_prevPos = gameObject.transform.localPosition;
		
		// Update offset
		_offset.x += (_delta.x * Time.deltaTime * 3f);
		// Y drifts at twice the rate of X.
		_offset.y += (_delta.y * Time.deltaTime * 6f);
		
		_material.SetTextureOffset("_MainTex", _offset);
	}
}
