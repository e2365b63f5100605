/*
 * A delayed area strike rather than a flying bullet. Each shot marks the target's recorded
 * location with an enlarged particle and starts a coroutine. One second later that coroutine
 * damages and knocks back each Entity within 1.5 units of the spot and leaves a blast particle.
 * The weapon starts active and is toggled by Activate, which MechBossPhases calls between phases
 * while also changing Burst. Awake sets bursts of 3 from two origins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Mech Boss - Laser shot on multiple targets
/// </summary>
public class MechBossTrackingShot : ShootBase {

    private Sprite _spriteBullet;
    private Object _particleShoot;
    private Object _particleHit;
    private Object _particleBlast;

    private bool _isActive = true;

    public void Activate(bool b)
    {
        // The cooldown, burst and rate counters restart from Cooldown and FireRate, so toggling
        // the weapon mid-burst drops the rest of that burst.
        _isActive = b;
        _currentCooldown = Cooldown;
        _currentBurst = 0;
        _currentRate = FireRate;
    }

    protected override void preloadVirtual ()
    {
        // No bullet sprite is assigned for this weapon.
        _spriteBullet = null;
        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_blue/Sniper_Bullet");
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
        _particleHit = AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp");
        _particleBlast = AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp");

        // Before the game starts, each of the three particles is created once, stripped of its
        // AudioSource and destroyed after 0.016 s. The hit and blast fields load the same asset
        // but are spawned separately.
        if (!GameManager.Instance.GameStarted)
        {
            GameObject particleShoot = (GameObject)Instantiate(_particleShoot);
            Destroy(particleShoot.GetComponent<AudioSource>());
            Destroy(particleShoot, 0.016f);

            GameObject particleHit = (GameObject)Instantiate(_particleHit);
            Destroy(particleHit.GetComponent<AudioSource>());
            Destroy(particleHit, 0.016f);

            GameObject particleBlast = (GameObject)Instantiate(_particleBlast);
            Destroy(particleBlast.GetComponent<AudioSource>());
            Destroy(particleBlast, 0.016f);
        }
    }
	
    /// <summary>
    /// Setup the Gunner's parameters
    /// </summary>
	private void Awake () {
        // These values are set before base.Awake runs. MechBossPhases later raises Burst by one,
        // then sets it to 2.
        FireRate = 0.8f;
        Burst = 3;
        Cooldown = 2.0f;
        BulletLife = 4.0f;
        BulletSpeed = 12.0f;
        BulletHoming = 0.0f;
        BulletIntercept = false;
        TargetRange = 50.0f;
        TargetArc = 180.0f;
        Damage = 5;
        // Each origin gets a multishot entry of 0 with its own delay, 0.016 s and 0.3 s, kept
        // aligned by index.
        Multishots.Add(0.0f);
        Multidelays.Add(0.016f);
        ShotOrigin.Add(new Vector3(0.5f, -1.35f, 0.0f));
        Multishots.Add(0.0f);
        Multidelays.Add(0.3f);
        ShotOrigin.Add(new Vector3(2.5f, -1.35f, 0.0f));
        base.Awake();
        _shotDelay = 0.016f;
    }
	
	void Start () {
        base.Start();

    }
	
    void Update() {

    }

	void FixedUpdate () {
        if (_isActive)
            base.FixedUpdate();
	    
	}

    public override void OnBeforeShoot ( Vector3 origin )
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

        Animator charAnim = gameObject.GetComponent<Animator>();
        bool angry = !(charAnim.GetCurrentAnimatorStateInfo(0).IsName("IdleCharge") || charAnim.GetCurrentAnimatorStateInfo(0).IsName("ChargeIdle"));
        // Unlike the rockets, the Guns animation is requested on every shot of the burst, not only
        // the first, but never during the wall-swap charge states.
        if (angry)
        {
            PlayShootAnimator("Guns");
        }
    }
    

    protected override void singleShot(float multi, Vector3 origin, Vector3 lastTargetLoc)
    {

        // The marker uses the position captured for this shot and is parented to the boss's
        // parent, so it stays in place while the boss moves. It is scaled to 2 and drawn on the
        // Animations sorting layer.
        GameObject particleShoot = (GameObject)Instantiate(_particleShoot);
        particleShoot.transform.position = lastTargetLoc;
        particleShoot.transform.SetParent(gameObject.transform.parent);
        particleShoot.name = "EnemyShootParticle";
        GOMacros.SetScale(particleShoot, 2f, 2f, 2f);

        ParticleSystem particleSystem = particleShoot.GetComponent<ParticleSystem>();
        particleSystem.Play();

        particleSystem.GetComponent<Renderer>().sortingLayerName = "Animations";

        particleShoot.AddComponent<ParticleAutoDestroy>();

        // Each shot starts its own coroutine, so several delayed strikes can be pending at once.
        StartCoroutine(explosion(lastTargetLoc));
    }
    IEnumerator explosion (Vector3 targetLoc)
    {
        // Targets have one second to leave the 1.5-unit circle around the marked spot; the
        // position is not read again.
        yield return new WaitForSeconds(1.0f);
        Collider2D[] cols = Physics2D.OverlapCircleAll(targetLoc, 1.5f, TargetFunctions.getTargetMask(gameObject));
        foreach (Collider2D col in cols)
        {
            if (col.GetComponent<Entity>() != null)
            {
                Debug.Log(col);
                // Damage is applied with a null bullet and this boss as the source.
                col.GetComponent<Entity>().TakeDamage(Damage, null, gameObject);
                // The hit particle is spawned at the boss, then reparented to the target and moved
                // to its sprite offset, so it follows the target until it is destroyed after 3 s.
                // DoKnockback uses it as the source of the push.
                GameObject particleHit = (GameObject)Instantiate(_particleHit, gameObject.transform.position, gameObject.transform.rotation);
                particleHit.transform.SetParent(col.transform);
                particleHit.transform.localPosition = TargetFunctions.getSpriteOffset(col.gameObject);
                particleHit.name = "BulletDestroyParticle";
                Destroy(particleHit, 3.0f);

                DoKnockback(particleHit, col.gameObject, 4.0f, 4.0f, 0.3f);
            }
        }
        // One blast particle appears for each strike, even when nothing was hit, and is destroyed
        // after 3 s.
        GameObject particleBlast = (GameObject)Instantiate(_particleBlast, targetLoc, default(Quaternion));
        particleBlast.name = "EnergyBlastParticle";
        GOMacros.SetScale(particleBlast, 1.75f, 1.75f, 1.75f);
        Destroy(particleBlast, 3.0f);
    }

    protected override void modifyBullet( GameObject bullet )
    {

    }

    public override void EntityOnHealthDamage(Bullet bullet)
    {
        
    }

    public override void OnUnitHit(Bullet bullet, GameObject unit )
    {
        // The bullet is passed to DoKnockback as the source, with the same strengths used by the
        // explosion.
        DoKnockback( bullet.gameObject, unit, 4.0f, 4.0f, 0.3f );
    }
}
