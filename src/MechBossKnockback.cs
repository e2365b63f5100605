/*
 * Turns the ShootBase firing cycle into a short-range shove that fires no bullet and deals no
 * damage. singleShot finds each Entity within 1.5 units of the last target location, pushes it
 * sideways away from the boss and upward, and spawns a hit particle on it. Awake fixes the timing
 * and range around the base setup. FixedUpdate forwards to the base on every physics step with no
 * on/off switch, unlike the rocket and tracking-shot weapons.
 */
using UnityEngine;

/// <summary>
/// Mech Boss - Knockback blast around the target
/// </summary>
public class MechBossKnockback : ShootBase {

    private Object _particleShoot;
    private Object _particleHit;

    protected override void preloadVirtual ()
    {
        _impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_tank_impact");
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
        _particleHit = AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp");
    }
	
    /// <summary>
    /// Setup the Gunner's parameters
    /// </summary>
	private void Awake () {
        // These values are assigned before base.Awake runs. _shotDelay is assigned after it, so
        // the value given here stands whatever the base setup assigns. TargetRange 2 limits the
        // shove to targets close to the boss.
        FireRate = 1.0f;
        Burst = 1;
        Cooldown = 0.8f;
        BulletLife = 0.05f;
        BulletSpeed = 8.0f;
        BulletHoming = 20.0f;
        BulletIntercept = false;
        TargetRange = 2.0f;
        TargetArc = 180.0f;
        Damage = 0;
        ShotOrigin.Add(new Vector3(1.5f, -3.5f, 0.0f));
        base.Awake();
        _shotDelay = 0.05f;
    }
	
	private void Start () {
        base.Start();

    }
	
    private void Update() {

    }

	void FixedUpdate () {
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
    }

    public override void OnAfterShoot ()
    {
    }

    protected override void singleShot(float multi, Vector3 origin, Vector3 lastTargetLoc)
    {
        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);


        // The 1.5 radius is centred on the target position passed in for this shot, not on the
        // boss. The TargetFunctions mask limits hits to what this boss may target, and colliders
        // without an Entity are skipped.
        Collider2D[] cols = Physics2D.OverlapCircleAll(lastTargetLoc, 1.5f, TargetFunctions.getTargetMask(gameObject));
        foreach (Collider2D col in cols)
        {
            if (col.GetComponent<Entity>() != null)
            {
                CollisionControl2D collisionControl = col.GetComponent<CollisionControl2D>();

                float x1 = (gameObject.transform.position.x + _spriteOffset.x);
                float y1 = (gameObject.transform.position.y + _spriteOffset.y);

                Vector2 targetOffset = TargetFunctions.getSpriteOffset(col.gameObject);
                float x2 = (col.gameObject.transform.position.x + targetOffset.x);
                float y2 = (col.gameObject.transform.position.y + targetOffset.y);
                // Only the sign of the cosine is used, so the push is a fixed horizontal speed. A
                // target to the right of the boss gets +16 and one to the left gets -16. A target
                // straight above or below gets +16, because Mathf.Sign(0) returns 1. The vertical
                // speed is always 18.
                float angle = Mathf.Atan2(y2 - (y1), x2 - (x1));

                collisionControl.setVelocityX(16.0f * Mathf.Sign(Mathf.Cos(angle)));
                collisionControl.setVelocityY(18.0f);
                if (col.GetComponent<CharControl>())
                {
                    col.GetComponent<CharControl>().AddKnockback(0.7f);
                }

                // Each hit gets its own particle at the target's position. It is parented under
                // the object named GameStage rather than the target, so it does not follow the
                // target, and it is removed by ParticleAutoDestroy.
                GameObject particleHit = (GameObject)Instantiate(_particleHit, col.gameObject.transform.position, default(Quaternion));
                particleHit.transform.SetParent(GameObject.Find("GameStage").transform);

                particleHit.name = "BulletDestroyParticle";
                ParticleSystem particleSystem = particleHit.GetComponent<ParticleSystem>();
                particleSystem.Play();

                particleSystem.GetComponent<Renderer>().sortingLayerName = "Animations";

                particleHit.AddComponent<ParticleAutoDestroy>();
            }
        }
    }

    protected override void modifyBullet(GameObject bullet)
    {

    }

    public override void OnUnitHit (Bullet bullet, GameObject unit )
    {
    }

	public override void EntityOnHealthDamage(Bullet bullet)
    {
        
    }

    
}
