using UnityEngine;
using System.Collections;

/// <summary>
/// Projectile behaviour for the "Detroit" unit: a fast energy shot that slows after firing, grows
/// stronger when it hits other bullets, and bursts in an area blast.
/// </summary>
public class EnergyGunShoot : ShootBase
{
    float _aoe;
    float _expScale;
    Object _particleHit;
    Object _particleBlast;

    float _bulletAccel;

	//
	// THIS IS DETROIT
	//
	protected override void preloadVirtual()
	{
		//the fire and hit audio needs to be set
		_fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/energygun");

		_hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/energygun_hit");
		
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_blue/Energy_Bullet");
		
		//load the impact material
		_impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_energy_impact");

        _particleHit = AssetManager.Instance.Load("Particles/AlienImpact");

        _particleBlast = AssetManager.Instance.Load("EnergyBlast");

        if (!GameManager.Instance.GameStarted) {
            GameObject particle = (GameObject)Instantiate(_particleHit);        
            Destroy(particle.GetComponent<AudioSource>());
            Destroy(particle, 0.016f);

            GameObject blastParticle = (GameObject)Instantiate(_particleBlast);
            Destroy(blastParticle.GetComponent<AudioSource>());
            Destroy(blastParticle, 0.016f);
        }
	}
	
	// Use this for initialization
    void Awake()
    {
		//this is a specific shooter entity - it can only fire at one rate
		FireRate = 0.75f;
		Burst = 2;
		Cooldown = 1.25f;
		
		// Multishots and Multidelays give a second shot 0.12 s after the first.
		BulletLife = 5;
		BulletSpeed = 18f;
		BulletHoming = 0;
		BulletHP = 1;
		BulletIntercept = true;
		
		TargetRange = 6f;
		TargetArc = 120f;
		
		Damage = 2;
		Multishots.Add(0);
        Multidelays.Add(0.12f);
		
		//set the projectile origin offset
		ShotOrigin.Add(new Vector3(0, -0.4f, 0));

        _aoe = 2f;
        _expScale = 0.55f;

        // Unlike the Jewel unit, this upgrade adds to the base values: radius 2 becomes 4 and
        // scale 0.55 becomes 1.05.
        if (SaveManager.Instance.GetUpgradeForUnit(5, 0) > 0) {
            _aoe += 2f;
            _expScale += 0.5f;
        }
		
		base.Awake();

		//override this becuase we do not have animations that match the number of lanes right now
		_shotDelay = 0.016f;
    }
	
    new void Start()
    {
        base.Start();

        // Upgrade 1 sets shield regeneration to a fixed 3; it does not add to it.
        if (SaveManager.Instance.GetUpgradeForUnit(5, 1) > 0) {
            GetComponent<Entity>().shield_regen = 3;
        }

        // This replaces the base damage of 2 before the per-level bonus below is added, for
        // example 8 + 2*1 = 10.
        if (SaveManager.Instance.GetUpgradeForUnit(5, 2) > 0) {
            Damage = 8;
        }

        GetComponent<Entity>().shield += 3 * SaveManager.Instance.GetUpgradeForUnit(5, 3);

        Damage += 2 * SaveManager.Instance.GetUpgradeForUnit(5, 4);

        GetComponent<Entity>().health += 3 * SaveManager.Instance.GetUpgradeForUnit(5, 5);

        TargetRange += 1f * SaveManager.Instance.GetUpgradeForUnit(5, 6);

        // ResetEntity runs last so the added shield and health take effect.
        GetComponent<Entity>().ResetEntity();
    }

    // Update is called once per frame
    void Update()
    {
	}
	
	//called before the internal physics loop, input goes here
	void FixedUpdate()
	{
		base.FixedUpdate();
	}

    /// <summary>
    /// The shoot animation is triggered here, before each shot, instead of in modifyBullet as the
    /// other units do.
    /// </summary>
    public override void OnBeforeShoot(Vector3 origin) {
		GetComponent<CharControl>().AnimateSpriteState("Shoot");
    }
	
	//this is where the projectile is generated
	protected override void modifyBullet(GameObject bullet)
	{
		//reference the projectile particle
		ParticleSystem projectileParticle = bullet.GetComponentInChildren<ParticleSystem>();

		//override the projectileParticle emission so it does not emit particles when fired
		ParticleSystem.EmissionModule emission = projectileParticle.emission;
		emission.rate = new ParticleSystem.MinMaxCurve(0);
		
		//this sometimes does not overlap nicely, but it's better than nothing?
		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
		
		//special animation
		bullet.transform.RotateAroundLocal(Vector3.forward, -HALF_PI);
		bullet.GetComponent<Bullet>().SpriteAngle = -90;
		
        bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
		
        //glow
        GameObject glow = bullet.transform.Find("Glow").gameObject;
        GOMacros.SetColor(glow, 0, 255, 255, 128);
        GOMacros.SetScale(glow, 1f, 1f, 1f);

		//collider
		bullet.GetComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.2f);

