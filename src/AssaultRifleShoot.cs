/*
 * Runs a rifle unit's three-round burst on ShootBase and builds its stats from saved upgrades for
 * unit 1. Awake sets the base stats and the shot pattern, and Start then adds the per-level
 * upgrades. Each bullet is re-skinned with a green projectile animation and an amber glow. A hit
 * spawns a yellow-spark impact under GameStage and knocks the unit back.
 */
using UnityEngine;

public class AssaultRifleShoot : ShootBase {
	Object _particleHit;

	protected override void preloadVirtual() {
		_fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/rifle");
		_hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/rifle_hit");
		
		_bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_green/Rifle_Bullet");
		_impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_green_impact");

		// The impact prefab is created once before the game starts, silenced and destroyed 0.016
		// seconds later.
		_particleHit = AssetManager.Instance.Load("Particles/AlienImpact");
		if (!GameManager.Instance.GameStarted) {
			var part = (GameObject)Instantiate(_particleHit);
			Destroy (part.GetComponent<AudioSource>());
			Destroy (part, 0.016f);
		}
	}

	void Awake() {
		FireRate = 0.15f;
		Burst = 3.0f;
		Cooldown = 0.6f;
		BulletLife = 1.2f;
		BulletSpeed = 10.0f;
		BulletHoming = 0.0f;
		BulletRecoil = 10f;
		BulletIntercept = false;
		TargetRange = 6.0f;
		TargetArc = 90f;

		Damage = 2;
		ShotOrigin.Add(new Vector3(0.6f, -0.6f, 0f));
		// Multishots and ShotOrigin are kept index-aligned: every angle added below is paired with
		// an origin at the same index.
		Multishots.Add(0.0f);

		// Upgrade 0 sets BulletHP to 2, letting a bullet take one extra hit.
		if(SaveManager.Instance.GetUpgradeForUnit(1,0) > 0) {
			//Piercing
			BulletHP = 2;
		}
		if(SaveManager.Instance.GetUpgradeForUnit(1,1) > 0) {
			//Shotgun shot
			Multishots.Add(25.0f);
			ShotOrigin.Add(new Vector3(0.6f, -0.6f, 0f));
		}
		if(SaveManager.Instance.GetUpgradeForUnit(1,2) > 0) {
			// Both lists take their entry at index 0, so they stay paired. With both spread
			// upgrades, the angles are -25, 0 and 25.
			Multishots.Insert(0, -25.0f);
			ShotOrigin.Insert(0, new Vector3(0.6f, -0.6f, 0f));
		}
		
		base.Awake();

		// Set after base.Awake, so this value is the one in place once base initialization has
		// run.
		_shotDelay = 0.016f; //to fix alignment to circle- kind of "hideous"
	}
	
	void Start () {
		base.Start();

		//Level Scaling
		Damage += 2 * SaveManager.Instance.GetUpgradeForUnit(1,3);
		// Each fire-rate level takes 0.08 off the cooldown, so level 3 gives 0.6 - 0.24 = 0.36
		// seconds. Range grows 1 unit per level.
		Cooldown -= 0.08f * SaveManager.Instance.GetUpgradeForUnit(1,4);
		gameObject.GetComponent<Entity>().health += 3 * SaveManager.Instance.GetUpgradeForUnit(1,5);
		TargetRange += 1.0f * SaveManager.Instance.GetUpgradeForUnit(1,6);
		// ResetEntity comes after the health change so the new value takes effect.
		gameObject.GetComponent<Entity>().ResetEntity();
	}
	
	void Update () {
		
	}
	
	void FixedUpdate () {
		base.FixedUpdate();
	}
	
	protected override void modifyBullet(GameObject bullet) {
		var partSys = bullet.GetComponentInChildren<ParticleSystem>();
		var em = partSys.emission;
		// Sets the emission rate of the bullet's child particle system to zero.
		em.rate = new ParticleSystem.MinMaxCurve(0f);

		AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
		
		bullet.transform.RotateAroundLocal(Vector3.forward, Mathf.PI / -2.0f); //flip sprite to face right
		bullet.GetComponent<Bullet>().SpriteAngle = -90;
		gameObject.GetComponent<CharControl>().AnimateSpriteState("Shoot");
		
		bullet.GetComponent<Animator>().enabled = true;
		bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
			
		// The glow sits 0.5 units ahead along the bullet's local x and is tinted amber at half
		// alpha.
		var glow = bullet.transform.Find("Glow").gameObject;
		glow.transform.localPosition = new Vector3(0.5f, 0f, 0f);
		glow.SetColor(255, 171, 0, 128);
		glow.SetScale(0.8f, 0.8f, 1f);
	}

	public override void ModifyImpact(ParticleSystem particle) {
		particle.startSize = 2.3f;
		particle.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material = _impactMaterial;
		
		var textSheet = particle.textureSheetAnimation;
		// The impact material is read as a 3 by 2 grid of sprite frames.
		textSheet.numTilesX = 3;
		textSheet.numTilesY = 2;
		
		var sparks = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
		// Sparks shrink to 60% of their size and fade from full alpha to zero while staying
		// yellow.
		sparks.startSize *= 0.6f;

		var sparksCol = sparks.colorOverLifetime;

		Gradient grad = new Gradient();
		grad.SetKeys(
			new GradientColorKey[]{
				new GradientColorKey(Color.yellow, 0.0f),
				new GradientColorKey(Color.yellow, 1.0f)},
			new GradientAlphaKey[]{
				new GradientAlphaKey(1.0f, 0.0f),
				new GradientAlphaKey(0.0f, 1.0f)});
		sparksCol.color = new ParticleSystem.MinMaxGradient(grad);
	}

	public override void OnBulletTimeout(Bullet bullet) {
		// A timed-out bullet is hidden rather than showing an impact.
		bullet.gameObject.SetVisible(false);
	}
	
	public override void OnUnitHit(Bullet bullet, GameObject unit) {
		var part = (GameObject)Instantiate(_particleHit,
            bullet.gameObject.transform.position,
            bullet.gameObject.transform.rotation);
        // The impact takes the bullet's position and rotation and is parented to GameStage, so it
        // does not follow the unit.
        part.transform.SetParent(GameObject.Find("GameStage").transform);
		part.name = "BulletDestroyParticle";
		
		var partSys = part.GetComponent<ParticleSystem>();
		
		// ModifyImpact must run before Play so the material and sparks are set on the first frame.
		ModifyImpact(partSys);
		partSys.Play();
		
		partSys.GetComponent<Renderer>().sortingLayerName = "Animations";
		
		part.AddComponent<ParticleAutoDestroy>();

		DoKnockback(bullet.gameObject, unit, 3, 3, 0.1f);
	}
}
