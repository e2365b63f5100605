/*
 * Configures an enemy helicopter attacker on top of ShootBase with one slow homing missile per
 * shot. Stats come from Awake, with stronger homing at heli level 2 or more, and Start scales
 * damage by heli level and health by the level scale. OnBeforeShoot places a muzzle effect on the
 * side facing the target and plays the shoot animation after a delay, modifyBullet turns the
 * bullet into an animated missile, and OnUnitHit knocks the struck unit back.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HeliShoot : ShootBase
{
	Sprite _spriteBullet;

	UnityEngine.Object _particleShoot;

	public HeliShoot ()
	{
	}

	protected override void preloadVirtual ()
	{
		// With this set to null, modifyBullet clears the bullet sprite and the animator supplies
		// the missile's look.
		_spriteBullet = null;
		_fireAudio = AssetManager.Instance.Load("Audio/alienmissile") as AudioClip;
		_hitAudio = AssetManager.Instance.Load("Audio/alienmissile_hit") as AudioClip;
		_particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Enemies/heliMissile");
		if (!GameManager.Instance.GameStarted) {
			GameObject particle = UnityEngine.Object.Instantiate(_particleShoot) as GameObject;
			UnityEngine.Object.Destroy(particle.GetComponent<AudioSource>());
			UnityEngine.Object.Destroy(particle, 0.016f);
		}
	}
	
	void Awake()
	{
		FireRate = 1.5f;
		Burst = 1;
		Cooldown = 1.5f;
		BulletLife = 2;
		BulletSpeed = 4;
		BulletHoming = 1;
		BulletRecoil = 45;
		BulletIntercept = false;
		TargetRange = 10;
		TargetArc = 180;

		Damage = 10;
		
		ShotOrigin.Add(new Vector3(0.25f, -1, 0));

		base.Awake();

		// Checked after base.Awake(), so the raised homing of 1.66 replaces the 1 assigned above.
		if(GameManager.Instance.HeliLevel >= 2)
		{
			BulletHoming = 1.66f;
		}
	}

	void Start()
	{
		base.Start();
		// Damage grows 8 per heli level: level 2 gives 10 + 16 = 26.
		Damage += GameManager.Instance.HeliLevel * 8;
		// Health grows 5 for each full 3 of LevelScale: a scale of 7 gives floor(2.33) = 2, so
		// +10.
		gameObject.GetComponent<Entity>().health += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3.0f) * 5);
		gameObject.GetComponent<Entity>().ResetEntity();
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
		// Angle from this unit's sprite-offset point to the target's, used only to pick which side
		// of the body is facing the target.
		float angle =  Mathf.Atan2(target_y - start_y, target_x - start_x);

		// The muzzle x offset is mirrored when the target is to the left: origin (0.25, −1) gives
		// local x = offset − 0.25 in that case.
		start_x = _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(angle));
		start_y = _spriteOffset.y + origin.y;

		GameObject particleInstance = UnityEngine.Object.Instantiate(_particleShoot) as GameObject;
		particleInstance.transform.SetParent( gameObject.transform );
		particleInstance.transform.localPosition = new Vector3(start_x, start_y);
		particleInstance.name = "EnemyShootParticle";
		ParticleSystem ps = particleInstance.GetComponent<ParticleSystem>();
		ps.Play();
		ps.GetComponent<Renderer>().sortingLayerName = "Animations";
		particleInstance.AddComponent<ParticleAutoDestroy>();
		// After 0.8 seconds the child animator, if one still exists, plays "Shoot"; the check runs
		// at that time, not when the call is scheduled.
		LeanTween.delayedCall(0.8f, new Action(() => {
			if(gameObject.GetComponentInChildren<Animator>())
			{
				gameObject.GetComponentInChildren<Animator>().Play("Shoot");
			}
		}));
	}

	protected override void modifyBullet (GameObject bullet)
	{
		bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);

		bullet.GetComponent<Bullet>().SpriteAngle = -90;

		bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;

		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
	}

	public override void EntityOnHealthDamage(Bullet bullet)
	{
	}

	public override void OnUnitHit(Bullet bullet, GameObject unit)
	{
		DoKnockback(bullet.gameObject, unit, 4, 4, 0.3f);
	}
}
