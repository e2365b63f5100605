/*
 * Builds a homing missile weapon on top of ShootBase. Awake sets base stats and applies save-file
 * upgrades before base.Awake, and Start adds bonuses that scale with upgrade level after
 * base.Start. Every fired missile passes through modifyBullet, which styles it and records it in a
 * list of live missiles. FixedUpdate prunes destroyed missiles from that list. Once Burst times
 * the number of multishot angles is reached, it zeroes the base firing counters every step until
 * every missile is gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissilesShoot : ShootBase
{
    // 'Permanent' Fields
    private UnityEngine.Object _missileTrail;

    // 'Temporary' Fields
    private List<GameObject> _activeMissiles;
    private bool _atMaxMissiles;

    public MissilesShoot() : base(){
    }
    protected override void preloadVirtual()
    {
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/missile");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/missile_hit");
        _bulletAnimator = AssetManager.Instance.LoadRuntimeAnimatorController("Particles/projectile_yellow/Missile_Bullet");
        _impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_rocketeer_impact");
        _missileTrail = AssetManager.Instance.Load("Jetpack");
        // Load Missile trail separately
        if(!GameManager.Instance.GameStarted) {
            GameObject trail = (GameObject)UnityEngine.Object.Instantiate(_missileTrail);
            UnityEngine.Object.Destroy(trail, 0.016f);
        }
    }

    private void Awake()
    {

        FireRate = 0.4f;
        Burst = 3f;
        Cooldown = 1.0f;
        BulletLife = 2.5f;
        BulletSpeed = 5.0f;
        BulletHoming = 3f;
        BulletRecoil = 45.0f;
        BulletIntercept = false;
        TargetRange = 6f;
        TargetArc = 90f;

        // Multishots and ShotOrigin are filled in step, one origin per angle entry, and Double
        // Volley adds a second pair.
        Multishots.Add(25);
        ShotOrigin.Add(new Vector3(-0.25f, -0.2f));

        Damage = 3;
        // Initialize source values if needed
        if(SaveManager.Instance.GetUpgradeForUnit(2, 0) > 0){ // Fast Missiles 
            Burst += 1;
        }
        if(SaveManager.Instance.GetUpgradeForUnit(2, 1) > 0){ // Machine Missiles
            Burst += 1;
        }
        if(SaveManager.Instance.GetUpgradeForUnit(2, 2) > 0){ // Double Volley
            Multishots.Add(55);
            ShotOrigin.Add(new Vector3(-0.25f, -0.2f));
        }
        if (SaveManager.Instance.GetUpgradeForUnit(2, 3) > 0){ // Gotta Go Fast!
            Cooldown = 0.6f;
        }

        base.Awake();

        // The list is created in Awake, so it exists before the first FixedUpdate or modifyBullet
        // call.
        _activeMissiles = new List<GameObject>();
        _atMaxMissiles = false;
        _shotDelay = 0.016f;

    }

    void Start()
    {
        base.Start();
        // Initialize entity metadata if needed
        Damage = Damage + (2 * SaveManager.Instance.GetUpgradeForUnit(2, 4)); // Missile Launcher+
        this.gameObject.GetComponent<Entity>().health = this.gameObject.GetComponent<Entity>().health + (3 * SaveManager.Instance.GetUpgradeForUnit(2, 5)); // Armored Launchers
        TargetRange = TargetRange + (1f * SaveManager.Instance.GetUpgradeForUnit(2, 6)); // Far Sight

        this.gameObject.GetComponent<Entity>().ResetEntity();
    }

    void Update()
    {

    }

    // FixedUpdate is called once per fixed physics step
    void FixedUpdate()
    {
        // Destroyed missiles compare equal to null through Unity's object equality and are removed
        // here; the index advances only when nothing was removed, so no element is skipped.
        int i = 0;
        while(i < _activeMissiles.Count){
            if(_activeMissiles[i] == null){
                _activeMissiles.RemoveAt(i);
            }
            else{
                i++;
            }
        }
        _activeMissiles.TrimExcess();
        // The cap is Burst times the number of multishot angles: 3 × 1 = 3 by default, and 5 × 2 =
        // 10 with both burst upgrades and Double Volley.
        if(_activeMissiles.Count >= Burst * Multishots.Count){ //Ammunition 
            _atMaxMissiles = true;
        }
        // The flag is latched: once the cap is hit it clears only when every tracked missile is
        // gone, not when the count drops below the cap.
        if(_activeMissiles.Count == 0 && _atMaxMissiles){
            _atMaxMissiles = false;
        }
        // While latched, the rate, cooldown and burst counters are zeroed every step before
        // base.FixedUpdate runs.
        if(_atMaxMissiles){
            _currentRate = 0f;
            _currentCooldown = 0f;
            _currentBurst = 0f;
        }
        base.FixedUpdate();
    }

    protected override void modifyBullet(GameObject bullet)
    {
        ParticleSystem particle = bullet.GetComponentInChildren<ParticleSystem>();

        var emissions = particle.emission;
        emissions.rate = new ParticleSystem.MinMaxCurve(10f);
        particle.startColor = new Color(1f, 0.55f, 0f, 1f);
        particle.startLifetime = 0.75f;

		// RotateAroundLocal takes radians, so -90 degrees is converted; SpriteAngle records the
		// same turn.
		bullet.transform.RotateAroundLocal(Vector3.forward, -90*Mathf.Deg2Rad);
		bullet.GetComponent<Bullet>().SpriteAngle = -90f;

        AudioManager.Instance.PlayOneShot(_fireAudio, 0.25f); // Fire Sound 
        this.gameObject.GetComponent<CharControl>().AnimateSpriteState("Shoot");
        bullet.GetComponent<Animator>().enabled = true;
        bullet.GetComponent<Animator>().runtimeAnimatorController = _bulletAnimator;
        // Recording the bullet here is what feeds the ammunition cap checked in FixedUpdate.
        _activeMissiles.Add(bullet);

        // Get the child glow object
        GameObject glow = bullet.transform.Find("Glow").gameObject;
        glow.transform.localPosition = new Vector3(0.05f, 0.05f, 0f);
        GOMacros.SetColor(glow, 171, 255, 0, 128);
        GOMacros.SetScale(glow, 0.3f, 0.3f, 1f);

        // Flip the missile if it is going backwards
        if(bullet.GetComponent<CollisionControl2D>().GetVelocity().x < 0){
            bullet.GetComponent<SpriteRenderer>().flipY = true;
        }

        GOMacros.SetScale(bullet, 1.5f, 1.5f, 1.5f);
    }

    public override void ModifyImpact(ParticleSystem particle)
    {

        particle.startSize = 3.5f;
        particle.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material = _impactMaterial;
        // The impact material is read as a 2 by 3 sprite sheet.
        ParticleSystem.TextureSheetAnimationModule sheet = particle.textureSheetAnimation;
        sheet.numTilesX = 2;
        sheet.numTilesY = 3;

        ParticleSystem sparks = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
        ParticleSystem.ColorOverLifetimeModule colorModule = sparks.colorOverLifetime;
        //Set the gradient to yellow-to-(yellow with alpha 0).
        Gradient grad = new Gradient();
        grad.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.yellow, 0.0f), new GradientColorKey(Color.yellow, 1.0f) }, new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(0.0f, 1.0f) });
        colorModule.color = new ParticleSystem.MinMaxGradient(grad);
    }

    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        DoKnockback(bullet.gameObject, unit, 5f, 5f, 0.1f);
    }

    public override void OnBulletTimeout(Bullet bullet)
    {
        // On timeout the missile shrinks to zero over 0.33 seconds rather than vanishing at once.
        LeanTween.scale(bullet.gameObject, Vector3.zero, 0.33f);
    }
}
