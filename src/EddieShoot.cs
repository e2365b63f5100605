using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Projectile behaviour for the "Eddie" unit: a homing orb that turns back toward its shooter after
/// a hit, timeout or cover contact, and is removed once it gets close.
/// </summary>
public class EddieShoot : ShootBase
{
    Sprite _bulletSprite;
    Object _particleHit;
    Dictionary<Bullet, int> _bounces = new Dictionary<Bullet, int>();
    Dictionary<Bullet, bool> _returning = new Dictionary<Bullet, bool>();

	//
	// THIS IS EDDIE
	//
	protected override void preloadVirtual()
	{
		//load the bullet sprite
		_bulletSprite = GOMacros.loadSpritefromAtlas(this, "Atlases/Projectiles", "orb"); //Eddie
		
		//the fire and hit audio needs to be set - 
		_fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/missile");
		
		_hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/missile_hit");
		
		//load the impact material
		_impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_eddy_impact");

        _particleHit = AssetManager.Instance.Load("Particles/AlienImpact");

        if (!GameManager.Instance.GameStarted) {
            GameObject particle = (GameObject)Instantiate(_particleHit);        
            Destroy(particle.GetComponent<AudioSource>());
            Destroy(particle, 0.016f);
        }
	}
	
	// Use this for initialization
    void Awake()
    {
		//this is a specific shooter entity - it can only fire at one rate
		FireRate = 0.33f;
		// With upgrades 1 and 2, Burst ranges from 1 to 3.
		Burst = 1;
		Cooldown = 1.2f;
		
		BulletLife = 1;
		BulletSpeed = 14;
		BulletHoming = 2;
		BulletRecoil = 15f;
		BulletIntercept = false;

		TargetRange = 6f;
		TargetArc = 180f;
		Multishots.Add(0);
		
		Damage = 4;

		//set the projectile origin offset
		ShotOrigin.Add(new Vector3(-1, 0.5f, 0));

        // Upgrade 0 gives the bullet a second hit point and lets it intercept other bullets.
        if (SaveManager.Instance.GetUpgradeForUnit(0, 0) > 0) {
            BulletHP = 2;

            BulletIntercept = true;
        }

        if (SaveManager.Instance.GetUpgradeForUnit(0, 1) > 0) {
            Burst += 1;
        }

        if (SaveManager.Instance.GetUpgradeForUnit(0, 2) > 0) {
            Burst += 1;
        }

		base.Awake();

		//override this becuase we do not have animations that match the number of lanes right now
		_shotDelay = 0.016f;
    }

    new void Start()
    {
        base.Start();

        Damage += 2 * SaveManager.Instance.GetUpgradeForUnit(0, 3);

        GetComponent<Entity>().shield += 3 * SaveManager.Instance.GetUpgradeForUnit(0, 4);

        GetComponent<Entity>().health += 3 * SaveManager.Instance.GetUpgradeForUnit(0, 5);

        TargetRange += 1f * SaveManager.Instance.GetUpgradeForUnit(0, 6);

        // Upgrade 6 raises both range and bullet life. At level 3, range is 6 + 3 = 9 and life is
        // 1 + 0.3 = 1.3.
        BulletLife += 0.1f * SaveManager.Instance.GetUpgradeForUnit(0, 6);

        GetComponent<Entity>().ResetEntity();
    }

	// Update is called once per frame
	void Update () {
        // Only one returned bullet is removed per frame. The loop breaks immediately because
        // removing a key from _returning while enumerating it would throw.
        Bullet bulletToRemove = null;

        foreach (Bullet b in _returning.Keys) {
            // A returning bullet counts as caught within 1.3 units of the shooter.
            if (b != null && GOMacros.getDistanceTo(b.gameObject, gameObject) <= 1.3f) {
                bulletToRemove = b;

                //return
                GOMacros.SetVisible(b.gameObject, false);

                Destroy(b.gameObject);

                break;
            }
        }

        if (bulletToRemove != null) {
            _returning.Remove(bulletToRemove);
        }
	}

