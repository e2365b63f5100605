/*
 * Sets up a ShootBase weapon that fires bouncing red projectiles. Awake fixes base stats and some
 * save-driven upgrades before base.Awake, and Start adds more upgrades after base.Start.
 * modifyBullet styles each bullet and, 0.08 s later, makes it bounce off obstacles. Each cover hit
 * goes through OnBulletBounce, which widens the collision mask, spends bullet HP and removes the
 * bullet at zero. Unit hits spawn a red impact effect and knock the unit back.
 */
using UnityEngine;

public class TronShoot : ShootBase
{
	private Sprite _bulletSprite;
	private Object _particleHit;

	public TronShoot()
	{
	}

	protected override void preloadVirtual()
	{
		_fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/missile");
		_hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/missile_hit");
		_bulletSprite = GOMacros.loadSpritefromAtlas(this,"Atlases/Projectiles","projectile_tron");
		_impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_tank_impact");
		_particleHit = AssetManager.Instance.Load("Particles/AlienImpact");
		// Before the game starts, one impact instance is spawned without its AudioSource and
		// destroyed 0.016 s later.
		if (!GameManager.Instance.GameStarted)
		{
			GameObject particle = (GameObject)Instantiate(_particleHit);
			Destroy(particle.GetComponent<AudioSource>());
			Destroy(particle, 0.016f);
		}
	}

	private void Awake()
	{
		FireRate = 0.45f;
		Burst = 1f;
		Cooldown = 1.5f;
		BulletLife = 5f;
		BulletSpeed = 15f;
		BulletHoming = 0f;
		BulletHP = 4;
		BulletIntercept = false;
		TargetRange = 8f;
		TargetArc = 120f;
		Damage = 4;
		ShotOrigin.Add(new Vector3(0.5f, -0.8f, 0f));
		// These upgrades are applied before base.Awake. _shotDelay is assigned after it, so any
		// value base.Awake sets there is replaced.
		if (SaveManager.Instance.GetUpgradeForUnit(11, 0) > 0)
		{
			BulletLife += 5f;
		}
		if (SaveManager.Instance.GetUpgradeForUnit(11, 1) > 0)
		{
			BulletHP += 4;
		}
		base.Awake();
		_shotDelay = 0.16f;
	}

	private void Start()
	{
		base.Start();
		// Upgrade slot 3 adds 2 damage per level, so level 2 gives 4 + 4 = 8. ResetEntity is
		// called after the shield and health additions.
		Damage += 2 * SaveManager.Instance.GetUpgradeForUnit(11, 3);
		gameObject.GetComponent<Entity>().shield += 3 * SaveManager.Instance.GetUpgradeForUnit(11, 4);
		gameObject.GetComponent<Entity>().health += 3 * SaveManager.Instance.GetUpgradeForUnit(11, 5);
		TargetRange += 1f * SaveManager.Instance.GetUpgradeForUnit(11, 6);
		// Slot 6 raises both range, by 1 per level, and bullet life, by 0.1 per level.
		BulletLife += 0.1f * SaveManager.Instance.GetUpgradeForUnit(11, 6);
		gameObject.GetComponent<Entity>().ResetEntity();
	}

	private void Update()
	{
	}

	private void FixedUpdate()
	{
		base.FixedUpdate();
	}

