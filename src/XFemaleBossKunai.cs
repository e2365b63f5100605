/*
 * Runs a boss kunai attack that fires three animated, flashing projectiles per shot. Unlike the
 * other attacks it starts active, so it fires until Activate(false) is called. Each shot shows a
 * muzzle particle on the side facing the target, halts the AI with StopAndFire and plays
 * "KunaiAttack". OnAfterShoot then releases the AI.
 */
using UnityEngine;

public class XFemaleBossKunai : ShootBase
{
	private Sprite _spriteBullet;
	private Object _particleShoot;

	public XFemaleBossKunai ()
	{
	}

	/// <summary>
	/// Starts true, so this attack runs before any Activate call. XFemaleBossPhases turns it off in
	/// phase 2 and back on in phase 4.
	/// </summary>
	new bool _isActive = true;

	public void Activate (bool b)
	{
		this._isActive = b;
		this._currentCooldown = this.Cooldown;
		this._currentBurst = 0;
		this._currentRate = this.FireRate;

		if (b) {
			this.gameObject.GetComponent<EnemyAIBase> ().ResumeAfterFire ();
		}
	}

	protected override void preloadVirtual ()
	{
		// No sprite is used; the projectile's look comes from the animator controller that
		// modifyBullet assigns.
		this._spriteBullet = null;
		this._bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController ("Particles/projectile_blue2/Sniper_Bullet");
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
		this.BulletSpeed = 6f;
		this.BulletHoming = 0f;
		this.BulletRecoil = 0f;
		this.BulletIntercept = false;

		this.TargetRange = 18f;
		this.TargetArc = 180f;

		this.Damage = 10;

		// Three Multishots values (-15, 0, 15) and three origins 0.3 apart vertically, listed in
		// the same order.
		this.Multishots.Add (-15f);
		this.Multishots.Add (0f);
		this.Multishots.Add (15f);

		this.ShotOrigin.Add (new Vector3 (1f, -0.3f, 0f));
		this.ShotOrigin.Add (new Vector3 (1f, 0f, 0f));
		this.ShotOrigin.Add (new Vector3 (1f, 0.3f, 0f));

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
		// origin.x flips sign with the target's side, so the muzzle particle appears on the side
		// facing the target.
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
		this.PlayShootAnimator ("KunaiAttack");
	}

	protected override void modifyBullet (GameObject bullet)
	{
		bullet.transform.RotateAroundLocal (Vector3.forward, -90f * Mathf.Deg2Rad);
		bullet.GetComponent<Bullet> ().SpriteAngle = -90f;
		bullet.GetComponent<SpriteRenderer> ().sprite = this._spriteBullet;

		bullet.GetComponent<Animator> ().enabled = true;
		bullet.GetComponent<Animator> ().runtimeAnimatorController = this._bulletAnimator;
		GOMacros.SetScale (bullet.gameObject, 1f, 1f, 1f);

		ParticleSystem ps = bullet.GetComponentInChildren <ParticleSystem> ();
		ps.startColor = Color.white;
		ParticleSystem.EmissionModule em = ps.emission;
		// The child trail is tinted white and its emission switched off, so it emits nothing.
		em.enabled = false;

		AudioManager.Instance.PlayOneShot (this._fireAudio, 0.5f);

		bullet.AddComponent<FlashSpriteColor>();
		bullet.GetComponent<Bullet> ().SourceShoot (this);
	}

	public override void OnAfterShoot ()
	{
		this.gameObject.GetComponent<EnemyAIBase> ().ResumeAfterFire ();
	}

	public override void EntityOnHealthDamage (Bullet bullet)
	{
	}

	public override void OnUnitHit (Bullet bullet, GameObject unit)
	{
		this.DoKnockback (bullet.gameObject, unit, 4f, 4f, 0.3f);
	}
}
