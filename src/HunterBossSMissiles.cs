/*
 * Builds a third boss weapon on ShootBase: screen-crossing rockets that start switched off. Each
 * trigger plays a muzzle particle and the "Rockets" animation at the boss. singleShot replaces the
 * base shot with a coroutine that waits, then spawns a rocket 30 units beyond the target's
 * remembered position, on the far side from the boss, and fires it straight back at that spot.
 * launchRocket fills in the Bullet fields itself and calls modifyBullet last for the rocket's
 * look, sound and collider.
 */
using UnityEngine;
using System.Collections;

public class HunterBossSMissiles : ShootBase {
	Sprite _spriteBullet;
	UnityEngine.Object _particleShoot;
	UnityEngine.Object _particleHit;
	UnityEngine.Object _particleBlast;
	private bool _isActive = false;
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
	protected override void preloadVirtual() {
		_spriteBullet = GOMacros.loadSpritefromAtlas(this,"Atlases/Projectiles","boss_rocket");
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController( "Particles/boss_rocket/boss_rocket");
		_fireAudio = AssetManager.Instance.Load("Audio/alienmissile") as AudioClip;
		_hitAudio = AssetManager.Instance.Load("Audio/alienmissile_hit") as AudioClip;
		_particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
		// The hit and blast particles load from the same path. All three particles get a throwaway
		// instance only while the game has not started.
		_particleHit = AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp");
		_particleBlast = AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp");
		if(!GameManager.Instance.GameStarted) {
			GameObject particle = GameObject.Instantiate(_particleShoot) as GameObject;
			GameObject.Destroy(particle.GetComponent<AudioSource>());
			GameObject.Destroy(particle.gameObject,0.016f);
			
			GameObject hitParticle = GameObject.Instantiate(_particleHit) as GameObject;
			GameObject.Destroy(hitParticle.GetComponent<AudioSource>());
			GameObject.Destroy(hitParticle.gameObject,0.016f);
			
			GameObject blastParticle = GameObject.Instantiate(_particleBlast) as GameObject;
			GameObject.Destroy(blastParticle.GetComponent<AudioSource>());
			GameObject.Destroy(blastParticle.gameObject,0.016f);
		}
	}
	void Awake() {
		FireRate = 1f;
		Burst = 3f;
		Cooldown = 3f;
		
		BulletLife = 6f;
		BulletSpeed = 6.5f;
		BulletHoming = 0f;
		
		BulletIntercept = false;
		
		TargetRange = 50f;
		TargetArc = 180f;
		
		Damage = 5;
		
		// Two shots per trigger, with origins (−2,1) and (1,1); the second is delayed 0.5 s.
		// BulletRecoil is left at whatever the base class holds.
		Multishots.Add(0f);
		Multidelays.Add(0.016f);
		ShotOrigin.Add(new Vector3(-2f,1f,0f));
		Multishots.Add(0f);
		Multidelays.Add(0.5f);
		ShotOrigin.Add(new Vector3(1f,1f,0f));
		
		
		base.Awake();
		_shotDelay = 0.16f;
		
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
		// The origin's x is mirrored toward the side the target is on. Example: origin x −2 with
		// the target on the left flips the sign, giving _spriteOffset.x + 2.
		bx = _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(angle));
		by = _spriteOffset.y + origin.y;
		
		GameObject particle = GameObject.Instantiate(_particleShoot) as GameObject;
		// The muzzle particle is a child of the boss, so its local position is relative to the
		// boss. ParticleAutoDestroy is attached to remove it.
		particle.transform.SetParent(gameObject.transform);
		particle.transform.localPosition = new Vector3(bx,by);
		particle.name = "EnemyShootParticle";
		ParticleSystem ps = particle.GetComponent<ParticleSystem>();
		ps.Play();
		ps.GetComponent<Renderer>().sortingLayerName = "Animations";
		particle.AddComponent<ParticleAutoDestroy>();
		
