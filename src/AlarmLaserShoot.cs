/*
 * Gives a stationary alarm turret its laser attack on top of ShootBase's firing loop. It loads its
 * assets, sets fixed weapon stats in Awake and scales damage, health and shield from GameManager
 * values in Start. Aiming only runs while OnVisionLocked has switched on _willUpdate, and
 * OnVisionLost switches it off. Each shot adds a muzzle particle on the shooter, and each bullet
 * is re-skinned in modifyBullet.
 */
using UnityEngine;

public class AlarmLaserShoot : ShootBase {
	Sprite _spriteBullet;
	/// <summary>
	/// Gates base.FixedUpdate. Start clears it, so a vision lock received before Start is dropped.
	/// </summary>
	bool _willUpdate;

	Object _particleShoot;

	protected override void preloadVirtual() {
		_spriteBullet = null;
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_blue2/Sniper_Bullet");

		_fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
		_hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");

		_particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
		// Before the game starts, one particle is created with its AudioSource removed, so it
		// makes no sound, then destroyed after 0.016 seconds.
		if (!GameManager.Instance.GameStarted) {
			var part = (GameObject)Instantiate(_particleShoot);
			Destroy (part.GetComponent<AudioSource>());
			Destroy (part, 0.016f);
		}
	}

	void Awake() {
		FireRate = 1.0f;
		Burst = 2.0f;
		Cooldown = 3.0f;
		BulletLife = 4.0f;
		BulletSpeed = 5.0f;
		BulletHoming = 0.0f;
		BulletIntercept = false;
		TargetRange = 18.0f;
		TargetArc = 360f;
		Damage = 10;

		ShotOrigin.Add(new Vector3(0f, 0f, 0f));
		
		base.Awake();
	}
	
	void Start () {
		base.Start();

		//Level Scaling
		Damage += GameManager.Instance.AlarmLevel * 5;

		// Damage gains 5 per alarm level. Health and shield rise in steps of three level-scale
		// points: at LevelScale 7, Floor(2.33) = 2 gives +6 health and +4 shield. ResetEntity runs
		// after both changes.
		gameObject.GetComponent<Entity>().health += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3.0f) * 3);
		gameObject.GetComponent<Entity>().shield += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3.0f) * 2);
		gameObject.GetComponent<Entity>().ResetEntity();
		
		_willUpdate = false;
	}
	
	void Update () {
	}
	
	void FixedUpdate () {
		if (_willUpdate) {
			base.FixedUpdate();
		}
	}
	
	public override void OnBeforeShoot(Vector3 origin) {
		float startx = gameObject.transform.position.x + _spriteOffset.x;
		float starty = gameObject.transform.position.y + _spriteOffset.y;
		
		Vector2 targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);
		
		float targetx = _currentTarget.transform.position.x + targetOffset.x;
		float targety = _currentTarget.transform.position.y + targetOffset.y;
		
		var angle = Mathf.Atan2(targety - starty, targetx - startx);
		
		// The sign of cos(angle) mirrors the origin's x onto the side the target is on, measured
		// from the shooter's sprite offset.
		startx = _spriteOffset.x +
			(origin.x * Mathf.Sign(Mathf.Cos(angle)));
		
		starty = _spriteOffset.y + origin.y;

		var part = (GameObject)Instantiate(_particleShoot);
		part.transform.SetParent(gameObject.transform);
		part.transform.localPosition = new Vector3(startx, starty);
		part.name = "EnemyShootParticle";

		var partSys = part.GetComponent<ParticleSystem>();
		partSys.Play();

		partSys.GetComponent<Renderer>().sortingLayerName = "Animations";

		part.AddComponent<ParticleAutoDestroy>();
	}
	
	protected override void modifyBullet(GameObject bullet) {
		// A -PI/2 rotation, which is -90 degrees, is recorded in SpriteAngle to match.
		bullet.transform.RotateAroundLocal(Vector3.forward, Mathf.PI / -2.0f); //flip sprite to face right
		bullet.GetComponent<Bullet>().SpriteAngle = -90;
		
		// _spriteBullet is null, so the bullet's look comes only from the animator set below.
		bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
		
		bullet.gameObject.SetScale(1.5f, 2f, 1f);
		
		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
		
		// The shooter flashes for 0.4 seconds and the bullet flashes with its default duration.
		gameObject.AddComponent<FlashSpriteColor>().SetDuration(0.4f);
		bullet.AddComponent<FlashSpriteColor>();
	}
	
	void OnVisionLost() {
		_willUpdate = false;
	}
	
	void OnVisionLocked() {
		_willUpdate = true;
	}
	
	/// <summary>
	/// Left empty, so this turret does nothing extra when its health is damaged.
	/// </summary>
	public override void EntityOnHealthDamage(Bullet bullet) {
		//We're not a Unit, so skip this.
	}
	
	public override void OnUnitHit(Bullet bullet, GameObject unit) {
		DoKnockback(bullet.gameObject, unit, 4, 4, 0.3f);
	}
}
