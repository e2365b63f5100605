/*
 * Configures a slow, short-lived enemy shot with an 8-unit range and a 180-degree arc.
 * preloadVirtual loads the green projectile animator, the sounds and the muzzle particle.
 * OnBeforeShoot places the flash and halts the AI, modifyBullet restyles the bullet, and
 * OnAfterShoot resumes the AI. The aim is not snapped here, and no velocity is set on the bullet.
 */
using UnityEngine;

public class SwarmShoot : ShootBase
{
    Sprite _spriteBullet;
    Object _particleShoot;

    protected override void preloadVirtual()
    {
        _spriteBullet = null;
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_green/Rifle_Bullet");
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");

        // Before the game starts, one muzzle particle is spawned without its AudioSource and
        // destroyed after 0.016 s.
        if (!GameManager.Instance.GameStarted)
        {
            GameObject particle = (GameObject)Instantiate(_particleShoot);
            Destroy(particle.GetComponent<AudioSource>());
            Destroy(particle, 0.016f);
        }
    }

	void Awake()
	{
		FireRate = 1.0f;
		Burst = 1;
		Cooldown = 3;
		BulletLife = 1.5f;
		BulletSpeed = 3;
        BulletHoming = 0;
		BulletRecoil = 10;
        BulletIntercept = false;
		TargetRange = 8;
		TargetArc = 180;
		Damage = 2;

		Multishots.Add(0);
		ShotOrigin.Add(new Vector3(1, 0, 0));

		base.Awake();

		_shotDelay = 0.66f;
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
        base.FixedUpdate();
	}

    public override void OnBeforeShoot(Vector3 origin)
    {
        float sourceX = gameObject.transform.position.x + _spriteOffset.x;
        float sourceY = gameObject.transform.position.y + _spriteOffset.y;
        Vector2 targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);
        float targetX = _currentTarget.transform.position.x + targetOffset.x;
        float targetY = _currentTarget.transform.position.y + targetOffset.y;

        // The cosine's sign mirrors origin.x so the flash appears on the side facing the target,
        // for example at local x _spriteOffset.x - 1 when the target is to the left.
        float angleVal = Mathf.Atan2(targetY - sourceY, targetX - sourceX);
        sourceX = _spriteOffset.x + (origin.x * Mathf.Sign(Mathf.Cos(angleVal)));
        sourceY = _spriteOffset.y + (origin.y);

		GameObject particle = Instantiate(_particleShoot) as GameObject;
		particle.transform.SetParent(gameObject.transform);
		particle.transform.localPosition = new Vector3(sourceX, sourceY);
		particle.name = "EnemyShootParticle";

		ParticleSystem fire = particle.GetComponent<ParticleSystem>();
		fire.Play();
		fire.GetComponent<Renderer>().sortingLayerName = "Animations";
		particle.AddComponent<ParticleAutoDestroy>();
		
        // StopAndFire is paired with ResumeAfterFire in OnAfterShoot. EnemyAIBase must be on this
        // object, or the call throws.
        gameObject.GetComponent<EnemyAIBase>().StopAndFire();
    }

    protected override void modifyBullet(GameObject bullet)
    {
        // bullet setup
        bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);
        bullet.GetComponent<Bullet>().SpriteAngle = -90.0f;
        
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
		// The bullet is enlarged by half on every axis.
		GOMacros.SetScale(bullet.gameObject, 1.5f, 1.5f, 1.5f);
		// GetComponentInChildren checks the bullet itself before its children. Only the first
		// ParticleSystem found is whitened and has its emission turned off.
		var ps = bullet.GetComponentInChildren<ParticleSystem>();
        ps.startColor = Color.white;
		var em = ps.emission;
		em.enabled = false;

        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);

		// A new FlashSpriteColor is added to every bullet fired.
		bullet.AddComponent<FlashSpriteColor>();

    }

    public override void OnAfterShoot()
    {
        gameObject.GetComponent<EnemyAIBase>().ResumeAfterFire();
    }

    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        DoKnockback(bullet.gameObject, unit, 4, 4, 0.3f);
    }
}
