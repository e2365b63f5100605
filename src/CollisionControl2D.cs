/*
 * Moves a box-collider body each physics step by casting rays from just inside its edges and
 * shortening the step so it stops against box colliders on the collision mask. FixedUpdate scales
 * the stored per-second velocity by the fixed step and passes it to Move. Move first carries the
 * body with any moving platform found on the previous step, then runs the horizontal and vertical
 * casts, which cut the step and fill FrameCollisions, and finally moves the rigidbody. Gravity,
 * friction and bounce then update the stored velocity for the next step, and hits are reported to
 * other scripts on the same object through SendMessage.
 */
using UnityEngine;

[RequireComponent( typeof(BoxCollider2D) )]
[RequireComponent( typeof(LayerMask) )]
public class CollisionControl2D : MonoBehaviour
{
	public bool UpdateOffCamera = true;
   
	/// <summary>
	/// Rays start this far inside the collider, whose bounds shrink by twice this, and each ray is
	/// this much longer than the step, so a body resting flush against a surface still detects it;
	/// hit distances have it subtracted back.
	/// </summary>
	const float _skinWidth = 0.015f;

	/// <summary>
	/// CalculateRaySpacing raises any count other than 1 to at least 2; a count of 1 casts a single
	/// ray from the middle of the face.
	/// </summary>
	public int HRayCount = 4;
	public int VRayCount = 4;

	/// <summary>
	/// Set once in Awake from the collider size, so they are not recomputed if the collider or the
	/// ray counts change later.
	/// </summary>
	float _hRaySpacing;
	float _vRaySpacing;
	GameObject _camera;
	BoxCollider2D _boxCollider;
	
	public LayerMask CollisionMask;
	
	/// <summary>
	/// Inputs to calculateGravity, which overwrites gravity and jumpVelocity from them in Awake, so
	/// inspector values for those two are replaced.
	/// </summary>
	public float jumpHeight = 7f;
	public float timeToApex = .5f;
	public float gravity;
	public float jumpVelocity;
	public bool UseGravity;

	/// <summary>
	/// Set when a ray on that axis hits a box this step; FixedUpdate consumes them to reverse the
	/// stored velocity when bounce is above 0.
	/// </summary>
	bool _didBounceY;
	bool _didBounceX;

	/// <summary>
	/// True while the body stood on a moving platform at the start of this step; it stops gravity,
	/// makes horizontal hits be ignored, and lets Move skip the vertical cast for a gravity body at
	/// zero vertical speed.
	/// </summary>
	bool _onPlatformVertical;
	bool _noLag;
	
	public bool isStatic = false;
	float _delta;
	float _dirX, _dirY;
	bool _didCollide;
	float _rayLength;

	/// <summary>
	/// Whether the first (leftmost) and the last (rightmost) vertical ray hit this step.
	/// </summary>
	bool[] _edges = new bool[2];

	public float friction = 0;
	public float bounce = 0;


	Bounds _tempBounds;

	[System.Serializable]
	public struct CurrentCollisions
	{
		public bool above, below;
		public bool left, right;

		public GameObject objectY;
		public ObstacleMove platformY;
		public GameObject objectX;
		public ObstacleMove platformX;
		/// <summary>
		/// Clears only the contact flags; the hit objects and platforms stay until the casts
		/// overwrite them, which lets MovingPlatforms use the previous step's platform.
		/// </summary>
		public void	Reset()
		{
			above = below = false;
			left = right = false;
		}
	}

	public CurrentCollisions FrameCollisions;


	struct RaycastOrigins
	{
		public Vector2 topLeft, topRight;
		public Vector2 botLeft, botRight;
	}


	
	RaycastOrigins _raycastOrigins;
	Vector3 _velocity;
	Rigidbody2D _rigidBody;
	bool _badFrameSkip;
	float _prevDelta;




