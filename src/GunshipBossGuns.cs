/*
 * Fires the gunship boss's main gun through the ShootBase firing loop: a three-shot spread of
 * green rifle bullets at targets within 80 units. Awake sets the stats and shot pattern before
 * base.Awake. FixedUpdate advances the loop only while the gun is active, and Activate, called by
 * GunshipBossPhases, toggles that state and resets the counters. Before each multishot, the side
 * the target is on picks the left or right gun animation, and modifyBullet restyles each bullet
 * and plays the fire sound.
 */
using UnityEngine;

public class GunshipBossGuns : ShootBase {

    Sprite _spriteBullet;
    Object _particleShoot;

    int multi;

    bool _isActive = true;

    public void Activate(bool b) {
        _isActive = b;
        // The counters are reset on both on and off, so every activation starts from the
        // configured Cooldown and FireRate with no burst in progress.
        _currentCooldown = Cooldown;
        _currentBurst = 0f;
        _currentRate = FireRate;
    }

    protected override void preloadVirtual() {
        _spriteBullet = null;

        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_green/Rifle_Bullet");

        _fireAudio = AssetManager.Instance.Load("Audio/alienshoot") as AudioClip;
        _hitAudio = AssetManager.Instance.Load("Audio/alienshoot_hit") as AudioClip;
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");

        // Before the game starts, one copy of the shoot particle is spawned with its AudioSource
        // removed, so it is silent, and is destroyed after 0.016 s.
        if (!GameManager.Instance.GameStarted) {
            GameObject particle = Instantiate(_particleShoot) as GameObject;
            Destroy(particle.GetComponent<AudioSource>());
            Destroy(particle, 0.016f);
        }
    }

    void Awake() {
        FireRate = 1.25f;
        Burst = 2f;
        Cooldown = 3f;
        BulletLife = 3f;
        BulletSpeed = 7f;
        BulletHoming = 0f;
        BulletRecoil = 3f;
        BulletIntercept = false;
        TargetRange = 80f;
        TargetArc = 360f;
        Damage = 10;

        // Each multishot fires three shots, at -15, 0 and 15. The first comes after 0.016 s and
        // each of the others 0.2 s after it, all from the same origin offset.
        Multishots.Add(-15f);
        Multidelays.Add(0.016f);
        Multishots.Add(0f);
        Multidelays.Add(0.2f);
        Multishots.Add(15f);
        Multidelays.Add(0.2f);

        ShotOrigin.Add(new Vector3(3.2f, -2.4f, 0f));
        ShotOrigin.Add(new Vector3(3.2f, -2.4f, 0f));
        ShotOrigin.Add(new Vector3(3.2f, -2.4f, 0f));
        base.Awake();
        // These are assigned after base.Awake, so they replace any value base.Awake gives them.
        _shotDelay = 0.2f;
        _shotClampAngle = 5f;
        _shotClampArc = 135f;

    }

    void Start() {
        base.Start();
    }

    void Update() {
    }

    void FixedUpdate() {

        // _isActive starts true, so the gun fires from the start until GunshipBossPhases turns it
        // off.
        if (_isActive) {
            base.FixedUpdate();
        }
    }

    public override void OnBeforeShoot(Vector3 origin) {
    }

    public override void OnBeforeMulti(Vector3 origin) {

        // original position of gun assuming fully to the left
        float posX = gameObject.transform.position.x + _spriteOffset.x;
        float posY = gameObject.transform.position.y + _spriteOffset.y;

        // angle from the sprite center to the target
        Vector2 offset = TargetFunctions.getSpriteOffset(_currentTarget);
        float x = _currentTarget.transform.position.x + offset.x;
        float y = _currentTarget.transform.position.y + offset.y;
        float angle = Mathf.Atan2(y - posY, x - posX);

        // original position of gun offsetted by the target angle
        posX = _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(angle));
        posY = _spriteOffset.y + origin.y;

        // Mathf.Sign returns 1 for 0, so a target straight above or below, where cos(angle) is 0,
        // plays GunR just as a target to the right does. A target to the left plays GunL.
        if (Mathf.Sign(Mathf.Cos(angle)) > 0f) {
            multi++;
            Debug.Log("M " + multi);
            PlayShootAnimator("GunR");
        } else {
            multi++;
            Debug.Log("M " + multi);
            PlayShootAnimator("GunL");
        }
    }

    override protected void modifyBullet(GameObject bullet) {
        // The -π/2 quarter turn matches the SpriteAngle of -90. The sprite is cleared so the
        // animator supplies the look, and the trail particle is whitened with its emission
        // switched off.
        bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);
        bullet.GetComponent<Bullet>().SpriteAngle = -90f;
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
        bullet.GetComponent<Animator>().enabled = true;
        bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
        GOMacros.SetScale(bullet.gameObject, 1.5f, 1.5f, 1.5f);
        ParticleSystem particle = bullet.GetComponentInChildren<ParticleSystem>();
        particle.startColor = Color.white;
        ParticleSystem.EmissionModule em = particle.emission;
        em.enabled = false;

        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);

        bullet.AddComponent<FlashSpriteColor>();
    }

    /// <summary>
    /// This override is empty, so damage to the boss does nothing to this gun; stage changes live
    /// in GunshipBossPhases.
    /// </summary>
    public override void EntityOnHealthDamage(Bullet bullet) { }

    public override void OnUnitHit(Bullet bullet, GameObject unit) {
        DoKnockback(bullet.gameObject, unit, 4f, 4f, 0.3f);
    }
}