		PlayShootAnimator("Rockets");
	}
	protected override void singleShot(float multi,Vector3 origin,Vector3 lastTargetLoc) {
		// The loop runs once, so each call starts exactly one rocket coroutine aimed at
		// lastTargetLoc. The multi and origin arguments are not used.
		for(int i=0;i<1;i++) {
			StartCoroutine(launchRocket(lastTargetLoc));
		}
	}
	IEnumerator launchRocket(Vector3 targetLoc) {
		// The rocket appears 1 s after the trigger, then waits in 0.3 s steps while the component
		// is disabled. A coroutine keeps running on a disabled MonoBehaviour, so this check is
		// what holds it back.
		yield return new WaitForSeconds(1f);
		while(!this.enabled) { yield return new WaitForSeconds(0.3f); }
		float targetAngle = GOMacros.getAngleTo(this.gameObject,_currentTarget)*Mathf.Deg2Rad;
		// Example: boss at (0,0) and target at (10,0) give a positive cosine, so the spawn x is 40
		// and y is within 5 of 0. The rocket then flies left at BulletSpeed 6.5 and covers the 30
		// units in about 4.6 s, inside BulletLife 6. targetLoc is fixed when the shot is made.
		float spawnX = targetLoc.x + Mathf.Sign(Mathf.Cos(targetAngle))*30f;
		float spawnY = targetLoc.y + UnityEngine.Random.Range(-5f,5f);
		float angle = Mathf.Atan2(targetLoc.y - spawnY, targetLoc.x - spawnX);
		GameObject bullet = GameObject.Instantiate(_bulletPrefab,new Vector3(spawnX,spawnY,0f),this.transform.rotation) as GameObject;//caching matters here
		// The rocket is parented to the object named "GameStage", so that object must exist in the
		// scene.
		bullet.transform.SetParent(GameObject.Find("GameStage").transform);
		// −90° is converted to radians because RotateAroundLocal takes radians.
		bullet.transform.RotateAroundLocal(Vector3.forward,-90f*Mathf.Deg2Rad);
		CollisionControl2D collisionControl = bullet.GetComponent<CollisionControl2D>();
		Bullet bul = bullet.GetComponent<Bullet>();
		collisionControl.setUseGravity(false);
		collisionControl.AddVelocity(new Vector3(BulletSpeed*Mathf.Cos(angle),BulletSpeed*Mathf.Sin(angle)));
		bullet.GetComponentInChildren<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Animations";
		// Every Bullet field the rocket needs is set here from this weapon's own settings, before
		// modifyBullet styles it.
		bul.Source = this.gameObject;
		bul.SourceShoot(this);
		bul.TimeOut = BulletLife;
		bul.Damage = TotalDamage();
		bul.Target = _currentTarget;
		bul.Homing = BulletHoming;
		bul.Intercept = BulletIntercept;
		bul.HP = BulletHP;
		bul.Explosion = _explodeParticle;
		bul.SfxExplode = _hitAudio;
		modifyBullet(bullet);
	}
	protected override void modifyBullet(GameObject bullet) {
		ParticleSystem psystem = bullet.GetComponentInChildren<ParticleSystem>();
		ParticleSystem.EmissionModule em = psystem.emission;
		em.rate = 8f;
		psystem.startLifetime = 2.55f;
		psystem.startSize = 2f;
		bullet.GetComponent<Bullet>().SpriteAngle = -90f;
		bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
		// The fire sound plays when the rocket spawns, a second after the trigger, not with the
		// muzzle particle.
		AudioManager.Instance.PlayOneShot(_fireAudio,0.5f);
		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
		bullet.SetScale(0.75f,0.75f,0.75f);
		// The long collider is shifted 0.8 along the rocket's local x axis.
		bullet.GetComponent<BoxCollider2D>().size = new Vector2(3.25f,0.7f);
		bullet.GetComponent<BoxCollider2D>().offset = new Vector2(0.8f,0f);
	}
	public override void EntityOnHealthDamage(Bullet bullet) {
		
	}
	
	/// <summary>
	/// Hitting a unit applies the same DoKnockback arguments as the gun and the homing launcher.
	/// </summary>
	public override void OnUnitHit(Bullet bullet, GameObject unit) {
		DoKnockback(bullet.gameObject, unit, 4f, 4f, 0.3f);
	}
}