	/// <summary>
	/// The collider is fetched first because ray origins and spacing are measured from its bounds.
	/// </summary>
	void Awake()
	{
		_boxCollider = gameObject.GetComponent<BoxCollider2D>();
		UpdateRaycastOrigins();
		CalculateRaySpacing();
        calculateGravity();
		FrameCollisions = new CurrentCollisions();
		_velocity = new Vector3();
		_badFrameSkip = false;

	}
	void Start()
	{
		// A missing rigidbody is added as a kinematic body with rotation and position frozen, so
		// its movement comes from this script's MovePosition calls.
		_rigidBody = gameObject.GetComponent<Rigidbody2D>();

		if(_rigidBody == null)
		{
			_rigidBody = gameObject.AddComponent<Rigidbody2D>();
			_rigidBody.useAutoMass = false;
			_rigidBody.mass = 1;
			_rigidBody.drag = 0;
			_rigidBody.angularDrag = 0;
			_rigidBody.gravityScale = 1;
			_rigidBody.isKinematic = true;

			_rigidBody.interpolation = RigidbodyInterpolation2D.None;
			_rigidBody.sleepMode = RigidbodySleepMode2D.StartAsleep;
			_rigidBody.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
			_rigidBody.constraints = RigidbodyConstraints2D.FreezePositionY |RigidbodyConstraints2D.FreezeRotation | RigidbodyConstraints2D.FreezePositionX;
		}
      _camera = GameObject.FindGameObjectWithTag("MainCamera");
	}

    public void calculateGravity()
    {
        // Worked with the defaults: jumpHeight 7 and timeToApex 0.5 give gravity -14/0.25 = -56
        // and jumpVelocity 56 × 0.5 = 28, which rises 28 × 0.5 / 2 = 7 units by the apex.
        gravity = -(2 * jumpHeight) / Mathf.Pow(timeToApex, 2);
        jumpVelocity = Mathf.Abs(gravity) * timeToApex;
    }

    bool lagCheck()
	{
		// True only when this frame's vertical travel at the stored speed is at most 0.7 units and
		// the frame took at most 0.32 s; for example, a speed of -28 over 0.02 s travels 0.56 and
		// passes.
		_noLag = Mathf.Abs(_velocity.y*Time.deltaTime)<=.7f && Time.deltaTime <= .32f;
		return _noLag;
	}

	void Update()
	{
	}

	void FixedUpdate()
	{
        if (_camera == null)
        {
            _camera = GameObject.FindGameObjectWithTag("MainCamera");
        }
        
      // Bodies within 30 units of the camera object, or with UpdateOffCamera set, are simulated;
      // others put their rigidbody to sleep and do not move, though the friction and bounce code
      // below still runs.
      if ((GOMacros.getDistanceTo(this.gameObject, _camera) <= 30) || UpdateOffCamera)
      {
         if (_rigidBody.IsSleeping())
         {
            _rigidBody.WakeUp();
         }

			// Move takes a displacement, so the per-second velocity is scaled by the fixed step;
			// gravity is added afterwards, so it only affects the next step.
			Move(_velocity * Time.fixedDeltaTime);

			if(UseGravity && !FrameCollisions.below && !_onPlatformVertical)            
			{
				_velocity.y += gravity*Time.fixedDeltaTime;
			}
      }
      else if (_rigidBody.IsAwake())
      {
         _rigidBody.Sleep();
      }


      //Friction	
      if (UseGravity && FrameCollisions.below && friction > 0 && Mathf.Abs(_velocity.x) > 1)
		{
			// Removes that fraction of horizontal speed each grounded step; for example, friction
			// 0.1 turns 10 into 9, and any speed that drops below 1 snaps to 0.
			_velocity.x -=  _velocity.x * friction;
			if(Mathf.Abs(_velocity.x) < 1)
			{
				_velocity.x = 0;
			}
		}

		//Bounce
		if(_didBounceY && bounce > 0)
		{
			_didBounceY = false;
			// The bounce flip uses the stored velocity. A floor hit leaves a bouncing body's impact
			// speed stored, so a floor bounce turns it into upward speed scaled by bounce.
			_velocity.y = _velocity.y * -1 * bounce;
			gameObject.SendMessage("CCBounceCheck", null, SendMessageOptions.DontRequireReceiver);
		}
		if(_didBounceX && bounce >0)
		{
			_didBounceX = false;
			// A wall hit leaves the stored x velocity unchanged, so here it reverses and is
			// scaled; bounce 0.5 turns 8 into -4.
			_velocity.x = _velocity.x * -1 * bounce;
			gameObject.SendMessage("CCBounceCheck", null, SendMessageOptions.DontRequireReceiver);
		}

		
	}

	public void setUseGravity(bool b)
	{
		UseGravity = b;
	}

	public void setVelocityX(float x)
	{
		_velocity.x = x;
	}

   public void setVelocityY(float y)
   {
      _velocity.y = y;
   }

   public Vector3 GetVelocity()
	{ 
		return _velocity;
	}

