/*
 * Fires bursts of three slow homing rockets for a boss, only while Activate(true) is in force.
 * Each shot runs OnBeforeShoot, which spawns a muzzle flash facing the target and stops the AI.
 * modifyBullet then reskins and animates the rocket, and OnAfterShoot resumes the AI with the idle
 * launch animation. When a rocket hits a unit, is destroyed or times out, energyBlast damages and
 * knocks back each Entity within _aoe and spawns a scaled blast particle.
 */
using UnityEngine;

public class XMaleBossMissile : ShootBase
{
    private float _aoe;
    private float _expScale;
    private Sprite _spriteBullet;
    private Object _particleHit;
    private Object _particleBlast;
    private Object _particleShoot;
    private bool _isActive = false;

    /// <summary>
    /// Resets cooldown, burst and rate so each switch starts from a full cooldown.
    /// </summary>
    public void Activate(bool b)
    {
        _isActive = b;
        _currentCooldown = Cooldown;
        _currentBurst = 0;
        _currentRate = FireRate;
        if (b)
            gameObject.GetComponent<EnemyAIBase>().ResumeAfterFire();
    }

    protected override void preloadVirtual()
    {
        _spriteBullet = GOMacros.loadSpritefromAtlas(this, "Atlases/Projectiles", "boss_rocket");
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienmissile");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienmissile_hit");
        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/boss_rocket/boss_rocket");
        _impactMaterial = AssetManager.Instance.LoadMaterial("Particles/TorriNex/EnemyBulletExp");
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
        _particleHit = AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp");
        _particleBlast = AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp");
        // Before the game starts, the hit and blast particles are spawned once and destroyed after
        // 0.016 s. Both are loaded from the same path.
        if (!GameManager.Instance.GameStarted)
        {
            Destroy((GameObject) Instantiate(_particleHit), 0.016f);
            Destroy((GameObject) Instantiate(_particleBlast), 0.016f);
        }
    }

    private void Awake()
    {
        FireRate = 0.75f;       
        Burst = 3;          
        Cooldown = 4;           
        BulletLife = 2.0f;   
        BulletSpeed = 6f;       
        BulletHoming = 0.5f;    
        BulletHP = 10;          
        BulletIntercept = true; 
        TargetRange = 10;
        TargetArc = 120;
        Damage = 5;    
        
        // The origin is 1 unit to the right and is mirrored toward the target in OnBeforeShoot.
        // _aoe is the blast radius and _expScale the blast particle's scale.
        ShotOrigin.Add(new Vector3(1, 0, 0));
        _aoe = 1.25f;
        _expScale = 2;
        base.Awake();
        // Set after base.Awake, so it replaces any value base.Awake assigns.
        _shotDelay = 0.5f;

    }
 
    void Start()
    {
        base.Start();
    }

    private void Update()
    {
    }
    
    private void FixedUpdate()
    {
        if (_isActive)
            base.FixedUpdate();
    }
   
    public override void OnBeforeShoot(Vector3 origin)
    {
        var sx = gameObject.transform.position.x + _spriteOffset.x;
        var sy = gameObject.transform.position.y + _spriteOffset.y;
        var offset = TargetFunctions.getSpriteOffset(_currentTarget);
        var tx = _currentTarget.transform.position.x + offset.x;
        var ty = _currentTarget.transform.position.y + offset.y;
        var rad = Mathf.Atan2(ty - sy, tx - sx);
        // A target on the right puts the flash at offset.x + 1, and one on the left at offset.x -
        // 1.
        sx = _spriteOffset.x + origin.x*Mathf.Sign(Mathf.Cos(rad));
        sy = _spriteOffset.y + origin.y;
        
        var particle = Instantiate(_particleShoot) as GameObject;
        particle.transform.SetParent(gameObject.transform);
        particle.transform.localPosition = new Vector3(sx, sy);
        particle.name = "EnemyShootParticle";
        var pc = particle.GetComponent<ParticleSystem>();
        pc.Play();
        pc.GetComponent<Renderer>().sortingLayerName = "Animations";
        particle.AddComponent<ParticleAutoDestroy>();
        gameObject.GetComponent<EnemyAIBase>().StopAndFire();
        // The charge pose plays only while _currentBurst is 0, at the first shot of a burst.
        if(_currentBurst == 0) PlayShootAnimator("LaunchHold"); //on charge
    }

    protected override void modifyBullet(GameObject bullet)
    {
        var pc = bullet.GetComponentInChildren<ParticleSystem>();
        var particleEmission = pc.emission;
        // The trail emits 12 particles per second, each with lifetime 1.25 and size 1.55.
        particleEmission.rate = new ParticleSystem.MinMaxCurve(12.0f);

        pc.startLifetime = 1.25f;
        pc.startSize = 1.55f;
        
        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
        // -π/2 radians matches the -90 degrees stored in SpriteAngle.
        bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI*0.5f);
        bullet.GetComponent<Bullet>().SpriteAngle = -90;
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
        bullet.GetComponent<Animator>().enabled = true;
        bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
        GOMacros.SetScale(bullet, 0.6f, 0.8f, 0.8f );
        // The 3 by 0.75 box is shifted 1 along local x, so it reaches ahead of the rocket's
        // centre.
        bullet.GetComponent<BoxCollider2D>().offset = new Vector2(1,0);
        bullet.GetComponent<BoxCollider2D>().size = new Vector2(3 ,0.75f);        
        bullet.GetComponent<Bullet>().SourceShoot(this);
        gameObject.GetComponent<EnemyAIBase>().StopAndFire();
        PlayShootAnimator("LaunchAttack");
    }
    
    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        bullet.HP = 0;
        energyBlast(bullet);
    }

    public override void OnBulletHit(Bullet bullet, GameObject target)
    {
    }        
    
    public override void OnBulletDestroyed(Bullet bullet)
    {
        energyBlast(bullet);
    }  
    
    public override void OnBulletTimeout(Bullet bullet)
    {
       energyBlast(bullet);
    }                 
    
    private void energyBlast(Bullet bullet)
    {
        // Collects colliders within _aoe on the shooter's target layers. Damage is dealt once per
        // overlapping collider that carries an Entity, using the bullet's Damage.
        var hits = Physics2D.OverlapCircleAll(
            new Vector2(bullet.transform.position.x, bullet.transform.position.y),
            _aoe,
            TargetFunctions.getTargetMask(gameObject));

        foreach(Collider2D hit in hits){
            if(hit.GetComponent<Entity>() != null)
            {
                Debug.Log(hit);
                hit.GetComponent<Entity>().TakeDamage(bullet.Damage, bullet, gameObject);
                // Created at the shooter, then reparented to the struck unit and moved to its
                // sprite offset so it plays on the unit. It is destroyed after 3 s.
                var particle = Instantiate(_particleHit, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
                particle.transform.SetParent(hit.transform);
                particle.transform.localPosition = TargetFunctions.getSpriteOffset(hit.gameObject);
                particle.name = "BulletDestroyParticle";
                Destroy(particle, 3f);
                DoKnockback(bullet.gameObject, hit.gameObject, 4f, 4f, 0.3f);
            }
        }
        // One blast always appears at the rocket's position, scaled by _expScale (2) on every
        // axis, whether or not anything was hit.
        var blast = Instantiate(
            _particleBlast, 
            bullet.transform.position, 
            bullet.transform.rotation) as GameObject;
        blast.name = "EnergyBlastParticle";
        GOMacros.SetScale(blast, _expScale, _expScale, _expScale );
        Destroy(blast, 3f);
    }

    public override void OnAfterShoot()
    {
        gameObject.GetComponent<EnemyAIBase>().ResumeAfterFire();
        // LaunchIdle ends the sequence that LaunchHold and LaunchAttack began.
        PlayShootAnimator("LaunchIdle");
    }

    public override void EntityOnHealthDamage(Bullet bullet)
    {
    }
}
