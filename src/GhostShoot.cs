/*
 * Configures a ghost-type attacker on top of ShootBase: it preloads assets, sets stats in Awake
 * with save-based upgrades, and adds further bonuses in Start. modifyBullet styles each bullet
 * green and starts the jitter coroutine, which sways the bullet's heading back and forth at
 * constant speed until it is destroyed. Unit hits spawn an impact effect and knock the unit back,
 * while bullet hits can, with upgrade slot 1, turn the other bullet around through deflectBullet
 * so it flies back at its own shooter. ModifyImpact recolors impact particles for both hit paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GhostShoot : ShootBase
{
	UnityEngine.Object _particleHit;
	
	public GhostShoot ()
	{
	}

	
	protected override void preloadVirtual()
	{
		_fireAudio = AssetManager.Instance.Load("Audio/energygun") as AudioClip;
		_hitAudio = AssetManager.Instance.Load("Audio/energygun_hit") as AudioClip;
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_geist/Ghost_Bullet");
		_impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_green_impact");
		_particleHit = AssetManager.Instance.Load("Particles/AlienImpact");
		// Before the game starts, one impact copy is instantiated without its AudioSource and
		// destroyed after 0.016 seconds.
		if (!GameManager.Instance.GameStarted) {
			GameObject particle = UnityEngine.Object.Instantiate (_particleHit) as GameObject;
			UnityEngine.Object.Destroy(particle.GetComponent<AudioSource>());
			UnityEngine.Object.Destroy(particle, 0.016f);
		}
	}

	void Awake()
	{
		FireRate = 1.0f;
		Burst = 2;
		Cooldown = 1.5f;
		BulletLife = 5;
		BulletSpeed = 7;
		BulletHoming = 0;
		BulletHP = 3;
		// BulletIntercept is true here, unlike the fire and heli attackers.
		BulletIntercept = true;
		TargetRange = 7;
		TargetArc = 180;
		
		Damage = 4;
		
		ShotOrigin.Add(new Vector3(0f, -0.4f, 0));
		
		// Slot 0 adds one shot to the burst (2→3). Slot 2 raises BulletHP from 3 to 6; slot 3 adds
		// damage on hits.
		if(SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Ghost, 0) > 0)
		{
			Burst += 1;
		}
		if(SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Ghost, 2) > 0)
		{
			BulletHP = 6;
		}
		
		base.Awake();
		// Assigned after base.Awake(), so 0.016 is the value in place once Awake returns.
		_shotDelay = 0.016f;
	}
	
	void Start()
	{
		base.Start();

		// Each slot 4 level adds 2 damage, each slot 5 level adds 3 health and each slot 6 level
		// adds 1 range; level 2 in slot 4 gives Damage 8.
		Damage += 2 * SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Ghost, 4);
		gameObject.GetComponent<Entity>().health += 3 * SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Ghost, 5);
		TargetRange += 1 * SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Ghost, 6);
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
		particleSys.startColor = new Color(0.5f, 1, 0, 1);
		particleSys.startLifetime = 0.65f;
		particleSys.startSize = 1.5f;

		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
		bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);

		bullet.GetComponent<Bullet>().SpriteAngle = -90;

		gameObject.GetComponent<CharControl>().AnimateSpriteState("Shoot");

		bullet.GetComponent<SpriteRenderer>().sprite = null;
		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;

		// The coroutine runs on this shooter and keeps steering the bullet until the bullet's
		// CollisionControl2D is gone.
		StartCoroutine(jitter(bullet.GetComponent<CollisionControl2D>()));

		GameObject glow = bullet.transform.Find("Glow").gameObject;
		glow.SetColor(0, 255, 0, 128);
		glow.SetScale(1, 1, 1);
		bullet.GetComponent<BoxCollider2D>().size = new Vector2(1, 1);
	}

	IEnumerator spin(GameObject obj, float vel)
	{
		// Turns obj 3 degrees a frame, clockwise for positive vel and counterclockwise for
		// negative; only the sign of vel is used, and the loop ends once obj is destroyed.
		while(obj != null)
		{
			Vector3 angles = obj.transform.eulerAngles;
			angles.z -= 3.0f * Mathf.Sign(vel);
			obj.transform.eulerAngles = angles;

			yield return new WaitForEndOfFrame();
		}
	}
	
	IEnumerator jitter(CollisionControl2D obj)
	{
		int frames = 0;
		int bend = 1;
		// Heading is in degrees; angleOffset is +1 when the bullet moves right or straight up or
		// down, and −1 when it moves left.
		float heading = Mathf.Atan2(obj.GetVelocity().y, obj.GetVelocity().x) * Mathf.Rad2Deg;
		float angleOffset = Mathf.Sign(Mathf.Cos(heading * Mathf.Deg2Rad));
		// A leftward bullet has its sprite flipped vertically so the art is not drawn upside down
		// after the heading swings.
		if(angleOffset == -1 && !obj.gameObject.GetComponent<SpriteRenderer>().flipY)
		{
			obj.gameObject.GetComponent<SpriteRenderer>().flipY = true;
		}
		// Starts 60 degrees off the firing line, then steps 4 degrees a frame the other way while
		// keeping the current speed.
		heading += 60.0f * angleOffset;
		while(obj != null)
		{
			float force = obj.GetVelocity().magnitude;
			heading -= 4 * bend * angleOffset;
			obj.setVelocityX(force * Mathf.Cos(heading * Mathf.Deg2Rad));
			obj.setVelocityY(force * Mathf.Sin(heading * Mathf.Deg2Rad));
			frames++;
			// After 31 frames the bend reverses: a bullet fired right goes from 60 to −64 degrees,
			// then back to 60, and so on.
			if(frames > 30)
			{
				frames = 0;
				bend = bend * -1;
			}
			yield return new WaitForEndOfFrame();
		}
	}
	
	public override void OnUnitHit(Bullet bullet, GameObject unit)
	{
		if(SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Ghost, 3) > 0)
		{
			// Slot 3 adds 2 to this bullet's damage on every unit hit, so the bonus builds up if
			// the bullet lands more than once.
			bullet.Damage += 2;
		}

		GameObject impactInstance = UnityEngine.Object.Instantiate(_particleHit, bullet.gameObject.transform.position, bullet.gameObject.transform.rotation) as GameObject;
		impactInstance.transform.SetParent( GameObject.Find("GameStage").transform );
		impactInstance.name = "BulletDestroyParticle";
		ParticleSystem ps = impactInstance.GetComponent<ParticleSystem>();
		ModifyImpact(ps);
		ps.Play();
		ps.GetComponent<Renderer>().sortingLayerName = "Animations";
		impactInstance.AddComponent<ParticleAutoDestroy>();

		DoKnockback(bullet.gameObject, unit, 3, 3, 0.1f);
	}
	
	public override void OnBulletHit(Bullet bullet, GameObject target)
	{
		if(SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Ghost, 3) > 0)
		{
			bullet.Damage += 2;
		}
		if(SaveManager.Instance.GetUpgradeForUnit(UnitInfo.eTyp.Ghost, 1) > 0)
		{
			// Slot 1 turns the struck bullet back instead of only trading damage with it.
			deflectBullet(target);
		}

	}

	void deflectBullet(GameObject target)
	{
		// The captured bullet is recolored with the same green glow and particle color as this
		// unit's own bullets.
		GameObject glow = target.transform.Find("Glow").gameObject;
		glow.SetColor(0, 255, 0, 128);

		ParticleSystem particleSys = target.GetComponentInChildren<ParticleSystem> ();
		ParticleSystem.EmissionModule emit = particleSys.emission;
		particleSys.startColor = new Color(0.5f, 1, 0, 1);
		
		Bullet bullet = target.GetComponent<Bullet>();

		// Source and target are swapped so the bullet now counts as fired by this unit and homes
		// on its former shooter.
		GameObject src = bullet.Source;
		bullet.Source = this.gameObject;
		bullet.Target = src;
		
		bullet.Damage = (int)(bullet.Damage * 1.0f);
		bullet.InitSource();
		bullet.SourceShoot(this);
		bullet.Homing = 2;
		bullet.TimeOut = 10;
		
		// The bullet is turned to face its new target, and its HP is raised by one.
		float a = GOMacros.getAngleTo(bullet.Source, bullet.Target);
		Quaternion q = bullet.transform.localRotation;
		q.eulerAngles = new Vector3(0, 0, a);
		bullet.transform.localRotation = q;
		bullet.HP++;

		CollisionControl2D control = bullet.GetComponent<CollisionControl2D>();
		Vector3 vel = control.GetVelocity();
		// Velocity is reversed and scaled by 1.25, e.g. (3, −4) becomes (−3.75, 5).
		control.setVelocityX(vel.x * -1.25f);
		control.setVelocityY(vel.y * -1.25f);
	}

	public override void OnBulletDestroyed(Bullet bullet)
	{
	}

	public override void ModifyImpact(ParticleSystem particle)
	{
		// Sets the impact size and 3×2 sheet tiling, and gives the sparks a white gradient that
		// fades from opaque to clear.
		particle.startSize = 3;
		particle.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material = _impactMaterial;
		ParticleSystem.TextureSheetAnimationModule sheet = particle.textureSheetAnimation;
		sheet.numTilesX = 3;
		sheet.numTilesY = 2;
		
		
		ParticleSystem sparks = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
		ParticleSystem.ColorOverLifetimeModule burstclr = sparks.colorOverLifetime;
		var grad = new Gradient();
		grad.SetKeys( new GradientColorKey[] {
			new GradientColorKey(Color.white, 0.0f),
			new GradientColorKey(Color.white, 1.0f)},
		             new GradientAlphaKey[] {
			new GradientAlphaKey(1.0f, 0.0f),
			new GradientAlphaKey(0.0f, 1.0f)}
		             );
		burstclr.color = new ParticleSystem.MinMaxGradient(grad);
	}
}