	protected override void modifyBullet(GameObject bullet)
	{
		ParticleSystem particleSys = bullet.GetComponentInChildren<ParticleSystem>();
		ParticleSystem.EmissionModule emission = particleSys.emission;
		emission.rate = new ParticleSystem.MinMaxCurve(18f);
		particleSys.startColor = new Color(1f, 0f, 0f, 1f);
		particleSys.startLifetime = 2f;
		particleSys.startSize = 1.25f;
		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
		// RotateAroundLocal takes radians, so -π/2 is -90 degrees, matching SpriteAngle.
		bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI/2f);
		bullet.GetComponent<Bullet>().SpriteAngle = -90f;
		gameObject.GetComponent<CharControl>().AnimateSpriteState("Shoot");
		bullet.GetComponent<SpriteRenderer>().sprite = _bulletSprite;
		Vector2 spriteSize = bullet.GetComponent<SpriteRenderer>().sprite.bounds.size;
		bullet.GetComponent<BoxCollider2D>().size = new Vector2(1f, 0.25f);
		GameObject glow = bullet.transform.Find("Glow").gameObject;
		GOMacros.SetColor(glow, 255, 0, 0, 128);
		GOMacros.SetScale(glow, 1f, 1f, 1f);
		GOMacros.SetScale(bullet, 1.33f, 1.33f, 1.33f);
		CollisionControl2D cc = bullet.GetComponent<CollisionControl2D>();
		// Until this callback runs, the bullet keeps whatever collision mask it spawned with.
		// Afterwards it hits only obstacles and bounces with no speed loss.
		LeanTween.delayedCall(0.08f, () => {
			int mask = 1 << LayerMask.NameToLayer("Obstacles");
			cc.CollisionMask = mask;
			cc.bounce = 1f;
			cc.friction = 0f;
		});
	}

	public override void OnUnitHit(Bullet bullet, GameObject unit)
	{
		// The impact is parented under GameStage, and ParticleAutoDestroy is added to it.
		GameObject impactInstance = Instantiate(_particleHit, bullet.gameObject.transform.position, bullet.gameObject.transform.rotation) as GameObject;
		impactInstance.transform.SetParent(GameObject.Find("GameStage").transform);
		impactInstance.name = "BulletDestroyParticle";
		ParticleSystem ps = impactInstance.GetComponent<ParticleSystem>();
		ModifyImpact(ps);
		ps.Play();
		ps.GetComponent<Renderer>().sortingLayerName = "Animations";
		impactInstance.AddComponent<ParticleAutoDestroy>();
		DoKnockback(bullet.gameObject, unit, 4f, 4f, 0.1f);
	}

	public override void OnBulletHit(Bullet bullet, GameObject target)
	{
	}

	public override void OnCoverHit(Bullet bullet, GameObject cover)
	{
		// Cover hits use the same handling as bounces.
		OnBulletBounce(bullet);
	}

	public override void OnBulletDestroyed(Bullet bullet)
	{
	}

	public override void ModifyImpact(ParticleSystem particle)
	{
		particle.startSize = 2f;
		particle.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material = _impactMaterial;
		ParticleSystem.TextureSheetAnimationModule textureSheetAnimation = particle.textureSheetAnimation;
		textureSheetAnimation.numTilesX = 3;
		textureSheetAnimation.numTilesY = 3;
		ParticleSystem sparks = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
		ParticleSystem.ColorOverLifetimeModule colorOverLifetime = sparks.colorOverLifetime;
		Gradient gradient = new Gradient();
		// The sparks stay red throughout while their alpha fades from 1 to 0 over their lifetime.
		gradient.SetKeys(new GradientColorKey[]{ new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.red, 1f) }, new GradientAlphaKey[]{new GradientAlphaKey(1f, 0f),new GradientAlphaKey(0f, 1f)});
		colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradient);
	}

	public override void OnBulletBounce(Bullet bullet)
	{
		CollisionControl2D cc = bullet.GetComponent<CollisionControl2D>();
		if (SaveManager.Instance.GetUpgradeForUnit(11, 2) > 0)
		{
			// With upgrade slot 2, each bounce adds 6 more damage, so two bounces add 12.
			bullet.Damage += 6;
		}
		// After the first bounce, players and cover also collide. With HP 4, the bullet survives
		// three bounces and is removed on the fourth.
		int mask = 1 << LayerMask.NameToLayer("Obstacles");
		mask |= 1 << LayerMask.NameToLayer("Players");
		mask |= 1 << LayerMask.NameToLayer("Cover");
		cc.CollisionMask = mask;
		bullet.HP--;
		bullet.RefreshTargets(null);
		if (bullet.HP <= 0)
		{
			bullet.DetachParticle();
			Destroy(bullet.gameObject);
		}
	}
}
