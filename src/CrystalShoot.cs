using UnityEngine;

/// <summary>
/// Projectile behaviour for the "Jewel" unit: a lobbed bomb under gravity that bounces off
/// obstacles and cover and deals area damage where it ends.
/// </summary>
public class CrystalShoot : ShootBase
{
    float _aoe;
    float _expScale;
    Sprite _bulletSprite;
    Object _particleHit;
    Object _particleBlast;

	//
	// THIS IS Jewel
	//
	protected override void preloadVirtual()
	{
		//the fire and hit audio needs to be set
		_fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/energygun");

		_hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/energygun_hit");

		//load the bullet sprite
		_bulletSprite = GOMacros.loadSpritefromAtlas(this, "Atlases/Projectiles", "bomb_projectile"); //Jewel
		
		//load the impact material
		_impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_rocketeer_impact");

        _particleHit = AssetManager.Instance.Load("Particles/AlienImpact");

        _particleBlast = AssetManager.Instance.Load("CrystalBlast");

        // Before the game starts, spawn each effect once and destroy it after about one frame so
        // it is warmed up before play. The AudioSource is removed first so the warm-up makes no
        // sound.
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
		// Firing stats must be set before base.Awake, which presumably reads them. Upgrades 1 and
		// 2 can each add one shot, so Burst ranges from 2 to 4.
		Burst = 2;
		Cooldown = 1.25f;
		
		BulletLife = 4;
		BulletSpeed = 8f;
		BulletHoming = 0;
		BulletHP = 1;
		BulletIntercept = true;
		
		TargetRange = 7f;
		TargetArc = 120f;
		
		Damage = 3;

		//set the projectile origin offset
		ShotOrigin.Add(new Vector3(0, 0, 0));

        _aoe = 2f;

        _expScale = 0.35f;

        // Upgrade 0 replaces the blast values rather than adding to them: radius 2 becomes 4 and
        // effect scale 0.35 becomes 0.75.
        if (SaveManager.Instance.GetUpgradeForUnit(6, 0) > 0) {
            _aoe = 4f;

            _expScale = 0.75f;
        }

        if (SaveManager.Instance.GetUpgradeForUnit(6, 1) > 0) {
            Burst += 1;
        }

        if (SaveManager.Instance.GetUpgradeForUnit(6, 2) > 0) {
            Burst += 1;
        }

        // Each level adds 5 to the base damage, so level 1 gives 8. The per-level bonus in Start is
        // added on top of it, for example 8 + 2*2 = 12 at Damage Up level 2.
        if (SaveManager.Instance.GetUpgradeForUnit(6, 3) > 0) {
            Damage += 5 * SaveManager.Instance.GetUpgradeForUnit(6, 3);
        }
		
		base.Awake();

		//override this becuase we do not have animations that match the number of lanes right now
		_shotDelay = 0.016f;
    }

