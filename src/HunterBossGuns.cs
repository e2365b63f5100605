/*
 * Builds one of the boss's weapons on ShootBase: a gun that fires short bursts from two offsets.
 * It only runs the base firing step while its active flag is set. Awake fills the tuning values
 * and the per-shot lists before base.Awake, and modifyBullet restyles each spawned bullet.
 * Activate and Unclamp let other components switch the gun on or off and zero its aim clamps at
 * runtime.
 */
using UnityEngine;
 
public class HunterBossGuns : ShootBase {
	Sprite _spriteBullet;
	private UnityEngine.Object _particleShoot;
	private bool _isActive = true;
	/// <summary>
	/// Before GameManager reports the game started, one throwaway shoot particle is created, has
	/// its AudioSource removed, and is destroyed 0.016 s later. The bullet sprite is set to null,
	/// so the bullet's look comes from the animator assigned in modifyBullet.
	/// </summary>
	protected override void preloadVirtual() {
		_spriteBullet = null;
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController( "Particles/projectile_green/Rifle_Bullet");
		_fireAudio = AssetManager.Instance.Load("Audio/alienshoot") as AudioClip;
		_hitAudio = AssetManager.Instance.Load("Audio/alienshoot_hit") as AudioClip;
		_particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
		if(!GameManager.Instance.GameStarted) {
			GameObject particle = GameObject.Instantiate(_particleShoot) as GameObject;
			GameObject.Destroy(particle.GetComponent<AudioSource>());
			GameObject.Destroy(particle.gameObject,0.016f);
		}
	}
	/// <summary>
	/// Besides the flag, this resets the base class's counters to Cooldown, zero and FireRate, so
	/// each toggle starts them over from the same values.
	/// </summary>
	public void Activate(bool b) {
		_isActive = b;
		_currentCooldown = Cooldown;
		_currentBurst = 0f;
		_currentRate = FireRate;
	}
	void Awake() {
		FireRate = 0.3f;
		Burst = 3f;
		Cooldown = 3f;
		
		BulletLife = 3f;
		BulletSpeed = 7f;
		BulletHoming = 0f;
		BulletRecoil = 3f;
		BulletIntercept = false;
		
		TargetRange = 60f;
		TargetArc = 180f;
		
		Damage = 4;

		// Multishots, Multidelays and ShotOrigin each gain two entries, added in step so the three
		// lists stay the same length.
		Multishots.Add(0f);
		Multidelays.Add(0.016f);
		Multishots.Add(0f);
		Multidelays.Add(0.2f);

		ShotOrigin.Add(new Vector3(1.5f,-1.5f,0f));
		ShotOrigin.Add(new Vector3(2.7f,-1.5f,0f));
		
		base.Awake();
		
		// These are set after base.Awake, so they hold whatever base.Awake assigns. Unclamp later
		// zeroes the two clamp values.
		_shotDelay = 0.33f;
		_shotClampAngle = 5f;
		_shotClampArc = 5f;
		
	}
	
	void Start () {
		base.Start();
	}
	
	void Update () {
	}
	
	void FixedUpdate() {
		if(_isActive) {
			base.FixedUpdate();
		}
	}
	public override void OnBeforeShoot(Vector3 origin) {
		float bx = gameObject.transform.position.x + _spriteOffset.x;
		float by = gameObject.transform.position.y + _spriteOffset.y;
		Vector2 targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);
		float tx = _currentTarget.transform.position.x + targetOffset.x;
		float ty = _currentTarget.transform.position.y + targetOffset.y;
		float angle = Mathf.Atan2(ty - by, tx - bx);
		bx = _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(angle));
		by = _spriteOffset.y + origin.y;
	}
	protected override void modifyBullet(GameObject bullet) {
		// RotateAroundLocal takes radians, so −π/2 is a quarter turn clockwise, matching
		// SpriteAngle −90.
		bullet.transform.RotateAroundLocal(Vector3.forward,-Mathf.PI*0.5f);
		bullet.GetComponent<Bullet>().SpriteAngle = -90f;
		bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
		bullet.gameObject.SetScale(1.5f,1.5f,1.5f);
		ParticleSystem psystem = bullet.GetComponentInChildren<ParticleSystem>();
		psystem.startColor = Color.white;
		ParticleSystem.EmissionModule em = psystem.emission;
		em.enabled = false;
		// The fire sound, FlashSpriteColor and the "Guns" shoot animation are applied here, once
		// for every bullet passed to modifyBullet.
		AudioManager.Instance.PlayOneShot(_fireAudio,0.5f);
		
		bullet.AddComponent<FlashSpriteColor>();
		
		PlayShootAnimator("Guns");
	}
	public override void EntityOnHealthDamage(Bullet bullet) {
		
	}
	
	/// <summary>
	/// Summoned minions get a copy of this gun with both clamp values zeroed, instead of the 5 set
	/// in Awake.
	/// </summary>
	public void Unclamp() {
		_shotClampAngle = 0f;
		_shotClampArc = 0f;
	}
	
	public override void OnUnitHit(Bullet bullet, GameObject unit) {
			DoKnockback(bullet.gameObject, unit, 4f, 4f, 0.3f);
	}
}
