/*
 * Automatically targets and fires for a game object. Start loads assets, sets up or reuses a child
 * cooldown bar, and starts a self-restarting coroutine. About every 0.016 s, while the object is
 * within 30 units of the main camera, that coroutine scans for a target if none is held, or
 * refills the burst after 3 s idle. FixedUpdate then runs the fire cycle on the held target: rate
 * timer, re-check, doShots, burst count, cooldown. Shots reach singleShot by a delayed call or the
 * multi coroutine. The buff-aware Total* getters feed every timer, and subclasses hook in through
 * the virtual On* methods, modifyBullet and preloadVirtual.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShootBase : MonoBehaviour, IPreloadable
{
	/// <summary>
	/// Loads every asset this class spawns into fields; Start calls this first because the bar and
	/// impact fields are needed right after. Before the game has started, it spawns one bar, impact
	/// pair and reticle and destroys each after a short delay. It then hands over to
	/// preloadVirtual.
	/// </summary>
	public void PreloadAssets()
	{
		_bulletPrefab = AssetManager.Instance.Load("Bullet");
		_bar = AssetManager.Instance.Load("Sprites/Lifebar/Lifebar");
		_reticle = AssetManager.Instance.Load("Sprites/Reticle/Reticle");
		_alienImpact = AssetManager.Instance.Load("Particles/AlienImpact");
		_enemyImpact = AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp");
		
		// temporary fix for when killing enemy for selection panel, pooler will call destroy then instantiate
		GameObject tmp = (GameObject)Instantiate(_bulletPrefab);
		tmp.SetVisible(false);
		Destroy(tmp);
		
		if (!GameManager.Instance.GameStarted) {
			Destroy((GameObject)Instantiate(_bar),0.016f);
			
			GameObject alienImp = (GameObject)Instantiate(_alienImpact);
			// Each throwaway impact and reticle copy has its AudioSource removed before it is
			// destroyed.
			Destroy(alienImp.GetComponent<AudioSource>());
			Destroy(alienImp,0.016f);

			GameObject enemyImp = (GameObject)Instantiate(_enemyImpact);
			Destroy(enemyImp.GetComponent<AudioSource>());
			Destroy(enemyImp,0.016f);
			
			GameObject ret = (GameObject)Instantiate(_reticle);
			Destroy(ret.GetComponent<AudioSource>());
			Destroy(ret,0.016f);
		}
		
		preloadVirtual();
	}
	/// <summary>
	/// Subclass hook, run last in PreloadAssets; the base does nothing.
	/// </summary>
	protected virtual void	preloadVirtual() {}

	// shooting configs
	public	float			FireRate		{ get { return _fireRate; }			set { _fireRate = value; } }
	public	float			Burst			{ get { return _burst; }			set { _burst = value; } }
	public	float			Cooldown		{ get { return _cooldown; }			set { _cooldown = value; } }
	public	float			BulletLife		{ get { return _bulletLife; }		set { _bulletLife = value; } }
	public	float			BulletSpeed		{ get { return _bulletSpeed; }		set { _bulletSpeed = value; } }
	public	float			BulletHoming	{ get { return _bulletHoming; }		set { _bulletHoming = value; } }
	public	float			BulletRecoil	{ get { return _bulletRecoil; }		set { _bulletRecoil = value; } }
	public	bool			BulletIntercept	{ get { return _bulletIntercept; }	set { _bulletIntercept = value; } }
	public  bool			BulletDeflect	{ get { return _bulletDeflect; }	set { _bulletDeflect = value; } }
	protected int			BulletHP		{ get { return _bulletHP; }			set { _bulletHP = value; } }
	/// <summary>
	/// Radius of the physics circle used to acquire targets; a held target is dropped only past
	/// this plus 2 units.
	/// </summary>
	public	float			TargetRange		{ get { return _targetRange; }		set { _targetRange = value; } }
	protected float			TargetArc		{ get { return _targetArc; }		set { _targetArc = value; } }
	/// <summary>
	/// Multishots holds one degree offset per volley shot. Multidelays, when non-empty, and
	/// ShotOrigin are indexed by the same i, so they need at least as many entries. ShotOrigin[0]
	/// is read on every shot, so it must hold an entry before firing.
	/// </summary>
	protected List<float>	Multishots		{ get { return _multishots; }		set { _multishots = value; } }
	protected List<float>	Multidelays		{ get { return _multidelays; }		set { _multidelays = value; } }
	protected List<Vector3>	ShotOrigin		{ get { return _shotOrigin; }		set { _shotOrigin = value; } }
	protected Sprite		_sprite;
	protected const float	HALF_PI = Mathf.PI / 2;

	/// <summary>
	/// Base damage; TotalDamage adds buffs on top.
	/// </summary>
	public int Damage
	{
		get
		{
			return _damage;
		}
		set
		{
			_damage = value;
		}
	}

	// buff list
	protected BuffList _buffList;
	protected int _upgradeLevel;
	
	/// <summary>
	/// Held target; null means none. loopColliders sets it and reCheckTarget clears it.
	/// </summary>
	protected GameObject _currentTarget;
	/// <summary>
	/// Seconds since the last shot; a shot is due once this reaches TotalFireRate, so setting it to
	/// that value makes the next shot immediate.
	/// </summary>
	protected float _currentRate;
	/// <summary>
	/// Shots fired in the current burst, compared against TotalBurst.
	/// </summary>
	protected float _currentBurst;
	/// <summary>
	/// Seconds accumulated towards TotalCooldown; each shot resets it to 0.
	/// </summary>
	protected float _currentCooldown;
	/// <summary>
	/// Seconds between scheduling a shot in doShots and the bullet actually spawning.
	/// </summary>
	protected float _shotDelay;
	/// <summary>
	/// Angle snap step in degrees; 0 disables snapping in singleShot.
	/// </summary>
	protected float _shotClampAngle;
	/// <summary>
	/// Largest allowed deviation from horizontal in degrees; 0 disables the clamp.
	/// </summary>
	protected float _shotClampArc;
	protected Vector2 _spriteOffset;
	
	protected Object _bulletPrefab;
	protected AudioClip _fireAudio;
	protected AudioClip _hitAudio;
	protected RuntimeAnimatorController _bulletAnimator;
	protected Material _impactMaterial;
	protected Object _explodeParticle;
	protected Object _reticle;
	protected Object _bar;
	protected Object _alienImpact;
	protected Object _enemyImpact;
	/// <summary>
	/// Main camera, looked up again whenever null, for the 30-unit activity check.
	/// </summary>
	private GameObject _camera = null;
	
	/// <summary>
	/// A CloneNumber other than -1 means free shooting, which blanks the cooldown bar.
	/// </summary>
	private CharControl _charControl = null;

	// private variables
	private float _fireRate;
	private float _burst;
	private float _cooldown;
	private float _bulletLife;
	private float _bulletSpeed;
	private float _bulletHoming;
	private float _bulletRecoil;
	private bool  _bulletIntercept = true;
	/// <summary>
	/// Reinitialize does nothing until Start has set this.
	/// </summary>
	protected bool   _didStart = false;
	private bool  _bulletDeflect = false;
	private int _bulletHP = 1;
	private float _targetRange;
	private float _targetArc;
	private int _damage;
	
	private List<float> _multishots = new List<float>();
	private List<float> _multidelays = new List<float>();
	private List<Vector3> _shotOrigin = new List<Vector3>();
	
	/// <summary>
	/// Seconds spent without a target; at 3 s ShootUpdate begins refilling the burst.
	/// </summary>
	protected float _resetCounter = 0.0f;
	
	protected GameObject _cooldownBar = null;
	
	protected LifebarScript _cooldownBarScript = null;
	
	/// <summary>
	/// Seeds the timers from the config values present at this point and caches the camera; shots
	/// default to a 1 s delay.
	/// </summary>
	protected void Awake()
	{
		_currentTarget = null;
		_currentRate = FireRate;
		_currentBurst = 0;
		_currentCooldown = Cooldown;
		_cooldownBar = null;
		_shotDelay = 1;
		_shotClampAngle = 0;
		_shotClampArc = 0;
		_camera = GameObject.FindGameObjectWithTag("MainCamera");
	}
	
	protected void Start()
	{
		PreloadAssets();
		
		_spriteOffset = TargetFunctions.getSpriteOffset(gameObject);
		_buffList = gameObject.GetComponent<BuffList>();
		
		_charControl = gameObject.GetComponent<CharControl>();
	
		// Only one bar is ever created; when Start runs on an object that already has a
		// CooldownBar child, that child is used.
		if (gameObject.transform.Find("CooldownBar") == null)
		{
			_cooldownBar = (GameObject)Instantiate(_bar);
			_cooldownBar.name = "CooldownBar";
			_cooldownBar.transform.SetParent(gameObject.transform);
			_cooldownBarScript = _cooldownBar.GetComponent<LifebarScript>();
			// Only a freshly made bar is configured here; a reused CooldownBar child keeps its
			// existing setup.
			initCooldownBar();
		}
		else
		{
			_cooldownBar = gameObject.transform.Find("CooldownBar").gameObject;
			_cooldownBarScript = _cooldownBar.GetComponent<LifebarScript>();
		}
		
		// Player-tagged shooters explode bullets with the alien impact, every other tag with the
		// enemy impact.
		bool isMine = (gameObject.tag == "Player");
		if (isMine)
		{
			_explodeParticle = _alienImpact;
		} else {
			_explodeParticle = _enemyImpact;
		}
		
		// The routine restarts itself, so this one call keeps it running. Unity does not stop
		// coroutines when the component is disabled, which is why the routine checks enabled.
		StartCoroutine(ShootUpdateRoutine());
		
		_didStart = true;
	}
	
	/// <summary>
	/// Before Start this is a no-op; afterwards it reapplies the bar setup and starts a new
	/// ShootUpdateRoutine chain.
	/// </summary>
	public void Reinitialize()
	{
		if (_didStart)
		{
			initCooldownBar();
			StartCoroutine(ShootUpdateRoutine());
		}
	}
	
	public GameObject GetCurrentTarget()
	{
		return _currentTarget;
	}
	
	/// <summary>
	/// Player bars are shown at half scale below the unit, recoloured, with their SH and HP
	/// children hidden. Enemy bars are deactivated, and other tags are left untouched.
	/// </summary>
	private void initCooldownBar()
	{
		//Set white cooldown bar for player
		if (gameObject.tag == "Player")
		{
			_cooldownBar.SetVisible(true);
			_cooldownBar.SetScale(0.5f, 0.5f, 1.0f);
			_cooldownBar.transform.localPosition = new Vector3(0.0f, -0.79999995f, 0.0f);
			_cooldownBar.transform.Find("Anchor_H").transform.Find("HP").gameObject.SetColor(0, 255, 255, 255);
			_cooldownBar.transform.Find("Anchor_S").transform.Find("Shield").gameObject.SetColor(255, 255, 255, 255);
			_cooldownBar.transform.Find("SH").gameObject.SetActive(false);
			_cooldownBar.transform.Find("HP").gameObject.SetActive(false);
		}
		
		//Enemies have the cooldown DISABLED
		if (gameObject.tag == "Enemy" && _cooldownBar != null && _cooldownBar.activeSelf)
		{
			_cooldownBar.SetActive(false);
		}
	}
	
	/// <summary>
	/// Instead of looping, each pass waits 0.016 s and then starts a fresh copy of itself.
	/// ShootUpdate always receives 0.016 as its delta, whatever time has really passed.
	/// </summary>
	private IEnumerator ShootUpdateRoutine()
	{
		if (_camera == null) {
			_camera = GameObject.FindGameObjectWithTag("MainCamera");
		}
		if (this.enabled && gameObject.getDistanceTo(_camera) <= 30)
		{
			ShootUpdate(0.0160f);
		}
		yield return new WaitForSeconds(0.0160f);
		StartCoroutine(ShootUpdateRoutine());
	}
	
	/// <summary>
	/// Acts only while no target is held. After 3 s idle (about 188 ticks of 0.016), it advances
	/// the cooldown with the burst marked spent, so ammo reads 0. Once cooldown is complete it sets
	/// the burst to 0, refilling ammo, and restarts the idle counter.
	/// </summary>
	private void ShootUpdate(float deltaTime)
	{
		if (_currentTarget == null)
		{
			checkRange();

			if (_currentTarget == null)
			{
				_currentRate = TotalFireRate();
				_resetCounter += deltaTime;
			}
			else
			{
				_resetCounter = 0;
			}

			if (_resetCounter >= 3.0f)
			{
				if (_currentCooldown < TotalCooldown())
				{
					_currentCooldown += deltaTime;
					_currentBurst = TotalBurst();
					_currentRate = TotalFireRate();
				}
				else
				{
					_resetCounter = 0.0f;
					_currentBurst = 0;
					_currentRate = TotalFireRate();
				}
			}
		}
	}
	
	/// <summary>
	/// Skips everything while the first child Renderer is seen by no camera or the object is 30 or
	/// more units from the main camera.
	/// </summary>
	protected void FixedUpdate()
	{
		if (_camera == null) {
			_camera = GameObject.FindGameObjectWithTag("MainCamera");
		}
		if (!gameObject.GetComponentInChildren<Renderer>().isVisible || !(gameObject.getDistanceTo(_camera) < 30))
			return;

		bool freeShoot = false;
		if (_charControl != null) {
			freeShoot = (_charControl.CloneNumber != -1);
		}
		
		// For a non-clone player the bar shows cooldown progress and remaining ammo. Example:
		// Cooldown 2 with 0.5 elapsed draws 0.25; Burst 3 with 1 fired shows 2 ammo. While cooling
		// down, ammo shows 0.
		if (gameObject.tag == "Player" && !freeShoot)
		{
			_cooldownBar.SetScale(0.5f, 0.5f, 1.0f);
			if (_currentCooldown < TotalCooldown())
			{
				_cooldownBarScript.RefreshDisplay(0.0f,Mathf.Min(_currentCooldown / TotalCooldown(),1.0f));
			}
			else
			{
				_cooldownBarScript.RefreshDisplay(0.0f,0.0f);
			}
			if (_currentCooldown > 0.0f && _currentCooldown < TotalCooldown())
			{
				_cooldownBarScript.RefreshAmmo(0);
			}
			else
			{
				_cooldownBarScript.RefreshAmmo((int)(Burst - _currentBurst));
			}
		}
		
		if (freeShoot) {
			_cooldownBarScript.RefreshAmmo(0);
			_cooldownBarScript.RefreshDisplay(0.0f, 0.0f);
		}

		if (_cooldownBar != null)
		{
			// Disable bar for enemies
			if (gameObject.tag == "Enemy" && _cooldownBar.activeSelf)
			{
				_cooldownBar.SetActive(false);
			}
		}
		
		// Example with FireRate 0.5, Burst 3 and Cooldown 2: _currentRate climbs to 0.5, a shot
		// fires and resets it to 0, and this repeats three times. Cooldown then climbs to 2, the
		// burst resets, the rate is primed for an immediate shot, and OnAfterShoot runs.
		if (_currentTarget) {
			_resetCounter = 0.0f;
			if (_currentBurst < TotalBurst())
			{
				if (_currentRate < TotalFireRate())
				{
					_currentRate += Time.fixedDeltaTime;
				}
				else
				{
					// The return value is ignored here; a dropped target makes doShots return
					// false, so the burst count does not grow, and ShootUpdate rescans on a later
					// tick.
					reCheckTarget();

					if (doShots())
					{
						_currentRate = 0;
						_currentCooldown = 0;
						_currentBurst++;
					}
				}
			}
			else if (_currentCooldown < TotalCooldown())
			{
				_currentCooldown += Time.fixedDeltaTime;
			}
			else
			{
				_currentBurst = 0;
				_currentRate = TotalFireRate();
				OnAfterShoot();
			}
		}
	}
	
	/// <summary>
	/// Aims from the source point to each collider's sprite-offset centre; bullets pass the
	/// line-of-sight test unconditionally.
	/// </summary>
	private void loopColliders(float sourceX, float sourceY, Collider2D[] collides)
	{
		// The loop never breaks, so when several colliders qualify, the last one in the array
		// becomes the target, and only it gets a reticle. Only BoxCollider2D hits count.
		foreach(Collider2D collide in collides)
		{
			if (!(collide as BoxCollider2D))
			{
				continue;
			}
			Vector2 offset = TargetFunctions.getSpriteOffset(collide.gameObject);
			float targetX = collide.gameObject.transform.position.x + offset.x;
			float targetY = collide.gameObject.transform.position.y + offset.y;
			float targetAngle = Mathf.Atan2(targetY - sourceY, targetX - sourceX);
			// Example: Atan2(1, -1) is 3π/4 radians, which converts to 135 degrees.
			float targetAngleDegree = 180.0f / Mathf.PI * targetAngle;
			float targetDistance = Mathf.Sqrt(Mathf.Pow(targetY - sourceY, 2) + Mathf.Pow(targetX - sourceX, 2));
			
			bool targetLOS = TargetFunctions.checkLineOfSight(gameObject, collide, new Vector2(sourceX, sourceY), targetAngleDegree, targetDistance);
			targetLOS = targetLOS || (collide.GetComponent<Bullet>() != null);
			
			bool validTarget = TargetFunctions.isValidTarget(gameObject, collide, BulletDeflect);
			
			CharControl charControl = gameObject.GetComponent<CharControl>();
			
			bool validAngle = TargetFunctions.isValidAngle(gameObject, targetAngleDegree, TargetArc);
			if (charControl != null) {
				// While wall-stuck and not in the Shoot state, the arc is tested against the
				// opposite direction, the angle plus 180 degrees.
				if (charControl.WallStick) {
					if (!gameObject.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Shoot")) {
						validAngle = TargetFunctions.isValidAngle(gameObject, targetAngleDegree + 180.0f, TargetArc);
					}					
				}
			}

			if (validTarget && validAngle && targetLOS)
			{
				Debug.DrawRay(new Vector3(sourceX, sourceY, 0), new Vector3(Mathf.Cos(targetAngle) * targetDistance, Mathf.Sin(targetAngle) * targetDistance, 0), Color.white, 0.25f);
				
				_currentTarget = collide.gameObject;
				// At the start of a burst, the rate is primed so the first shot fires without
				// waiting.
				if (_currentBurst == 0)
				{
					_currentRate = TotalFireRate();
				}
			}
		}
		// Runs after the loop so only the final target gets a reticle; addReticle returns early
		// when nothing was found.
		addReticle();
	}
	
	/// <summary>
	/// Scans a TargetRange circle around the sprite-offset centre on the target mask. The Bullets
	/// layer is scanned only when no unit qualifies, so units take priority.
	/// </summary>
	private void checkRange()
	{
		float sourceX = gameObject.transform.position.x + _spriteOffset.x;
		float sourceY = gameObject.transform.position.y + _spriteOffset.y;
		
		int mask = TargetFunctions.getTargetMask(gameObject);
		float distance = TargetRange;

		Collider2D[] collides = Physics2D.OverlapCircleAll(new Vector2(sourceX, sourceY), distance, mask);
		loopColliders(sourceX, sourceY, collides);
		if (_currentTarget == null)
		{ // then check for bullets
			int bulletsMask = (1 << LayerMask.NameToLayer("Bullets"));
			Collider2D[] collidesB = Physics2D.OverlapCircleAll(new Vector2(sourceX, sourceY), distance, bulletsMask);
			loopColliders(sourceX, sourceY, collidesB);
		}
	}
	
	/// <summary>
	/// Keeps the target only while it stays within TargetRange plus 2 (range 8 keeps it to 10), in
	/// line of sight and inside the arc. Otherwise it clears the reticle and target and returns
	/// false.
	/// </summary>
	private bool reCheckTarget()
	{
		float sourceX = gameObject.transform.position.x + _spriteOffset.x;
		float sourceY = gameObject.transform.position.y + _spriteOffset.y;
		Vector2 offset = TargetFunctions.getSpriteOffset(_currentTarget);
		float targetX = _currentTarget.transform.position.x + offset.x;
		float targetY = _currentTarget.transform.position.y + offset.y;
		float targetAngle = Mathf.Atan2(targetY - sourceY, targetX - sourceX);
		float targetDistance = Mathf.Sqrt(Mathf.Pow(targetY - sourceY, 2) + Mathf.Pow(targetX - sourceX, 2));
		
		float dX = Mathf.Cos(targetAngle);
		float dY = Mathf.Sin(targetAngle);
		
		float targetAngleDegree = 180.0f / Mathf.PI * targetAngle;
		bool targetLOS = TargetFunctions.checkLineOfSight(gameObject, _currentTarget.GetComponent<Collider2D>(), new Vector2(sourceX, sourceY), targetAngleDegree, targetDistance);
		targetLOS = targetLOS || (_currentTarget.GetComponent<Bullet>() != null);
		
		CharControl charControl = gameObject.GetComponent<CharControl>();
		
		bool validAngle = TargetFunctions.isValidAngle(gameObject, targetAngleDegree, TargetArc);
		if (charControl != null) {
			if (charControl.WallStick) {
				if (!gameObject.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Shoot")) {
					validAngle = TargetFunctions.isValidAngle(gameObject, targetAngleDegree + 180.0f, TargetArc);
				}	
			}
		}		
				
		if (targetDistance > TargetRange + 2 || !targetLOS || !validAngle)
		{
			removeReticle();
			_currentTarget = null;
			return false;
		}
		else
		{
			Entity targetEntity = _currentTarget.GetComponent<Entity>();
			Bullet targetBullet = _currentTarget.GetComponent<Bullet>();
			// The target is dropped here only when all hold: health at or below 0, Entity
			// disabled, and not a bullet.
			if (targetEntity != null && targetEntity.health <= 0 && targetEntity.enabled == false && targetBullet == null)
			{
				removeReticle();
				_currentTarget = null;
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Returns true only when a shot was scheduled, which is the only case where FixedUpdate counts
	/// it. A bullet target whose Entity has no health left is skipped.
	/// </summary>
	protected virtual bool doShots()
	{
		if (_currentTarget == null)
		{
			return false;
		}
		
		if (_currentTarget.GetComponent<Bullet>() != null) {
			if (_currentTarget.GetComponent<Entity>() != null && _currentTarget.GetComponent<Entity>().GetHealth() <= 0) {
				return false;
			}
		}

		float delay = _shotDelay;

		if (Multishots.Count == 0)
		{
			OnBeforeShoot(ShotOrigin[0]);
			// The target's position is captured now, so the bullet aims where the target stood
			// when the shot was scheduled, _shotDelay seconds earlier.
			Vector3 targetLoc = _currentTarget.transform.position;
			LeanTween.delayedCall(delay, () => { singleShot(0, ShotOrigin[0], targetLoc); });
		}
		else
		{
			StartCoroutine(multi(delay));
		}
		return true;
	}
	
	/// <summary>
	/// Waits the shot delay once, then fires each volley entry, waiting on the matching Multidelays
	/// entry first when any exist. While the component is disabled, it keeps waiting instead of
	/// firing. Every shot aims at the position captured at the start, and the whole volley counts
	/// as one burst shot.
	/// </summary>
	private IEnumerator multi(float delay)
	{
		Vector3 targetLoc = _currentTarget.transform.position;
		
		OnBeforeShoot(ShotOrigin[0]);
		yield return new WaitForSeconds(delay);
		for (int i = 0; i < Multishots.Count; i++)
		{
			OnBeforeMulti(ShotOrigin[i]);
			if (Multidelays.Count > 0)
			{
				yield return new WaitForSeconds(Multidelays[i]);
			}
			while(!enabled)
			{
				if (Multidelays.Count > 0)
				{
					yield return new WaitForSeconds(Multidelays[i]);
				}
				else
				{
					yield return new WaitForSeconds(delay);
				}
			}
			singleShot(Multishots[i], ShotOrigin[i], targetLoc);
		}
	}
	
	/// <summary>
	/// Does nothing once the shooter's own Entity is dead.
	/// </summary>
	protected virtual void singleShot(float multi, Vector3 origin, Vector3 lastTargetLoc)
	{	
		if (gameObject.GetComponent<Entity>() != null && gameObject.GetComponent<Entity>().IsDead()) {
			return;
		}

		float sourceX = gameObject.transform.position.x + _spriteOffset.x;
		float sourceY = gameObject.transform.position.y + _spriteOffset.y;
		Vector2 offset = TargetFunctions.getSpriteOffset(_currentTarget);
		float targetX = lastTargetLoc.x + offset.x;
		float targetY = lastTargetLoc.y + offset.y;
		
		
		//First of all, calculate the angle based on source and end goal.
		float targetAngle = Mathf.Atan2(targetY - sourceY, targetX - sourceX);
		
		// The first angle only gives the facing; origin.x is mirrored by it and the angle
		// recomputed from that muzzle. Example: origin (0.5, 0.2) aiming left spawns 0.5 units
		// left of centre.
		sourceX = gameObject.transform.position.x + _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(targetAngle));
		sourceY = gameObject.transform.position.y + _spriteOffset.y + origin.y;
		targetAngle = Mathf.Atan2(targetY - sourceY, targetX - sourceX);
		
		// Snaps down with Floor when facing right and with Ceil when facing left. Example with a
		// step of 45: 30° becomes 0°, -30° becomes -45°, and 150° becomes 180°.
		if (_shotClampAngle != 0)
		{
			float direction = Mathf.Sign(Mathf.Cos(targetAngle));
			targetAngle = (direction > 0) ? 
				Mathf.Floor(180 / Mathf.PI * targetAngle / _shotClampAngle) :
				Mathf.Ceil(180 / Mathf.PI * targetAngle / _shotClampAngle);
			targetAngle *= _shotClampAngle;
			targetAngle *= Mathf.Deg2Rad;
		}
		
		//Check FOR ANGLE CLAMPS :|
		if (_shotClampArc != 0)
		{
			float direction = Mathf.Sign(Mathf.Cos(targetAngle));
			targetAngle *= Mathf.Rad2Deg;
			if (direction > 0)
			{
				targetAngle = Mathf.Max(-_shotClampArc, targetAngle);
				targetAngle = Mathf.Min(_shotClampArc, targetAngle);
			}
			else
			{
				if (targetAngle < 0)
				{
					targetAngle += 360;
				}
				targetAngle = Mathf.Max(180 - _shotClampArc, targetAngle);
				targetAngle = Mathf.Min(180 + _shotClampArc, targetAngle);
			}
			targetAngle *= Mathf.Deg2Rad;
		}
		
		
		
		// Mirroring keeps volley offsets symmetric with facing (a 10° offset becomes -10° when
		// aiming left); random recoil up to ±BulletRecoil degrees is then added.
		multi *= Mathf.Sign(Mathf.Cos(targetAngle));
		targetAngle += multi * Mathf.Deg2Rad;
		targetAngle += Mathf.Deg2Rad * UnityEngine.Random.Range(-BulletRecoil, BulletRecoil);
		
		float distance = Mathf.Sqrt(Mathf.Pow(targetY - sourceY, 2) + Mathf.Pow(targetX - sourceX, 2));
		
		float dX = Mathf.Cos(targetAngle);
		float dY = Mathf.Sin(targetAngle);
		float targetAngleDegree = 180.0f / Mathf.PI * targetAngle;
		
		//Now, fly, my pretties...! NOW...!
		GameObject projectile = (GameObject)Instantiate(
			_bulletPrefab,
			new Vector3(sourceX, sourceY, 0),
			transform.rotation
		);
		projectile.transform.SetParent(GameObject.Find("GameStage").transform);
		// Rotates the projectile by the shot angle plus a quarter turn, in radians.
		projectile.transform.RotateAroundLocal(Vector3.forward, targetAngle + Mathf.PI * 0.5f);
		CollisionControl2D ccProj = projectile.GetComponent<CollisionControl2D>();
		Bullet projScript = projectile.GetComponent<Bullet>();

		ccProj.setUseGravity(false);
		// Velocity is the unit direction scaled by TotalBulletSpeed.
		ccProj.AddVelocity(new Vector3(dX * TotalBulletSpeed(), dY * TotalBulletSpeed(), 0));
		
		projectile.GetComponentInChildren<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Animations";
		
		projScript.Source = gameObject;
		projScript.SourceShoot(this);
		projScript.TimeOut = BulletLife;
		// Damage is snapshotted with buffs at fire time; modifyBullet runs after all assignments
		// so subclasses can override any of them.
		projScript.Damage = TotalDamage();
		projScript.Target = _currentTarget;
		projScript.Homing = BulletHoming;
		projScript.Intercept = BulletIntercept;
		projScript.HP = BulletHP;
		projScript.Explosion = _explodeParticle;
		projScript.SfxExplode = _hitAudio;
		modifyBullet(projectile);
		
		
		// Sent to every component on this object; having no receiver is allowed.
		gameObject.SendMessage("DidConsumeAmmo", null, SendMessageOptions.DontRequireReceiver);
	}
	
	protected virtual void modifyBullet(GameObject bullet)
	{
	}
	
	public virtual void ModifyImpact(ParticleSystem particle)
	{
	}
	
	/// <summary>
	/// Adds a reticle only for non-Enemy shooters and only when the target has a lifebar and no
	/// reticle yet, which prevents duplicates. It then shows the target's lifebar.
	/// </summary>
	private void addReticle()
	{
		if (_currentTarget == null)
			return;
		if (_currentTarget.GetComponentInChildren<ReticleAnimations>() != null)
			return;
		if (gameObject.tag == "Enemy")
			return;
		if (_currentTarget.GetComponentInChildren<LifebarScript>() == null)
			return;
			
		GameObject reticle = (GameObject)Instantiate(_reticle);
		reticle.transform.SetParent(_currentTarget.transform);
		reticle.transform.localPosition = new Vector3(TargetFunctions.getSpriteOffset(_currentTarget).x, TargetFunctions.getSpriteOffset(_currentTarget).y);
		_currentTarget.GetComponentInChildren<LifebarScript>().SetVisible(true);
	}
	
	/// <summary>
	/// Removes only the first reticle found under the target.
	/// </summary>
	private void removeReticle()
	{
		if (_currentTarget == null)
			return;
			
		ReticleAnimations reticle = _currentTarget.GetComponentInChildren<ReticleAnimations>();
		if (reticle != null)
		{
			reticle.RemoveSelf();
		}
	}
	
	public virtual void OnUnitHit(Bullet bullet, GameObject unit) {}
	public virtual void OnBulletHit(Bullet bullet, GameObject target) {}
	
	/// <summary>
	/// Default cover behaviour: zero the bullet's HP, detach its particle, destroy it, and play its
	/// explode sound at 0.3 volume.
	/// </summary>
	public virtual void OnCoverHit(Bullet bullet, GameObject cover)
	{
		bullet.HP = 0;
		bullet.DetachParticle();
		Destroy(bullet.gameObject);
		AudioManager.Instance.PlayOneShot(bullet.SfxExplode, 0.3f);
	}
	public virtual void OnBulletDestroyed(Bullet bullet) {}
	public virtual void OnBulletTimeout(Bullet bullet) {}
	public virtual void OnBeforeShoot(Vector3 origin) {}
	public virtual void OnBeforeMulti(Vector3 origin) {}
	public virtual void OnAfterShoot() {}
	public virtual void OnBulletBounce(Bullet bullet) {}
	public virtual void OnDestHit(Bullet bullet, GameObject dest) {}
		
	/// <summary>
	/// Being hit marks the burst as spent and zeroes the cooldown, so the shooter waits a full
	/// TotalCooldown before it can fire again.
	/// </summary>
	public virtual void EntityOnHealthDamage(Bullet bullet)
	{
		_currentCooldown = 0;
		_currentBurst = Burst;
		_currentRate = TotalFireRate();
	}
	
	/// <summary>
	/// Only objects outside the Players layer stop shooting on death.
	/// </summary>
	public virtual void EntityOnDeath()
	{
		if (gameObject.layer != LayerMask.NameToLayer("Players"))
		{
			enabled = false;
		}
	}

	public void PlayShootAnimator(string name)
	{
		// Requires an Entity component on this object.
		if(!gameObject.GetComponent<Entity>().IsDead()){
			gameObject.GetComponent<Animator>().Play(name);
		}
	}

	/// <summary>
	/// Buffs shorten the delay down to a floor of 0.125 s; for example, FireRate 0.5 with a 0.5
	/// buff gives 0.125.
	/// </summary>
	public float TotalFireRate()
	{
		if (_buffList == null)
		{
			return this.FireRate;
		}
		return Mathf.Max(0.125f, FireRate - _buffList.TotalFireRate());
	}

	public float TotalBurst()
	{
		return Burst;
	}

	public float TotalCooldown()
	{
		if (_buffList == null)
		{
			return this.Cooldown;
		}
		// Buffs are added, but the result never drops below the fire interval. Example: Cooldown
		// 1, buff -0.8 and fire rate 0.5 give max(0.2, 0.5) = 0.5.
		return Mathf.Max(Cooldown + _buffList.TotalCooldown(), TotalFireRate());
	}

	public float TotalBulletLife()
	{
		return BulletLife;
	}

	public float TotalBulletSpeed()
	{
		if (_buffList == null)
		{
			return this.BulletSpeed;
		}
		return BulletSpeed + _buffList.TotalBulletSpeed();
	}

	public float TotalBulletHoming()
	{
		return BulletHoming;
	}

	public float TotalBulletRecoil()
	{
		return BulletRecoil;
	}
	
	public float TotalTargetRange()
	{
		return TargetRange;
	}
	
	public float TotalTargetArc()
	{
		return TargetArc;
	}
	
	public int TotalDamage()
	{
		if (_buffList == null)
		{
			return Damage;
		}
		// The buff bonus is truncated, so a bonus of 2.9 adds 2.
		return Damage + (int)_buffList.TotalDamage();
	}
	
	/// <summary>
	/// The horizontal push takes its sign from the bullet-to-target angle; fy is applied unsigned.
	/// Players get a CharControl knockback lasting dur. Enemies with an EnemyAIBase call
	/// AfterKnockback after dur, or have their velocity zeroed if that component is gone by then.
	/// Other tags are ignored.
	/// </summary>
	public void DoKnockback(GameObject bullet, GameObject target, float fx, float fy, float dur)
	{
		float angle = bullet.getAngleTo(target) * Mathf.Deg2Rad;
		CollisionControl2D cc = target.GetComponent<CollisionControl2D>();
		if (target.tag == "Player")
		{
			target.GetComponent<CharControl>().AddKnockback(dur);
			cc.setVelocityY(fy);
			cc.setVelocityX(fx * Mathf.Sign(Mathf.Cos(angle)));
		}
		else if (target.tag == "Enemy")
		{
			if (target.GetComponent<EnemyAIBase>() != null)
			{
				cc.setVelocityY(fy);
				cc.setVelocityX(fx * Mathf.Sign(Mathf.Cos(angle)));
				LeanTween.delayedCall(dur, () => {
					if (target.GetComponent<EnemyAIBase>()) 
					{
						target.GetComponent<EnemyAIBase>().AfterKnockback();
					} 
					else 
					{
						cc.setVelocityY(0);
						cc.setVelocityX(0);
					}
				});
				
			}
		}
	}
}
