/*
 * Runs a boss boomerang attack that stays off until Activate(true). Its single projectile flies
 * out and turns back toward the boss on its first hit, timeout or destruction. Update removes it
 * once it comes within 1 unit of the boss. Each shot halts the AI through StopAndFire in
 * OnBeforeShoot and releases it in OnAfterShoot. modifyBullet moves the visible sprite onto a
 * child that the spin coroutine turns every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class XFemaleBossBoomerang : ShootBase
{
	private Sprite _spriteBullet;
	private Object _particleShoot;
	private Dictionary<Bullet, int> _bounces = new Dictionary<Bullet, int> ();
	/// <summary>
	/// Projectiles sent back by doReturn and awaiting their catch in Update; only the keys matter,
	/// and every value stored is true.
	/// </summary>
	private Dictionary<Bullet, bool> _returning = new Dictionary<Bullet, bool> ();

	public XFemaleBossBoomerang ()
	{
	}

	new bool _isActive = false;

	public void Activate (bool b)
	{
		this._isActive = b;
		this._currentCooldown = this.Cooldown;
		this._currentBurst = 0;
		this._currentRate = this.FireRate;

		// Switching on also calls ResumeAfterFire, the same release OnAfterShoot gives after a
		// shot.
		if (b) {
			this.gameObject.GetComponent<EnemyAIBase> ().ResumeAfterFire ();
		}
	}

	protected override void preloadVirtual ()
	{
		this._spriteBullet = AssetManager.Instance.LoadSprite ("Sprites/Humans/Bosses/XenoFemale/spin");
		this._fireAudio = (AudioClip)AssetManager.Instance.Load ("Audio/alienshoot");
		this._hitAudio = (AudioClip)AssetManager.Instance.Load ("Audio/alienshoot_hit");
		this._particleShoot = AssetManager.Instance.Load ("Particles/EnemyShoot");
		
		if (!GameManager.Instance.GameStarted) 
		{
			GameObject pObj = (GameObject)Instantiate (this._particleShoot);
			Destroy (pObj.GetComponent<AudioSource> ());
			Destroy (pObj, 0.016f);
		}
	}

	private void Awake ()
	{
		this.FireRate = 1f;
		this.Burst = 1f;
		this.Cooldown = 3;
		this.BulletLife = 2f;
		this.BulletSpeed = 7f;
		this.BulletHoming = 0f;
		this.BulletRecoil = 0f;
		this.BulletIntercept = false;

		this.TargetRange = 18f;
		this.TargetArc = 180f;

		this.Damage = 10;

		this.Multishots.Add (0);

		this.ShotOrigin.Add (new Vector3 (1f, 0f, 0f));

		base.Awake ();
		this._shotDelay = 0.33f;
		this._shotClampAngle = 5f;
	}

	private void Start ()
	{
		base.Start ();
	}

	private void Update ()
	{
		Bullet pCatch = null;
		foreach (KeyValuePair<Bullet, bool> iEntry in this._returning) {
			// At most one returning projectile is caught per frame: the first within 1 unit of the
			// boss. Destroyed bullets compare equal to null under Unity's equality, so they are
			// skipped.
			if (iEntry.Key != null && GOMacros.getDistanceTo (iEntry.Key.gameObject, this.gameObject) <= 1f) {
				pCatch = iEntry.Key;
				GOMacros.SetVisible (iEntry.Key.gameObject, false);
				Destroy (iEntry.Key.gameObject);
				break;
			}
		}
		// Removal waits until the loop ends, because changing a Dictionary while enumerating it
		// throws.
		if (pCatch != null) {
			this._returning.Remove (pCatch);
		}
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
		// The muzzle point mirrors origin.x toward the target. With origin (1, 0) and a target to
		// the left, cos < 0, so x = spriteOffset.x - 1.
		x_pos = this._spriteOffset.x + origin.x * Mathf.Sign (Mathf.Cos (angle));
		y_pos = this._spriteOffset.y + origin.y;

		GameObject pObj = Instantiate (this._particleShoot) as GameObject;
		pObj.transform.SetParent (this.gameObject.transform);
		pObj.transform.localPosition = new Vector3 (x_pos, y_pos);
		pObj.name = "EnemyShootParticle";
		ParticleSystem ps = pObj.GetComponent<ParticleSystem> ();
		ps.Play ();
		ps.GetComponent<Renderer> ().sortingLayerName = "Animations";
		pObj.AddComponent<ParticleAutoDestroy> ();

		this.gameObject.GetComponent<EnemyAIBase> ().StopAndFire ();
		this.PlayShootAnimator ("BoomerangAttack");
	}

	protected override void modifyBullet (GameObject bullet)
	{
		bullet.transform.RotateAroundLocal (Vector3.forward, -90f * Mathf.Deg2Rad);
		bullet.GetComponent<Bullet> ().SpriteAngle = -90f;
		bullet.GetComponent<SpriteRenderer> ().sprite = this._spriteBullet;
		// The collider is sized to two-thirds of the sprite's bounds, and then the bullet's own
		// sprite is cleared. The visible boomerang is the Spinner child built below.
		Vector2 spriteSize = bullet.GetComponent<SpriteRenderer> ().sprite.bounds.size;
		bullet.GetComponent<BoxCollider2D> ().size = spriteSize * 0.66f;
		bullet.GetComponent<SpriteRenderer> ().sprite = null;
		GOMacros.SetScale (bullet.gameObject, 1f, 1f, 1f);

		ParticleSystem ps = bullet.GetComponentInChildren<ParticleSystem> ();
		ps.startColor = Color.white;
		ParticleSystem.EmissionModule em = ps.emission;
		em.enabled = false;

		AudioManager.Instance.PlayOneShot (this._fireAudio, 0.5f);
		bullet.GetComponent<Bullet> ().SourceShoot (this);

		GameObject pObj = new GameObject ();
		pObj.name = "Spinner";
		pObj.transform.SetParent (bullet.transform);
		pObj.transform.localPosition = Vector3.zero;
		pObj.AddComponent<SpriteRenderer> ().sprite = this._spriteBullet;
		pObj.GetComponent<SpriteRenderer> ().sortingLayerName = "Animations";
		pObj.GetComponent<SpriteRenderer> ().sortingOrder = 1;
		// The spin direction is fixed by the sign of the x velocity at creation; it does not flip
		// when the projectile turns back.
		this.StartCoroutine (this.spin (pObj, bullet.GetComponent<CollisionControl2D> ().GetVelocity ().x));
	}

	IEnumerator spin (GameObject spinner, float vel)
	{
		// Turns the spinner 6° per frame. The loop ends once the spinner, a child of the bullet,
		// is destroyed along with the bullet.
		while (spinner != null) {
			Vector3 pRotation = spinner.transform.eulerAngles;
			pRotation.z += 6 * Mathf.Sign (vel);
			spinner.transform.eulerAngles = pRotation;
			yield return new WaitForEndOfFrame ();
		}
	}

	public override void OnAfterShoot ()
	{
		this.gameObject.GetComponent<EnemyAIBase> ().ResumeAfterFire ();
	}


	/// <summary>
	/// Sends a projectile back toward the boss with homing 30, a 10 s timeout and one more HP, and
	/// negates its velocity, so (7, 0) becomes (-7, 0).
	/// </summary>
	private void doReturn (Bullet bullet)
	{
		// A projectile already on its way back keeps its course, and ends at its next hit or
		// timeout.
		if (this._returning.ContainsKey (bullet))
			return;
		bullet.HP += 1;
		bullet.Homing = 30f;
		bullet.TimeOut = 10f;
		bullet.Target = this.gameObject;
		CollisionControl2D cc2d = bullet.GetComponent<CollisionControl2D> ();
		Vector3 vel = cc2d.GetVelocity ();
		cc2d.setVelocityX (-vel.x);
		cc2d.setVelocityY (-vel.y);
		this._returning [bullet] = true;
	}

	public override void OnUnitHit (Bullet bullet, GameObject unit)
	{
		// Hits, timeouts and destruction all route through doReturn; only the first of these calls
		// per projectile changes it.
		this.doReturn (bullet);
		this.DoKnockback (bullet.gameObject, unit, 4f, 4f, 0.3f);
	}

	public override void OnBulletTimeout (Bullet bullet)
	{
		this.doReturn (bullet);
	}

	public override void OnBulletDestroyed (Bullet bullet)
	{
		this.doReturn (bullet);
	}

	public override void EntityOnHealthDamage (Bullet bullet)
	{
	}
}
