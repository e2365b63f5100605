/*
 * Fires a boss drone's aimed, non-homing laser shots through ShootBase; it is active from the
 * start unless Activate(false) is called. Awake sets the stats and a single shot origin, and
 * preloadVirtual loads the assets. FixedUpdate runs the base firing cycle only while _isActive
 * holds. OnBeforeShoot adds a muzzle particle and the attack animation. modifyBullet styles the
 * projectile with a red particle trail and flashes the drone. The public OnLaser methods only
 * switch animator states.
 */
using System;
using UnityEngine;

public class DroneBossLaser : ShootBase
{
	Sprite _spriteBullet;
	UnityEngine.Object _particleShoot;
    private bool _isActive = true;

	public DroneBossLaser() : base()
	{}

	/// <summary>
	/// Resetting cooldown, burst and rate makes the next shot wait a full cooldown after any
	/// activation change.
	/// </summary>
	public void Activate(bool b)
	{
		_isActive = b;
        _currentCooldown = Cooldown;
        _currentBurst = 0;
        _currentRate = FireRate;
	}
	protected override void preloadVirtual()
	{
		_spriteBullet = null;
        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_blue2/Sniper_Bullet");
		_fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
		_hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");
		_particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
		
        //preload eyes particle
        if(!GameManager.Instance.GameStarted)
        {
            GameObject particle = (GameObject)Instantiate(_particleShoot);
            Destroy(particle.GetComponent<AudioSource>());
            Destroy(particle, 0.016f);
        }
	}

	void Awake()
	{
        FireRate = 0.6f;
        Burst = 3f;
        Cooldown = 3f;
        BulletLife = 4f;
        BulletSpeed = 10f;
        BulletHoming = 0;
        BulletIntercept = false;
        TargetRange = 50;
        TargetArc = 360;
        Damage = 10;
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));

        base.Awake();
        // The 0.3 s delay is set after base.Awake, so it is the value this Awake leaves in place.
        _shotDelay = 0.3f;
	}

	void Start()
	{
		base.Start();
	}

	void Update()
	{

	}

    void FixedUpdate()
    {
        if(_isActive)
		    base.FixedUpdate();
    }

    public override void OnBeforeShoot(Vector3 origin)
    {
        float x1 = gameObject.transform.position.x + _spriteOffset.x;
        float y1 = gameObject.transform.position.y + _spriteOffset.y;

        Vector2 offset = TargetFunctions.getSpriteOffset(_currentTarget);
        float x2 = _currentTarget.transform.position.x + offset.x;
        float y2 = _currentTarget.transform.position.y + offset.y;

        // Only the cosine's sign is used, to flip origin.x toward the side the target is on.
        float angle = Mathf.Atan2(y2 - y1, x2 - x1);

        x1 = _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(angle));
        y1 = _spriteOffset.y + origin.y;

        GameObject particle = Instantiate(_particleShoot) as GameObject;
        particle.transform.SetParent(gameObject.transform);
        particle.transform.localPosition = new Vector3( x1, y1 );
        particle.name = "EnemyShootParticle";
        ParticleSystem ps = particle.GetComponent<ParticleSystem>();
        ps.Play();
        ps.GetComponent<Renderer>().sortingLayerName = "Animations";
        particle.AddComponent<ParticleAutoDestroy>();
		// The attack animation plays on every shot here, not only the first of a burst.
		PlayShootAnimator("Attack1");
    }
    protected override void modifyBullet( GameObject bullet )
    {
        // The bullet's particle child becomes a red trail emitting 16 per second, with 0.85 s
        // lifetime and size 1.5.
        ParticleSystem particle = bullet.GetComponentInChildren<ParticleSystem>();
        var em = particle.emission;
        em.rate = new ParticleSystem.MinMaxCurve(16);
        particle.startColor = new Color(1f, 0f, 0f, 1f);
        particle.startLifetime = 0.85f;
        particle.startSize = 1.5f;

        // The bullet must have a Glow child; otherwise Find returns null and this line throws.
        GameObject trail = bullet.transform.Find("Glow").gameObject;
        trail.SetColor(0, 0, 0, 128);
        trail.SetScale(1f, 1f, 1f);

        // RotateAroundLocal takes radians, hence the degree conversion; SpriteAngle records the
        // same -90.
        bullet.transform.RotateAroundLocal(Vector3.forward, -90.0f*Mathf.PI/180.0f);
        bullet.GetComponent<Bullet>().SpriteAngle = -90f;
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
        bullet.GetComponent<Animator>().enabled = true;
        bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
        // Scaled taller than wide: 2 on y against 1.5 on x.
        bullet.gameObject.SetScale(1.5f, 2f, 1f);
        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
        // The flash goes on the drone itself for 0.4 s, not on the bullet.
        gameObject.AddComponent<FlashSpriteColor>().SetDuration(0.4f);
    }
    public override void OnAfterShoot()
    {
    }
	public override void EntityOnHealthDamage(Bullet bullet)
    {}
    public void OnLaserFire()
    {
    	PlayShootAnimator("Attack2_Idle");
    }
    public void OnLaserCharge()
    {
    	PlayShootAnimator("Attack1");
    }
    public void OnLaserEnd()
    {
    	PlayShootAnimator("Close");
    }
    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        DoKnockback(bullet.gameObject, unit, 4f, 4f, 0.3f);
    }

}
