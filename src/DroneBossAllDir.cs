/*
 * Drives a boss drone's radial volleys through ShootBase. Awake fills in the stats and twelve shot
 * angles, and preloadVirtual loads the assets. FixedUpdate runs the base firing cycle only after
 * Activate(true). Each shot passes through OnBeforeShoot for a muzzle particle and animation, then
 * through modifyBullet for the projectile's look and sound. OnAfterShoot and a delayed call close
 * the animation after a burst.
 */
using System;
using UnityEngine;

public class DroneBossAllDir : ShootBase
{
	Sprite _spriteBullet;
	UnityEngine.Object _particleShoot;
    private bool _isActive = false;

	public DroneBossAllDir() : base()
	{}


	/// <summary>
	/// Resetting cooldown, burst and rate makes each activation start from a full cooldown instead
	/// of mid-cycle.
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
        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_green/Rifle_Bullet");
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
        FireRate = 0.5f;
        Burst = 3f;
        Cooldown = 4f;
        BulletLife = 2f;
        BulletSpeed = 5f;
        BulletHoming = 0.05f;
        BulletIntercept = false;
        TargetRange = 50f;
        TargetArc = 360;
        Damage = 10;
        // Three shots 15 degrees apart around each of 0, 180, 90 and -90 degrees, covering four
        // directions.
        Multishots.Add(0f);
        Multishots.Add(15f);
        Multishots.Add(-15f);
        Multishots.Add(180f);
        Multishots.Add(195f);
        Multishots.Add(165f);
        Multishots.Add(90f);
        Multishots.Add(105f);
        Multishots.Add(75f);
        Multishots.Add(-90f);
        Multishots.Add(-75f);
        Multishots.Add(-105f);
        // Twelve zero offsets, matching the twelve angles in count.
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));
        base.Awake();
        // These are set after base.Awake, so they are the values this Awake leaves in place.
        _shotDelay = 0.016f;
        _shotClampAngle = 90;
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

        // Only the sign of the angle's cosine is used: it mirrors origin.x toward the target's
        // side. An origin.x of 0.5 becomes -0.5 when the target is to the left.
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

        // The opening animation plays only for the first shot of a burst.
        if(_currentBurst == 0f)
    		PlayShootAnimator("Attack2");
    }
    protected override void modifyBullet( GameObject bullet )
    {
        // RotateAroundLocal takes radians, hence the degree conversion; SpriteAngle records the
        // same -90.
        bullet.transform.RotateAroundLocal(Vector3.forward, -90.0f*Mathf.PI/180.0f);
        bullet.GetComponent<Bullet>().SpriteAngle = -90f;
        // The sprite is cleared so that the animator supplies the bullet's look.
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
        bullet.GetComponent<Animator>().enabled = true;
        bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
        bullet.gameObject.SetScale(1.5f, 1.5f, 1.5f);
		
		ParticleSystem particle = bullet.GetComponentInChildren<ParticleSystem>();
        particle.startColor = Color.white;
        var em = particle.emission;
        // The bullet's particle emission is switched off for these shots.
        em.enabled = false;

        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
        bullet.AddComponent<FlashSpriteColor>();
        // On the burst's last shot, the closing animation is queued 0.7 s later.
        if(_currentBurst == Burst)
        	LeanTween.delayedCall(0.7f, () => PlayShootAnimator("Close"));
    }
    public override void OnAfterShoot()
    {
    	PlayShootAnimator("Close");
    }
	/// <summary>
	/// Left empty, so this shooter does nothing when it takes damage.
	/// </summary>
	public override void EntityOnHealthDamage(Bullet bullet)
    {}

    /// <summary>
    /// Narrows the clamp angle from 90 to 5 and stretches the cooldown from 4 s to 12 s.
    /// </summary>
    public void NoClamp()
    {
    	_shotClampAngle = 5f;
        Cooldown = 12f;
    }
    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        DoKnockback(bullet.gameObject, unit, 4f, 4f, 0.3f);
    }
}
