/*
 * Builds a short-range slashing weapon on ShootBase, plus a spike burst tied to double jumps.
 * Awake sets stats before base.Awake, and Start adds upgrade bonuses after base.Start.
 * modifyBullet restyles each regular slash. OnDoubleJump calls launchSpikes, whose jumpSpike
 * builds and configures each spike bullet itself without going through modifyBullet. On a unit
 * hit, a hit particle is spawned, restyled through ModifyImpact, and knockback is applied.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RazorSlash : ShootBase
{
    // 'Permanent' Fields
    private Sprite _spriteBullet;
    private UnityEngine.Object _particleHit;

    public RazorSlash() : base(){
    }
    protected override void preloadVirtual()
    {
        _spriteBullet = GOMacros.loadSpritefromAtlas(this, "Atlases/Projectiles", "razor_projectile");
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");
        _impactMaterial = AssetManager.Instance.LoadMaterial("Particles/asset_tank_impact");
        _particleHit = AssetManager.Instance.Load("Particles/AlienImpact");
        // While the game has not started, one hit particle instance is created, its AudioSource is
        // removed, and the instance is destroyed after 0.016 seconds.
        if(!GameManager.Instance.GameStarted) {
            GameObject particle = (GameObject)UnityEngine.Object.Instantiate(_particleHit);
            UnityEngine.Object.Destroy(particle.GetComponent<AudioSource>());
            UnityEngine.Object.Destroy(particle, 0.016f);
        }
    }

    private void Awake()
    {
        FireRate = 0.9f;
        Burst = 1f;
        Cooldown = 0.9f;
        BulletLife = 0.35f;
        BulletSpeed = 12.0f;
        BulletHoming = 0f;
        BulletHP = 10;
        BulletRecoil = 0f;
        BulletIntercept = true;
        TargetRange = 3.5f;
        TargetArc = 60f;

        Damage = 4;

        // The first slash uses angle entry 0. Double Slash adds a second entry of 30 with the same
        // origin, and the same upgrade slot also switches launchSpikes to six spikes.
        Multishots.Add(0);
        ShotOrigin.Add(new Vector3(0.25f, -0.5f, 0));
        if(SaveManager.Instance.GetUpgradeForUnit(9, 2) > 0){ // Double Slash
            Multishots.Add(30);
            ShotOrigin.Add(new Vector3(0.25f, -0.5f, 0));
        }

        base.Awake();

        // These shot settings are assigned after base.Awake, so they are the values in place once
        // it returns.
        _shotDelay = 0.08f;
        _shotClampAngle = 5;
        _shotClampArc = 60f;
    }

    void Start()
    {
        base.Start();
        // Quick Reload takes 0.08 off both Cooldown and FireRate per level: at level 3 both drop
        // from 0.9 to 0.66.
        Cooldown -= 0.08f * SaveManager.Instance.GetUpgradeForUnit(9, 3); // Quick Reload
        FireRate -= 0.08f * SaveManager.Instance.GetUpgradeForUnit(9, 3); // Quick Reload
        Damage = Damage + (2 * SaveManager.Instance.GetUpgradeForUnit(9, 4)); // Razor Blade
        // Shield and health read separate upgrade slots, 6 and 5, each adding 3 per level.
        this.gameObject.GetComponent<Entity>().shield = this.gameObject.GetComponent<Entity>().shield + (3 * SaveManager.Instance.GetUpgradeForUnit(9, 6)); // Armored Jumpbeasts
        this.gameObject.GetComponent<Entity>().health = this.gameObject.GetComponent<Entity>().health + (3 * SaveManager.Instance.GetUpgradeForUnit(9, 5)); // Armored Jumpbeasts
        // Long Range adds 0.3 per level to BulletLife and TargetRange, so level 2 gives 0.95 life
        // and 4.1 range; jumpSpike reads the same slot for spike timeouts.
        BulletLife += 0.3f * SaveManager.Instance.GetUpgradeForUnit(9, 1); // Long Range
        TargetRange += 0.3f * SaveManager.Instance.GetUpgradeForUnit(9, 1); // Long Range

        this.gameObject.GetComponent<Entity>().ResetEntity();
    }

    void Update()
    {

    }

    // FixedUpdate is called once per fixed physics step
    void FixedUpdate()
    {


        base.FixedUpdate();
    }

    public override void OnBeforeShoot(Vector3 origin)
    {
        // The angle runs from this unit's position plus its sprite offset to the target's position
        // plus the target's own sprite offset, so _currentTarget must be non-null here.
        float x0 = this.gameObject.transform.position.x + _spriteOffset.x;
        float y0 = this.gameObject.transform.position.y + _spriteOffset.y;

        Vector2 targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);

        float x1 = _currentTarget.transform.position.x + targetOffset.x;
        float y1 = _currentTarget.transform.position.y + targetOffset.y;

        float angle = Mathf.Atan2((y1-y0),(x1-x0));
        x0 = _spriteOffset.x + origin.x * Mathf.Sign(Mathf.Cos(angle));
        y0 = _spriteOffset.y + origin.y;

        this.gameObject.GetComponent<CharControl>().AnimateSpriteState("Shoot");
    }

    protected override void modifyBullet(GameObject bullet)
    {
        bullet.transform.RotateAroundLocal(Vector3.forward, -90*Mathf.Deg2Rad);
        bullet.GetComponent<Bullet>().SpriteAngle = -90f;

        // Change Sprite and size
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
        GOMacros.SetScale(bullet.gameObject, 1f, 1f, 0.5f);
        // The collider is sized to 66% of the new sprite's bounds, so a sprite 1 by 0.5 units gets
        // a 0.66 by 0.33 box.
        Vector2 v = ((Vector2)bullet.GetComponent<SpriteRenderer>().sprite.bounds.size);
        bullet.GetComponent<BoxCollider2D>().size = v * 0.66f;

        // Stop particle
        ParticleSystem particle = bullet.GetComponentInChildren<ParticleSystem>();
        particle.startColor = Color.white;
        // With emission off, the child particle system spawns nothing, so the slash shows only its
        // sprite and glow.
        var emissions = particle.emission;
        emissions.enabled = false;

        // Modify Glow
        // Get the child glow object
        GameObject glow = bullet.transform.Find("Glow").gameObject;
        // The glow is tinted orange, stretched to twice as wide as it is tall, and placed half a
        // unit ahead.
        GOMacros.SetColor(glow, 255, 128, 0, 255);
        GOMacros.SetScale(glow, 1.5f, 0.75f, 1f);
        glow.transform.localPosition = new Vector3(0.5f, 0f, 0f);

        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f); // Fire Sound 
        bullet.GetComponent<Bullet>().SourceShoot(this);
    }

    public override void OnAfterShoot()
    {
    }

    public override void EntityOnHealthDamage(Bullet bullet)
    {

    }

    public void OnWallJump(){
    }

    /// <summary>
    /// A double jump plays the Roll animation and fires spikes, while a wall jump does nothing.
    /// </summary>
    public void OnDoubleJump(){
        this.gameObject.GetComponent<CharControl>().AnimateSpriteState("Roll");
        launchSpikes();
    }

    private void launchSpikes()
    {
        // Spikes fire only when upgrade slot 0 is owned. By default four spikes go out at 45, 135,
        // 225 and 315 degrees; with slot 2, six go out at 0, 60, 120, 180, 240 and 300. 360 /
        // count is integer division, which is exact for both counts.
        if(SaveManager.Instance.GetUpgradeForUnit(9, 0) > 0){
            int count = 4;
            int offset = 45;
            if(SaveManager.Instance.GetUpgradeForUnit(9, 2) > 0){
                count = 6;
                offset = 0;
            }
            for(int i = 0; i < count; i++){
                float angle = offset + (360 / count) * i;
                jumpSpike(angle * Mathf.Deg2Rad);
            }
        }
        
    }

    private void jumpSpike(float angle)
    {
        // Spikes start at the unit's sprite-offset position, are parented to the object named
        // GameStage, and fly with gravity off at TotalBulletSpeed along the given angle in
        // radians.
        float x0 = this.gameObject.transform.position.x + _spriteOffset.x;
        float y0 = this.gameObject.transform.position.y + _spriteOffset.y;

        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);

        GameObject spike = (GameObject)UnityEngine.Object.Instantiate(_bulletPrefab, new Vector3(x0, y0, 0f), this.transform.rotation);
        // Attach to game stage until collided
        spike.transform.SetParent(GameObject.Find("GameStage").transform);
        // This turn by angle plus 90 degrees combines with the -90 degree turn below, so the spike
        // ends up turned by exactly the launch angle.
        spike.transform.RotateAroundLocal(Vector3.forward, angle + 90*Mathf.Deg2Rad);
        CollisionControl2D collider = spike.GetComponent<CollisionControl2D>();
        collider.setUseGravity(false);
        collider.AddVelocity(new Vector3(cos*TotalBulletSpeed(), sin*TotalBulletSpeed(), 0f));

        // Hacky: Set sort layer here - Sort layers set in Editor aren't set by code for some reason...?
        spike.GetComponentInChildren<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Animations";

        Bullet bullet = spike.GetComponent<Bullet>();
        bullet.Source = this.gameObject;
        bullet.SourceShoot(this);
        // Spike lifetime is 0.3 seconds plus 0.3 per Long Range level, separate from BulletLife,
        // and spikes home with strength 1 where the regular slash uses 0.
        bullet.TimeOut = 0.3f + 0.3f * SaveManager.Instance.GetUpgradeForUnit(9, 1); // Long Range
        bullet.Damage = TotalDamage();
        bullet.Target = _currentTarget;
        bullet.Homing = 1f;
        bullet.Intercept = BulletIntercept;
        bullet.HP = BulletHP;
        bullet.Explosion = _explodeParticle;
        bullet.SfxExplode = _hitAudio;
        spike.transform.RotateAroundLocal(Vector3.forward, -90*Mathf.Deg2Rad);
        spike.GetComponent<Bullet>().SpriteAngle = -90f;
        // Change Sprite
        spike.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
        // Stop particle
        ParticleSystem particle = spike.GetComponentInChildren<ParticleSystem>();
        particle.startColor = Color.white;
        var emissions = particle.emission;
        emissions.enabled = false;
        // Modify Glow
        // Get the child glow object
        GameObject glow = spike.transform.Find("Glow").gameObject;
        GOMacros.SetColor(glow, 255, 128, 0, 255);
        GOMacros.SetScale(glow, 1.5f, 0.75f, 1f);
        glow.transform.localPosition = new Vector3(0.5f, 0f, 0f);

        // Send to Bullet
        spike.GetComponent<Bullet>().SourceShoot(this);

        // The 0.7 scale is applied last, so it shrinks the whole spike including its glow child.
        GOMacros.SetScale(spike, 0.7f, 0.7f, 0.7f);
    }

    public override void ModifyImpact(ParticleSystem particle)
    {
        // A null particle is accepted and left untouched.
        if(particle == null){
            // Do nothing
        }
        else{
            // Particles
            particle.startSize = 2.5f;
            particle.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material = _impactMaterial;
            ParticleSystem.TextureSheetAnimationModule sheet = particle.textureSheetAnimation;
            // The texture sheet is enabled and read as a 3 by 3 grid, and emission becomes a
            // single burst of exactly one particle at time 0.
            sheet.enabled = true;
            sheet.numTilesX = 3;
            sheet.numTilesY = 3;
            ParticleSystem.EmissionModule emissions = particle.emission;
            emissions.SetBursts(new [] { new ParticleSystem.Burst(0, 1, 1) });

            ParticleSystem sparks = particle.gameObject.transform.Find("Sparks").GetComponent<ParticleSystem>();
            // The sparks size is scaled relative to its current value, so each call on the same
            // instance shrinks it by another 25%; OnUnitHit calls it once on each fresh instance.
            sparks.startSize = sparks.startSize * 0.75f;
            ParticleSystem.ColorOverLifetimeModule colorModule = sparks.colorOverLifetime;
            //Set the gradient to red-to-(red with alpha 0).
            Gradient grad = new Gradient();
            grad.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.red, 0.0f), new GradientColorKey(Color.red, 1.0f) }, new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(0.0f, 1.0f) });
            colorModule.color = new ParticleSystem.MinMaxGradient(grad);

        }
    }

    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        // Each hit spawns its own particle under GameStage and restyles it through ModifyImpact
        // before Play.
        GameObject particleObj = UnityEngine.Object.Instantiate(_particleHit, bullet.gameObject.transform.position, bullet.gameObject.transform.rotation) as GameObject;
        particleObj.transform.SetParent(GameObject.Find("GameStage").transform);
        particleObj.name = "BulletDestroyParticle";
        ParticleSystem particle = particleObj.GetComponent<ParticleSystem>();
        ModifyImpact(particle);
        particle.Play();

        particle.GetComponent<Renderer>().sortingLayerName = "Animations";

        particleObj.AddComponent<ParticleAutoDestroy>(); // Clean up particle

        DoKnockback(bullet.gameObject, unit, 5f, 5f, 0.1f);
    }
    public override void OnBulletTimeout(Bullet bullet)
    {
        // On timeout the slash is hidden rather than shrunk.
        GOMacros.SetVisible(bullet.gameObject, false);
    }
}
