using UnityEngine;

/// <summary>
/// Homing-missile launcher, inactive until Activate(true). It fires four shots a burst with a short
/// gap between them.
/// </summary>
public class GunshipBossHMissiles : ShootBase {

    Sprite _spriteBullet;
    Object _particleShoot;

    bool _isActive = false;

    protected override void preloadVirtual() {
        _spriteBullet = null;
        _fireAudio = AssetManager.Instance.Load("Audio/alienmissile") as AudioClip;
        _hitAudio = AssetManager.Instance.Load("Audio/alienmissile_hit") as AudioClip;
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/boss_missile/boss_missile");

        if (!GameManager.Instance.GameStarted) {
            GameObject particle = Instantiate(_particleShoot) as GameObject;
            Destroy(particle.GetComponent<AudioSource>());
            Destroy(particle, 0.016f);
        }
    }

    public void Activate(bool b) {
        _isActive = b;
        _currentCooldown = Cooldown;
        _currentBurst = 0f;
        _currentRate = FireRate;
    }

    void Awake() {
        FireRate = 1.5f;
        Burst = 2f;
        Cooldown = 3f;
        BulletLife = 5f;
        BulletSpeed = 8f;
        BulletHoming = 2f;
        BulletRecoil = 10f;
        BulletIntercept = false;
        TargetRange = 30f;
        TargetArc = 360f;
        Damage = 10;

        // All four entries use the same 200° angle; only the delays and origins differ between
        // them.
        Multishots.Add(200f);
        Multidelays.Add(0.016f);
        Multishots.Add(200f);
        Multidelays.Add(0.1f);
        Multishots.Add(200f);
        Multidelays.Add(0.1f);
        Multishots.Add(200f);
        Multidelays.Add(0.1f);

        // need to place the origin on the correct location
        // as if there is multishooting as the offset changes as it shoots
        ShotOrigin.Add(new Vector3(-3.5f, 1.5f, 0f));
        ShotOrigin.Add(new Vector3(-4f, 1.75f, 0f));
        ShotOrigin.Add(new Vector3(-4.5f, 1.5f, 0f));
        ShotOrigin.Add(new Vector3(-5f, 1.75f, 0f));
        base.Awake();
        // Set after base.Awake so it replaces the base value.
        _shotDelay = 0.016f;
    }

    void Start() {
        base.Start();
    }

    void Update() {
    }

    void FixedUpdate() {

        if (_isActive) {
            base.FixedUpdate();
        }
    }

    public override void OnBeforeShoot(Vector3 origin) {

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

        // The animation side is the inverse of the Guns class: a target on the right plays
        // MissileR only when the cosine sign is negative.
        if (Mathf.Sign(Mathf.Cos(angle)) < 0f) {
            PlayShootAnimator("MissileR");
        } else {
            PlayShootAnimator("MissileL");
        }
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

        // create the circle particle on multishot
        GameObject particle = Instantiate(_particleShoot) as GameObject;
        particle.transform.SetParent(gameObject.transform);
        particle.transform.localPosition = new Vector3(posX, posY);
        particle.name = "EnemyShootParticle";
        ParticleSystem ps = particle.GetComponent<ParticleSystem>();
        ps.Play();
        ps.GetComponent<Renderer>().sortingLayerName = "Animations";
        particle.AddComponent<ParticleAutoDestroy>();
    }

    override protected void modifyBullet(GameObject bullet) {
        ParticleSystem particle = bullet.GetComponentInChildren<ParticleSystem>();
        ParticleSystem.EmissionModule em = particle.emission;
        em.rate = new ParticleSystem.MinMaxCurve(10);
        particle.startLifetime = 1.55f;
        particle.startSize = 1.55f;
        bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);
        bullet.GetComponent<Bullet>().SpriteAngle = -90f;
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
        bullet.GetComponent<Animator>().enabled = true;
        bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
        // Homing is dropped 2 s after firing, so a missile flies straight for the rest of its 5 s
        // life; the call goes with the missile, so it is dropped if the missile is destroyed first.
        LeanTween.delayedCall(bullet, 2f, () => {
            bullet.GetComponent<Bullet>().CancelHoming();
        });
        GOMacros.SetScale(bullet, 0.9f, 1f, 1f);
        // The collider is sized to the missile sprite after the 0.9 x scale is applied.
        bullet.GetComponent<BoxCollider2D>().size = new Vector2(2.65f, 0.7f);
    }

    public override void EntityOnHealthDamage(Bullet bullet) { }

    public override void OnUnitHit(Bullet bullet, GameObject unit) {
        DoKnockback(bullet.gameObject, unit, 4f, 4f, 0.3f);
    }
}
