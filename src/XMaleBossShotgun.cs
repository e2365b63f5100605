/*
 * Boss weapon that hits an area instead of firing bullets. Its singleShot override marks the
 * target's last known location and starts a coroutine that, one second later, damages and knocks
 * back every Entity within 1.5 units on the target mask. modifyBullet is left empty. The weapon
 * starts inactive; XMaleBossPhases switches it on in phase 2 through Activate, and Minimize
 * switches it on with single-shot bursts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class XMaleBossShotgun : ShootBase
{
    Sprite _spriteBullet;
    Object _particleShoot;
    Object _particleHit;
    Object _particleBlast;
    /// <summary>
    /// Starts off, unlike the SMG, until Activate or Minimize turns it on.
    /// </summary>
    bool _isActive = false;

    /// <summary>
    /// Resets the same counters as the SMG's Activate, so each switch starts from a full cooldown.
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
        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_blue2/Sniper_Bullet");
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
        _particleHit = AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp");
        // _particleHit and _particleBlast load the same asset path, but are kept as separate
        // references for the per-target hit and the area blast.
        _particleBlast = AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp");

        // Before the game has started, one copy of each particle is made, has its AudioSource
        // removed, and is destroyed after 0.016 s.
        if (!GameManager.Instance.GameStarted)
        {
            GameObject particle = (GameObject)Instantiate(_particleShoot);
            Destroy(particle.GetComponent<AudioSource>());
            Destroy(particle, 0.016f);
            GameObject hitParticle = (GameObject)Instantiate(_particleHit);
            Destroy(hitParticle.GetComponent<AudioSource>());
            Destroy(hitParticle, 0.016f);
            GameObject blastParticle = (GameObject)Instantiate(_particleBlast);
            Destroy(blastParticle.GetComponent<AudioSource>());
            Destroy(blastParticle, 0.016f);
        }
    }

    void Awake()
    {
        FireRate = 0.8f;
        Burst = 2;
        Cooldown = 2f;
        BulletLife = 4f;
        BulletSpeed = 12;
        BulletHoming = 0f;
        BulletIntercept = false;
        TargetRange = 8f;
        TargetArc = 180f;
        Damage = 5;
        // Two entries that differ only in their delay, 0.016 and 0.3.
        Multishots.Add(0f);
        Multidelays.Add(0.016f);
        ShotOrigin.Add(new Vector3(1, 0, 0));
        Multishots.Add(0f);
        Multidelays.Add(0.3f);
        ShotOrigin.Add(new Vector3(1, 0, 0));
        base.Awake();
        _shotDelay = 0.33f;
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
        //If you are trying to rotate the origin (particle spawn) instead of the entire object, do it here
        float originX = gameObject.transform.position.x + _spriteOffset.x;
        float originY = gameObject.transform.position.y + _spriteOffset.y;
        Vector2 targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);
        float tx = _currentTarget.transform.position.x + targetOffset.x;
        float ty = _currentTarget.transform.position.y + targetOffset.y;
        // Same mirroring as in the SMG: only the sign of the aim's cosine picks which side
        // origin.x lands on.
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

        gameObject.GetComponent<EnemyAIBase>().StopAndFire();
        // The hold animation plays only on the first shot of a burst, when _currentBurst is zero.
        if (_currentBurst == 0)
        {
            PlayShootAnimator("ShotHold");
        }
    }

    protected override void singleShot(float multi, Vector3 origin, Vector3 lastTargetLoc)
    {
        // The marker is parented to the boss's parent, so it stays on the targeted spot while the
        // boss moves. It is scaled 2x so the danger area shows clearly.
        GameObject marker = Instantiate(_particleShoot) as GameObject;
        marker.transform.position = lastTargetLoc;
        marker.transform.SetParent(gameObject.transform.parent);
        marker.name = "EnemyShootParticle";
        marker.SetScale(2, 2, 2);
        var ps = marker.GetComponent<ParticleSystem>();
        ps.Play();
        ps.GetComponent<Renderer>().sortingLayerName = "Animations";
        marker.AddComponent<ParticleAutoDestroy>();

        // Each shot starts its own coroutine, so a two-shot burst leaves two pending blasts. A
        // target that moves more than 1.5 units from lastTargetLoc within the second is not hit.
        StartCoroutine(explosion(lastTargetLoc));
        PlayShootAnimator("ShotAttack");
    }

    IEnumerator explosion(Vector3 targetLoc)
    {
        // Deactivating or destroying the boss's GameObject stops pending coroutines, so those
        // blasts never go off.
        yield return new WaitForSeconds(1.0f);
        Collider2D[] enemies = Physics2D.OverlapCircleAll(targetLoc, 1.5f, TargetFunctions.getTargetMask(gameObject));
        foreach (Collider2D c in enemies)
        {
            if (c.GetComponent<Entity>() != null)
            {
                Debug.Log(c);
                // Damage is applied with no bullet and the boss as source. The hit particle is
                // spawned at the boss, re-parented to the entity at its sprite offset, and used as
                // the origin for knockback.
                c.GetComponent<Entity>().TakeDamage(Damage, null, gameObject);

                GameObject hitParticle = (GameObject)Instantiate(_particleHit, gameObject.transform.position, gameObject.transform.rotation);
                hitParticle.transform.SetParent(c.transform);
                hitParticle.transform.localPosition = TargetFunctions.getSpriteOffset(c.gameObject);
                hitParticle.name = "BulletDestroyParticle";
                Destroy(hitParticle, 3);
                DoKnockback(hitParticle, c.gameObject, 4f, 4f, 0.3f);
            }
        }
        // The blast effect plays at the targeted spot whether or not anything was hit.
        GameObject blast = (GameObject)Instantiate(_particleBlast, targetLoc, new Quaternion());
        blast.name = "EnergyBlastParticle";
        blast.SetScale(1.75f, 1.75f, 1.75f);
        Destroy(blast, 3);
    }

    protected override void modifyBullet(GameObject bullet)
    {
    }

    public override void OnAfterShoot()
    {
        gameObject.GetComponent<EnemyAIBase>().ResumeAfterFire();
        PlayShootAnimator("ShotIdle");
    }

    public override void EntityOnHealthDamage(Bullet bullet)
    {

    }

    /// <summary>
    /// Turns the weapon on without Activate's counter resets and limits each burst to one shot.
    /// </summary>
    public void Minimize()
    {
        _isActive = true;
        Burst = 1;
    }
}
