/*
 * Runs a short-range slash that ShootBase fires as a 0.5 s bullet with BulletHP 10 and
 * BulletIntercept on. Damage and health scale with SoldierLevel and LevelScale. A hit launches the
 * struck unit up and away from the wielder. When the bullet's HP reaches zero, it is destroyed or
 * it times out, shadowBullet leaves a glowing copy that grows and fades through fadeColor until it
 * is destroyed at 1.1 s. EntityOnHealthDamage and OnCoverHit have empty bodies.
 */
using UnityEngine;
using System.Collections;

public class SwordSpecSlash : ShootBase
{
    Sprite _spriteBullet;
    Object _particleShoot;

    protected override void preloadVirtual()
    {
        // This is the only shooter here that loads a real sprite, which modifyBullet also uses to
        // size the collider.
        _spriteBullet = GOMacros.loadSpritefromAtlas(this, "Atlases/Projectiles", "projectile_tank");
        _fireAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot");
        _hitAudio = (AudioClip)AssetManager.Instance.Load("Audio/alienshoot_hit");
        _particleShoot = AssetManager.Instance.Load("Particles/EnemyShoot");

        if (!GameManager.Instance.GameStarted)
        {
            GameObject particle = (GameObject)Instantiate(_particleShoot);
            Destroy(particle.GetComponent<AudioSource>());
            Destroy(particle, 0.016f);
        }
    }

	void Awake()
	{
		FireRate = 0.5f;
		Burst = 1;
		Cooldown = 1;
		BulletLife = 0.5f;
		BulletSpeed = 7;
        BulletHoming = 0;
        BulletHP = 10;
		BulletRecoil = 0;
        BulletIntercept = true;
		TargetRange = 2.5f;
		TargetArc = 90;
		Damage = 3;

		Multishots.Add(0);
		ShotOrigin.Add(new Vector3(1.5f, 0.5f, 0));

		base.Awake();

		_shotDelay = 0.3f;
        _shotClampAngle = 5;
        _shotClampArc = 90;
    }
	
