/*
 * Configures a fire-type attacker on top of ShootBase: it preloads audio, a bullet animator, an
 * impact material and two particle prefabs, sets base stats in Awake and adds save-based upgrade
 * bonuses in Start. modifyBullet restyles every fired bullet as an orange animated projectile.
 * OnCoverHit always blasts and destroys the bullet, OnDestHit blasts and spends one bullet HP, and
 * OnUnitHit blasts only with an upgrade when the hit can finish the unit. explosion damages and
 * knocks back every Entity within radius 2 and spawns impact and blast effects, which ModifyImpact
 * recolors.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FireShoot : ShootBase
{
	UnityEngine.Object _particleHit;

	UnityEngine.Object _particleBlast;

	public FireShoot ()
	{
	}

	protected override void preloadVirtual()
	{
		// Fills the shared ShootBase asset fields that modifyBullet, OnUnitHit and ModifyImpact
		// read later, so this must run before any shot.
		_fireAudio = AssetManager.Instance.Load("Audio/missile") as AudioClip;
		_hitAudio = AssetManager.Instance.Load("Audio/missile_hit") as AudioClip;
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_fire/Fire_Bullet");
		_impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_green_impact");
		_particleHit = AssetManager.Instance.Load("Particles/AlienImpact");
		_particleBlast = AssetManager.Instance.Load("FireBlast");
		// Before the game starts, one copy of each effect prefab is instantiated with its
		// AudioSource removed and destroyed after 0.016 seconds, so nothing is heard or left
		// behind.
		if (!GameManager.Instance.GameStarted) {
			GameObject particle = UnityEngine.Object.Instantiate (_particleHit) as GameObject;
			UnityEngine.Object.Destroy(particle.GetComponent<AudioSource>());
			UnityEngine.Object.Destroy(particle, 0.016f);

			particle = UnityEngine.Object.Instantiate (_particleBlast) as GameObject;
			UnityEngine.Object.Destroy(particle.GetComponent<AudioSource>());
			UnityEngine.Object.Destroy(particle, 0.016f);
		}
	}

	void Awake()
	{
		// Stats are assigned before base.Awake() so they are already in place when the base call
		// runs.
		FireRate = 0.3f;
		Burst = 2;
		Cooldown = 1.5f;
		BulletLife = 3;
		BulletSpeed = 7;
		BulletHoming = 0;
		BulletHP = 2;
		BulletIntercept = false;
		TargetRange = 6;
		TargetArc = 180;

		Damage = 4;

		ShotOrigin.Add(new Vector3(0.5f, -0.8f, 0));
		
		// Upgrade slot 0 raises BulletHP from 2 to 5, so a bullet survives five OnDestHit calls
		// instead of two.
		if(SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Fire, 0) > 0)
		{
			BulletHP = 5;
		}

		base.Awake();
		// Assigned after base.Awake(), so the value left once Awake returns is 0.016 whatever the
		// base call set.
		_shotDelay = 0.016f;
	}
	
	void Start()
	{
		base.Start();
		// Each upgrade level adds a fixed step: slot 3 at level 2 makes Damage 4 + 4 = 8, and slot
		// 4 at level 3 makes Cooldown 1.5 − 0.24 = 1.26.
		Damage += 2 * SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Fire, 3);
		Cooldown -= 0.08f * SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Fire, 4);
		gameObject.GetComponent<Entity>().health += 3 * SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Fire, 5);
		TargetRange += 1 * SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Fire, 6);
		// Runs after the health bonus has been added, so the reset sees the raised health.
		gameObject.GetComponent<Entity>().ResetEntity();
	}

	void Update()
	{
	}

	void FixedUpdate()
	{
		base.FixedUpdate();
	}

	protected override void modifyBullet (GameObject bullet)
	{
		ParticleSystem particleSys = bullet.GetComponentInChildren<ParticleSystem> ();
		ParticleSystem.EmissionModule emit = particleSys.emission;
		emit.rate = new ParticleSystem.MinMaxCurve(8);
		particleSys.startColor = new Color(1, 0.5f, 0, 1);
		particleSys.startLifetime = 0.45f;
		particleSys.startSize = 1.75f;

		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
		// The rotation is in radians, so −π/2 is the same −90 degrees that SpriteAngle records on
		// the next line.
		bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);

		bullet.GetComponent<Bullet>().SpriteAngle = -90;

		gameObject.GetComponent<CharControl>().AnimateSpriteState("Shoot");

		// The sprite is cleared and the Animator enabled so the fire bullet controller alone
		// supplies the bullet's look.
		bullet.GetComponent<SpriteRenderer>().sprite = null;
		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;

		GameObject glow = bullet.transform.Find("Glow").gameObject;
		// The orange glow at half alpha matches the particle start color (1, 0.5, 0).
		glow.SetColor(255, 128, 0, 128);
        glow.SetScale(1, 1, 1);
		bullet.GetComponent<BoxCollider2D>().size = new Vector2(1, 1);
		bullet.SetScale (1.75f, 1.75f, 1.75f);
	}

	public override void OnUnitHit(Bullet bullet, GameObject unit)
	{
		GameObject impactInstance = UnityEngine.Object.Instantiate(_particleHit, bullet.gameObject.transform.position, bullet.gameObject.transform.rotation) as GameObject;
		// Parented to the stage, not to the bullet, so the effect stays in place when the bullet
		// moves on or is destroyed.
		impactInstance.transform.SetParent( GameObject.Find("GameStage").transform );
		impactInstance.name = "BulletDestroyParticle";
		ParticleSystem ps = impactInstance.GetComponent<ParticleSystem>();
		ModifyImpact(ps);
		ps.Play();
		ps.GetComponent<Renderer>().sortingLayerName = "Animations";
		impactInstance.AddComponent<ParticleAutoDestroy>();

		if(SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Fire, 2) > 0)
		{
			// Blasts only when the unit's current health is no more than the bullet's damage, e.g.
			// health 4 against damage 4.
			if(unit.GetComponent<Entity>().GetHealth() <= bullet.Damage)
			{
				explosion(bullet);
			}
		}
	}

	public override void OnBulletHit(Bullet bullet, GameObject target)
	{
	}

	public override void OnCoverHit(Bullet bullet, GameObject cover)
	{
		explosion(bullet);
		// HP is zeroed before the bullet is destroyed, and the particle is detached first so it is
		// not destroyed along with it.
		bullet.HP = 0;
		bullet.DetachParticle();
		GameObject.Destroy(bullet.gameObject);
		AudioManager.Instance.PlayOneShot(bullet.SfxExplode, 0.3f);
	}
	
	public override void OnBulletDestroyed(Bullet bullet)
	{
	}

	public override void OnDestHit(Bullet bullet, GameObject dest)
	{
		// Every destination hit costs one HP and triggers a blast; with BulletHP 2 the second hit
		// destroys the bullet.
		bullet.HP--;
		explosion(bullet);
		if(bullet.HP <= 0)
		{
			bullet.DetachParticle();
			GameObject.Destroy(bullet.gameObject);
		}
	}

	public override void ModifyImpact(ParticleSystem particle)
	{
		// Shared by OnUnitHit and explosion so every impact gets the same material, 3×2
		// sprite-sheet tiling and sparks that fade from opaque to clear orange.
		particle.startSize = 3;
		particle.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material = _impactMaterial;
		ParticleSystem.TextureSheetAnimationModule sheet = particle.textureSheetAnimation;
		sheet.numTilesX = 3;
		sheet.numTilesY = 2;


		ParticleSystem sparks = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
		ParticleSystem.ColorOverLifetimeModule burstclr = sparks.colorOverLifetime;
		var grad = new Gradient();
		grad.SetKeys( new GradientColorKey[] {
			new GradientColorKey(new Color(1, 0.5f, 0, 1), 0.0f),
			new GradientColorKey(new Color(1, 0.5f, 0, 1), 1.0f)},
		             new GradientAlphaKey[] {
			new GradientAlphaKey(1.0f, 0.0f),
			new GradientAlphaKey(0.0f, 1.0f)}
			);
		burstclr.color = new ParticleSystem.MinMaxGradient(grad);
	}

	void explosion(Bullet bullet)
	{
		// Collects colliders within radius 2 of the bullet that pass the shooter's target mask.
		Collider2D[] radiusObjects = Physics2D.OverlapCircleAll(new Vector2(bullet.transform.position.x, bullet.transform.position.y), 2, TargetFunctions.getTargetMask( this.gameObject ));
		if(SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Fire, 1) > 0)
		{
			// The bonus is written into the bullet itself, so a bullet that blasts again through
			// OnDestHit carries it forward: 4, then 7, then 10.
			bullet.Damage += 3;
		}

		foreach(Collider2D col in radiusObjects)
		{
			if(col.GetComponent<Entity>() != null)
			{
				Debug.Log(col);
				col.GetComponent<Entity>().TakeDamage(bullet.Damage, bullet, this.gameObject);
				// Created at the shooter's position but then reparented to the hit collider and
				// moved to its sprite offset, so the effect follows that unit.
				GameObject impactInstance = UnityEngine.Object.Instantiate(_particleHit, this.gameObject.transform.position, this.gameObject.transform.rotation) as GameObject;
				impactInstance.transform.SetParent( col.transform );
				impactInstance.transform.localPosition = TargetFunctions.getSpriteOffset( col.gameObject );
				impactInstance.name = "BulletDestroyParticle";
				ParticleSystem ps = impactInstance.GetComponent<ParticleSystem>();
				ModifyImpact(ps);
				ps.Play();
				ps.GetComponent<Renderer>().sortingLayerName = "Animations";
				impactInstance.AddComponent<ParticleAutoDestroy>();

				DoKnockback(bullet.gameObject, col.gameObject, 4, 4, 0.1f);
			}
		}

		GameObject particleInstance = UnityEngine.Object.Instantiate(_particleBlast, bullet.transform.position, bullet.transform.rotation) as GameObject;
		particleInstance.name = "EnergyBlastParticle";
		particleInstance.SetScale(1.2f, 1.2f, 1.2f);
		// The blast effect is left to play and removed after 3 seconds.
		UnityEngine.Object.Destroy(particleInstance, 3);
	} 
}
