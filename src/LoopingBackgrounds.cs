/*
 * Keeps a background tile near the main camera. When the camera gets half a step away on an axis,
 * the tile jumps a full step of 128 by 72 units, scaled by the parent's local scale, toward it.
 */
using UnityEngine;

public class LoopingBackgrounds : MonoBehaviour
{
	private GameObject _camera;

	private float _scaleX = 1f;

	private float _scaleY = 1f;

	public LoopingBackgrounds()
	{
	}

	private void Start()
	{
		_camera = GameObject.FindGameObjectWithTag("MainCamera");
		if (gameObject.transform.parent != null)
		{
			_scaleX = gameObject.transform.parent.localScale.x;
			_scaleY = gameObject.transform.parent.localScale.y;
		}
	}

	private void Update()
	{
		Vector3 position = gameObject.transform.position;
		float offsetX = _camera.transform.position.x - gameObject.transform.position.x;
		// With scale 1, a camera offset of 70 moves the tile 128 right, which leaves the offset at
		// -58, inside the ±64 band.
		if (offsetX >= 64f * _scaleX)
		{
			position.x += 128f * _scaleX;
		}
		else if (offsetX <= -64f * _scaleX)
		{
			position.x -= 128f * _scaleX;
		}
		float offsetY = _camera.transform.position.y - gameObject.transform.position.y;
		if (offsetY >= 36f * _scaleY)
		{
			position.y += 72f * _scaleY;
		}
		else if (offsetY <= -36f * _scaleY)
		{
			position.y -= 72f * _scaleY;
		}
		gameObject.transform.position = position;
	}
}
