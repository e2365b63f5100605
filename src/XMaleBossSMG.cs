/*
 * Boss submachine gun built on ShootBase. Awake sets the firing numbers and a five-shot fan, and
 * FixedUpdate only runs the base firing logic while _isActive. For each volley, OnBeforeShoot
 * halts the AI and plays the hold and then the attack animation, OnBeforeMulti places a muzzle
 * particle for each shot, modifyBullet dresses each bullet, and OnAfterShoot resumes the AI.
 * XMaleBossPhases turns the gun on and off through Activate; it starts on.
 */
using UnityEngine;

public class XMaleBossSMG : ShootBase
{
    Sprite _spriteBullet;
    Object _particleShoot;
    bool _isActive = true;

    /// <summary>
    /// Resets the cooldown, burst and rate counters, so a switch starts from a full cooldown
    /// instead of mid-volley. Switching on also resumes the AI in case it was halted while firing.
    /// </summary>
    public void Activate(bool b)
    {
        _isActive = b;
        _currentCooldown = Cooldown;
        _currentBurst = 0;
        _currentRate = FireRate;

        if (b)
        {
            gameObject.GetComponent<EnemyAIBase>().ResumeAfterFire();
        }
    }

    protected override void preloadVirtual()
    {
        _spriteBullet = null;
        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_green/Rifle_Bullet");
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");

        // Before the game has started, one copy of the shoot particle is made, has its AudioSource
        // removed, and is destroyed after 0.016 s.
        if (!GameManager.Instance.GameStarted)
        {
            GameObject particle = (GameObject)Instantiate(_particleShoot);
            Destroy(particle.GetComponent<AudioSource>());
            Destroy(particle, 0.016f);
        }
    }

    void Awake()
    {
        FireRate = 1.4f;
        Burst = 2;
        Cooldown = 3f;
        BulletLife = 2f;
        BulletSpeed = 5;
        BulletHoming = 0f;
        BulletRecoil = 0f;
        BulletIntercept = false;
        TargetRange = 9f;
        TargetArc = 180f;
        Damage = 10;
        // The three lists are filled in step, one entry per shot of the fan. Index 0 is -15 with
        // delay 0.016 and origin (1, -0.3); each later entry rises by 15 and 0.3, with delay 0.1.
        Multishots.Add(-15f);
        Multidelays.Add(0.016f);
        Multishots.Add(0f);
        Multidelays.Add(0.1f);
        Multishots.Add(15f);
        Multidelays.Add(0.1f);
        Multishots.Add(30f);
        Multidelays.Add(0.1f);
        Multishots.Add(45f);
        Multidelays.Add(0.1f);
        ShotOrigin.Add(new Vector3(1, -0.3f, 0));
        ShotOrigin.Add(new Vector3(1, 0, 0));
        ShotOrigin.Add(new Vector3(1, 0.3f, 0));
        ShotOrigin.Add(new Vector3(1, 0.6f, 0));
        ShotOrigin.Add(new Vector3(1, 0.9f, 0));
        // base.Awake runs after the lists are filled. _shotDelay and _shotClampAngle are set after
        // it, so these values replace anything it assigns.
        base.Awake();
        _shotDelay = 0.66f;
        _shotClampAngle = 5f;
    }
    // Use this for initialization
    void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void FixedUpdate()
    {
        if (_isActive)
        {
            base.FixedUpdate();
        }
    }

    public override void OnBeforeShoot(Vector3 origin)
    {
        gameObject.GetComponent<EnemyAIBase>().StopAndFire();
        PlayShootAnimator("SMGHold");
        // This uses the same 0.66 s as _shotDelay. The delayed call is not tied to the boss
        // object, so LeanTween.cancel(gameObject) on death does not cancel it.
        LeanTween.delayedCall(0.66f, delegate ()
        {
            PlayShootAnimator("SMGAttack");
        });
    }

    public override void OnBeforeMulti(Vector3 origin)
    {
        //If you are trying to rotate the origin (particle spawn) instead of the entire object, do it here
        float originX = gameObject.transform.position.x + _spriteOffset.x;
        float originY = gameObject.transform.position.y + _spriteOffset.y;
        Vector2 targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);
        float tx = _currentTarget.transform.position.x + targetOffset.x;
        float ty = _currentTarget.transform.position.y + targetOffset.y;
        // Only the sign of the aim's cosine is used. A target to the left mirrors origin.x, so
        // origin (1, 0.3) puts the particle at _spriteOffset plus (-1, 0.3) in local space.
        float angle = Mathf.Atan2(ty - originY, tx - originX);
        originX = _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(angle));
        originY = _spriteOffset.y + origin.y;
        GameObject particle = Instantiate(_particleShoot) as GameObject;
        particle.transform.SetParent(gameObject.transform);
        particle.transform.localPosition = new Vector3(originX, originY);
        particle.name = "EnemyShootParticle";
        var ps = particle.GetComponent<ParticleSystem>();
        ps.Play();
        ps.GetComponent<Renderer>().sortingLayerName = "Animations";
        particle.AddComponent<ParticleAutoDestroy>();
    }

    protected override void modifyBullet(GameObject bullet)
    {
        // RotateAroundLocal takes radians here, so PI / -2 is -90 degrees around local z.
        // SpriteAngle records the same -90.
        bullet.transform.RotateAroundLocal(Vector3.forward, Mathf.PI / -2f);
        bullet.GetComponent<Bullet>().SpriteAngle = -90f;
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
        bullet.GetComponent<Animator>().enabled = true;
        bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
        bullet.gameObject.SetScale(1.5f, 1.5f, 1.5f);
        var particle = bullet.GetComponentInChildren<ParticleSystem>();
        // The bullet's child particle is tinted white and its emission is turned off.
        particle.startColor = Color.white;
        var emission = particle.emission;
        emission.enabled = false;

        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
        bullet.AddComponent<FlashSpriteColor>();
    }

    public override void OnAfterShoot()
    {
        gameObject.GetComponent<EnemyAIBase>().ResumeAfterFire();
        PlayShootAnimator("SMGIdle");
    }

    public override void EntityOnHealthDamage(Bullet bullet)
    {

    }

    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        // Knocks the hit unit away from the bullet with the given strengths and a 0.3 duration.
        DoKnockback(bullet.gameObject, unit, 4f, 4f, 0.3f);
    }
}
