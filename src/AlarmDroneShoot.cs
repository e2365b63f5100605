/*
 * Configures an enemy drone's shooting on top of ShootBase. preloadVirtual loads the bullet
 * animator, sounds and muzzle particle. Awake sets the firing values, and Start scales damage and
 * the sibling Entity's health and shield by difficulty. The base shooting update runs only while
 * _willUpdate is true, and the vision messages toggle it. For each shot, OnBeforeShoot places a
 * muzzle particle facing the target, and modifyBullet turns the bullet into an animated arc that
 * falls under gravity.
 */
using UnityEngine;

public class AlarmDroneShoot: ShootBase
{
    private Sprite _spriteBullet;

    private bool _willUpdate;

	private Object _particleShoot;

    protected override void preloadVirtual()
    {
        _spriteBullet = null;

        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_blue/Energy_Bullet");

        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");

        if(!GameManager.Instance.GameStarted)
        {
            // Before play starts, one muzzle particle is spawned with its sound stripped and
            // destroyed after 0.016 seconds, so the effect is created during loading without
            // playing audio.
            GameObject particleShoot = (GameObject)Instantiate(_particleShoot);
            Destroy(particleShoot.GetComponent<AudioSource>());
            Destroy(particleShoot, 0.016f);
        }
    }

    // Use this for initialization
    private void Awake()
    {
        // Value initialization
        FireRate = 0.2f;
        Burst = 2;
        Cooldown = 2;

        BulletLife = 4;
        BulletSpeed = 4.0f;
        BulletHoming = 0;
        BulletIntercept = false;
        BulletRecoil = 20;

        TargetRange = 10.0f;
        TargetArc = 360.0f;

        Damage = 10; //INITIAL DAMAGE

        ShotOrigin.Add(new Vector3(0.0f, 0.0f, 0.0f));

        base.Awake();
    }

    // Use this for initialization
    private void Start()
    {
        base.Start();
        // Scaling runs after base.Start. For example, AlarmLevel 2 adds 10 damage, and LevelScale
        // 7 gives floor(7 / 3) = 2, so max health rises by 6 and max shield by 4.
        Damage += GameManager.Instance.AlarmLevel * 5;
        this.gameObject.GetComponent<Entity>().health += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3.0f) * 3);
        this.gameObject.GetComponent<Entity>().shield += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3.0f) * 2);
        // Without this reset, current health and shield would stay at the old maxima.
        this.gameObject.GetComponent<Entity>().ResetEntity();
        _willUpdate = false;
    }

    // Update is called once per frame
    void Update()
    {
    }

    void FixedUpdate()
    {
        if (_willUpdate)
        {
            base.FixedUpdate();
        }
    }

    protected override void modifyBullet(GameObject bullet)
    {
        // RotateAroundLocal takes radians, so this is a quarter turn clockwise, matching the -90
        // degree SpriteAngle.
        bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);
        bullet.GetComponent<Bullet>().SpriteAngle = -90.0f;
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;

        bullet.GetComponent<Animator>().enabled = true;
        bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;

        ParticleSystem shootParticle = bullet.GetComponentInChildren<ParticleSystem>();
        shootParticle.startColor = Color.cyan;

        CollisionControl2D collisionCtrl = bullet.GetComponent<CollisionControl2D>();
        // calculateGravity must run after jumpHeight and timeToApex are set so that jumpVelocity
        // matches a 3 unit apex in 1.5 seconds. That upward velocity then makes the bullet lob.
        collisionCtrl.setUseGravity(true);
        collisionCtrl.jumpHeight = 3.0f;
        collisionCtrl.timeToApex = 1.5f;
        collisionCtrl.calculateGravity();

        collisionCtrl.AddVelocity(new Vector3 (0.0f, collisionCtrl.jumpVelocity, 0.0f));

        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
        // Each shot adds a tint flash to the drone that ends after 0.4 seconds. The bullet's flash
        // has no duration and cycles for as long as the bullet exists.
        this.gameObject.AddComponent<FlashSpriteColor>().SetDuration(0.4f);
        bullet.AddComponent<FlashSpriteColor>();
    }

    public override void OnBeforeShoot(Vector3 origin)
    {
        // Origin is from the sprite's origin
        float ox = this.gameObject.transform.position.x + _spriteOffset.x;
        float oy = this.gameObject.transform.position.y + _spriteOffset.y;

        Vector2 targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);
        float tx = _currentTarget.transform.position.x + targetOffset.x;
        float ty = _currentTarget.transform.position.y + targetOffset.y;

        // Calculates the angle between the target and the sprite origin,
        // And calculates the origin based on that angle
        float angle = Mathf.Atan2(ty - oy, tx - ox);

        // Only the sign of the cosine is used. Example: origin.x 0.5 with the target at 170
        // degrees gives -0.5 from the sprite offset. The values are local because the particle is
        // parented to the drone.
        ox = _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(angle));
        oy = _spriteOffset.y + origin.y;

        GameObject particle = Instantiate(_particleShoot) as GameObject; // Particle effect
        particle.transform.SetParent(gameObject.transform);
        particle.transform.localPosition = new Vector3(ox, oy);
        particle.name = "EnemyShootParticle";
        ParticleSystem shootParticle = particle.GetComponent<ParticleSystem>();
        shootParticle.Play();
        shootParticle.GetComponent<Renderer>().sortingLayerName = "Animations";

        // Auto destruction of particle
        particle.AddComponent<ParticleAutoDestroy>();
    }

    // Set Vision Lock for further updating
    void OnVisionLost()
    {
        _willUpdate = false;
    }

    void OnVisionLocked()
    {
        _willUpdate = true;
    }

    /// <summary>
    /// The empty override replaces the base method, so health damage triggers nothing in this
    /// component.
    /// </summary>
    public override void EntityOnHealthDamage(Bullet bullet)
    {
    }

    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        // Knockback if applicable
        DoKnockback(bullet.gameObject, unit, 4f, 4f, 0.3f);
    }
}