		// The fast 18-unit launch is damped right after firing.
		StartCoroutine(slowdown(bullet.GetComponent<CollisionControl2D>()));
	}

	IEnumerator slowdown(CollisionControl2D obj) {
        // There are 16 steps, one per frame, each keeping 91% of the velocity. After 16 steps
        // about 0.91^16 ≈ 0.22 of the launch speed remains. The loop stops early if the bullet is
        // destroyed.
        for (int i = 0; i <= 15; i++) {
            if (obj != null) {
                Vector3 v = obj.GetVelocity();

                obj.setVelocityX(v.x * 0.91f);
                obj.setVelocityY(v.y * 0.91f);

                yield return new WaitForEndOfFrame();
            } else {
                break;
            }
        }
	}

	public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        bullet.HP = 0;

        energyBlast(bullet);
    }

    public override void OnBulletHit(Bullet bullet, GameObject target) {
        //make the bullet slightly bigger
        GOMacros.SetScale(bullet.gameObject, bullet.transform.localScale.x + 0.5f, bullet.transform.localScale.y + 0.5f, 1f);

        //bend it towards redish?
        GOMacros.SetColor(bullet.gameObject, 255, (int)(255 * (float)bullet.HP / (float)BulletHP), (int)(255 * (float)bullet.HP / (float)BulletHP), 255);

        //it damages harder
        bullet.Damage += bullet.Damage;
    }

    public override void OnBulletDestroyed(Bullet bullet) {
        bullet.HP = 0;

        energyBlast(bullet);
    }

    void energyBlast(Bullet bullet) {
        // find all nearby targets
        Collider2D[] list_of_colliders = Physics2D.OverlapCircleAll(new Vector2(bullet.transform.position.x, bullet.transform.position.y), _aoe, TargetFunctions.getTargetMask(gameObject));

        // do something to all of them

        bullet.Damage += 2;

        foreach (Collider2D nearbyObject in list_of_colliders) {
            Entity e = nearbyObject.GetComponent<Entity>();

            if (e != null) {
                Debug.Log(nearbyObject);

                e.TakeDamage(bullet.Damage, bullet, gameObject); //just one bullet damage<

                //particle effect
                GameObject particleObject = (GameObject)Instantiate(_particleHit, gameObject.transform.position, gameObject.transform.rotation);
                particleObject.transform.SetParent(nearbyObject.transform);
                particleObject.transform.localPosition = TargetFunctions.getSpriteOffset(nearbyObject.gameObject);
                particleObject.name = "BulletDestroyParticle"; //we need this so we can clean it up later
                ParticleSystem particle = particleObject.GetComponent<ParticleSystem>();
                ModifyImpact(particle);
                particle.Play();

                //change the particle layer
                particle.GetComponent<Renderer>().sortingLayerName = "Animations";

                //particle life manager
                particleObject.AddComponent<ParticleAutoDestroy>();

                //knockback
                DoKnockback(bullet.gameObject, nearbyObject.gameObject, 6f, 6f, 0.1f);
            }
        }

        //particle effect
        GameObject blastObject = (GameObject)Instantiate(_particleBlast, bullet.transform.position, bullet.transform.rotation);
        blastObject.name = "EnergyBlastParticle"; //we need this so we can clean it up later
        GOMacros.SetScale(blastObject, _expScale, _expScale, _expScale);
        ParticleSystem blastParticle = blastObject.GetComponent<ParticleSystem>();
        blastParticle.Play();

        //change the particle layer
        blastParticle.GetComponent<Renderer>().sortingLayerName = "Characters";
        // With sortingOrder -1 on the Characters layer, the blast draws behind characters that use
        // the default order of 0.
        blastParticle.GetComponent<Renderer>().sortingOrder = -1;

        //particle life manager
        blastObject.AddComponent<ParticleAutoDestroy>();
    }
	
	public override void ModifyImpact(ParticleSystem particle) {
		particle.startSize = 3f ;	
		
		particle.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material = _impactMaterial;
		
		//the amount of intervals the animation
		ParticleSystem.TextureSheetAnimationModule texAnim = particle.textureSheetAnimation;
		texAnim.numTilesX = 3;
		texAnim.numTilesY = 2;
		
        ParticleSystem sparks = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
        ParticleSystem.ColorOverLifetimeModule sparksCol = sparks.colorOverLifetime;
        Gradient grad = new Gradient();
        // The sparks stay white throughout and fade from full alpha at birth to zero at the end of
        // their life.
        grad.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.white, 0.0f), new GradientColorKey(Color.white, 1.0f) }, new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(0.0f, 1.0f) });
        sparksCol.color = new ParticleSystem.MinMaxGradient(grad);
	}
}
