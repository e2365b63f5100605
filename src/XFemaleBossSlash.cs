/*
 * Runs a short-range slash attack for an enemy, and it fires only while Activate(true) is in
 * force. Each shot first spawns a muzzle flash on the side facing the target and stops the AI in
 * OnBeforeShoot. modifyBullet then reskins the projectile and plays the attack animation, and
 * OnAfterShoot lets the AI move again. A hit launches the struck unit away from the shooter. When
 * a slash times out, is destroyed, or hits with no HP left, shadowBullet leaves a glowing
 * afterimage that grows and fades.
 */
using System.Collections;
using UnityEngine;

public class XFemaleBossSlash : ShootBase
{
    private Sprite _spriteBullet;
    private Object _particleShoot;
    private bool _isActive = false;
    
    /// <summary>
    /// Resets cooldown, burst and rate so each switch starts from a full cooldown. Switching on
    /// also calls ResumeAfterFire, the same call OnAfterShoot makes.
    /// </summary>
    public void Activate(bool b)
    {
        _isActive = b;
        _currentCooldown = Cooldown;
        _currentBurst = 0;
        _currentRate = FireRate;
        if (b)
            gameObject.GetComponent<EnemyAIBase>().ResumeAfterFire();
    }

    protected override void preloadVirtual()
    {
        _spriteBullet = GOMacros.loadSpritefromAtlas(this, "Atlases/Projectiles", "projectile_tank");
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");
        // Before the game starts, the shoot particle is spawned once with its AudioSource removed
        // first, and it is destroyed after 0.016 s.
        if (!GameManager.Instance.GameStarted)
        {
            var spark = (GameObject) Instantiate(_particleShoot);
            Destroy(spark.GetComponent<AudioSource>());
            Destroy(spark, 0.016f);
        }
    }

    private void Awake()
    {
        // Stats are assigned before base.Awake. _shotDelay and _shotClampAngle come after it, so
        // they replace any value base.Awake gives them.
        FireRate = 1f;          
        Burst = 1;
        Cooldown = 2f;           
        BulletLife = 0.35f;
        BulletSpeed = 12;
        BulletHoming = 0;
        BulletHP = 10;
        BulletRecoil = 0.0f;
        BulletIntercept = true;  
        TargetRange = 2.5f;
        TargetArc = 90;
        Damage = 5;
        Multishots.Add(0);
        ShotOrigin.Add(new Vector3(-0.5f, 0, 0));       
        base.Awake();
        _shotDelay = 0.33f;
        _shotClampAngle = 5;
    }
    
    void Start()
    {
        base.Start();
    }

    private void Update()
    {
    }

    private void FixedUpdate()
    {
        if (_isActive)
            base.FixedUpdate();
    }

    public override void OnBeforeShoot(Vector3 origin)
    {
        var sx = gameObject.transform.position.x + _spriteOffset.x;
        var sy = gameObject.transform.position.y + _spriteOffset.y;
        var offset = TargetFunctions.getSpriteOffset(_currentTarget);
        var tx = _currentTarget.transform.position.x + offset.x;
        var ty = _currentTarget.transform.position.y + offset.y;
        // Only the sign of this angle's cosine is used, to tell whether the target is right or
        // left of the shooter.
        var rad = Mathf.Atan2(ty - sy, tx - sx);
        // Mirrors the origin toward the target. With origin x -0.5, a target on the right gives sx
        // = offset.x - 0.5, and a target on the left gives offset.x + 0.5.
        sx = _spriteOffset.x + origin.x*Mathf.Sign(Mathf.Cos(rad));
        sy = _spriteOffset.y + origin.y;
        
        var particle = Instantiate(_particleShoot) as GameObject;
        particle.transform.SetParent(gameObject.transform);
        particle.transform.localPosition = new Vector3(sx, sy);
        particle.name = "EnemyShootParticle";
        var pc = particle.GetComponent<ParticleSystem>();
        pc.Play();
        pc.GetComponent<Renderer>().sortingLayerName = "Animations";
        particle.AddComponent<ParticleAutoDestroy>();
        // Halts the AI for the attack until OnAfterShoot calls ResumeAfterFire.
        gameObject.GetComponent<EnemyAIBase>().StopAndFire();
        PlayShootAnimator("SlashHold"); //on charge
    }
    
