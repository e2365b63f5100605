/*
 * Fires energy balls that chain from target to target for the gunner of unit 7, using saved
 * upgrades. On each hit, OnUnitHit plays a red-to-cyan impact, changes the ball into a larger bolt
 * and calls chainBounce, which picks a new target within _aoe. With upgrade 2 and no target found,
 * the bolt heads back to the gunner and is entered in _returning. Update then watches that entry
 * and bounces the bolt again once it comes within 2.25 units. Bounce limits come from BulletHP,
 * which the Chain Up level raises in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuzzShoot : ShootBase {
	Object _particleHit;

	/// <summary>
	/// Search radius for the next bounce: 4, or 8 with the Wider Radius upgrade.
	/// </summary>
	float _aoe;
	RuntimeAnimatorController _ball;
	RuntimeAnimatorController _bolt;

	//If a shot returns to the gunner, it should only bounce once.
	//So we keep track of those bullets.
	Dictionary<Bullet,bool> _returning = new Dictionary<Bullet, bool>();

	protected override void preloadVirtual() {
		_fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/energygun");
		_hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/energygun_hit");

		_bolt = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/buzz_bolt/Buzz_Bolt");
		_ball = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/buzz_bolt/Buzz_Ball");
		_impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_energy_impact");

		_particleHit = AssetManager.Instance.Load("Particles/AlienImpact");
		if (!GameManager.Instance.GameStarted) {
			var part = (GameObject)Instantiate(_particleHit);
			Destroy (part.GetComponent<AudioSource>());
			Destroy (part, 0.016f);
		}
	}

	void Awake() {
		FireRate = 0.80f;
		Burst = 2.0f;
		Cooldown = 1.5f;
		BulletLife = 4.0f;
		BulletSpeed = 15f;
		// Starts at 2 so each bolt survives at least one bounce; Chain Up adds its level on top.
		BulletHP = 2;
		BulletHoming = 0.0f;
		BulletIntercept = false;
		TargetRange = 9f;
		TargetArc = 120f;
		
		Damage = 4;
		Multishots.Add(0.0f);
		ShotOrigin.Add(new Vector3(0.5f, 0.6f, 0f));

		if(SaveManager.Instance.GetUpgradeForUnit(7,0) > 0) {
			//Multishots
			Multishots.Add(5.0f);
			// The second shot leaves at 5 degrees from an origin 0.3 higher, index-paired with its
			// angle.
			ShotOrigin.Add(new Vector3(0.5f, 0.9f, 0f));
		}
		_aoe = 4f;
		if(SaveManager.Instance.GetUpgradeForUnit(7,1) > 0) {
			//Wider Radius
			_aoe = 8f;
		}
		if(SaveManager.Instance.GetUpgradeForUnit(7,3) > 0) {
			//Chain once more per level
			BulletHP += SaveManager.Instance.GetUpgradeForUnit(7, 3);
		}

		base.Awake();

		// Set after base.Awake so it is the value left in place.
		_shotDelay = 0.2f;
	}
	
	void Start () {
		base.Start();

		//Level Scaling
		Damage += 2 * SaveManager.Instance.GetUpgradeForUnit(7, 4);
		// Damage rises by 2 per level, and health and shield each rise by 3 per level. ResetEntity
		// then applies them.
		gameObject.GetComponent<Entity>().health += 3 * SaveManager.Instance.GetUpgradeForUnit(7, 5);
		gameObject.GetComponent<Entity>().shield += 3 * SaveManager.Instance.GetUpgradeForUnit(7, 6);
		gameObject.GetComponent<Entity>().ResetEntity();
	}
	
	void Update () {
		// Handles at most one returning bolt per frame. The entry is removed after the loop
		// because changing a Dictionary while enumerating it throws.
		Bullet bulletToRemove = null;
		foreach(var bullet in _returning.Keys) {
			if(bullet != null && bullet.gameObject.getDistanceTo(gameObject) <= 2.25f) {
				bulletToRemove = bullet;
				// Passing null as the unit means no collider is excluded when re-bouncing from
				// near the gunner.
				chainBounce(bullet, null);
				break;
			}
		}
		if(bulletToRemove != null)
			_returning.Remove(bulletToRemove);
	}
	
	void FixedUpdate () {
		base.FixedUpdate();
	}
	
	public override void OnBeforeShoot(Vector3 origin) {
		// The shoot animation is also triggered again in modifyBullet for each bullet.
		gameObject.GetComponent<CharControl>().AnimateSpriteState("Shoot");
	}
	
	protected override void modifyBullet(GameObject bullet) {
		var partSys = bullet.GetComponentInChildren<ParticleSystem>();
		var em = partSys.emission;
		em.rate = new ParticleSystem.MinMaxCurve(0f);

		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
		
		bullet.transform.RotateAroundLocal(Vector3.forward, Mathf.PI / -2.0f); //flip sprite to face right
		bullet.GetComponent<Bullet>().SpriteAngle = -90;
		gameObject.GetComponent<CharControl>().AnimateSpriteState("Shoot");

		bullet.GetComponent<Animator>().enabled = true;
		// Bullets fly as a small ball at 0.6 scale with a cyan glow, until the first hit swaps
		// them to _bolt.
		bullet.GetComponent<Animator>().runtimeAnimatorController = _ball;

		var glow = bullet.transform.Find("Glow").gameObject;
		glow.transform.localPosition = new Vector3(0f, 0f, 0f);
		glow.SetColor(0, 255, 255, 128);
		glow.SetScale(0.5f, 0.5f, 1f);

		bullet.SetScale(0.6f, 0.6f, 0.6f);
	}

	public override void ModifyImpact(ParticleSystem particle) {
		particle.startSize = 2.5f;
		particle.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material = _impactMaterial;
		
		var textSheet = particle.textureSheetAnimation;
		textSheet.numTilesX = 3;
		textSheet.numTilesY = 2;
		
		var sparks = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
		var sparksCol = sparks.colorOverLifetime;
		
		Gradient grad = new Gradient();
		// Sparks are red here, but OnUnitHit overwrites this gradient after calling ModifyImpact.
		grad.SetKeys(
			new GradientColorKey[]{
				new GradientColorKey(Color.red, 0.0f),
				new GradientColorKey(Color.red, 1.0f)},
			new GradientAlphaKey[]{
				new GradientAlphaKey(1.0f, 0.0f),
				new GradientAlphaKey(0.0f, 1.0f)});
		sparksCol.color = new ParticleSystem.MinMaxGradient(grad);
	}
	
	public override void OnBulletTimeout(Bullet bullet) {
		bullet.gameObject.SetVisible(false);
	}

	public override void OnUnitHit(Bullet bullet, GameObject unit) {
		var part = (GameObject)Instantiate(_particleHit,
            bullet.gameObject.transform.position,
            bullet.gameObject.transform.rotation);
        part.transform.SetParent(GameObject.Find("GameStage").transform);
		part.name = "BulletDestroyParticle";
		
		var partSys = part.GetComponent<ParticleSystem>();
		
		ModifyImpact(partSys);
		partSys.Play();
		
		partSys.GetComponent<Renderer>().sortingLayerName = "Animations";
		
		part.AddComponent<ParticleAutoDestroy>();

		//Energy color
		var sparks = part.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
		var sparksCol = sparks.colorOverLifetime;
		Gradient grad = new Gradient();
		// This replaces the red sparks from ModifyImpact with a red-to-cyan fade, so hits show the
		// energy color.
		grad.SetKeys(
			new GradientColorKey[]{
				new GradientColorKey(Color.red, 0.0f),
				new GradientColorKey(Color.cyan, 1.0f)},
			new GradientAlphaKey[]{
				new GradientAlphaKey(1.0f, 0.0f),
				new GradientAlphaKey(0.0f, 1.0f)});
		sparksCol.color = new ParticleSystem.MinMaxGradient(grad);

		// After its first hit the ball turns into a bolt at 1.5 scale.
		bullet.gameObject.GetComponent<Animator>().runtimeAnimatorController = _bolt;
		bullet.gameObject.SetScale(1.5f, 1.5f, 1.5f);

		DoKnockback(bullet.gameObject, unit, 4, 4, 0.1f);

		// The hit unit is passed so the bolt does not bounce straight back to it.
		chainBounce(bullet, unit);
	}

	void chainBounce(Bullet bullet, GameObject unit) {
		// Gathers every collider within _aoe of the bolt that matches the gunner's target mask.
		var cols = Physics2D.OverlapCircleAll(new Vector2 (bullet.transform.position.x, bullet.transform.position.y), _aoe, TargetFunctions.getTargetMask(gameObject));
		
		GameObject bounceTarget = null;
		int tryBounce = 0;
		// Up to five random picks are tried. The post-increment also counts a skipped pick, so if
		// the hit unit is the only collider in range, all five attempts fail and bounceTarget
		// stays null.
		while(tryBounce++ < 5 && cols.Length > 0) {
			var col = cols[Random.Range(0, cols.Length)];
			if(col.gameObject == unit) //don't bounce back to person
				continue;
			bounceTarget = col.gameObject;
			break;
		}
		// With the return upgrade, a bolt that finds no target is aimed at the gunner and marked
		// in _returning, so Update can bounce it once more when it gets close.
		if(SaveManager.Instance.GetUpgradeForUnit(7,2) > 0) {
			//if upgrade, shoot back to gunner
			if(bounceTarget == null) {
				//couldnt find a valid target
				_returning[bullet] = true;
				bounceTarget = gameObject;
				bullet.RefreshTargets(bounceTarget.gameObject);
			}
		}


		// The new heading is applied 0.1 seconds later from the bolt's position at that moment;
		// with no target the bolt keeps its course, and a bolt gone by then is left alone.
		LeanTween.delayedCall(bullet.gameObject, 0.1f, () => {
		if(bounceTarget != null) {
			Vector3 start = bullet.gameObject.transform.position + (Vector3) TargetFunctions.getSpriteOffset(bullet.gameObject);

			Vector3 target = bounceTarget.transform.position + (Vector3)TargetFunctions.getSpriteOffset(bounceTarget);
			// The heading keeps the bolt's current speed. From (0,0) to (3,4), the angle is about
			// 0.927 radians, so a speed of 15 becomes a velocity of (9, 12) and the sprite turns
			// about 53.13 degrees.
			var angle = Mathf.Atan2(target.y - start.y, target.x - start.x);

			var cc = bullet.gameObject.GetComponent<CollisionControl2D>();
			float speed = cc.GetVelocity().magnitude;
			cc.setVelocityX(Mathf.Cos(angle) * speed);
			cc.setVelocityY(Mathf.Sin(angle) * speed);

			//rotate bullet sprite
			var diff = bullet.transform.localRotation;
			diff.eulerAngles = new Vector3(0f, 0f, angle * Mathf.Rad2Deg);
			bullet.transform.localRotation = diff;

			// Target and RefreshTargets are updated last, so the bolt's hit checks aim at the new
			// target.
			bullet.Target = bounceTarget.gameObject;
			bullet.RefreshTargets(bounceTarget.gameObject);
		}});
	}
}