	//called before the internal physics loop, input goes here
	void FixedUpdate()
	{
		base.FixedUpdate();
	}

	//this is where the projectile is generated
	protected override void modifyBullet(GameObject bullet)
	{
        //set sprite
        bullet.GetComponent<SpriteRenderer>().sprite = _bulletSprite;

        //reference the projectile particle
		ParticleSystem projectileParticle = bullet.GetComponentInChildren<ParticleSystem>();

        //re-color the particles
        projectileParticle.startColor = Color.white;		
		
		//override the projectileParticle emission so it does not emit particles when fired
		ParticleSystem.EmissionModule emission = projectileParticle.emission;
		emission.enabled = false;
		
		// The two scales differ, so the orb stretches into an elongated shape over 0.15 s.
		LeanTween.scaleX(bullet, 1.65f, 0.15f);
		LeanTween.scaleY(bullet, 0.75f, 0.15f);

        bullet.transform.RotateAroundLocal(Vector3.forward, HALF_PI);
		bullet.GetComponent<Bullet>().SpriteAngle = 90;
		
		//this sometimes does not overlap nicely, but it's better than nothing?
		AudioManager.Instance.PlayOneShot(_fireAudio, 0.25f);
		
		//special animation
		GetComponent<CharControl>().AnimateSpriteState("Shoot");

        //glow
        GameObject glow = bullet.transform.Find("Glow").gameObject;
        GOMacros.SetColor(glow, 128, 0, 255, 128);
        GOMacros.SetScale(glow, 1f, 1f, 1f);
	}

    /// <summary>
    /// Turns the bullet back toward this shooter. It gains one HP so it survives the trip, homes
    /// strongly, and has a 99 s timeout so it does not expire on the way. Registering it in
    /// _returning lets Update destroy it on arrival.
    /// </summary>
    void doReturn(Bullet bullet) {
        bullet.HP += 1; //allow to bounce back when returning

        bullet.Homing = 30f;
        bullet.TimeOut = 99f;

        bullet.Target = gameObject;

        //reverse velocity
        CollisionControl2D cc = bullet.GetComponent<CollisionControl2D>();
        Vector3 original = cc.GetVelocity();

        // The velocity is reversed so the bullet starts heading back immediately rather than
        // turning slowly under homing.
        cc.setVelocityX(-original.x);
        cc.setVelocityY(-original.y);
        
        LeanTween.scaleX(bullet.gameObject, 0.85f, 0.25f);
        LeanTween.scaleY(bullet.gameObject, 0.85f, 0.25f);

        _returning[bullet] = true;
    }

    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        GameObject particleObject = (GameObject)Instantiate(_particleHit, bullet.gameObject.transform.position, bullet.gameObject.transform.rotation);
        // The effect is parented to the stage rather than the bullet, so destroying the bullet on
        // return does not take the effect with it.
        particleObject.transform.SetParent(GameObject.Find("GameStage").transform);
        particleObject.name = "BulletDestroyParticle"; //we need this so we can clean it up later
        ParticleSystem particle = particleObject.GetComponent<ParticleSystem>();
        ModifyImpact(particle);
        particle.Play();

        particle.GetComponent<Renderer>().sortingLayerName = "Animations";

        //particle life manager
        particleObject.AddComponent<ParticleAutoDestroy>();

        doReturn(bullet);

        //knockback
        DoKnockback(bullet.gameObject, unit, 4f, 4f, 0.1f);
    }

    public override void OnBulletTimeout(Bullet bullet) {
        doReturn(bullet);
    }

    public override void OnBulletDestroyed(Bullet bullet) {
        doReturn(bullet);
    }

    public override void OnCoverHit(Bullet bullet, GameObject cover) {
        doReturn(bullet);
    }
	
	public override void ModifyImpact(ParticleSystem particle) {
		particle.startSize = 3f ;	
		
		particle.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material = _impactMaterial;
		
		//the amount of intervals the animation
		ParticleSystem.TextureSheetAnimationModule texAnim = particle.textureSheetAnimation;
		texAnim.numTilesX = 3;
		texAnim.numTilesY = 3;
	}
}