    /// <summary>
    /// The per-level bonuses are added after base.Start, so they stack on top of whatever
    /// base.Start sets up.
    /// </summary>
    new void Start()
    {
        base.Start();

        Damage += 2 * SaveManager.Instance.GetUpgradeForUnit(6, 4);

        // ResetEntity runs last so the raised health is applied to the live entity.
        GetComponent<Entity>().health += 3 * SaveManager.Instance.GetUpgradeForUnit(6, 5);

        // Each level adds one unit of range, so level 3 gives 7 + 3 = 10.
        TargetRange += 1f * SaveManager.Instance.GetUpgradeForUnit(6, 6);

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
	
	//this is where the projectile is generated
	protected override void modifyBullet(GameObject bullet)
	{
		//reference the projectile particle
		ParticleSystem projectileParticle = bullet.GetComponentInChildren<ParticleSystem>();

		//override the projectileParticle emission so it does not emit particles when fired
		ParticleSystem.EmissionModule emission = projectileParticle.emission;
		// The emission rate is forced to zero so the bullet's child particle system does not trail
		// particles.
		emission.rate = new ParticleSystem.MinMaxCurve(0);
		
		//this sometimes does not overlap nicely, but it's better than nothing?
		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);

        //sprite
        bullet.GetComponent<SpriteRenderer>().sprite = _bulletSprite;
        GOMacros.SetScale(bullet, 0.25f, 0.25f, 1f);

        //collider
		bullet.GetComponent<BoxCollider2D>().size = new Vector2(3.0f, 3.0f);

        //special orientation
        bullet.transform.RotateAroundLocal(Vector3.forward, -HALF_PI);
        // SpriteAngle has to match the -90 degree (-HALF_PI) rotation applied above.
        bullet.GetComponent<Bullet>().SpriteAngle = -90;

        //special animation
        GetComponent<CharControl>().AnimateSpriteState("Shoot");

        //glow
        GameObject glow = bullet.transform.Find("Glow").gameObject;
        GOMacros.SetColor(glow, 128, 255, 0, 128);
        GOMacros.SetScale(glow, 3f, 3f, 1f);

        CollisionControl2D cc = bullet.GetComponent<CollisionControl2D>();
        // The bullet collides with both the Obstacles and Cover layers. bounce = 1 makes it
        // rebound off them.
        int cmask = 1 << LayerMask.NameToLayer("Obstacles");
        cmask = cmask | (1 << LayerMask.NameToLayer("Cover"));

        cc.CollisionMask = cmask;
        cc.bounce = 1;
        cc.friction = 0.3f;

        cc.setUseGravity(true);
        cc.jumpHeight = 3f;
        cc.timeToApex = 0.5f;
        // calculateGravity must run after jumpHeight and timeToApex are set, because jumpVelocity
        // below comes from it. The bullet starts upward at 70% of that value, so its arc is lower
        // than a full jump.
        cc.calculateGravity();

        cc.AddVelocity(new Vector3(0, cc.jumpVelocity * 0.7f, 0));
	}

    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        // Setting HP to 0 ends the bullet on impact. The blast then damages everything in range,
        // including the unit that was hit.
        bullet.HP = 0;

        energyBlast(bullet);
    }
    public override void OnCoverHit(Bullet bullet, GameObject cover)
    {
        bullet.HP = 0;
        
        energyBlast(bullet);
    }

    public override void OnBulletHit(Bullet bullet, GameObject target) {
        //make the bullet slightly bigger
        GOMacros.SetScale(bullet.gameObject, bullet.transform.localScale.x + 0.5f, bullet.transform.localScale.y + 0.5f, 1f);

        //bend it towards redish?
        GOMacros.SetColor(bullet.gameObject, 255, (int)(255 * (float)bullet.HP / (float)BulletHP), (int)(255 * (float)bullet.HP / (float)BulletHP), 255);
    }

    public override void OnBulletDestroyed(Bullet bullet) {
        energyBlast(bullet);
    }

    /// <summary>
    /// Damages every Entity on the target mask within _aoe of the bullet, knocks each one back, and
    /// then spawns one blast effect sized by _expScale. Colliders without an Entity are skipped.
    /// </summary>
    void energyBlast(Bullet bullet) {
        // find all nearby targets
        Collider2D[] list_of_colliders = Physics2D.OverlapCircleAll(new Vector2(bullet.transform.position.x, bullet.transform.position.y), _aoe, TargetFunctions.getTargetMask(gameObject));

        // do something to all of them
        foreach (Collider2D nearbyObject in list_of_colliders) {
            Entity e = nearbyObject.GetComponent<Entity>();

            if (e != null) {
                Debug.Log(nearbyObject);

                e.TakeDamage(bullet.Damage, bullet, gameObject); //just one bullet damage<

                //particle effect
                GameObject particleObject = (GameObject)Instantiate(_particleHit, gameObject.transform.position, gameObject.transform.rotation);
                particleObject.transform.SetParent(nearbyObject.transform);
                // The hit effect is parented to the target and placed at its sprite offset, so it
                // follows the target as it moves.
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
		texAnim.numTilesX = 2;
		texAnim.numTilesY = 3;

        ParticleSystem sparks = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
        ParticleSystem.ColorOverLifetimeModule sparksCol = sparks.colorOverLifetime;
        Gradient grad = new Gradient();
        // The sparks stay white throughout and fade from full alpha at birth to zero at the end of
        // their life.
        grad.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.white, 0.0f), new GradientColorKey(Color.white, 1.0f) }, new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(0.0f, 1.0f) });
        sparksCol.color = new ParticleSystem.MinMaxGradient(grad);
	}
}