	public void AddVelocity(Vector3 velocity)
	{
        // Adds each component to the stored velocity; the x part is also passed through
        // SmoothDamp, whose rate carries over between calls in _smoothX.
        float lastX = _velocity.x = _velocity.x + velocity.x;

        _velocity.x = Mathf.SmoothDamp(_velocity.x, lastX, ref _smoothX, 0.1f);
		_velocity.y += velocity.y;
		_velocity.z += velocity.z;
	}
    private float _smoothX;
    private float _smoothY;
    private float _smoothZ;

    /// <summary>
    /// True when the facing edges are within 0.5 units on y: the other box's bottom against this
    /// top when moving up, or its top against this bottom otherwise; a bottom at 2.0 over a floor
    /// top at 1.8 gives 0.2, which is true.
    /// </summary>
    bool approximateVertical(Bounds boxA, Bounds boxB, float dirY)
	{
		if( dirY > 0)
		{
			return Mathf.Abs( boxB.min.y - boxA.max.y) < 0.5f;
		}
		else
		{
			return Mathf.Abs( boxB.max.y - boxA.min.y) < 0.5f;
		}
	}

	bool approximateHorizontal(Bounds boxA, Bounds boxB, float dirX)
	{
		if( dirX > 0)
		{
			return Mathf.Abs( boxB.min.x - boxA.max.x) < 0.5f;
		}
		else
		{
			return Mathf.Abs( boxB.max.x - boxA.min.x) < 0.5f;
		}
	}



	void VerticalCollisions(ref Vector3 velocity)
	{
		// A gravity body at zero speed casts down, to find the floor it rests on.
		_dirY = (velocity.y == 0 && UseGravity) ? -1 : Mathf.Sign(velocity.y);
		_rayLength = Mathf.Abs(velocity.y) + _skinWidth;
		_didCollide = false;
		FrameCollisions.objectY = null;
		FrameCollisions.platformY = null;
		_edges[0] = false;
		_edges[1] = false;


		for(int i=0; i<VRayCount; i++)
		{
			Vector2 rayOrigin = (_dirY == -1)?_raycastOrigins.botLeft:_raycastOrigins.topLeft;
			// Ray i starts i spacings right of the left corner, plus this step's x move, so the
			// vertical cast tests where the body will be after moving sideways; a single ray
			// starts half the width in.
			rayOrigin += Vector2.right * (_vRaySpacing * (VRayCount == 1 ? 1 : i) + velocity.x);
			RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up * _dirY, _rayLength, CollisionMask);
			Debug.DrawRay(rayOrigin, Vector2.up * _rayLength * _dirY, Color.red);


			if(hit.collider == null) { continue; }
			if(hit.collider.gameObject == this.gameObject) { continue; }

			if(hit.collider as BoxCollider2D)
			{
				// Cuts the step so it ends a skin width short of the hit; a hit at 0.215 while
				// moving down gives a step of -0.2.
				velocity.y = (hit.distance - _skinWidth) * _dirY;
				if(approximateVertical(_boxCollider.bounds, hit.collider.bounds, _dirY))
				{
					// When the boxes already overlap, the step becomes the signed gap between
					// facing edges, which pushes the body back out to touch the surface.
					if(_boxCollider.bounds.Intersects(hit.collider.bounds))
					{
						float dist = (_dirY>0)?(hit.collider.bounds.min.y-_boxCollider.bounds.max.y):(hit.collider.bounds.max.y-_boxCollider.bounds.min.y);
						velocity.y = dist;
					}
				}

				// Later rays then register only nearer hits, so the step ends at the closest
				// surface found by any ray.
				_rayLength = hit.distance;
				_didCollide = true;
				FrameCollisions.objectY = hit.collider.gameObject;
				if(FrameCollisions.objectY.tag == "MovingPlatform")
				{
					FrameCollisions.platformY = hit.collider.gameObject.GetComponent<ObstacleMove>();
				}

				if(i == 0)
				{
					_edges[0] = true;
				}
				else if (i== VRayCount-1)
				{
					_edges[1] = true;
				}
				_didBounceY = true;
			}


		}

		onEdgeCheck(_edges);