    protected override void modifyBullet(GameObject bullet)
    {
        // RotateAroundLocal takes radians, so -π/2 matches the -90 degrees stored in SpriteAngle.
        bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI*0.5f);
        bullet.GetComponent<Bullet>().SpriteAngle = -90;
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;
        GOMacros.SetScale(bullet.gameObject, 1, 1, 1 );
        var sz = bullet.GetComponent<SpriteRenderer>().sprite.bounds.size;
        // The hit box is two thirds of the new sprite's bounds, read after the scale is reset to
        // 1.
        bullet.GetComponent<BoxCollider2D>().size = sz * 0.66f;        
        var pc = bullet.GetComponentInChildren<ParticleSystem>();
        pc.startColor = Color.white;
        var particleEmission = pc.emission;
        particleEmission.enabled = false;        
        var glow = bullet.transform.Find("Glow").gameObject;
        GOMacros.SetColor(glow, 255, 128, 0);
        GOMacros.SetScale(glow, 2, 3, 1 );       
        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);
        bullet.AddComponent<FlashSpriteColor>();
        bullet.GetComponent<Bullet>().SourceShoot(this);        
        
        PlayShootAnimator("SlashAttack");
    }
    
    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        var cc = unit.GetComponent<CollisionControl2D>();
        var sx = gameObject.transform.position.x + _spriteOffset.x;
        var sy = gameObject.transform.position.y + _spriteOffset.y;
        var offset = TargetFunctions.getSpriteOffset(unit.gameObject);
        var tx = unit.gameObject.transform.position.x + offset.x;
        var ty = unit.gameObject.transform.position.y + offset.y;
        // Pushes the unit along the sign of the shooter-to-unit cosine. A unit on the left gets x
        // velocity -10 and one on the right +10, both with 12 upward.
        var rad = Mathf.Atan2(ty - sy, tx - sx);
        cc.setVelocityX(10*Mathf.Sign(Mathf.Cos(rad)));
        cc.setVelocityY(12);
	    if (unit.GetComponent<CharControl>()) {
          unit.GetComponent<CharControl>().AddKnockback(0.7f);  
        }
        
        if (bullet.HP <= 0)
            shadowBullet(bullet);
    }
    
    public override void OnAfterShoot()
    {
        gameObject.GetComponent<EnemyAIBase>().ResumeAfterFire();
    }

    public override void EntityOnHealthDamage(Bullet bullet)
    {
    }          

    public override void OnCoverHit(Bullet bullet, GameObject cover)
    {
    }    

    public override void OnBulletDestroyed(Bullet bullet)
    {
        shadowBullet(bullet);
    }    
    
    public override void OnBulletTimeout(Bullet bullet)
    {
        shadowBullet(bullet);
        // The afterimage is made before the bullet is hidden, because it copies the bullet's
        // sprite and transform.
        GOMacros.SetVisible(bullet.gameObject, false);
    }                 
    
    private void shadowBullet(Bullet bullet)
    {
        // The afterimage is parented under "GameStage" rather than to the bullet, so it outlasts
        // the bullet. It copies the bullet's sprite, colour, flips, rotation, scale and sorting.
        var lucy = new GameObject();
        lucy.transform.SetParent(GameObject.Find("GameStage").transform);
        lucy.name = "LucyShadow";
        lucy.transform.position = bullet.gameObject.transform.position;
        var lucysr = lucy.AddComponent<SpriteRenderer>();
        var bsr = bullet.gameObject.GetComponent<SpriteRenderer>();
        lucysr.sprite = bsr.sprite;
        lucysr.color = bsr.color;
        lucysr.transform.position = bsr.transform.position;
        lucysr.flipY = bsr.flipY;
        lucysr.flipX = bsr.flipX;
        lucysr.transform.localRotation = bsr.transform.localRotation;
        lucysr.transform.localScale = bsr.transform.localScale;
        lucysr.sortingLayerID = bsr.sortingLayerID;
        lucysr.sortingOrder = bsr.sortingOrder;
        lucysr.material = AssetManager.Instance.LoadMaterial("Particles/TorriNex/glow");        
        // Grows by 0.15 over 0.5 s while fadeColor lowers alpha. The object is destroyed at 1.1 s
        // however far the fade has got.
        LeanTween.scale(lucy, (Vector2)(lucysr.transform.localScale + new Vector3(0.15f, 0.15f, 0)), 0.5f);
        StartCoroutine(fadeColor(lucysr));
        Destroy(lucy, 1.1f);
    }
    
    private IEnumerator fadeColor(SpriteRenderer sprite)
    {
        // i falls by 7 per step from 255 and passes zero on step 37, about 0.6 s at 0.016 s per
        // step. The loop also stops once the renderer is destroyed.
        for (var i = 255; sprite != null && sprite.color.a > 0;)
        {
            i -= 7;
            GOMacros.SetColor(sprite.gameObject, 255, 255, 255, i);
            yield return new WaitForSeconds(0.016f);
        }
    }
}
