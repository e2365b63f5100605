/*
 * Configures a short-range kick on top of ShootBase: the fired bullet is an invisible, very
 * short-lived projectile with zero damage that only triggers animations and a hit callback.
 * OnBeforeShoot plays the aim pose, modifyBullet plays the kick and routes the bullet back to this
 * shooter, and OnUnitHit launches a struck unit up and away from the kicker and adds knockback
 * time if it has a CharControl.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MechKickShoot : ShootBase
{
	UnityEngine.Object _particleShoot;

	UnityEngine.Object _particleHit;

	public MechKickShoot ()
	{
	}

	protected override void preloadVirtual()
	{
		_impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_tank_impact");
		_particleHit = AssetManager.Instance.Load("Particles/AlienImpact");
	}
	
	void Awake()
	{
		FireRate = 0.8f;
		Burst = 1;
		Cooldown = 0.8f;
		// A 0.075 second life at speed 8 lets the bullet cover only about 0.6 units, so it acts as
		// a melee reach.
		BulletLife = 0.075f;
		BulletSpeed = 8;
		BulletHoming = 20;
		BulletIntercept = false;
		TargetRange = 2.25f;
		TargetArc = 180;
		
		Damage = 0;
		
		ShotOrigin.Add(new Vector3(1f, -0.5f, 0));
		
		base.Awake();
		// Assigned after base.Awake(), leaving a 0.16 second delay in place once Awake returns.
		_shotDelay = 0.16f;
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

	public override void OnBeforeShoot (Vector3 origin)
	{
		float start_x = gameObject.transform.position.x + _spriteOffset.x;
		float start_y = gameObject.transform.position.y + _spriteOffset.y;
		
		Vector2 trgOffset = TargetFunctions.getSpriteOffset(_currentTarget);
		float target_x = _currentTarget.transform.position.x + trgOffset.x;
		float target_y = _currentTarget.transform.position.y + trgOffset.y;
		float angle =  Mathf.Atan2(target_y - start_y, target_x - start_x);
		
		start_x = _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(angle));
		start_y = _spriteOffset.y + origin.y;
		if(gameObject.GetComponentInChildren<Animator>())
		{
			// The aim pose plays only when a child Animator exists.
			gameObject.GetComponentInChildren<Animator>().Play("KickAim");
		}
		Debug.Log("Kick begin");
	}

	public override void OnAfterShoot ()
	{
	}

	protected override void modifyBullet (GameObject bullet)
	{
		bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);

		bullet.GetComponent<Bullet>().SpriteAngle = -90;

		bullet.GetComponent<SpriteRenderer>().sprite = null;

		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
		
		if(gameObject.GetComponentInChildren<Animator>())
		{
			gameObject.GetComponentInChildren<Animator>().Play("Kick");
		}
		// Registers this shooter on the bullet before it flies.
		bullet.GetComponent<Bullet>().SourceShoot(this);

	}

	public override void OnUnitHit(Bullet bullet, GameObject unit)
	{
		Debug.Log("KICKED");
		CollisionControl2D col = unit.GetComponent<CollisionControl2D>();
		if(col != null)
		{
			Debug.Log("KICKED CONFIRM");
			float start_x = gameObject.transform.position.x + _spriteOffset.x;
			float start_y = gameObject.transform.position.y + _spriteOffset.y;
			
			Vector2 trgOffset = TargetFunctions.getSpriteOffset(unit);
			float target_x = unit.transform.position.x + trgOffset.x;
			float target_y = unit.transform.position.y + trgOffset.y;
			// Angle from the kicker to the struck unit; its cosine sets the horizontal push, so
			// the unit is always driven away from the kicker.
			float angle =  Mathf.Atan2(target_y - start_y, target_x - start_x);

			// Horizontal speed scales with direction while vertical speed is fixed: a unit
			// straight to the right gets (12, 16), one to the left gets (−12, 16).
			col.setVelocityX(12.0f * Mathf.Cos(angle));
			col.setVelocityY(16.0f);

			if(unit.GetComponent<CharControl>())
			{
				unit.GetComponent<CharControl>().AddKnockback(0.55f);
			}
		}
	}

	public override void EntityOnHealthDamage(Bullet bullet)
	{
	}
}
