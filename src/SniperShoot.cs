/*
 * A long-range, narrow-arc weapon whose shots are animated bullets with a red glow. Awake sets the
 * base stats and applies the upgrade flags stored for unit 4, and Start then adds per-level
 * damage, health and range before resetting the Entity. When a bullet hits a unit, an impact
 * effect with a red spark gradient is spawned and the unit is knocked back. A timed-out bullet is
 * only hidden.
 */
using System;

using UnityEngine;

public class SniperShoot : ShootBase
{
    private UnityEngine.Object _particleHit;
    
	public SniperShoot()
	{
	}

    protected override void preloadVirtual()
    {
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/sniper");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/sniper_hit");
        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_blue2/Sniper_Bullet");
        _impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_sniper_blue_impact");
        _particleHit = AssetManager.Instance.Load("Particles/AlienImpact");

        // A single throwaway instance is created before the game starts, with its AudioSource
        // removed.
        if (!GameManager.Instance.GameStarted)
        {
            var particleHit = (GameObject)Instantiate(_particleHit);
            Destroy(particleHit.GetComponent<AudioSource>());
            Destroy(particleHit, 0.016f);
        }
    }

    void Awake()
	{
		FireRate = 0.8f;
		Burst = 1.0f;
		Cooldown = 1.5f;
		BulletLife = 0.75f;
		BulletSpeed = 24.0f;
		BulletHoming = 0.0f;
		BulletIntercept = false;
        BulletHP = 5;
		TargetRange = 9.0f;
		TargetArc = 30.0f;
		Damage = 8;
		// Multishots and ShotOrigin grow in pairs, so the second shot from upgrade 2 (15°) has its
		// own origin entry.
		Multishots.Add(0.0f);
        ShotOrigin.Add(new Vector3(1.0f, -0.35f, 0.0f));

		if (SaveManager.Instance.GetUpgradeForUnit(4, 0) > 0)
		{
			// Upgrade 0 halves FireRate to 0.4, upgrade 1 adds a burst, and upgrade 3 halves
			// Cooldown to 0.75.
			FireRate = 0.4f;
		}
		if (SaveManager.Instance.GetUpgradeForUnit(4, 1) > 0)
		{
			Burst += 1;
		}
		if (SaveManager.Instance.GetUpgradeForUnit(4, 2) > 0)
		{
			Multishots.Add(15.0f);
            ShotOrigin.Add(new Vector3(1.0f, -0.35f, 0.0f));
		}
		if (SaveManager.Instance.GetUpgradeForUnit(4, 3) > 0)
		{
			Cooldown = 0.75f;
		}
        
		base.Awake();
        // Assigned after base.Awake, so this delay replaces whatever base.Awake set.
        _shotDelay = 0.016f;
	}

    void Start()
    {
        base.Start();

		Damage += 2 * SaveManager.Instance.GetUpgradeForUnit(4, 4);
		gameObject.GetComponent<Entity>().health += 3 * SaveManager.Instance.GetUpgradeForUnit(4, 5);

		// One unit of range per level, e.g. level 3 gives 9 + 3 = 12.
		TargetRange += 1.0f * SaveManager.Instance.GetUpgradeForUnit(4, 6);
		
		gameObject.GetComponent<Entity>().ResetEntity();
    }
	
	void Update ()
	{
	}

	void FixedUpdate()
	{
		base.FixedUpdate();
	}

	protected override void modifyBullet(GameObject bullet)
	{
		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
		bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI * 0.5f);
		var bulletScript = bullet.GetComponent<Bullet>();
		bulletScript.SpriteAngle = -90.0f;
		
		//play animation

		gameObject.GetComponent<CharControl>().AnimateSpriteState("Shoot");
		// The bullet's Animator is switched on and given the controller loaded in preloadVirtual.
		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
		
		var blasterGlow = bullet.transform.Find("Glow").gameObject;
		blasterGlow.transform.localPosition = new Vector3(0.5f, 0.0f, 0.0f);
		
		GOMacros.SetColor(blasterGlow, 255, 0, 0, 128);
		GOMacros.SetScale(blasterGlow, 0.8f, 0.8f, 1.0f);
	}

    public override void ModifyImpact(ParticleSystem particle)
    {
        // Uses a 3×2 sheet; unlike the shotgun's impact, it does not enable the sheet animation or
        // change the bursts here.
        particle.startSize = 2.5f;
        particle.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material = _impactMaterial;
        var tsa = particle.textureSheetAnimation;
        tsa.numTilesX = 3;
        tsa.numTilesY = 2;

        var sparksPt = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
        var colorOT = sparksPt.colorOverLifetime;
        Gradient grad = new Gradient();
        grad.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.red, 0.0f), new GradientColorKey(Color.red, 1.0f) }, new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(0.0f, 1.0f) } );
        colorOT.color = grad;
    }

    public override void OnBulletTimeout(Bullet bullet)
    {
        GOMacros.SetVisible(bullet.gameObject, false);
    }
    
    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        var destroyFx = Instantiate(_particleHit, bullet.gameObject.transform.position, bullet.gameObject.transform.rotation) as GameObject;
        destroyFx.transform.SetParent(GameObject.Find("GameStage").transform);
        destroyFx.name = "BulletDestroyParticle";
        var particleS = destroyFx.GetComponent<ParticleSystem>();

        ModifyImpact(particleS);

        particleS.Play();
        particleS.GetComponent<Renderer>().sortingLayerName = "Animations";
        destroyFx.AddComponent<ParticleAutoDestroy>();
        
        var sparksPt = particleS.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
        
        var colorOT = sparksPt.colorOverLifetime;
        Gradient grad = new Gradient();
        grad.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.red, 0.0f), new GradientColorKey(Color.red, 1.0f) }, new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(0.0f, 1.0f) } );
        colorOT.color = grad;

        // Knockback strength is 6, compared with 10 for shotgun unit hits.
        DoKnockback(bullet.gameObject, unit, 6.0f, 6.0f, 0.1f);
    }
}