		if(_didCollide)
		{
			if(_dirY == -1)
			{
				FrameCollisions.below = true;
				// Stored velocity is turned back into units per second and kept at 0 or below so
				// landing never adds upward speed. A bouncing body keeps its impact speed for the
				// bounce flip.
				if(bounce <= 0)
				{
					_velocity.y = Mathf.Min(0, velocity.y/Time.fixedDeltaTime);
				}
				
				// A positive step after a floor hit means the body is being pushed up out of an
				// overlap, so that step is applied here through MovePosition.
				if(velocity.y > 0)
				{
					_rigidBody.MovePosition(_rigidBody.position + new Vector2(0, velocity.y));
				}

				onFloorCollide();
			}
			else 
			{ 
				FrameCollisions.above = true;
				onCeilingCollide();
			}
		}
	}

	void onFloorCollide()
	{
		gameObject.SendMessage("CCFloorCheck", null, SendMessageOptions.DontRequireReceiver);
	}
	void onCeilingCollide()
	{
		gameObject.SendMessage("CCCeilingCheck", null, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Only the leftmost ray hitting sends CCRightEdgeCheck, and only the rightmost hitting sends
	/// CCLeftEdgeCheck; both or neither send nothing.
	/// </summary>
	void onEdgeCheck(bool[] e)
	{
		if(e[0] && !e[1])
		{
			gameObject.SendMessage("CCRightEdgeCheck", null, SendMessageOptions.DontRequireReceiver);
		}
		else if (e[1] && !e[0])
		{
			gameObject.SendMessage("CCLeftEdgeCheck", null, SendMessageOptions.DontRequireReceiver);
		}
	}

	void HorizontalCollisions(ref Vector3 velocity)
	{
		_dirX = Mathf.Sign(velocity.x);
		_rayLength = Mathf.Abs(velocity.x) + _skinWidth;
		_didCollide = false;
      FrameCollisions.objectX = null;
		FrameCollisions.platformX = null;

		for(int i=0; i<HRayCount; i++)
		{
			// Rays start at the bottom corner on the side of movement and step upward by the
			// spacing.
			Vector2 rayOrigin = (_dirX == -1) ? _raycastOrigins.botLeft : _raycastOrigins.botRight;
			rayOrigin += Vector2.up * (_hRaySpacing * (HRayCount == 1 ? 1 : i));
			RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * _dirX, _rayLength, CollisionMask);
			Debug.DrawRay(rayOrigin, Vector2.right * _rayLength * _dirX, Color.red);

			if(hit.collider == null) { continue; }
			if(hit.collider.gameObject == this.gameObject) { continue; }

			// While riding a vertical platform, horizontal hits are skipped, so they neither cut
			// the step nor set wall flags.
			if(hit.collider as BoxCollider2D && !_onPlatformVertical)
			{
				velocity.x = (hit.distance - _skinWidth) * _dirX;

				if(approximateHorizontal(_boxCollider.bounds, hit.collider.bounds, _dirX))
				{
					if(_boxCollider.bounds.Intersects(hit.collider.bounds))
					{
						float dist = 0;
						if(_dirX>0)
						{
							dist = (hit.collider.bounds.min.x-_boxCollider.bounds.max.x);
						}
						else
						{
							dist = (hit.collider.bounds.max.x-_boxCollider.bounds.min.x);
						}
						velocity.x = dist;
					}
				}

				_rayLength = hit.distance;
				_didCollide = true;
				FrameCollisions.objectX = hit.collider.gameObject;
				if(FrameCollisions.objectX.tag == "MovingPlatform")
				{
					FrameCollisions.platformX = hit.collider.gameObject.GetComponent<ObstacleMove>();
				}
				_didBounceX = true;
			}
		}

		if(_didCollide)
		{
			if(_dirX == -1)
			{
				FrameCollisions.left = true;
			}
			else
			{
				FrameCollisions.right = true;
			}
			onWallCollide();
		}
	}

	void onWallCollide()
	{
		if(!FrameCollisions.below){
			gameObject.SendMessage("CCWallJump", null, SendMessageOptions.DontRequireReceiver);
		}

		// The left and right wall messages pass the hit wall object as their argument.
		if(FrameCollisions.left)
		{
			gameObject.SendMessage("CCLeftWallCheck", FrameCollisions.objectX, SendMessageOptions.DontRequireReceiver);
		}

		if(FrameCollisions.right)
		{
			gameObject.SendMessage("CCRightWallCheck",  FrameCollisions.objectX, SendMessageOptions.DontRequireReceiver);
		}

	}

	/// <summary>
	/// Translates the transform by each platform's DeltaPos before this step's casts, using the
	/// platforms found on the previous step, so a rider moves with the platform.
	/// </summary>
	void MovingPlatforms(ref Vector3 velocity)
	{
		_onPlatformVertical = false;

		if(FrameCollisions.platformY != null)
		{
			gameObject.transform.Translate(FrameCollisions.platformY.DeltaPos, Space.World);
			_onPlatformVertical = true;
		}

		if(FrameCollisions.platformX != null)
		{
			gameObject.transform.Translate(FrameCollisions.platformX.DeltaPos, Space.World);
		}

	}

	/// <summary>
	/// Casts fixed 1-unit rays down from the bottom, without this step's x move, to refresh the
	/// platform reference; if nothing is hit, both stay cleared and the body is no longer carried.
	/// </summary>
	void MovingPlatformRecheck()
	{
		FrameCollisions.objectY = null;
		FrameCollisions.platformY = null;


		for(int i=0; i<VRayCount; i++)
		{
			Vector2 rayOrigin = _raycastOrigins.botLeft;
			rayOrigin += Vector2.right * (_vRaySpacing * (VRayCount == 1 ? 1 : i));
			RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up * -1, 1f, CollisionMask);
			Debug.DrawRay(rayOrigin, Vector2.up * 1 * -1, Color.red);


			if(hit.collider != null && hit.collider.gameObject == this.gameObject) { continue; }

			if(hit.collider as BoxCollider2D)
			{
				FrameCollisions.objectY = hit.collider.gameObject;
				if(FrameCollisions.objectY.tag == "MovingPlatform")
				{
					FrameCollisions.platformY = hit.collider.gameObject.GetComponent<ObstacleMove>();
				}
			}

		}
	}

	public void Move(Vector3 velocity)
	{
		UpdateRaycastOrigins();
		FrameCollisions.Reset();
		_didBounceY = false;
		_didBounceX = false;

		MovingPlatforms(ref velocity);

		// Bodies without gravity always cast in both axes. Mathf.Sign(0) is 1, so a zero axis
		// casts right or up. A gravity body always casts vertically, so one resting on the floor
		// stays grounded, except at zero speed on a vertical platform, which MovingPlatformRecheck
		// keeps.
		if(velocity.x != 0 || !UseGravity)
		{
			HorizontalCollisions(ref velocity);
		}

      if (velocity.y != 0 || !UseGravity || !_onPlatformVertical)
		{
			VerticalCollisions(ref velocity);
		}

		if(FrameCollisions.objectY != null && FrameCollisions.platformY != null)
		{
			MovingPlatformRecheck();
		}


		// Applies the step that the collision casts have cut short.
		_rigidBody.MovePosition(_rigidBody.position + (Vector2)velocity);

	}

	void UpdateRaycastOrigins()
	{
		_tempBounds = _boxCollider.bounds;
		// A negative expand shrinks the box by one skin width on each side, so ray origins sit
		// just inside the collider.
		_tempBounds.Expand(_skinWidth * -2);

		_raycastOrigins.botLeft.x = _tempBounds.min.x;
		_raycastOrigins.botLeft.y = _tempBounds.min.y;

		_raycastOrigins.botRight.x = _tempBounds.max.x;
		_raycastOrigins.botRight.y = _tempBounds.min.y;

		_raycastOrigins.topLeft.x = _tempBounds.min.x;
		_raycastOrigins.topLeft.y = _tempBounds.max.y;

		_raycastOrigins.topRight.x = _tempBounds.max.x;
		_raycastOrigins.topRight.y = _tempBounds.max.y;
	}

	void CalculateRaySpacing()
	{
		Bounds bounds = _boxCollider.bounds;
		bounds.Expand(_skinWidth * -2);

		if(HRayCount != 1)
		{
			HRayCount = Mathf.Clamp(HRayCount, 2, int.MaxValue);
			// Spreads the rays evenly over the shrunk height; a height of 1.97 with 4 rays gives a
			// spacing of about 0.657, with rays at 0, 0.657, 1.313 and 1.97.
			_hRaySpacing = bounds.size.y/(HRayCount-1);
		}
		else
		{
			_hRaySpacing = bounds.size.y * .5f;
		}

		if(VRayCount != 1)
		{
			VRayCount = Mathf.Clamp(VRayCount, 2, int.MaxValue);
			_vRaySpacing = bounds.size.x/(VRayCount-1);
		}
		else
		{
			_vRaySpacing = bounds.size.x * .5f;
		}
	}
}
