/*
 * Drives a boss rocket barrage that stays off until Activate(true), then fires through ShootBase's
 * timing in FixedUpdate. Each shot lands in singleShot, which marks two random points near the
 * target's x, shows a shoot particle at each and starts one launchRocket coroutine per point. A
 * second later each rocket spawns high above its mark and flies down at it, and only then gets its
 * stats, look and fire sound. OnBeforeShoot adds the "Rockets" animation when the boss is not in a
 * charge state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MechBossVMissiles : ShootBase
{
	private Sprite _spriteBullet;
	private Object _particleShoot;
	private Object _particleHit;
	private Object _particleBlast;

	public MechBossVMissiles ()
	{
	}

	new bool _isActive = false;

	/// <summary>
	/// Sets the gate that FixedUpdate reads and reloads the cooldown, burst and rate counters from
	/// the configured values, so every activation starts from the same timing state.
	/// </summary>
	public void Activate (bool b)
	{
		this._isActive = b;
		this._currentCooldown = this.Cooldown;
		this._currentBurst = 0;
		this._currentRate = this.FireRate;
	}

	protected override void preloadVirtual ()
	{
		this._spriteBullet = GOMacros.loadSpritefromAtlas (this, "Atlases/Projectiles", "boss_rocket");
		this._bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController ("Particles/boss_rocket/boss_rocket");
		this._fireAudio = (AudioClip)AssetManager.Instance.Load ("Audio/alienmissile");
		this._hitAudio = (AudioClip)AssetManager.Instance.Load ("Audio/alienmissile_hit");
		this._particleShoot = AssetManager.Instance.Load ("Particles/EnemyShoot");
		this._particleHit = AssetManager.Instance.Load ("Particles/TorriNex/EnemyBulletExp");
		this._particleBlast = AssetManager.Instance.Load ("Particles/TorriNex/EnemyBulletExp");


		if (!GameManager.Instance.GameStarted) 
		{
			GameObject pObj = (GameObject)Instantiate (this._particleShoot);
			Destroy (pObj.GetComponent<AudioSource> ());
			Destroy (pObj, 0.016f);

			pObj = (GameObject)Instantiate (this._particleHit);
			Destroy (pObj.GetComponent<AudioSource> ());
			Destroy (pObj, 0.016f);

			pObj = (GameObject)Instantiate (this._particleBlast);
			Destroy (pObj.GetComponent<AudioSource> ());
			Destroy (pObj, 0.016f);
		}
	}

	private void Awake ()
	{
		this.FireRate = 1f;
		this.Burst = 3f;
		this.Cooldown = 3f;
		this.BulletLife = 3f;
		this.BulletSpeed = 28f;
		this.BulletHoming = 0f;
		this.BulletIntercept = false;

		this.TargetRange = 50f;
		this.TargetArc = 180f;

		this.Damage = 5;

		// Two Multishots entries, both 0, with delays of 0.016 s and 0.5 s and origins left (-2,
		// 1) and right (1, 1). The three lists are filled in matching order before base.Awake
		// runs.
		this.Multishots.Add (0);
		this.Multidelays.Add (0.016f);
		this.ShotOrigin.Add (new Vector3 (-2f, 1f, 0f));

		this.Multishots.Add (0);
		this.Multidelays.Add (0.5f);
		this.ShotOrigin.Add (new Vector3 (1f, 1f, 0f));

		// _shotDelay is set after base.Awake, so 0.016 is the value that stays, whatever
		// base.Awake assigns.
		base.Awake ();
		this._shotDelay = 0.016f;
	}


	private void Start ()
	{
		base.Start ();
	}


	private void Update ()
	{
	}

	private void FixedUpdate ()
	{
		if (this._isActive) {
			base.FixedUpdate ();
		}
	}

	public override void OnBeforeShoot (Vector3 origin)
	{
		float x_pos = this.gameObject.transform.position.x + this._spriteOffset.x;
		float y_pos = this.gameObject.transform.position.y + this._spriteOffset.y;

		Vector2 targetSpriteOffset = TargetFunctions.getSpriteOffset (this._currentTarget);
		float target_x = this._currentTarget.transform.position.x + targetSpriteOffset.x;
		float target_y = this._currentTarget.transform.position.y + targetSpriteOffset.y;

		float angle = Mathf.Atan2 (target_y - y_pos, target_x - x_pos);
		x_pos = this._spriteOffset.x + origin.x * Mathf.Sign (Mathf.Cos (angle));
		y_pos = this._spriteOffset.y + origin.y;

		Animator anim = this.gameObject.GetComponent<Animator> ();
		// The launch animation plays only outside the "IdleCharge" and "ChargeIdle" states of
		// layer 0, so a charge animation is not interrupted.
		bool angry = !(anim.GetCurrentAnimatorStateInfo (0).IsName ("IdleCharge") || anim.GetCurrentAnimatorStateInfo (0).IsName ("ChargeIdle"));
		if (angry) {
			this.PlayShootAnimator ("Rockets");
		}
	}

	protected override void singleShot (float multi, Vector3 origin, Vector3 lastTargetLoc)
	{
		// Two rockets per shot. Each mark keeps the target's x, takes the boss's y minus 2, and
		// shifts x by up to 6 either way. For example, target x 10 and boss y 5 give a mark
		// between (4, 3) and (16, 3).
		for (int i = 0; i < 2; i++) {
			Vector3 clusterTargetLoc = lastTargetLoc;
			clusterTargetLoc.y = this.gameObject.transform.position.y - 2f;
			clusterTargetLoc.x += UnityEngine.Random.Range (-6f, 6f);

			// The marker particle is parented beside the boss, not under it, so it stays on the
			// mark if the boss moves.
			GameObject pObj = Instantiate (this._particleShoot) as GameObject;
			pObj.transform.position = clusterTargetLoc;
			pObj.transform.SetParent (this.gameObject.transform.parent);
			pObj.name = "EnemyShootParticle";
			GOMacros.SetScale (pObj, 2f, 2f, 2f);
			ParticleSystem ps = pObj.GetComponent<ParticleSystem> ();
			ps.Play ();
			ps.GetComponent<Renderer> ().sortingLayerName = "Animations";
			pObj.AddComponent<ParticleAutoDestroy> ();

			this.StartCoroutine (this.launchRocket (clusterTargetLoc));
		}
	}

	/// <summary>
	/// Waits one second after the marker, then polls every 0.3 s while this component is disabled.
	/// A disabled launcher holds its rockets until it is enabled again.
	/// </summary>
	IEnumerator launchRocket (Vector3 targetLoc)
	{
		yield return new WaitForSeconds (1f);
		while (!this.enabled) {
			yield return new WaitForSeconds (0.3f);
		}
		
		// The rocket starts up to 5 to either side of the mark and 25 above the boss. With mark
		// (10, 3) and spawn (12, 30), atan2(-27, -2) ≈ -94°, giving a velocity of about (-0.74,
		// -9.97), length 10.
		float spawn_x = targetLoc.x + UnityEngine.Random.Range (-5f, 5f);
		float spawn_y = this.gameObject.transform.position.y + 25f;
		float angle = Mathf.Atan2 (targetLoc.y - spawn_y, targetLoc.x - spawn_x);
		
		GameObject bullet = (GameObject)Instantiate (this._bulletPrefab, new Vector3 (spawn_x, spawn_y, 0f), this.transform.rotation);
		bullet.transform.SetParent (GameObject.Find ("GameStage").transform);
		// RotateAroundLocal takes radians, hence the Deg2Rad on the -90° turn.
		bullet.transform.RotateAroundLocal (Vector3.forward, -90f * Mathf.Deg2Rad);
		CollisionControl2D cc2d = bullet.GetComponent<CollisionControl2D> ();
		Bullet b = bullet.GetComponent<Bullet> ();
		
		cc2d.setUseGravity (false);
		cc2d.AddVelocity (new Vector3 (10 * Mathf.Cos (angle), 10 * Mathf.Sin (angle), 0));
		bullet.GetComponentInChildren<ParticleSystem> ().GetComponent<Renderer> ().sortingLayerName = "Animations";
		b.Source = this.gameObject;
		b.SourceShoot (this);
		b.TimeOut = this.BulletLife;
		b.Damage = this.TotalDamage ();
		b.Target = this._currentTarget;
		b.Homing = this.BulletHoming;
		b.Intercept = this.BulletIntercept;
		b.HP = this.BulletHP;
		b.Explosion = this._explodeParticle;
		b.SfxExplode = this._hitAudio;
		
		// Styling, collider and the fire sound are applied last, so the sound plays at launch, a
		// second after the marker.
		this.modifyBullet (bullet);
	}

	/// <summary>
	/// Gives the rocket the boss_rocket sprite and animator, a 0.8 scale, a trail of 12 particles
	/// per second, and a 3 by 0.75 box collider shifted 1 unit along local x.
	/// </summary>
	protected override void modifyBullet (GameObject bullet)
	{
		ParticleSystem ps = bullet.GetComponentInChildren<ParticleSystem> ();
		ParticleSystem.EmissionModule em = ps.emission;
		em.rate = new ParticleSystem.MinMaxCurve (12);
		ps.startLifetime = 2.55f;
		ps.startSize = 2f;
		bullet.GetComponent<Bullet> ().SpriteAngle = -90f;
		bullet.GetComponent<SpriteRenderer> ().sprite = this._spriteBullet;

		AudioManager.Instance.PlayOneShot (this._fireAudio, 0.5f);

		bullet.GetComponent<Animator> ().enabled = true;
		bullet.GetComponent<Animator> ().runtimeAnimatorController = this._bulletAnimator;
		GOMacros.SetScale (bullet, 0.8f, 0.8f, 0.8f);

		bullet.GetComponent<BoxCollider2D> ().offset = new Vector2 (1f, 0f);
		bullet.GetComponent<BoxCollider2D> ().size = new Vector2 (3f, 0.75f);
	}

	public override void EntityOnHealthDamage (Bullet bullet)
	{
	}

	public override void OnUnitHit (Bullet bullet, GameObject unit)
	{
		this.DoKnockback (bullet.gameObject, unit, 4f, 4f, 0.3f);
	}
}