	void Start()
	{
        base.Start();

        // Same scaling as the soldier: +3 damage per SoldierLevel, and +3 health per whole 3 of
        // LevelScale.
        Damage += GameManager.Instance.SoldierLevel * 3;
        gameObject.GetComponent<Entity>().health += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3)) * 3;
        gameObject.GetComponent<Entity>().ResetEntity();
	}
	
	void Update()
	{

	}

	void FixedUpdate()
	{
        base.FixedUpdate();
	}

    public override void OnBeforeShoot(Vector3 origin)
    {
        // use bullet origin
        float sourceX = gameObject.transform.position.x + _spriteOffset.x;
        float sourceY = gameObject.transform.position.y + _spriteOffset.y;
        Vector2 targetOffset = TargetFunctions.getSpriteOffset(_currentTarget);
        float targetX = _currentTarget.transform.position.x + targetOffset.x;
        float targetY = _currentTarget.transform.position.y + targetOffset.y;

        // The cosine's sign flips origin.x so the flash sits on the side facing the target.
        float angleVal = Mathf.Atan2(targetY - sourceY, targetX - sourceX);
        sourceX = _spriteOffset.x + (origin.x * Mathf.Sign(Mathf.Cos(angleVal)));
        sourceY = _spriteOffset.y + (origin.y);

		GameObject particle = Instantiate(_particleShoot) as GameObject;
		particle.transform.SetParent(gameObject.transform);
		particle.transform.localPosition = new Vector3(sourceX, sourceY);
		particle.name = "EnemyShootParticle";

		ParticleSystem fire = particle.GetComponent<ParticleSystem>();
		fire.Play();
		fire.GetComponent<Renderer>().sortingLayerName = "Animations";
		particle.AddComponent<ParticleAutoDestroy>();

        gameObject.GetComponent<EnemyAIBase>().StopAndFire();
        
        // Requires an Animator on this object or a child; without one, this call throws a
        // NullReferenceException.
        gameObject.GetComponentInChildren<Animator>().Play("Shoot");
    }

    protected override void modifyBullet(GameObject bullet)
	{
        // bullet setup
        bullet.transform.RotateAroundLocal(Vector3.forward, -Mathf.PI / 2);
        bullet.GetComponent<Bullet>().SpriteAngle = -90.0f;
        
        bullet.GetComponent<SpriteRenderer>().sprite = _spriteBullet;

        // The scale is reset to 1 first, so the collider's world size is a third of the sprite's
        // bounds: 1.2 × 0.6 gives about 0.4 × 0.2.
        GOMacros.SetScale(bullet.gameObject, 1, 1, 1);
        Vector2 size = bullet.GetComponent<SpriteRenderer>().sprite.bounds.size;

        bullet.GetComponent<BoxCollider2D>().size = size * 0.33f;

		var ps = bullet.GetComponentInChildren<ParticleSystem>();
        ps.startColor = Color.white;
		var em = ps.emission;
		em.enabled = false;

        // Transform.Find searches only direct children, so the bullet needs a child named Glow.
        // The glow is tinted orange and stretched 2 × 3.
        GameObject glow = bullet.transform.Find("Glow").gameObject;
        GOMacros.SetColor(glow, 255, 128, 0, 255);
        GOMacros.SetScale(glow, 2, 3, 1);

        AudioManager.Instance.PlayOneShot(_fireAudio, 0.5f);

		bullet.AddComponent<FlashSpriteColor>();
        bullet.GetComponent<Bullet>().SourceShoot(this);
    }

    public override void OnUnitHit(Bullet bullet, GameObject unit)
    {
        // The struck unit must have a CollisionControl2D.
        var colControl = unit.GetComponent<CollisionControl2D>();

        float sourceX = gameObject.transform.position.x + _spriteOffset.x;
        float sourceY = gameObject.transform.position.y + _spriteOffset.y;
        Vector2 targetOffset = TargetFunctions.getSpriteOffset(unit.gameObject);
        float targetX = unit.gameObject.transform.position.x + targetOffset.x;
        float targetY = unit.gameObject.transform.position.y + targetOffset.y;
        float angleVal = Mathf.Atan2(targetY - sourceY, targetX - sourceX);

		// The horizontal push is 10 in the direction from the wielder to the unit, so a unit on
		// the left gets -10. The upward push is always 12.
		colControl.setVelocityX(10 * Mathf.Sign(Mathf.Cos(angleVal)));
		colControl.setVelocityY(12);
		if (unit.GetComponent<CharControl>())
		{
			unit.GetComponent<CharControl>().AddKnockback(0.7f);
		}

        // While HP remains, the bullet keeps going with no shadow left.
        if (bullet.HP <= 0)
        {
            shadowBullet(bullet);
        }
    }

    public override void OnAfterShoot()
    {
        gameObject.GetComponent<EnemyAIBase>().ResumeAfterFire();
    }

    public override void EntityOnHealthDamage(Bullet bullet)
    {
        // no stealth
    }

    public override void OnCoverHit(Bullet bullet, GameObject cover)
    {
        // don't destroy
    }

    public override void OnBulletDestroyed(Bullet bullet)
    {
        shadowBullet(bullet);
    }

    public override void OnBulletTimeout(Bullet bullet)
    {
        // A timeout leaves the shadow and then hides the bullet itself.
        shadowBullet(bullet);
        GOMacros.SetVisible(bullet.gameObject, false);
    }

    void shadowBullet(Bullet bullet)
    {
        GameObject shadow = new GameObject();
        // GameObject.Find needs an object named GameStage; if none exists, the .transform access
        // throws.
        shadow.transform.SetParent(GameObject.Find("GameStage").transform);
        shadow.name = "LucyShadow";
        shadow.transform.position = bullet.gameObject.transform.position;
        SpriteRenderer shadowSRenderer = shadow.AddComponent<SpriteRenderer>();

        SpriteRenderer bulletSRenderer = bullet.gameObject.GetComponent<SpriteRenderer>();
        // Sprite, tint, transform, flips and sorting are copied so the shadow overlaps the bullet
        // exactly before it is given the glow material.
        shadowSRenderer.sprite = bulletSRenderer.sprite;
        shadowSRenderer.color = bulletSRenderer.color;
        shadowSRenderer.transform.position = bulletSRenderer.transform.position;
        shadowSRenderer.flipY = bulletSRenderer.flipY;
        shadowSRenderer.flipX = bulletSRenderer.flipX;
        shadowSRenderer.transform.localRotation = bulletSRenderer.transform.localRotation;
        shadowSRenderer.transform.localScale = bulletSRenderer.transform.localScale;
        shadowSRenderer.sortingLayerID = bulletSRenderer.sortingLayerID;
        shadowSRenderer.sortingOrder = bulletSRenderer.sortingOrder;
        shadowSRenderer.material = AssetManager.Instance.LoadMaterial("Particles/TorriNex/glow");

        // The shadow grows by 0.15 in x and y over 0.5 s while fading, and is destroyed at 1.1 s.
        LeanTween.scale(shadow, (Vector2)(shadowSRenderer.transform.localScale + new Vector3(0.15f, 0.15f, 0)), 0.5f);
        StartCoroutine(fadeColor(shadowSRenderer));
        Destroy(shadow, 1.1f);
    }

    IEnumerator fadeColor(SpriteRenderer sprite)
    {
        // colorVal steps 248, 241, ... and passes zero on the 37th step (255 - 37×7 = -4). Unity's
        // null check on sprite ends the loop if the shadow is destroyed first.
        int colorVal = 255;
        while (sprite != null && sprite.color.a > 0)
        {
            colorVal -= 7;
            GOMacros.SetColor(sprite.gameObject, 255, 255, 255, colorVal);
            yield return new WaitForSeconds(0.016f);
        }
    }

}
