/*
 * Eases the main camera's orthographic zoom and target offset when a player enters or leaves this
 * object's area. A coroutine checks for a player every 0.25 s while the object's renderer is
 * visible. Entry and exit alternate, each setting a target zoom that Update blends toward over
 * 0.33 s.
 */
using UnityEngine;
using System.Collections;

public class RoomZoomControl : MonoBehaviour 
{
	GameObject _camera;
	
	public float EnterZoom = 8f;
	public float ExitZoom = 8f;

	public Vector3 EnterOffset;
	public Vector3 ExitOffset;
	Vector3 _prevOffset;

	bool _didEnter;
	bool _didExit;

	bool _hasPlayer;

	bool _willUpdate;
	float _currentTime;
	float _prevZoom;
	float _targetZoom;

	void Awake () 
	{

	}
	
	void Start () 
	{
		_didEnter = false;
		_didExit = false;
		_hasPlayer = false;

		_camera = GameObject.Find("Main Camera");

		StartCoroutine(searchLoop());
	}

	IEnumerator searchLoop()
	{
		while(gameObject != null)
		{
			// A Renderer is required. While the object is off screen the check is skipped, so
			// state changes wait until it is visible again.
			if(gameObject.GetComponent<Renderer>().isVisible)
			{
				searchPlayer();
			}
			yield return new WaitForSeconds(0.25f);
		}
	}

	void searchPlayer()
	{
		float xscale;
		float yscale;
		Vector2 bsize;
		// Sprite-based areas use 60% of the object's scale. Otherwise the BoxCollider2D's own size
		// is used, without the transform scale.
		if(gameObject.GetComponent<SpriteRenderer>() != null)
		{
			xscale = 0.6f;
			yscale = 0.6f;
			bsize = new Vector2(gameObject.transform.localScale.x*xscale, gameObject.transform.localScale.y*yscale);
		}
		else
		{
			bsize = gameObject.GetComponent<BoxCollider2D>().size;
		}


		Vector2 size = bsize / 2f;

		Collider2D hits = Physics2D.OverlapArea(
			new Vector2( 
						gameObject.transform.position.x - size.x, 
						gameObject.transform.position.y - size.y), 
			new Vector2( 
						gameObject.transform.position.x + size.x, 
						gameObject.transform.position.y + size.y),
			1<<LayerMask.NameToLayer("Players"));

		if(!_hasPlayer && hits != null)
		{
			doEnter();
			_hasPlayer = true;
		}
		else if (_hasPlayer && hits == null)
		{
			doExit();
			_hasPlayer = false;
		}


		
	}

	void doEnter()
	{
		if(!_didEnter)
		{
			Debug.Log("enter "+gameObject.name);

			_willUpdate = true;
			_currentTime = 0;
			_targetZoom = EnterZoom;
			_prevZoom = _camera.GetComponent<Camera>().orthographicSize;

			

			// Clearing the opposite flag lets entry and exit alternate, so each fires once per
			// crossing.
			_didExit = false;

			_prevOffset = _camera.GetComponent<CameraTarget>().TargetOffset;
			_camera.GetComponent<CameraTarget>().TargetOffset = EnterOffset;
		} 
		_didEnter = true;		
	}

	void doExit()
	{
		if(!_didExit)
		{
			Debug.Log("exit "+gameObject.name);
			

			_willUpdate = true;
			_currentTime = 0;
			_targetZoom = ExitZoom;
			_prevZoom = _camera.GetComponent<Camera>().orthographicSize;

			

			_didEnter = false;

			_prevOffset = _camera.GetComponent<CameraTarget>().TargetOffset;
			_camera.GetComponent<CameraTarget>().TargetOffset = ExitOffset;
		}
		_didExit = true;
	}

	void Update()
	{
		if(_willUpdate && _currentTime <= 0.33f)
		{
			_currentTime+=Time.deltaTime;
			float t = _currentTime;
			float d = 0.33f;
			float c = _targetZoom - _prevZoom;
			float b = _prevZoom;
			float ret = 0;
			// This is a quadratic ease-in-out with time measured in half-durations. Going from
			// zoom 8 to 6, t is 1 at 0.165 s and the second branch gives 7; at 0.33 s it gives 6.
			t /= d/2;
			if (t < 1) 
			{
				ret = c/2*t*t + b;
			}
			else
			{
				t--;
				ret = -c/2 * (t*(t-2) - 1) + b;
			}
			GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize = ret;
			return;
		}
		else
		{
			_willUpdate = false;
		}
	}
}
