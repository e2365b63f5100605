/*
 * A missile weapon that does nothing until Activate(true) is called, which MechBossPhases does in
 * phase 2. While active, FixedUpdate hands control to ShootBase. The hooks here choose the launch
 * animation, return the boss to Idle after a burst, and restyle each spawned bullet into a large
 * animated missile with a trail and a wide collider. Awake configures bursts of 3 from two launch
 * origins plus two extra multishot entries.
 */
using UnityEngine;

/// <summary>
/// Mech Boss - Missile volleys from two launchers
/// </summary>
public class MechBossRockets : ShootBase {

    private Sprite _spriteBullet;
    private Object _particleShoot;

    private bool _isActive = false;

    protected override void preloadVirtual()
    {
        _spriteBullet = GOMacros.loadSpritefromAtlas(this, "Atlases/Projectiles", "boss_missile_big");
        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/boss_missile/boss_missile");
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienmissile");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienmissile_hit");
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");

        // Before the game starts, one copy of the shoot particle is created, stripped of its
        // AudioSource so it plays no sound, and destroyed after 0.016 s.
        if (!GameManager.Instance.GameStarted)
        {
            GameObject particleShoot = (GameObject)Instantiate(_particleShoot);
            Destroy(particleShoot.GetComponent<AudioSource>());
            Destroy(particleShoot, 0.016f);
        }
    }

    public void Activate(bool b)
    {
        // The cooldown, burst and rate counters restart from Cooldown and FireRate, so an
        // activation never resumes a burst left half-finished.
        _isActive = b;
        _currentCooldown = Cooldown;
        _currentBurst = 0;
        _currentRate = FireRate;
    }

    /// <summary>
    /// Setup the Gunne's parameters
    /// </summary>
	private void Awake () {
        // These values are in place before base.Awake runs. _shotDelay is set after it, so the
        // value given here stands.
        FireRate = 0.4f;
        Burst = 3;
        Cooldown = 2.0f;
        BulletLife = 3.0f;
        BulletSpeed = 6.0f;
        BulletHoming = 0.0f;
        BulletRecoil = 30.0f;
        BulletIntercept = false;
        TargetRange = 50.0f;
        TargetArc = 180.0f;
        Damage = 10;
        // Multishots and Multidelays are filled in pairs, which keeps their entries aligned by
        // index.
        Multishots.Add(15.0f);
        Multidelays.Add(0.016f);
        Multishots.Add(15.0f);
        Multidelays.Add(0.1f);
        ShotOrigin.Add(new Vector3(-1.0f, 1.0f, 0.0f));
        ShotOrigin.Add(new Vector3(2.0f, 1.0f, 0.0f));
        base.Awake();
        _shotDelay = 0.016f;
    }
	
	void Start () {

        base.Start();
    }
	
    void Update () {

    }

	void FixedUpdate () {
        // The weapon starts inactive, so nothing fires until MechBossPhases activates it.
        if (_isActive)
            base.FixedUpdate();
	    
	}

    public override void OnBeforeShoot( Vector3 origin )
    {
        Animator charAnim = gameObject.GetComponent<Animator>();
        // IdleCharge and ChargeIdle are the states MechBossMovement sets around a wall swap. The
        // launch animation plays only outside them, and only for the first shot of a burst.
        bool angry = !(charAnim.GetCurrentAnimatorStateInfo(0).IsName("IdleCharge") || charAnim.GetCurrentAnimatorStateInfo(0).IsName("ChargeIdle"));
        if (angry && _currentBurst == 0)
        {
            PlayShootAnimator("Missiles");
        }
    }

    public override void OnBeforeMulti(Vector3 origin)
    {
        float x, y;
        x = gameObject.transform.position.x + _spriteOffset.x;
        y = gameObject.transform.position.y + _spriteOffset.y;

        Vector2 targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);
        float x2 = (_currentTarget.transform.position.x + targetOffset.x);
        float y2 = (_currentTarget.transform.position.y + targetOffset.y);

        //Get angle from charge to target
        float angle = Mathf.Atan2(y2 - (y), x2 - (x));
        x = _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(angle));
        y = _spriteOffset.y + origin.y;

        // Once the burst count has reached Burst, the animator is sent back to Idle 0.33 s later.
        if (_currentBurst == Burst)
        {
            LeanTween.delayedCall(0.33f, () =>
            {
                gameObject.GetComponent<Animator>().Play("Idle");
            });
        }
    }

    protected override void modifyBullet( GameObject bullet ) {
        ParticleSystem trail = bullet.GetComponentInChildren<ParticleSystem>();
        ParticleSystem.EmissionModule emi = trail.emission;
        emi.rate = new ParticleSystem.MinMaxCurve(12.0f);
        trail.startLifetime = 1.25f;
        trail.startSize = 1.55f;
        // RotateAroundLocal takes radians, so -PI/2 turns the bullet by -90 degrees, which matches
        // the SpriteAngle set next.
        bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);
        bullet.GetComponent<Bullet>().SpriteAngle = -90;

        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
        // The fire sound plays here, once for each bullet spawned.
        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);

        bullet.GetComponent<Animator>().enabled = true;
        bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
        GOMacros.SetScale(bullet, 0.7f, 0.8f, 0.8f);
        // With the scale set above, the collider box is 2.65 along x and 0.7 along y.
        bullet.GetComponent<BoxCollider2D>().size = new Vector2(2.65f, 0.7f);
    }

    public override void EntityOnHealthDamage(Bullet bullet)
    {
        
    }

    public override void OnAfterShoot ()
    {
        PlayShootAnimator("Idle");
    }

    public override void OnUnitHit(Bullet bullet, GameObject unit )
    {
        // The missile itself is passed to DoKnockback as the source of the push.
        DoKnockback( bullet.gameObject, unit, 4.0f, 4.0f, 0.3f );
    }
}
