/*
 * Drives an enemy soldier's ranged attack on top of ShootBase. preloadVirtual loads the sounds,
 * the muzzle particle and the bullet animator, and Awake and Start set the firing stats and scale
 * them by SoldierLevel and LevelScale. OnBeforeShoot spawns the muzzle flash, halts the AI, snaps
 * the aim to one of six 45-degree directions and stores it in _clampedAngle. modifyBullet reads
 * that angle to pick the shoot animation, nudge the bullet and set its velocity, so OnBeforeShoot
 * must run first for each shot. ShieldDown and ShieldUp messages bracket the shot.
 */
using UnityEngine;

public class SoldierShoot : ShootBase
{
    Sprite _spriteBullet;
	Object _particleShoot;
    /// <summary>
    /// Holds -45, 0 or 45 when the target is to the right, and 135, 180 or 225 when it is to the
    /// left. It stays at 0 until the first shot.
    /// </summary>
    float _clampedAngle;

    protected override void preloadVirtual()
    {
        _spriteBullet = null;
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");
		_particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Enemies/soldierBullet");
        
		// Before the game starts, one muzzle particle is spawned with its AudioSource removed and
		// destroyed 0.016 s later, about one frame at 60 fps.
		if (!GameManager.Instance.GameStarted)
		{
            GameObject particle = (GameObject)Instantiate(_particleShoot);
            Destroy(particle.GetComponent<AudioSource>());
			Destroy(particle, 0.016f);
		}
    }
        
	void Awake()
	{
		FireRate = 0.65f;
		Burst = 1;
		Cooldown = 1;
		BulletLife = 2;
		BulletSpeed = 4;
		BulletHoming = 0;
		BulletIntercept = false;
		TargetRange = 5;
		TargetArc = 135;
		Damage = 7;

        // Objects whose name contains Helicopter fire from below their centre; all others fire
        // from 1.3 units ahead and slightly up.
        if (gameObject.name.Contains("Helicopter"))
        {
		    ShotOrigin.Add(new Vector3(0.25f, -1, 0));
        }
        else
        {
		    ShotOrigin.Add(new Vector3(1.3f, 0.15f, 0));
        }

		base.Awake();

		// Upgrades stack, so at SoldierLevel 2 Burst goes from 1 to 3, Cooldown from 1 to 1.7,
		// TargetRange from 5 to 9, and BulletRecoil rises by 20. Levels 3 and 4 assign BulletSpeed
		// outright, so level 4 ends at 6.
		if (GameManager.Instance.SoldierLevel >= 1)
		{
			Burst++;
			Cooldown += 0.2f;
			BulletRecoil += 10;
			TargetRange += 2;
		}
		
		if (GameManager.Instance.SoldierLevel >= 2)
		{
			Burst++;
			Cooldown += 0.5f;
			BulletRecoil += 10;
			TargetRange += 2;
		}
		
		if (GameManager.Instance.SoldierLevel >= 3)
		{
			BulletSpeed = 5;
		}
		
		if (GameManager.Instance.SoldierLevel >= 4)
		{
			BulletSpeed = 6;
		}

		_shotDelay = 0.75f;
	}
	
