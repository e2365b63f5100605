/*
 * Runs a tank's lobbed shot. Awake sets stats and raises them by TankLevel, and Start scales
 * damage and health. OnBeforeShoot snaps the aim to 5-degree steps within 30 degrees of horizontal
 * and stores it in _clampedAngle. modifyBullet launches the bullet along that angle, turns on
 * gravity and adds an upward kick, so the bullet arcs. TankLevel 1 also attaches AbsorbEnergy.
 */
using UnityEngine;

public class TankShoot : ShootBase
{
    Sprite _spriteBullet;
    Object _particleShoot;
    /// <summary>
    /// Holds a multiple of 5 in -30..30 when the target is to the right, or in 150..210 when it is
    /// to the left. It is written in OnBeforeShoot and read by modifyBullet.
    /// </summary>
    float _clampedAngle;
    
    protected override void preloadVirtual()
    {
        _spriteBullet = null;
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Enemies/tankBullet");

        if (!GameManager.Instance.GameStarted)
        {
            GameObject particle = (GameObject)Instantiate(_particleShoot);
            Destroy(particle.GetComponent<AudioSource>());
            Destroy(particle, 0.016f);
        }
    }

	void Awake()
	{
        FireRate = 1;
        Burst = 1;
        Cooldown = 2.5f;
        BulletLife = 4;
        BulletSpeed = 4;
        BulletHoming = 0;
        BulletIntercept = false;
        TargetRange = 10;
        TargetArc = 120;
		Damage = 5;

		ShotOrigin.Add(new Vector3(2, 0.75f, 0));

		base.Awake();

		// Upgrades stack: at TankLevel 2, TargetRange is 14, Burst is 2 and BulletRecoil is 20.
		if (GameManager.Instance.TankLevel >= 1)
        {
            gameObject.AddComponent<AbsorbEnergy>();
            BulletRecoil = 20;
            TargetRange += 2;
        }

		if (GameManager.Instance.TankLevel >= 2)
		{
			Burst++;
			TargetRange += 2;
		}

		_shotDelay = 0.75f;
	}
	
	void Start()
	{
        base.Start();

		// Damage rises 5 per TankLevel. Health rises 5 per whole 3 of LevelScale, so LevelScale 9
		// gives +15.
		Damage += GameManager.Instance.TankLevel * 5;
        gameObject.GetComponent<Entity>().health += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3)) * 5;
        gameObject.GetComponent<Entity>().ResetEntity();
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

        // The cosine's sign mirrors origin.x toward the target's side.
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
		
        gameObject.GetComponent<EnemyAIBase>().StopAndFire();

		if (gameObject.GetComponentInChildren<Animator>())
		{
			gameObject.GetComponentInChildren<Animator>().Play("Aim");
		}

        float dir = Mathf.Sign(Mathf.Cos(angleVal));
        // Rounds toward horizontal on either side: 17 degrees gives 15, -3 gives 0, and to the left
        // the result is kept within 150..210.
        _clampedAngle = dir * Mathf.Sign(angleVal) > 0 ? Mathf.Floor((Mathf.Rad2Deg * angleVal) / 5) : Mathf.Ceil((Mathf.Rad2Deg * angleVal) / 5);
        _clampedAngle *= 5;

        // On the right, 50 degrees gives floor(10)×5 = 50, which is clamped to 30. On the left,
        // -120 becomes 240 and is clamped to 210, while 140 rounds to 140 and is raised to 150.
        if (dir > 0)
        {
            _clampedAngle = Mathf.Max(-30, _clampedAngle);
            _clampedAngle = Mathf.Min(30, _clampedAngle);
        }
        else
        {
            if (_clampedAngle < 0)
            {
                _clampedAngle += 360;
            }
            
            _clampedAngle = Mathf.Max(150, _clampedAngle);
            _clampedAngle = Mathf.Min(210, _clampedAngle);
        }
    }

    public override void OnAfterShoot()
    {
        gameObject.GetComponent<EnemyAIBase>().ResumeAfterFire();
    }

    protected override void modifyBullet(GameObject bullet)
	{
        // bullet setup
        bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);
        bullet.GetComponent<Bullet>().SpriteAngle = -90.0f;
        // The bullet is shrunk to 0.65 in x and y. _spriteBullet is null, so its sprite is
        // cleared.
        GOMacros.SetScale(bullet, 0.65f, 0.65f, 1);
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;

		// after affects
        var colControl = bullet.GetComponent<CollisionControl2D>();
        // calculateGravity runs after jumpHeight and timeToApex are set, so the kick below reads
        // jumpVelocity after these values are applied.
        colControl.setVelocityX(Mathf.Cos(Mathf.PI / 180 * _clampedAngle) * TotalBulletSpeed());
        colControl.setVelocityY(Mathf.Sin(Mathf.PI / 180 * _clampedAngle) * TotalBulletSpeed());
		colControl.setUseGravity(true);
		colControl.jumpHeight = 2;
		colControl.timeToApex = 1.5f;
        colControl.calculateGravity();
		// 65% of jumpVelocity is added upward on top of the angled launch speed, which makes the
		// arc rise even on a level shot.
		colControl.AddVelocity(new Vector3(0, colControl.jumpVelocity * 0.65f, 0));

        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);

		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
		// Unlike the Aim call in OnBeforeShoot, this call has no check for a missing Animator.
		gameObject.GetComponentInChildren<Animator>().Play("Shoot");
    }

    public override void EntityOnHealthDamage(Bullet bullet)
    {
        // no stealth
    }

    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        // The knockback arguments are twice the soldier's 4 and 4.
        DoKnockback(bullet.gameObject, unit, 8, 8, 0.3f);
    }
}
