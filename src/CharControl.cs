/*
 * Controls one alien character, which is either the player-driven leader or a follower in a chain
 * of clones. For the leader (ReceivePlayerInput), Update reads touch, mouse or keyboard input.
 * Left-screen drags steer walking through doCheckWalkDir, doButtonWalk and doWalk, quick vertical
 * flicks call cloneSwap, and right-screen touches or Space call doJump and doJumpHold. The
 * leader's CloneList holds the followers in chain order, and cloneInit numbers them and points
 * their CloneParent back at the leader. Jumps, jump holds, glide ends, wall-jump arming and facing
 * are passed down that list. A follower runs cloneChainMovement every frame to pull itself toward
 * its parent, and cloneSwap or OnDeath hand leadership to another chain member through
 * cloneInherit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CharControl : MonoBehaviour, IPreloadable
{
	// Touch input
	private Vector3 _touchStart;
	/// <summary>
	/// Latest drag position; doCheckWalkDir measures it against _touchStart to pick the walk
	/// direction.
	/// </summary>
	private Vector3 _touchMoving;
	/// <summary>
	/// Where the drag ended; compared with _touchStart to detect an up or down flick.
	/// </summary>
	private Vector3 _touchEnd;
	/// <summary>
	/// Once true, each later frame of the same touch or mouse press takes the "ended" branch until
	/// a new press begins; ReleaseInput sets it to cut a drag short.
	/// </summary>
	private bool _didRelease;
	// The finger steering the walk, or -1 for none (finger ids start at 0).
	private int _moveId = -1;

	// Values
	private float _touchTime;
	/// <summary>
	/// Signed horizontal walk speed whose sign is also the facing; doButtonWalk eases it toward ±8
	/// and stopWalkSpeed eases it toward 0.
	/// </summary>
	private float _walkSpeed;
	/// <summary>
	/// SmoothDamp velocity state, shared by the speed-up and slow-down smoothing so switching
	/// between them stays continuous.
	/// </summary>
	private float _walkAccel;
	/// <summary>
	/// Minimum drag length in pixels before a drag steers; with 0 from Awake, any non-zero drag
	/// counts.
	/// </summary>
	private float _touchThreshold;

	// Jumping & collisions
	private bool _jumping;
	/// <summary>
	/// Armed by CCWallJump and cleared on landing; a wall jump and a wall stick both need it set.
	/// </summary>
	private bool _nextWallJump;
	/// <summary>
	/// True for 0.25 s after a wall jump, so doWalk does not overwrite the push-off velocity.
	/// </summary>
	private bool _didWallJump;
	/// <summary>
	/// Set when a wall stick starts; the flip-tween callback in doJump then releases the wall
	/// instead of spinning the head.
	/// </summary>
	private bool _didWallGrab;
	/// <summary>
	/// The zero-length head tween from the last jump, kept so a new jump can cancel it first.
	/// </summary>
	private LTDescr _flipTween;

	// Animation
	private string _prevAnimState;
	/// <summary>
	/// Counts frames, not necessarily consecutive, of falling faster than 3 units/s with no ground
	/// or wall; Update treats 5 as having jumped.
	/// </summary>
	private int _fallCounter;
	/// <summary>
	/// Re-resolved by initSprites to the HeadRotation/PlayerSprite child, so an Inspector value is
	/// replaced.
	/// </summary>
	public GameObject AlienSprite;

	// Knockback
	private float _knockbackCounter;

	// Swapping
	private bool _didSwap;

	// Shooting bullets
	public GameObject PrefabBullet;
	public LayerMask TargetMask;

	// Clone stuff
	public bool ReceivePlayerInput;
	/// <summary>
	/// When true, Update skips drag, flick and mouse input and neither walks nor slows down;
	/// doButtonWalk and doWalk stay public for driving the walk.
	/// </summary>
	public bool ReceiveButtonInput;
	public GameObject CloneParent;
	/// <summary>
	/// On the leader, the followers in chain order, so entry i gets CloneNumber i+1; cloneSwap
	/// empties it on a leader that steps down.
	/// </summary>
	public List<GameObject> CloneList;
	/// <summary>
	/// -1 marks the leader (and a dead follower, which cloneInit then drops), 1 and up are chain
	/// positions, and 0 appears briefly during a swap.
	/// </summary>
	public int CloneNumber;
	/// <summary>
	/// The leader copies MaxJumps and CurrentJumps into every follower before each relayed jump.
	/// </summary>
	public int MaxJumps;
	public int CurrentJumps;
	/// <summary>
	/// True while pressed into a wall in the air; getWalkSpeed reports 0 then, and stopWalkSpeed
	/// clears it on every frame without a drag.
	/// </summary>
	public bool WallStick;
	public int DataIndex;

	// Settings
	private float _jumpHoldTime;

	// Components
	private Entity _entity;
	private GameObject _currentTarget;
	private CollisionControl2D _collider2d;
	/// <summary>
	/// Asset fields hold Object values from AssetManager and are cast when instantiated.
	/// </summary>
	private Object _jetParticle;
	/// <summary>
	/// The jet trail attached while jump is held, or null when none exists; detachGlideParticle
	/// leaves it behind to fade.
	/// </summary>
	private GameObject _glideTrail;
	/// <summary>
	/// A child object created once; whether it is active also serves as the "touching a wall in the
	/// air" test for sticking and animation.
	/// </summary>
	private GameObject _wallIndicator;
	private Object _jumpParticle;
    private Object _alienDeathEffect;
	private AudioClip _jumpAudio;

	#region asset management
	// Load assets
	public void PreloadAssets()
	{
		_jetParticle = AssetManager.Instance.Load("Jetpack");
		_jumpParticle = AssetManager.Instance.Load("Particles/JumpDust/JumpDust");
		_jumpAudio = AssetManager.Instance.Load("Audio/jump") as AudioClip;
		_alienDeathEffect = AssetManager.Instance.Load("Particles/TorriNex/AlienDeath");

		// The null check means calling PreloadAssets again does not add a second indicator.
		if (_wallIndicator == null)
		{
			_wallIndicator = Instantiate(AssetManager.Instance.Load("WallJumpIndicator") as GameObject);
			_wallIndicator.transform.SetParent(gameObject.transform);
			_wallIndicator.transform.localPosition = Vector3.zero;
			_wallIndicator.SetActive(false);
		}

		// Only in the preloader scene, each effect is spawned once and destroyed after 0.016 s.
		if (SceneManager.GetActiveScene().name == "PreloaderScene")
		{
			Destroy(Instantiate(_jetParticle), 0.016f);
			Destroy(Instantiate(_jumpParticle), 0.016f);
            Destroy(Instantiate(_alienDeathEffect), 0.016f);
		}
	}
	#endregion

	#region Unity functions
	/// <summary>
	/// Resets all movement state; _touchTime -1 means no walking touch is active.
	/// </summary>
	private void Awake()
	{
		_touchTime = -1;
		_walkSpeed = 0;
		_touchThreshold = 0;
		_jumping = false;
		_nextWallJump = false;
		_didWallJump = false;
		_didWallGrab = false;
		CurrentJumps = 0;
		_flipTween = null;

		_prevAnimState = "";

		_entity = gameObject.GetComponent<Entity>();
		_currentTarget = null;
		_glideTrail = null;
		_collider2d = gameObject.GetComponent<CollisionControl2D>();
		_collider2d.setUseGravity(true);
		_fallCounter = 0;
		_knockbackCounter = 0;
	}

	// Use this for initialization
	private void Start ()
	{
		// PreloadAssets runs first so the wall indicator exists, then cloneInit resolves
		// AlienSprite and renumbers any followers.
		PreloadAssets();
		cloneInit();
	}

	private void OnDestroy()
	{
	}

	/// <summary>
	/// A follower drops out of its leader's chain, while a leader passes control to its first
	/// follower, after which both play the same pop, shrink, spin and burst.
	/// </summary>
	public void OnDeath()
	{
		if (CloneParent != null)
		{
			// -1 is the marker cloneInit filters out, so the parent's renumbering drops this
			// follower.
			CloneNumber = -1;
			CloneParent.GetComponent<CharControl>().cloneInit();
		}
		else
		{
			cloneInherit();
		}

		_collider2d.setVelocityY(18);

		Sequence seq = new Sequence();
		// Scales to 1.3 over 0.4 s, then to zero over 0.1 s.
		seq.PushBack(LeanTween.scale(gameObject, new Vector3(1.3f, 1.3f, 1.3f), 0.4f));
		seq.PushBack(LeanTween.scale(gameObject, new Vector3(0, 0, 0), 0.1f));
		seq.Run();

		GameObject head = gameObject.transform.Find("HeadRotation").gameObject;
		// The spin follows the walk direction; Mathf.Sign(0) is 1, so a standing character spins
		// positively.
		LeanTween.rotateAround(head, Vector3.forward, 360 * Mathf.Sign(_walkSpeed), 0.4f);
		// 0.5 s is the total length of the scale sequence above, so the burst appears as the
		// character vanishes.
		LeanTween.delayedCall(0.5f, () =>
		{
			GameObject deathEffect = Instantiate(_alienDeathEffect) as GameObject;
			deathEffect.transform.SetParent(GameObject.Find("GameStage").transform);
			deathEffect.transform.localPosition = gameObject.transform.localPosition + (Vector3)TargetFunctions.getSpriteOffset(gameObject);
		});
	}

	#endregion

	#region getters and setters
	public void setTouchTime(float delta)
	{
		_touchTime = delta;
	}

	public void setWalkSpeed(float speed)
	{
		_walkSpeed = speed;
	}

	public float getWalkSpeed()
	{
		// _walkSpeed keeps its value; only the reported speed is zeroed while stuck or dead.
		return (WallStick || _entity.IsDead()) ? 0 : _walkSpeed;
	}

	/// <summary>
	/// Runs each frame with no walk touch, easing speed to 0 with a 0.1 s smooth time.
	/// </summary>
	public void stopWalkSpeed ()
	{
		float target = 0;
		_walkSpeed = Mathf.SmoothDamp(_walkSpeed, target, ref _walkAccel, 0.1f);
		if (_knockbackCounter <= 0)
		{
			// A leader in the air keeps its horizontal momentum, while a grounded leader or any
			// follower gets the eased speed.
			if (!_jumping || CloneNumber != -1)
			{
				_collider2d.setVelocityX(_walkSpeed);
			}
		}

		// Only the leader animates here; followers pick their states in cloneChainMovement.
		if (ReceivePlayerInput)
		{
			if (!_jumping)
			{
				AnimateSpriteState("Idle");
			}
			else if (_wallIndicator.activeSelf)
			{
				AnimateSpriteState("Wall");
			}
			else if (_jumping)
			{
                AnimateSpriteState("Jump");
			}
		}

		// Letting go of the drag therefore drops the character off the wall.
		WallStick = false;
	}
	#endregion

	#region private character control functions
	/// <summary>
	/// Does nothing if the requested state is already playing or a Shoot or ShootWall state is
	/// active, so movement requests never interrupt shooting.
	/// </summary>
	public void AnimateSpriteState (string name)
	{
		if (!AlienSprite.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(name)
		   && !AlienSprite.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Shoot")
		   && !AlienSprite.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ShootWall"))
		{
			// A shot while stuck to a wall plays the wall variant.
			if (WallStick && name == "Shoot")
			{
				_prevAnimState = name;
				AlienSprite.GetComponent<Animator>().Play("ShootWall");
			}
			else
			{
				if (name == "Roll" && _prevAnimState == "Jump")
				{
					AlienSprite.GetComponent<Animator>().Play("Roll");
				}
				// After a Roll, Jump requests return without updating _prevAnimState, so Jump
				// stays blocked until some other state is played.
				if (name == "Jump" && _prevAnimState == "Roll")
				{
					return;
				}

				_prevAnimState = name;
				AlienSprite.GetComponent<Animator>().Play(name);
			}
		}
	}

	private void animateSpriteFlip()
	{
		// Zero speed keeps the current facing.
		if (_walkSpeed == 0)
		{
			return;
		}

		bool isFlip = Mathf.Sign(_walkSpeed) < 0;
		// A shot while stuck faces opposite the walk sign; the walk sign points into the wall, so
		// the shot faces away from it.
		if (WallStick)
		{
			if (AlienSprite.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Shoot"))
			{
				isFlip = !isFlip;
			}
		}

		AlienSprite.GetComponent<SpriteRenderer>().flipX = isFlip;

		// Followers copy this facing 0.1 s later.
		StartCoroutine(cloneFlip());
	}
	#endregion

	#region clone functions
	private void initSprites ()
	{
		AlienSprite = gameObject.transform.Find("HeadRotation").Find("PlayerSprite").gameObject;
	}

	/// <summary>
	/// Rebuilds the leader's chain by dropping destroyed or dead followers and numbering the rest
	/// 1..n. Each survivor gets this object as CloneParent and sorting order -n so farther
	/// followers draw behind. Example: [A, null, B] becomes [A, B] with numbers 1, 2 and orders -1,
	/// -2.
	/// </summary>
	public void cloneInit()
	{
		initSprites();
		List<GameObject> legit = new List<GameObject>(CloneList);
		// i advances only when nothing was removed, because Remove shifts the next entry into slot
		// i.
		for (int i = 0; i < legit.Count; )
		{
			// Unity's == null also catches destroyed objects.
			if (legit[i] == null || legit[i].GetComponent<CharControl>().CloneNumber == -1)
			{
				legit.Remove(legit[i]);
				legit.TrimExcess();
			}
			else
			{
				i ++;
			}
		}
		CloneList = legit;

		int count = 1;
		foreach (GameObject clone in CloneList)
		{
			clone.GetComponent<CharControl>().CloneParent = gameObject;
			clone.GetComponent<CharControl>().CloneNumber = count;
			clone.GetComponent<CharControl>().AlienSprite.GetComponent<SpriteRenderer>().sortingOrder = -count;
			count ++;
		}

		// A leader draws at order 0, above all of its followers.
		if (CloneNumber == -1)
		{
			AlienSprite.GetComponent<SpriteRenderer>().sortingOrder = 0;
		}
	}

	/// <summary>
	/// Promotes CloneList[0] when up is true, or the last follower otherwise, and gives it the
	/// remaining followers in order. Example with [A, B, C]: up makes A lead [B, C], down makes C
	/// lead [A, B]. Every follower is paused by DidSwap and has its horizontal velocity zeroed.
	/// </summary>
	private void cloneInherit (bool up = true)
	{
		// With no followers there is no one to promote, so this character keeps control.
		if (CloneList.Count == 0)
		{
			return;
		}

		GameObject preNewLeader;
		List<GameObject> newList = new List<GameObject>();

		if (up)
		{
			preNewLeader = CloneList[0];
			CloneList[0].GetComponent<CharControl>().DidSwap();
			CloneList[0].GetComponent<CollisionControl2D>().setVelocityX(0.0f);
			for (int i = 1; i < CloneList.Count; i ++)
			{
				CloneList[i].GetComponent<CharControl>().DidSwap();
				CloneList[i].GetComponent<CollisionControl2D>().setVelocityX(0.0f);
				newList.Add(CloneList[i]);
			}
		}
		else
		{
			preNewLeader = CloneList[CloneList.Count - 1];
			CloneList[CloneList.Count - 1].GetComponent<CharControl>().DidSwap();
			CloneList[CloneList.Count - 1].GetComponent<CollisionControl2D>().setVelocityX(0.0f);
			for (int i = 0; i < CloneList.Count - 1; i ++)
			{
				CloneList[i].GetComponent<CharControl>().DidSwap();
				CloneList[i].GetComponent<CollisionControl2D>().setVelocityX(0.0f);
				newList.Add(CloneList[i]);
			}
		}

		preNewLeader.GetComponent<CharControl>().CloneParent = null;
		preNewLeader.GetComponent<CharControl>().CloneList = newList;
		preNewLeader.GetComponent<CharControl>().CloneNumber = -1;
		// cloneInit on the new leader renumbers its list from 1 and repoints each follower's
		// CloneParent at it.
		preNewLeader.GetComponent<CharControl>().cloneInit();
		preNewLeader.GetComponent<CharControl>().ReceivePlayerInput = true;
		preNewLeader.GetComponent<CharControl>().ReceiveButtonInput = ReceiveButtonInput;
		GameObject cam = GameObject.FindWithTag("MainCamera");
		CameraTarget camscript = cam.GetComponent<CameraTarget>();
		// The camera is retargeted only if it carries a CameraTarget.
		if (camscript != null)
		{
			camscript.targetObject = preNewLeader;
		}

		Sequence seq = new Sequence();
		seq.PushBack(LeanTween.scale(preNewLeader.transform.Find("HeadRotation").gameObject, new Vector3(1.2f, 1.2f, 1f), 0.2f));
		seq.PushBack(LeanTween.scale(preNewLeader.transform.Find("HeadRotation").gameObject, new Vector3(1f, 1f, 1f), 0.2f));
		seq.Run();

		Debug.Log(preNewLeader);

		// The UI power list is pointed at the new leader.
		GameObject.Find("CanvasUI").transform.Find("Power List").GetComponent<PowerListHandler>().Source = preNewLeader;
	}


	/// <summary>
	/// The newcomer is first set up as a lone leader, then appended, so this leader's cloneInit
	/// gives it the highest number at the tail of the chain.
	/// </summary>
	public void CloneAdd (GameObject newClone)
	{
		newClone.GetComponent<CharControl>().cloneInit();
		CloneList.Add(newClone);
		cloneInit();
	}

	/// <summary>
	/// fromClone lets the follower jump even when its copied CurrentJumps already equals MaxJumps.
	/// </summary>
	IEnumerator cloneJumpCoroutine (GameObject clone, float delay)
	{
		yield return new WaitForSeconds(delay);
		clone.GetComponent<CharControl>().doJump(true);
	}

	/// <summary>
	/// Jumps are staggered by position: the first follower jumps after 0.05 s, the second after
	/// 0.10 s, and so on, which makes the jump ripple along the chain. The jump counts are copied
	/// now but used only when each delayed jump fires.
	/// </summary>
	private void cloneJump()
	{
		float jumpDelay = 0.05f;
		foreach (GameObject clone in CloneList)
		{
			if (clone == null)
			{
				continue;
			}
			clone.GetComponent<CharControl>().MaxJumps = MaxJumps;
			clone.GetComponent<CharControl>().CurrentJumps = CurrentJumps;
			StartCoroutine(cloneJumpCoroutine (clone, jumpDelay));
			jumpDelay += 0.05f;
		}
	}

	/// <summary>
	/// Relayed on every frame the leader holds jump, with no delay.
	/// </summary>
	private void cloneJumpHold()
	{
		foreach (GameObject clone in CloneList)
		{
			if (clone == null)
			{
				continue;
			}
			clone.GetComponent<CharControl>().doJumpHold();
		}
	}

	private void cloneDetachGlide()
	{
		foreach (GameObject clone in CloneList)
		{
			if (clone == null)
			{
				continue;
			}
			clone.GetComponent<CharControl>().detachGlideParticle();
		}
	}

	/// <summary>
	/// The leader's flipX is read after the wait, so followers get the facing from 0.1 s later, not
	/// from the call.
	/// </summary>
	IEnumerator cloneFlip()
	{
		yield return new WaitForSeconds(0.1f);

		foreach (GameObject clone in CloneList)
		{
			if (clone == null)
			{
				continue;
			}
			clone.GetComponent<CharControl>().AlienSprite.GetComponent<SpriteRenderer>().flipX = 
				AlienSprite.GetComponent<SpriteRenderer>().flipX;
		}
	}

	/// <summary>
	/// Followers have ReceivePlayerInput false, so in them CCWallJump only arms _nextWallJump and
	/// passes the call on.
	/// </summary>
	private void cloneWallJump()
	{
		foreach (GameObject clone in CloneList)
		{
			if (clone == null)
			{
				continue;
			}
			clone.GetComponent<CharControl>().CCWallJump();
		}
	}

	/// <summary>
	/// Acts only on the first grounded call after being airborne. It restores the jumps, clears all
	/// wall state, hides the indicator and ends the glide trails on this character and its
	/// followers.
	/// </summary>
	public void CCFloorCheck ()
	{
		if (_jumping)
		{
			_jumping = false;
			if (ReceivePlayerInput)
			{
				if (_walkSpeed == 0)
				{
					AnimateSpriteState("Idle");
				}
				else
				{
					AnimateSpriteState("Walk");
				}
			}
			_nextWallJump = false;
			_didWallJump = false;
			_didWallGrab = false;
			animateSpriteFlip();
			detachGlideParticle();
			cloneDetachGlide();
			CurrentJumps = 0;
			_wallIndicator.SetActive(false);
			WallStick = false;
		}
	}

	/// <summary>
	/// For an airborne leader pressing into a touching wall, this shows the indicator on that side.
	/// Then the first call since landing arms _nextWallJump and relays to followers; later calls
	/// change nothing until CCFloorCheck clears it.
	/// </summary>
	public void CCWallJump ()
	{
		if (ReceivePlayerInput)
		{
			if (!_collider2d.FrameCollisions.below && towardWall())
			{
				// Clearing this lets doWalk drive horizontal velocity again right away.
				_didWallJump = false;
				_wallIndicator.SetActive(true);
				if (_collider2d.FrameCollisions.left)
				{
					_wallIndicator.transform.localPosition = new Vector3(-0.85f, 0.75f, 0);
					_wallIndicator.transform.localEulerAngles = new Vector3(0, 0, 180);
				}
				else if (_collider2d.FrameCollisions.right)
				{
					_wallIndicator.transform.localPosition = new Vector3(0.85f, 0.75f, 0);
					_wallIndicator.transform.localEulerAngles = new Vector3(0, 0, 0);
				}
				if (_jumping)
				{
					AnimateSpriteState("Wall");
				}
			}
		}
		if (!_nextWallJump)
		{
			_nextWallJump = true;
			animateSpriteFlip();
			// Followers take the leader's facing 0.1 s later, also when animateSpriteFlip returned
			// early at zero speed.
			StartCoroutine(cloneFlip());
			cloneWallJump();
		}
	}
	#endregion

	// Update is called once per frame
	private void Update ()
	{
		// The knockback timer counts down even while dead.
		if (_knockbackCounter > 0)
		{
			_knockbackCounter -= Time.deltaTime;
		}

		if (_entity.IsDead())
		{
			return;
		}

		#region Input
		if (ReceivePlayerInput)
		{
			// Walking off a ledge counts as a jump after 5 fast-falling frames. With MaxJumps 2,
			// one air jump is then left.
			if (!_jumping && !_collider2d.FrameCollisions.below && !WallStick)
			{
				if (_collider2d.GetVelocity().y < -3)
				{
					_fallCounter ++;
					if (_fallCounter >= 5)
					{
						_jumping = true;
						CurrentJumps = 1;
					}
				}
			}
			
			// Touches are split at 66% of screen width. Left touches, or the steering finger even
			// after it slides right, walk and flick; right touches below 85% of the height are the
			// jump button.
			if (Input.touchCount > 0)
			{
				bool didUseTouch = false;
				foreach (Touch touch in Input.touches)
				{
					// _moveId keeps the steering finger in this branch once it crosses into the
					// right third, so its crossing can end the walk.
					if (touch.position.x < Screen.width * 0.66f || touch.fingerId == _moveId)
					{
						if (!ReceiveButtonInput)
						{
							if (touch.phase == TouchPhase.Began)
							{
								_didRelease = false;
								_touchStart = touch.position;
								_touchTime = 0.0f;
								_moveId = touch.fingerId;
							}
							else if (touch.phase == TouchPhase.Ended || _didRelease || touch.position.x >= Screen.width * 0.66f)
							{
								_didRelease = true;
								_touchEnd = touch.position;
								_moveId = -1;

								// A short vertical flick (over 50 px, under 50 px sideways, under
								// 0.3 s since the touch began) swaps the leader: up swaps forward,
								// down swaps backward.
								if (_touchEnd.y - _touchStart.y > 50 && Mathf.Abs(_touchEnd.x - _touchStart.x) < 50 && _touchTime < 0.3f)
								{
									cloneSwap(true);
								}
								else if (_touchEnd.y - _touchStart.y < -50 && Mathf.Abs(_touchEnd.x - _touchStart.x) < 50 && _touchTime < 0.3f)
								{
									cloneSwap(false);
								}
								// -1 stops the walk timer, so Update slows the character down this
								// same frame.
								_touchTime = -1.0f;
							}
							else if (!_didRelease)
							{
								_touchMoving = touch.position;
							}
							// A handled walk touch must not also count as a jump press.
							continue;
						}
					}

					if (touch.position.x >= Screen.width * 0.66f)
					{
						// Only the first right-side touch per frame is used, and the top 15% of
						// the screen is ignored.
						if (touch.position.y <= Screen.height * 0.85f && !didUseTouch)
						{
							didUseTouch = true;
							if (touch.phase == TouchPhase.Began)
							{
								doJump();
							}
							else if (touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
							{
								// Holding adds lift only while airborne.
								if (_jumping)
								{
									doJumpHold();
								}
							}
							else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
							{
								detachGlideParticle();
								cloneDetachGlide();
							}
						}
					}
				}
			}
			else
			{
				// With no touches, the left mouse button acts as a walk drag without flick
				// detection, the right button jumps and holds, and the middle button swaps
				// backward.
				if (!ReceiveButtonInput)
				{
					if (Input.GetMouseButtonDown(0)) // Tapping
					{
						_didRelease = false;
						_touchStart = Input.mousePosition;
						_touchTime = 0.0f;
					}
					else if (Input.GetMouseButtonUp(0) || _didRelease)
					{
						_didRelease = true;
						_touchEnd = Input.mousePosition;
						_touchTime = -1.0f;
					}
					else if (Input.GetMouseButton(0) && !_didRelease)
					{
						_touchMoving = Input.mousePosition;
					}

					if (Input.GetMouseButtonDown(1))
					{
						doJump();
					}
					else if (Input.GetMouseButton(1))
					{
						doJumpHold();
					}

					if(Input.GetMouseButtonDown(2))
					{
						cloneSwap(false);
					}
				}

				// Space works whatever ReceiveButtonInput is set to.
				if (Input.GetKeyDown (KeyCode.Space))
				{
					doJump();
				}
				else if (Input.GetKey(KeyCode.Space))
				{
					doJumpHold();
				}
				else if (Input.GetKeyUp(KeyCode.Space))
				{
					detachGlideParticle();
					cloneDetachGlide();
				}
			}
		}
		#endregion
		
		#region Actual modifications
		if (!ReceiveButtonInput)
		{
			// While a drag is active, the timer both times the flick and keeps the walk going.
			if (_touchTime > -1)
			{
				_touchTime += Time.deltaTime;
				doCheckWalkDir();
				doWalk();
			}
			else
			{
				stopWalkSpeed();
			}
		}

		// Followers steer themselves toward their parent every frame.
		if (!ReceivePlayerInput)
		{
			cloneChainMovement();
		}
		#endregion
	}

	private void LateUpdate ()
	{
		bool walking = Mathf.Abs(_walkSpeed) >= 0.1f || _jumping;
		// Hides the indicator when there is no side contact, or when the character touches a side
		// while grounded.
		if (!_collider2d.FrameCollisions.left && !_collider2d.FrameCollisions.right ||
		    (_collider2d.FrameCollisions.left || _collider2d.FrameCollisions.right) && _collider2d.FrameCollisions.below)
		{
			_wallIndicator.SetActive(false);
		}
	}

	/// <summary>
	/// Rotates the chain's positions and leadership. Up: each follower tweens to the spot of the
	/// one ahead and the leader to the tail, so L with [A, B] becomes [A, B, L], then A leads [B,
	/// L]. Down: [L, A, B], then B leads [L, A].
	/// </summary>
	public void cloneSwap (bool up)
	{
		// _didSwap blocks another swap for 0.2 s, and a lone character cannot swap.
		if (!_didSwap && CloneList.Count > 0)
		{
			List<GameObject> legit = new List<GameObject>();
			legit.AddRange(CloneList);
			if (up)
			{
				legit.Insert(0, gameObject);
				for (int i = 1; i < legit.Count; i ++)
				{
					GameObject clone = legit[i];
					LeanTween.move(clone, legit[i - 1].transform.position, 0.2f);
				}
				LeanTween.move(legit[0], legit[legit.Count - 1].transform.position, 0.2f);
			}
			else
			{
				legit.Add(gameObject);
				for (int i = 0; i < legit.Count - 1; i ++)
				{
					GameObject clone = legit[i];
					LeanTween.move(clone, legit[i + 1].transform.position, 0.2f);
				}
				LeanTween.move(legit[legit.Count - 1], legit[0].transform.position, 0.2f);
			}

			DidSwap();
			// 0, not -1, so the new leader's cloneInit keeps this object instead of filtering it
			// out as dead.
			CloneNumber = 0;
			CloneParent = null;
			if (up)
			{
				CloneList.Add(gameObject);
			}
			else
			{
				CloneList.Insert(0, gameObject);
			}
			cloneInherit(up);
			ReceivePlayerInput = false;
			ReceiveButtonInput = false;
			// Cleared only after cloneInherit has handed a separate list to the new leader.
			CloneList.Clear();
			CloneList.TrimExcess();
		}
	}

	/// <summary>
	/// The 0.2 s pause matches the swap tweens, and cloneChainMovement is skipped while it lasts.
	/// </summary>
	public void DidSwap ()
	{
		_didSwap = true;

		LeanTween.delayedCall(0.2f, () =>
		                      {
			_didSwap = false;
		});
	}

	/// <summary>
	/// dir is the angle from the parent to this follower, and dist is the distance between them.
	/// </summary>
	private void cloneChainMovement()
	{
		if (_knockbackCounter > 0 || _didSwap)
		{
			return;
		}

		float dir = Mathf.Atan2(gameObject.transform.position.y - 
			CloneParent.transform.position.y, 
			gameObject.transform.position.x - CloneParent.transform.position.x);
		float dist = Mathf.Sqrt(Mathf.Pow(CloneParent.transform.position.y - gameObject.transform.position.y, 2) + 
			Mathf.Pow(CloneParent.transform.position.x - gameObject.transform.position.x, 2));

		float xMod = Mathf.Cos(dir);
		float yMod = Mathf.Sin(dir);

		CollisionControl2D coll = CloneParent.GetComponent<CollisionControl2D>();

		bool parentWalled = CloneParent.GetComponent<CharControl>().WallStick && 
			Mathf.Abs(coll.GetVelocity().y) > 1.5f;
		bool sideHit = coll.FrameCollisions.left || coll.FrameCollisions.right;		

		// Away from walls only a horizontal pull applies. If the parent touches a side, this
		// follower's vertical velocity is zeroed and it is pulled along both axes.
		if (!sideHit)
		{
			yMod = 0;
		}
		else
		{
			_collider2d.setVelocityY(0);
		}

		// Spacing grows with chain position: follower 3 keeps 5.25 units on the ground or 3 in the
		// air, and 0.2 when the parent touches a side.
		float targetDist = _jumping ? 1 * CloneNumber : 1.75f * CloneNumber;
		if (sideHit)
		{
			targetDist = 0.2f;
		}
		float targetSpeed = (_jumping || sideHit) ? 15 : 30;

		if (dist > targetDist && gameObject.tag == "Player")
		{
			Debug.DrawLine(CloneParent.transform.position, gameObject.transform.position);
			// (targetDist - dist) is negative and xMod points away from the parent, so the result
			// pulls toward it. Example: follower 1, grounded, 2.75 units right of its parent gives
			// (1.75-2.75)*1*30 = -30, clamped to -12.
			float newXSpeed = (targetDist - dist) * xMod * targetSpeed;
			float newYSpeed = (targetDist - dist) * yMod * targetSpeed;

			// A follower lagging hard while falling gets jump velocity as its vertical pull,
			// unless the parent is sliding a wall.
			if (Mathf.Abs(newXSpeed) > 16)
			{
				if (_collider2d.GetVelocity().y < 0 && !parentWalled)
				{
					newYSpeed = _collider2d.jumpVelocity;
				}
			}

			// The vertical pull is limited to 16 and takes the sign opposite sin(dir); with
			// sin(dir) 0, Mathf.Sign gives 1, so the push is downward.
			float yDir = Mathf.Sign(Mathf.Sin(dir));
			newYSpeed = Mathf.Min(Mathf.Abs(newYSpeed), 16);
			newYSpeed *= yDir * -1;

			float xDir = Mathf.Sign(newXSpeed);
			newXSpeed = Mathf.Min(Mathf.Abs(newXSpeed), 12);
			newXSpeed *= xDir;

			// Added to the current velocity rather than set, so the pull builds over frames until
			// the follower is within spacing.
			_collider2d.AddVelocity (new Vector3(newXSpeed, 
				newYSpeed, 0));

			if (!parentWalled)
			{
				if (!_jumping)
				{
					AnimateSpriteState("Walk");
				}
				else
				{
					AnimateSpriteState("Jump");
				}
			}

			// Only the sign matters here: it feeds animateSpriteFlip, so the follower faces its
			// parent.
			setWalkSpeed(-1 * xMod);
			animateSpriteFlip();
		}
		else if (!parentWalled)
		{
			AnimateSpriteState("Idle");
		}

		// Next to a parent sliding a wall, the follower lines up on the parent's x, copies its
		// facing and limits its own fall speed to 2.
		if (parentWalled)
		{
			if (GOMacros.getDistanceTo(CloneParent, gameObject) < 0.4f)
			{
				Vector3 newLoc = gameObject.transform.position;
				newLoc.x = CloneParent.transform.position.x;
				gameObject.transform.position = newLoc;
				AlienSprite.GetComponent<SpriteRenderer>().flipX = CloneParent.GetComponent<CharControl>().AlienSprite.GetComponent<SpriteRenderer>().flipX;
				AnimateSpriteState("Wall");
				_collider2d.setVelocityY(Mathf.Max(_collider2d.GetVelocity().y, -2));
			}
		}
	}

	private void doCheckWalkDir ()
	{
		// Only the horizontal direction of the drag is used; a drag of (-30, 40) has a negative
		// cosine and walks left.
		float dist = Mathf.Sqrt(Mathf.Pow((_touchMoving.y - _touchStart.y), 2) + 
			Mathf.Pow((_touchMoving.x - _touchStart.x), 2));

		if (dist > _touchThreshold && !ReceiveButtonInput)
		{
			float dir = Mathf.Atan2(_touchMoving.y - _touchStart.y, 
				_touchMoving.x - _touchStart.x);
			float xDir = Mathf.Cos(dir);

			doButtonWalk(xDir);
		}
	}

	public void doButtonWalk (float x)
	{
		// Eases toward ±8 with a 0.02 s smooth time, faster than stopping. Mathf.Sign(0) is 1, so
		// x = 0 walks right.
		float target = 8 * Mathf.Sign(x);
		_walkSpeed = Mathf.SmoothDamp(_walkSpeed, target, ref _walkAccel, 0.02f);

		// Sticks only when the indicator shows, a wall jump is armed and the walk presses into the
		// wall; falling is then limited to 2 units/s.
		if (_wallIndicator.activeSelf && _nextWallJump && towardWall())
		{
			WallStick = true;
			_didWallGrab = true;
			_fallCounter = 0;
			_collider2d.setVelocityY(Mathf.Max(_collider2d.GetVelocity().y, -2));
		}

		if (!_jumping)
		{
			WallStick = false;
			AnimateSpriteState("Walk");
		}
		else if (WallStick && _jumping && towardWall())
		{
			AnimateSpriteState("Wall");
		}
		else 
		{
			// Leaving a stick in the air still uses one jump.
			if (WallStick)
			{
				WallStick = false;
				CurrentJumps = 1;
			}
			AnimateSpriteState("Jump");
		}

		animateSpriteFlip();
	}

	private bool towardWall ()
	{
		// Zero speed counts as pressing toward either wall.
		return _walkSpeed <= 0 && _collider2d.FrameCollisions.left ||
			   _walkSpeed >= 0 && _collider2d.FrameCollisions.right;
	}

	public void doWalk ()
	{
		// Sets velocity only here; during the 0.25 s after a wall jump or during knockback, the
		// walk does not override it.
		if (!_didWallJump && _knockbackCounter <= 0)
		{
			_collider2d.setVelocityX(_walkSpeed);
		}

		if (_wallIndicator.activeSelf && _nextWallJump && towardWall())
		{
			WallStick = true;
			_didWallGrab = true;
			_fallCounter = 0;
			_collider2d.setVelocityY(Mathf.Max(_collider2d.GetVelocity().y, -2));
		}

		if (_walkSpeed != 0 && !_jumping)
		{
			AnimateSpriteState("Walk");
		}
	}

	public void doJump (bool fromClone = false)
	{
		// Side contact lets a press through even with no jumps left; it becomes a wall jump only
		// if armed and airborne.
		bool wallJump = gameObject.GetComponent<CollisionControl2D>().FrameCollisions.left ||
			gameObject.GetComponent<CollisionControl2D>().FrameCollisions.right;
		if (CurrentJumps >= MaxJumps && !fromClone && !wallJump)
		{
			return;
		}

		_jumpHoldTime = 0;
		
		wallJump = wallJump && _nextWallJump && _jumping;
		if (wallJump)
		{
			// A wall jump restores the jumps and reverses direction. Pushing off from a stick
			// gives only 0.5 sideways, otherwise 8.
			CurrentJumps = 0;
			_walkSpeed *= -1;
			if (WallStick)
			{
				_collider2d.setVelocityX(Mathf.Sign(_walkSpeed) * 0.5f);
			}
			else
			{
				_didWallGrab = false;
				_collider2d.setVelocityX(Mathf.Sign(_walkSpeed) * 8);
			}
			_didWallJump = true;
			gameObject.SendMessage("OnWallJump", null, SendMessageOptions.DontRequireReceiver);
			LeanTween.delayedCall(0.25f, () => 
				                      { 
				_didWallJump = false;
			});
		}

		if (ReceivePlayerInput)
		{
			if (wallJump)
			{
				makeWallJumpParticle();
			}
			else
			if (CurrentJumps >= 0)
			{
				makeJumpParticle();
			}
		}

		if (CurrentJumps < MaxJumps || wallJump || fromClone)
		{
			GameObject head = gameObject.transform.Find("HeadRotation").gameObject;
			// Each used jump is weaker: velocity = jumpVelocity*(1-0.55*Current/Max)*0.8. With
			// MaxJumps 2 the first jump gets 0.8× and the second 0.58×, and a wall jump resets to
			// 0.8×.
			float typeMod = ((float)CurrentJumps / (float)MaxJumps) * 0.55f;
			typeMod = 1 - typeMod;

			bool didExit = false;
			// Only a first jump looks for exits within radius 1 on the Destructibles layer; if any
			// exit's doExit returns true, the upward velocity is skipped.
			if (CurrentJumps == 0)
			{
				Collider2D[] targets = Physics2D.OverlapCircleAll (GOMacros.getGlobalPos(gameObject), 1, 1 << 
				                                                          LayerMask.NameToLayer("Destructibles"));
				foreach (Collider2D target in targets)
				{
					if (target != null && target.gameObject.GetComponent<PickUpExit>() != null)
					{
						if (target.gameObject.GetComponent<PickUpExit>().doExit())
						{
							didExit = true;
						}
					}
				}
			}
			else
			{
				_didWallGrab = false;
				gameObject.SendMessage("OnDoubleJump", null, SendMessageOptions.DontRequireReceiver);
			}

			if (!didExit)
			{
				_collider2d.setVelocityY(_collider2d.jumpVelocity * typeMod * 0.8f);
			}
			
			if (_didWallJump)
			{
				LeanTween.delayedCall(0.032f, () =>
				                      {
					animateSpriteFlip();
				});
				_wallIndicator.SetActive(false);
			}

			// The previous head tween is cancelled with its completion callback run before a new
			// one replaces it.
			if (_flipTween != null && _flipTween.trans == head.transform)
			{
				LeanTween.cancel(_flipTween.id, true);
				_flipTween = null;
			}
			// The zero-angle 0.016 s tween acts as a one-frame step. Its callback releases the
			// wall after a grab; otherwise, if no exit was used and a jump or wall jump took
			// place, it spins the head a full turn against the walk direction. CurrentJumps is
			// read when the callback runs.
			_flipTween = LeanTween.rotateZ(head, 0, 0.016f).setOnComplete(() =>
			{
				bool gainedJump = CurrentJumps > 0 || wallJump;
				if (_didWallGrab)
				{
					WallStick = false;
				}
				else
				if (!didExit && gainedJump)
				{
					_didWallGrab = false;
					LeanTween.rotateAround(head, Vector3.forward, -360 * Mathf.Sign(_walkSpeed), 0.5f);
				}
			});
			Sequence seq = new Sequence();
			seq.PushBack(
			new LTDescr[] 
			{
				LeanTween.scale(head, new Vector3(1f, 1f, 1f), 0.016f),
				_flipTween
			});
			// _jumping and CurrentJumps change in the sequence's second step, queued behind the
			// head tweens, not inline here.
			seq.PushBack(() =>
			{
				_jumping = true;
				_fallCounter = 0;
				CurrentJumps ++;
			});
			seq.Run();

			AudioManager.Instance.PlayOneShot(_jumpAudio, 0.5f);

			cloneJump();
		}
	}

	private void makeJumpParticle()
	{
		GameObject jumpParticle = Instantiate(_jumpParticle, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
		ParticleSystem particle = jumpParticle.GetComponent<ParticleSystem>();
		// Air jumps drop the ground-dust sprite and emission.
		if (CurrentJumps > 0)
		{
			jumpParticle.transform.Find("SpriteBot").gameObject.SetActive(false);
			ParticleSystem.EmissionModule emission = jumpParticle.GetComponent<ParticleSystem>().emission;
			emission.enabled = false;
		}
		if (_walkSpeed > 0)
		{
			jumpParticle.transform.Find("Direction").eulerAngles = new Vector3(0, 0, -45);
			GOMacros.SetScale(jumpParticle.transform.Find("SpriteBot").gameObject, -1.7f, 1, 1);
			jumpParticle.transform.Find("SpriteBot").gameObject.transform.localPosition = new Vector3(-0.15f, 0, 0);
			GOMacros.SetScale(jumpParticle.transform.Find("SpriteDirection").gameObject, 1, 1, 1);
		}
		else
		{
			jumpParticle.transform.Find("Direction").eulerAngles = new Vector3(0, 0, 45);
			GOMacros.SetScale(jumpParticle.transform.Find("SpriteBot").gameObject, 1.7f, 1, 1);
			jumpParticle.transform.Find("SpriteBot").gameObject.transform.localPosition = new Vector3(0.15f, 0, 0);
			GOMacros.SetScale(jumpParticle.transform.Find("SpriteDirection").gameObject, -1, 1, 1);
		}
		// Parented to GameStage so the dust stays where the jump began; it is removed after 2 s.
		jumpParticle.transform.SetParent(GameObject.Find("GameStage").transform);
		particle.Play();

		Destroy(jumpParticle, 2);
	}

	private void makeWallJumpParticle()
	{
		GameObject jumpParticle;
		Vector3 locMod = Vector3.zero;
		Vector3 rotMod = Vector3.zero;
		// The effect is offset 0.2 away from the wall side and mirrored to match it.
		if (_collider2d.FrameCollisions.left)
		{
			locMod.x = 0.2f;
			rotMod.z = 300;
		}
		else
		{
			locMod.x = -0.2f;
			rotMod.z = 30;
		}
		jumpParticle = Instantiate(_jumpParticle, _wallIndicator.transform.position + locMod, gameObject.transform.rotation) as GameObject;
		jumpParticle.transform.eulerAngles = new Vector3(0, 0, 90);
		ParticleSystem particle = jumpParticle.GetComponent<ParticleSystem>();

		jumpParticle.transform.Find("Direction").eulerAngles = rotMod;
		if (_collider2d.FrameCollisions.left)
		{
			jumpParticle.transform.Find("SpriteBot").gameObject.GetComponent<ParticleSystem>().startRotation = Mathf.PI / 2;
			jumpParticle.transform.Find("SpriteBot").gameObject.GetComponent<ParticleSystem>().startSize = 3.0f;
			GOMacros.SetScale(jumpParticle.transform.Find("SpriteBot").gameObject, 0.5f, 1, 1);
			jumpParticle.transform.Find("SpriteDirection").gameObject.GetComponent<ParticleSystem>().startRotation = Mathf.PI / 2;
			GOMacros.SetScale(jumpParticle.transform.Find("SpriteDirection").gameObject, -1, 1, 1);
			jumpParticle.transform.Find("SpriteDirection").gameObject.transform.localPosition = new Vector3(0, -1.4f, 0);
		}
		else
		{
			jumpParticle.transform.Find("SpriteBot").gameObject.GetComponent<ParticleSystem>().startRotation = Mathf.PI / 2;
			jumpParticle.transform.Find("SpriteBot").gameObject.GetComponent<ParticleSystem>().startSize = 3.0f;
			GOMacros.SetScale(jumpParticle.transform.Find("SpriteBot").gameObject, -0.5f, 1, 1);
			jumpParticle.transform.Find("SpriteDirection").gameObject.GetComponent<ParticleSystem>().startRotation = Mathf.PI / 2;
			GOMacros.SetScale(jumpParticle.transform.Find("SpriteDirection").gameObject, 1, 1, 1);
			jumpParticle.transform.Find("SpriteDirection").gameObject.transform.localPosition = new Vector3(0, 1.4f, 0);
		}
		jumpParticle.transform.SetParent(GameObject.Find("GameStage").transform);
		particle.Play();

		Destroy(jumpParticle, 2);
	}

	public void doJumpHold ()
	{
		// Adds 35 units/s² of lift, about 0.58 per frame at 60 fps.
		float addHeight = 35 * Time.deltaTime;
		_collider2d.AddVelocity(new Vector3(0, addHeight, 0));

		_jumpHoldTime += Time.deltaTime;

		// The trail appears after 0.1 s of holding; doJump resets the timer, and only one trail
		// exists at a time.
		if (_glideTrail == null && _jumpHoldTime > 0.1f)
		{
			Vector3 mod = new Vector3(0, 0, 0);
			GameObject go = Instantiate(_jetParticle, gameObject.transform.position + mod, gameObject.transform.rotation) as GameObject;
			go.name = "PlayerJetTrail";
			go.transform.SetParent(gameObject.transform);
			Vector3 goLoc = go.transform.localPosition;
			goLoc.y = 0.7f;
			go.transform.localPosition = goLoc;

			ParticleSystem particle = go.GetComponent<ParticleSystem>();
			particle.Play();
			particle.GetComponent<Renderer>().sortingLayerName = "Characters";
			particle.GetComponent<Renderer>().sortingOrder = -10;

			_glideTrail = go;
		}

		cloneJumpHold();
	}

	public void detachGlideParticle ()
	{
		if (_glideTrail != null)
		{
			ParticleSystem trail = _glideTrail.GetComponentInChildren<ParticleSystem>();
			// Unparented so the trail stays in place. Emission stops and the object is destroyed
			// after 1 s, letting its particles fade, and the null field lets the next hold make a
			// new trail.
			_glideTrail.transform.SetParent(null);
			ParticleSystem.EmissionModule emission = trail.emission;
			emission.enabled = false;
			emission.rate = new ParticleSystem.MinMaxCurve(0);
			Destroy(_glideTrail, 1);
			_glideTrail = null;
		}
	}

	public void AddKnockback (float f)
	{
		// For f seconds, walk and chain velocities are not applied, and the character counts as
		// airborne with one jump used.
		_jumping = true;
		CurrentJumps = 1;
		_knockbackCounter = f;
	}

	public void ReleaseInput ()
	{
		// The next frame of the steering touch or mouse press takes the release branch and stops
		// the walk.
		_didRelease = true;
	}
}