	void Start()
	{
        base.Start();

		// Damage rises 3 per SoldierLevel. Health rises 3 for every whole 3 of LevelScale:
		// LevelScale 7 gives floor(7/3) = 2, so health rises by 6, before ResetEntity is called.
		Damage += GameManager.Instance.SoldierLevel * 3;
        gameObject.GetComponent<Entity>().health += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3)) * 3;
        gameObject.GetComponent<Entity>().ResetEntity();
	}
	
	void Update()
	{

	}

	void FixedUpdate()
	{
        // Unity calls this class's FixedUpdate by name, so the base version runs only through this
        // explicit call.
        base.FixedUpdate();
	}

    public override void OnBeforeShoot(Vector3 origin)
    {
        // use bullet origin
        float sourceX = gameObject.transform.position.x + _spriteOffset.x;
        float sourceY = gameObject.transform.position.y + _spriteOffset.y;
        Vector2 targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);
        float targetX = _currentTarget.transform.position.x + targetOffset.x;
        float targetY = _currentTarget.transform.position.y + targetOffset.y;

        // The sign of this angle's cosine mirrors origin.x toward the target. With origin x 1.3
        // and the target on the left, the flash sits at local x _spriteOffset.x - 1.3.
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

        sourceX = gameObject.transform.position.x + _spriteOffset.x;
        sourceY = gameObject.transform.position.y + _spriteOffset.y;
        targetX = _currentTarget.transform.position.x + targetOffset.x;
        targetY = _currentTarget.transform.position.y + targetOffset.y;
        angleVal = Mathf.Atan2(targetY - sourceY, targetX - sourceX);
        float dir = Mathf.Sign(Mathf.Cos(angleVal));

        // Rounds toward horizontal on either side: 60 degrees gives 45, -10 degrees gives 0, -170
        // degrees gives -180, which becomes 180, and -100 degrees gives -135, which becomes 225.
        _clampedAngle = dir * Mathf.Sign(angleVal) > 0 ? Mathf.Floor((Mathf.Rad2Deg * angleVal) / 45) : Mathf.Ceil((Mathf.Rad2Deg * angleVal) / 45);
        _clampedAngle *= 45;

        // Right-facing results are held to -45..45, and left-facing ones, once moved into 0..360,
        // to 135..225. For example, 120 degrees on the left rounds up to ceil(2.67) = 3, which
        // gives 135.
        if (dir > 0)
        {
            _clampedAngle = Mathf.Max(-45, _clampedAngle);
            _clampedAngle = Mathf.Min(45, _clampedAngle);
        }
        else
        {
            if (_clampedAngle < 0)
            {
                _clampedAngle += 360;
            }
            
            _clampedAngle = Mathf.Max(135, _clampedAngle);
            _clampedAngle = Mathf.Min(225, _clampedAngle);
        }

        // fire animation
		if (gameObject.GetComponentInChildren<Animator>())
		{
			if (_clampedAngle == -45 || _clampedAngle == 225)
			{
				gameObject.GetComponentInChildren<Animator>().Play("AimDown");
				particle.transform.localPosition -= new Vector3(0, 1, 0);
			}
			else if (_clampedAngle == 45 || _clampedAngle == 135)
			{
				gameObject.GetComponentInChildren<Animator>().Play("AimUp");
				particle.transform.localPosition += new Vector3(0, 1, 0);
			}
			else
			{
	            gameObject.GetComponentInChildren<Animator>().Play("Aim");
				particle.transform.localPosition -= new Vector3(0, 0.15f, 0);
			}
		}

        // DontRequireReceiver lets objects without a ShieldDown handler ignore the message.
        gameObject.SendMessage("ShieldDown", null, SendMessageOptions.DontRequireReceiver);
    }

    public override void OnAfterShoot()
    {
        gameObject.GetComponent<EnemyAIBase>().ResumeAfterFire();
        gameObject.SendMessage("ShieldUp", null, SendMessageOptions.DontRequireReceiver);
    }

    protected override void modifyBullet(GameObject bullet)
	{
        // bullet setup
        bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);
        bullet.GetComponent<Bullet>().SpriteAngle = -90.0f;
        
        // _spriteBullet stays null in this class, so this clears the bullet's sprite.
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);

		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
		if (_clampedAngle == -45 || _clampedAngle == 225)
		{
			gameObject.GetComponentInChildren<Animator>().Play("ShootDown");
			bullet.transform.position -= new Vector3(0, 1, 0);
		}
		else if (_clampedAngle == 45 || _clampedAngle == 135)
		{
			gameObject.GetComponentInChildren<Animator>().Play("ShootUp");
			bullet.transform.position += new Vector3(0, 1, 0);
		}
		else
		{
			gameObject.GetComponentInChildren<Animator>().Play("Shoot");
			bullet.transform.position -= new Vector3(0, 0.15f, 0);
		}

		// after affects
        var colControl = bullet.GetComponent<CollisionControl2D>();
        // The velocity follows the snapped angle, not the exact aim: 225 gives (-0.707, -0.707)
        // times TotalBulletSpeed(), and 180 gives straight left.
        colControl.setVelocityX(Mathf.Cos(Mathf.PI / 180 * _clampedAngle) * TotalBulletSpeed());
        colControl.setVelocityY(Mathf.Sin(Mathf.PI / 180 * _clampedAngle) * TotalBulletSpeed());
    }

    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        DoKnockback(bullet.gameObject, unit, 4, 4, 0.3f);
    }
}
