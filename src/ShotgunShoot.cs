/*
 * A short-range weapon that fires one angled shot per attack, performs a ground slam after a
 * charged jump, and turns enemy bullets back on their shooters. Awake and Start set the base stats
 * and apply the upgrade levels stored for unit 3. doShots first calls OnBeforeShoot, which snaps
 * the aim into _clampedAngle, then queues the shot, and modifyBullet later turns _clampedAngle
 * into the bullet's velocity. A double or wall jump arms a charge, and the next CCFloorCheck runs
 * the slam, which damages, knocks back or deflects everything within radius 3. Bullets that have
 * been deflected are tracked in _deflected, and Update prunes them once they are destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShotgunShoot : ShootBase
{
	private Sprite _bulletSprite;
	private UnityEngine.Object _particleDeflect;
	private UnityEngine.Object _particleHit;
	/// <summary>
	/// Aim angle in degrees, written by OnBeforeShoot and read by modifyBullet; it stays within
	/// [-30, 30] when aiming right and within [150, 210] when aiming left.
	/// </summary>
	private float _clampedAngle;
	/// <summary>
	/// Set by charge and cleared by slam; while it is set, further jumps do not recharge and the
	/// next floor check slams.
	/// </summary>
	private bool _didDoubleJump;
	/// <summary>
	/// Bullets deflected by OnBulletHit; destroyed entries compare equal to null and are removed in
	/// Update.
	/// </summary>
	private List<GameObject> _deflected = new List<GameObject>();

	public ShotgunShoot()
	{
	}

	protected override void preloadVirtual()
	{
		_bulletSprite = GOMacros.loadSpritefromAtlas(this, "Atlases/Projectiles", "projectile_tank");
		_fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/energygun");
		_hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/energygun_hit");
		_impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_tank_impact");
		_particleDeflect = AssetManager.Instance.Load("YellowExplosion");
		_particleHit = AssetManager.Instance.Load("Particles/AlienImpact");

		// Before the game starts, one throwaway instance of each effect is created and destroyed
		// after 0.016 s; the hit copy has its AudioSource component removed first.
		if (!GameManager.Instance.GameStarted)
		{
			var particleHit = (GameObject)Instantiate(_particleHit);
			Destroy(particleHit.GetComponent<AudioSource>());
			Destroy(particleHit, 0.016f);
			Destroy((GameObject)Instantiate(_particleDeflect), 0.016f);
		}
	}

	void Awake()
	{
		FireRate = 0.6f;
		Burst = 3.0f;
		Cooldown = 1.0f;
		BulletLife = 0.15f;
		BulletSpeed = 15.0f;
		BulletHoming = 0.0f;
		BulletHP = 1;
		BulletIntercept = false;
		TargetRange = 3.0f;
		TargetArc = 120.0f;
		Damage = 15;

		// As long as Multishots stays empty, doShots uses the single-shot branch with this origin
		// only.
		ShotOrigin.Add(new Vector3(0.75f, 0.0f));

		// Upgrade 0 raises bullet HP to 2; upgrade 1 turns on interception and deflection.
		if (SaveManager.Instance.GetUpgradeForUnit(3, 0) > 0)
		{
			BulletHP = 2;
		}
		if (SaveManager.Instance.GetUpgradeForUnit(3, 1) > 0)
		{
			BulletIntercept = true;
            BulletDeflect = true;
		}

		base.Awake();
        // Assigned after base.Awake, so this value replaces whatever base.Awake leaves there;
        // doShots waits this long between OnBeforeShoot and firing.
        _shotDelay = 0.16f;
	}

	void Start()
	{
		base.Start();

		if (SaveManager.Instance.GetUpgradeForUnit(3, 3) > 0)
		{
			gameObject.GetComponent<Entity>().shield_regen = 3;
		}
		// A flat +5 health and shield comes first, then a per-level bonus, e.g. level 2 of upgrade
		// 4 gives +4 damage and level 2 of upgrade 5 gives +6 health.
		gameObject.GetComponent<Entity>().health += 5;
		gameObject.GetComponent<Entity>().shield += 5;

		Damage += 2 * SaveManager.Instance.GetUpgradeForUnit(3, 4);
		gameObject.GetComponent<Entity>().health += 3 * SaveManager.Instance.GetUpgradeForUnit(3, 5);
		gameObject.GetComponent<Entity>().shield += 3 * SaveManager.Instance.GetUpgradeForUnit(3, 6);
		
		// Comes after all the stat changes above.
		gameObject.GetComponent<Entity>().ResetEntity();
	}
	
	void Update ()
	{
		// The index advances only when nothing is removed, because RemoveAt shifts the next
		// element into slot i and that element must be checked next.
		var i = 0;
		while (i < _deflected.Count)
		{
			if (_deflected[i] == null)
			{
				_deflected.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
	}

	void FixedUpdate()
	{
		base.FixedUpdate();
	}

	/// <summary>
	/// The charge is armed only once; charge sets the flag only when upgrade 2 is owned, so without
	/// it every jump calls charge to no effect.
	/// </summary>
	public void OnDoubleJump()
	{
		if (!_didDoubleJump)
		{
			charge();
		}
	}

	public void OnWallJump()
	{
		if (!_didDoubleJump)
		{
			charge();
		}
	}

	public void CCFloorCheck()
	{
		if (_didDoubleJump)
		{
			// The flag can stay set across many floor checks if the upgrade is missing, because
			// only slam clears it.
			if (SaveManager.Instance.GetUpgradeForUnit(3, 2) > 0)
			{
				slam();
			}
		}
	}
	
	private void charge()
	{
		if (SaveManager.Instance.GetUpgradeForUnit(3, 2) > 0)
		{
			// The effect is parented with worldPositionStays false, so (-0.25, 0.5) is an offset
			// from the unit; it is removed after 1.8 s.
			var particleCharge = Instantiate(AssetManager.Instance.Load("Particles/LucyCharge"), new Vector3(-0.25f, 0.5f, 0.0f), new Quaternion()) as GameObject;
			particleCharge.transform.SetParent(gameObject.transform, false);
			particleCharge.name = "LucyCharge";
			ParticleSystem chargeParticle = particleCharge.GetComponent<ParticleSystem>();
			Destroy(particleCharge, 1.8f);
			_didDoubleJump = true;
		}
	}

	private void slam()
	{
		// Cleared first so each charge gives exactly one slam.
		_didDoubleJump = false;
		LeanTween.delayedCall(0.02f, () => {
			gameObject.GetComponentInChildren<Animator>().Play("Shoot");
		});
		
		var slamFx = Instantiate(AssetManager.Instance.Load("Particles/LucySlam"), gameObject.transform.position, new Quaternion()) as GameObject;
		slamFx.transform.SetParent(GameObject.Find("GameStage").transform);
		slamFx.name = "LucySlam";
		Destroy(slamFx, 3.0f);
		
		var camControl = GameObject.Find("Main Camera").GetComponent<CameraTarget>();
		camControl.ShakeCamera(0.12f, 0.12f, 0.3f);
		
		// Radius 3 matches TargetRange; each hit collider is handled as an Entity (damage, hit
		// effect, knockback 6) or, failing that, as a Bullet (deflection).
		var deflectTargets = Physics2D.OverlapCircleAll(new Vector2(gameObject.transform.position.x, gameObject.transform.position.y), 3.0f, TargetFunctions.getTargetMask(gameObject));
		foreach (var col in deflectTargets)
		{
			if (col.GetComponent<Entity>() != null)
			{
				col.GetComponent<Entity>().TakeDamage(Damage, null, gameObject);

				var destroyFx = Instantiate(_particleHit, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
				destroyFx.transform.SetParent(col.transform);
				// The hit effect follows the target, placed at its sprite offset; ModifyImpact
				// zeroes its particle sizes.
				destroyFx.transform.localPosition = TargetFunctions.getSpriteOffset(col.gameObject);
				destroyFx.name = "BulletDestroyParticle";
				var particleS = destroyFx.GetComponent<ParticleSystem>();
				ModifyImpact(particleS);
				particleS.Play();
				particleS.GetComponent<Renderer>().sortingLayerName = "Animations";
				destroyFx.AddComponent<ParticleAutoDestroy>();
				
				DoKnockback(gameObject, col.gameObject, 6.0f, 6.0f, 0.1f);
			}
			else if (col.GetComponent<Bullet>())
			{
				// This path does not consult _deflected, so a bullet deflected earlier can be
				// deflected again by a slam.
				deflectBullet(col.gameObject);
			}
		}
	}

	protected override bool doShots()
	{
		// Returns false when there is no target or when the target Entity has no health left;
		// bullet targets skip the health check.
		if (_currentTarget == null)
		{
			return false;
		}
		var targetBullet = _currentTarget.GetComponent<Bullet>();
		if (targetBullet == null)
		{
			var targetEntity = _currentTarget.GetComponent<Entity>();
			if (targetEntity != null)
			{
				//check if _currentTarget has health
				if (targetEntity.GetHealth() <= 0)
				{
					return false;
				}
			}
		}
		
		// The target position is captured now, so the delayed shot aims at where the target was
		// when the shot was queued; a shot whose target is gone by then is not fired.
		var targetLoc = _currentTarget.transform.position;

		var delay = _shotDelay;

		// In the multishot branch Multishots[i] is paired with ShotOrigin[i], so ShotOrigin needs
		// at least as many entries as Multishots.
		if (Multishots.Count == 0)
		{
			// Called before the delay, so _clampedAngle is already set by the time the bullet is
			// built.
			OnBeforeShoot(ShotOrigin[0]);
			LeanTween.delayedCall(delay, () => { if (_currentTarget != null) singleShot(0.0f, ShotOrigin[0], targetLoc); });
		}
		else
		{
			OnBeforeShoot(ShotOrigin[0]);
			LeanTween.delayedCall(delay, () =>
			{
				if (_currentTarget == null)
				{
					return;
				}
				for (var i = 0; i < Multishots.Count; i++)
				{
					singleShot(Multishots[i], ShotOrigin[i], targetLoc);
				}	
			});
		}

		return true;
	}

	public override void OnBeforeShoot(Vector3 origin)
	{
		Debug.Log("BEFORE Shoot");

		LeanTween.delayedCall(0.016f, () => {
			gameObject.GetComponentInChildren<Animator>().Play("Shoot");		
		});

		// Both ends are measured from sprite offsets, not transform origins.
		var posX = gameObject.transform.position.x + _spriteOffset.x;
		var posY = gameObject.transform.position.y + _spriteOffset.y;
		
		var targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);

		var targetX = _currentTarget.transform.position.x + targetOffset.x;
		var targetY = _currentTarget.transform.position.y + targetOffset.y;
		var targetAngle = Mathf.Atan2(targetY - posY, targetX - posX);

		posX = _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(targetAngle));
		posY = _spriteOffset.y + origin.y;
		
		// Mathf.Sign gives 1 for zero, so a target straight above or below counts as facing right.
		var originSign = Mathf.Sign(Mathf.Cos(targetAngle));

		// The division by 5 is rounded toward the horizontal axis: aiming right at 37° gives
		// floor(7.4)·5 = 35, and aiming left at 142° gives ceil(28.4)·5 = 145.
		if (originSign * Mathf.Sign(targetAngle) > 0)
		{
			_clampedAngle = Mathf.Floor(Mathf.Rad2Deg * targetAngle / 5.0f);
		}
		else
		{
			_clampedAngle = Mathf.Ceil(Mathf.Rad2Deg * targetAngle / 5.0f);
		}
		
		_clampedAngle *= 5.0f;
		
		if (originSign > 0)
		{
			_clampedAngle = Mathf.Max(-30.0f, _clampedAngle);
			_clampedAngle = Mathf.Min(30.0f, _clampedAngle);
		}
		else
		{
			// Left-facing negative angles are moved into 0–360 before clamping, e.g. -145 + 360 =
			// 215, which clamps to 210; 145 clamps up to 150.
			if (_clampedAngle < 0)
			{
				_clampedAngle += 360.0f;
			}
			_clampedAngle = Mathf.Max(150.0f, _clampedAngle);
			_clampedAngle = Mathf.Min(210.0f, _clampedAngle);
		}
	}

	protected override void modifyBullet(GameObject bullet)
	{
		bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI * 0.5f);
		var bulletScript = bullet.GetComponent<Bullet>();
		bulletScript.SpriteAngle = -90.0f;
		
		bullet.GetComponent<SpriteRenderer>().sprite = _bulletSprite;
		var bulletColor = new Color();
		bulletColor.r = 255; bulletColor.b = 255; bulletColor.g = 255; bulletColor.a = 255;
		bullet.GetComponent<SpriteRenderer>().color = bulletColor;
		
		var boundSize = bullet.GetComponent<SpriteRenderer>().sprite.bounds.size;
		// The collider covers 66% of the sprite bounds.
		bullet.GetComponent<BoxCollider2D>().size = boundSize * 0.66f;
		
		var scale = bullet.transform.localScale;
		scale.y = 1;
		scale.x = 1;
		bullet.transform.localScale = scale;
		
		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
		
		var blasterGlow = bullet.transform.Find("Glow").gameObject;
		
		GOMacros.SetColor(blasterGlow, 255, 128, 0, 255);
		GOMacros.SetScale(blasterGlow, 2.0f, 3.0f, 1.0f);

		var posX = gameObject.transform.position.x + _spriteOffset.x;
		var posY = gameObject.transform.position.y + _spriteOffset.y;
		
		var targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);

		var targetX = _currentTarget.transform.position.x + targetOffset.x;
		var targetY = _currentTarget.transform.position.y + targetOffset.y;
		var targetAngle = Mathf.Atan2(targetY - posY, targetX - posX);
		
		targetAngle = Mathf.Atan2(targetY - posY, targetX - posX);
		// The random recoil of ±BulletRecoil degrees only decides which way the shooter's sprite
		// faces; the velocity below ignores it.
		targetAngle += Mathf.PI / 180.0f * UnityEngine.Random.Range(-BulletRecoil, BulletRecoil);
		
		var dirX = Mathf.Cos(targetAngle);
		var dirY = Mathf.Sin(targetAngle);

		if (gameObject.GetComponentInChildren<SpriteRenderer>())
		{
			gameObject.GetComponentInChildren<SpriteRenderer>().flipX = (dirX < 0);
		}

		var bulletController = bullet.GetComponent<CollisionControl2D>();
		// Speed follows _clampedAngle, e.g. at 30° the velocity is (0.866, 0.5) ×
		// TotalBulletSpeed().
		bulletController.setVelocityX(Mathf.Cos(Mathf.PI / 180.0f * _clampedAngle) * TotalBulletSpeed());
		bulletController.setVelocityY(Mathf.Sin(Mathf.PI / 180.0f * _clampedAngle) * TotalBulletSpeed());
	}

	private void deflectBullet(GameObject target)
	{
		// A bullet is deflected once; OnBulletHit skips the ones already listed.
		_deflected.Add(target);
		
		var bullet = target.GetComponent<Bullet>();
		// Source and Target are swapped, so the bullet now belongs to this unit and aims at
		// whoever fired it; InitSource runs after the new source is set.
		var prevSource = bullet.Source;
		bullet.Source = gameObject;
		bullet.Target = prevSource;
		// The damage is halved and truncated, e.g. 15 becomes 7 and 1 becomes 0.
		bullet.Damage = (int)(bullet.Damage * 0.5f);
		bullet.InitSource();
		var angleTo = GOMacros.getAngleTo(bullet.Source, bullet.Target);
		var rotation = bullet.transform.localRotation;
		rotation.eulerAngles = new Vector3(0, 0, angleTo);
		bullet.transform.localRotation = rotation;
		bullet.HP += 1;
		var cc = bullet.GetComponent<CollisionControl2D>();
		var prevSpeed = cc.GetVelocity();
		// The velocity is reversed and sped up by 25%, e.g. (4, -2) becomes (-5, 2.5).
		cc.setVelocityX(prevSpeed.x * -1.25f);
		cc.setVelocityY(prevSpeed.y * -1.25f);
		
		var destroyFx = Instantiate(_particleDeflect, target.transform.position, target.transform.rotation) as GameObject;
		var particleS = destroyFx.GetComponent<ParticleSystem>();
		particleS.Play();
		particleS.GetComponent<Renderer>().sortingLayerName = "Animations";
		destroyFx.AddComponent<ParticleAutoDestroy>();
		
		gameObject.GetComponentInChildren<Animator>().Play("Shoot");
	}
    
    public override void OnBulletHit(Bullet bullet, GameObject target)
    {
		// The hit object is handed to deflectBullet, which reads its Bullet component, so it is
		// expected to be a bullet; objects already in the list are skipped.
		if (!_deflected.Contains(target))
		{
			deflectBullet(target);
		}
    }

    public override void ModifyImpact(ParticleSystem particle)
    {
        // Both the main system and the child named "Sparks" get zero start size.
        particle.startSize = 0.0f;
        
        var sparksPt = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
        sparksPt.startSize *= 0.0f;
    }

    public void impact(ParticleSystem particle)
    {
        // Builds a 4.5-size impact from a 3×3 texture sheet emitting a single particle at time 0,
        // with sparks enlarged 1.5× and tinted red, fading to transparent.
        if (particle == null)
        {
            return;
        }
        particle.startSize = 4.5f;
        particle.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material = _impactMaterial;
        var tsa = particle.textureSheetAnimation;
        tsa.enabled = true;
        tsa.numTilesX = 3;
        tsa.numTilesY = 3;
        
        var emission = particle.emission;
        emission.SetBursts(new ParticleSystem.Burst[]{ new ParticleSystem.Burst(0.0f, 1, 1) });
        
        var sparksPt = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
        sparksPt.startSize *= 1.5f;

        var colorOT = sparksPt.colorOverLifetime;
        Gradient grad = new Gradient();
        grad.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.red, 0.0f), new GradientColorKey(Color.red, 1.0f) }, new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(0.0f, 1.0f) } );
        colorOT.color = grad;
    }

    public override void OnBulletTimeout(Bullet bullet)
    {
        // Leaves an afterimage and then hides the bullet rather than destroying it.
        shadowBullet(bullet);

        GOMacros.SetVisible(bullet.gameObject, false);
    }
    
    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        var destroyFx = Instantiate(_particleHit, bullet.gameObject.transform.position, bullet.gameObject.transform.rotation) as GameObject;
        destroyFx.transform.SetParent(GameObject.Find("GameStage").transform);
        destroyFx.name = "BulletDestroyParticle";
        var particleS = destroyFx.GetComponent<ParticleSystem>();

        // Uses impact, not ModifyImpact, so unit hits show the full-size effect.
        impact(particleS);

        particleS.Play();
        particleS.GetComponent<Renderer>().sortingLayerName = "Animations";
        destroyFx.AddComponent<ParticleAutoDestroy>();
        
        DoKnockback(bullet.gameObject, unit, 10.0f, 10.0f, 0.1f);

        // An afterimage appears only once the bullet's HP has run out.
        if (bullet.HP <= 0)
        {
            shadowBullet(bullet);
        }
    }

	/// <summary>
	/// Hitting cover produces no effect.
	/// </summary>
	public override void OnCoverHit(Bullet bullet, GameObject cover)
	{
	}

    public override void OnBulletDestroyed(Bullet bullet)
    {
        shadowBullet(bullet);
    }

    private void shadowBullet(Bullet bullet)
    {
        var blastFx = Instantiate(AssetManager.Instance.Load("Particles/LucyBlast"), bullet.gameObject.transform.position, new Quaternion()) as GameObject;
        blastFx.transform.SetParent(GameObject.Find("GameStage").transform);
        blastFx.name = "LucyBlast";
        var blastParticle = blastFx.GetComponent<ParticleSystem>();
        Destroy(blastFx, 3.0f);
        
        // A sprite-only copy of the bullet with a glow material, which grows by 0.15 over 0.5 s,
        // fades, and is destroyed after 1.1 s.
        var shadowParticle = new GameObject();
        shadowParticle.transform.SetParent(GameObject.Find("GameStage").transform);
        shadowParticle.name = "LucyShadow";
        shadowParticle.transform.position = bullet.gameObject.transform.position;
        var shadowSprite = shadowParticle.AddComponent<SpriteRenderer>();
        var originalSprite = bullet.gameObject.GetComponent<SpriteRenderer>();
        shadowSprite.sprite = originalSprite.sprite;
        shadowSprite.color = originalSprite.color;
        shadowSprite.transform.position = originalSprite.transform.position;
        shadowSprite.flipY = originalSprite.flipY;
        shadowSprite.flipX = originalSprite.flipX;
        shadowSprite.transform.localRotation = originalSprite.transform.localRotation;
        shadowSprite.transform.localScale = originalSprite.transform.localScale;
        shadowSprite.sortingLayerID = originalSprite.sortingLayerID;
        shadowSprite.sortingOrder = originalSprite.sortingOrder;
        shadowSprite.material = AssetManager.Instance.LoadMaterial("Particles/TorriNex/glow");
        // The blast effect is scaled to match the bullet.
        GOMacros.SetScale(blastFx, shadowSprite.transform.localScale.x, shadowSprite.transform.localScale.y, shadowSprite.transform.localScale.z);
        LeanTween.scale(shadowParticle, shadowSprite.transform.localScale + new Vector3(0.15f, 0.15f, 0.0f), 0.5f);
        StartCoroutine(fadeColor(shadowSprite));
        Destroy(shadowParticle, 1.1f);
    }
    
    private IEnumerator fadeColor(SpriteRenderer sprite)
    {
        int curColor = 255;
        // Alpha drops by 7 each step and passes zero after 37 steps (255 − 259 = −4), at least
        // about 0.6 s; the null check ends the loop once Destroy removes the sprite.
        while (sprite != null && sprite.color.a > 0.0f)
        {
            curColor = curColor - 7;
            GOMacros.SetColor(sprite.gameObject, 255, 255, 255, curColor);
            yield return new WaitForSeconds(0.016f);
        }
    }
}
