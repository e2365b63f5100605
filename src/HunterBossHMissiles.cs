/*
 * Builds a second boss weapon on ShootBase: a homing missile launcher that starts switched off.
 * Awake sets slow, heavy, homing shots and four paired entries in the per-shot lists.
 * OnBeforeShoot triggers the "Missiles" animation, and modifyBullet turns each spawned bullet into
 * a large missile with its own particles, sprite, animator and collider. Activate switches it on
 * and off, and Minimize shrinks it for use on a summoned enemy.
 */
using UnityEngine;
public class HunterBossHMissiles : ShootBase {
	Sprite _spriteBullet;
	UnityEngine.Object _particleShoot;
	private bool _isActive = false;
	/// <summary>
	/// As with the gun, a throwaway shoot particle is made only while the game has not started. The
	/// missile sprite comes from the projectile atlas.
	/// </summary>
	protected override void preloadVirtual() {
		_spriteBullet = GOMacros.loadSpritefromAtlas(this,"Atlases/Projectiles","boss_missile_big");
		_fireAudio = AssetManager.Instance.Load("Audio/alienmissile") as AudioClip;
		_hitAudio = AssetManager.Instance.Load("Audio/alienmissile_hit") as AudioClip;
		_particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController( "Particles/boss_missile/boss_missile" );
		if(!GameManager.Instance.GameStarted) {
			GameObject particle = GameObject.Instantiate(_particleShoot) as GameObject;
			GameObject.Destroy(particle.GetComponent<AudioSource>());
			GameObject.Destroy(particle.gameObject,0.016f);
		}
	}
	/// <summary>
	/// Resetting the counters to Cooldown, zero and FireRate means each toggle starts the base
	/// firing cycle from the same values.
	/// </summary>
	public void Activate(bool b) {
		_isActive = b;
				_currentCooldown = Cooldown;
				_currentBurst = 0f;
				_currentRate = FireRate;
	}
	void Awake() {
		FireRate = 1.5f;
		Burst = 2f;
		Cooldown = 2f;
		
		BulletLife = 3f;
		BulletSpeed = 5.5f;
		BulletHoming = 0.6f;
		BulletRecoil = 45f;
		BulletIntercept = false;
		
		TargetRange = 30f;
		TargetArc = 120f;
		
		Damage = 10;
		
		// Four shots per trigger, so each list gets exactly four entries. The origins alternate
		// between x 0.5 and 2.5, and only the first delay is 0.016 s.
		Multishots.Add(0f);
		Multidelays.Add(0.016f);
		Multishots.Add(0f);
		Multidelays.Add(0.1f);
		Multishots.Add(0f);
		Multidelays.Add(0.1f);
		Multishots.Add(0f);
		Multidelays.Add(0.1f);
		
		
		ShotOrigin.Add(new Vector3(0.5f,-0.8f,0f));
		ShotOrigin.Add(new Vector3(2.5f,-0.8f,0f));
		ShotOrigin.Add(new Vector3(0.5f,-0.8f,0f));
		ShotOrigin.Add(new Vector3(2.5f,-0.8f,0f));
		
		base.Awake();
		
		// This is set after base.Awake, so it holds whatever base.Awake assigns.
		_shotDelay = 0.016f;
		
		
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
		PlayShootAnimator("Missiles");
	}
	public override void OnBeforeMulti(Vector3 origin) {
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
		ParticleSystem psystem = bullet.GetComponentInChildren<ParticleSystem>();
		ParticleSystem.EmissionModule em = psystem.emission;
		// The trail particles get a fixed emission rate, lifetime and size on every missile.
		em.rate = 8f;
		psystem.startLifetime = 1.25f;
		psystem.startSize = 1.25f;
		bullet.transform.RotateAroundLocal(Vector3.forward,-Mathf.PI*0.5f);
		bullet.GetComponent<Bullet>().SpriteAngle = -90f;
		bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
		AudioManager.Instance.PlayOneShot(_fireAudio,0.5f);
		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
		// The non-uniform scale and a 2.65 by 0.7 box collider give the missile a long, thin hit
		// area.
		bullet.SetScale(0.7f,0.8f,0.8f);
		bullet.GetComponent<BoxCollider2D>().size = new Vector2(2.65f,0.7f);
	}
	public override void EntityOnHealthDamage(Bullet bullet) {

	}
	
	/// <summary>
	/// Removes index 1 from all three lists, so Awake must already have filled them; AddComponent
	/// runs Awake at once on an active object. The four shots become three, with origins at x 0.5,
	/// 0.5 and 2.5. It sets the flag directly, without the counter reset that Activate does.
	/// </summary>
	public void Minimize() {
		_isActive = true;
		Burst = 1f;
		Cooldown = 2f;
		Multishots.RemoveAt(1);
		Multidelays.RemoveAt(1);
		ShotOrigin.RemoveAt(1);
	}
	
	public override void OnUnitHit(Bullet bullet, GameObject unit) {
		DoKnockback(bullet.gameObject, unit, 4f, 4f, 0.3f);
	}
}
