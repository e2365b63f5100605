using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The projectile on the Resources/Bullet prefab, fired and configured by ShootBase and the
/// weapons. Its CollisionControl2D moves it; the bullet steers toward Target by Homing, times out
/// after TimeOut seconds, and every fixed step looks at what it overlaps: units of the other side
/// (damage), bullets of the other side (only with Intercept), cover and destructibles. Each event
/// goes to the ShootBase registered by SourceShoot. Nothing runs while the bullet is disabled, as
/// it is when the pause turns off the stage.
/// </summary>
public class Bullet : MonoBehaviour
{
    public GameObject Source;
    public GameObject Target;
    public float TimeOut;
    public int Damage;
    public float Homing;
    public bool Intercept;
    public int HP;
    public Object Explosion;
    public AudioClip SfxExplode;
    public float SpriteAngle;

    // A timed-out bullet stays this long before it is removed, so the weapons' timeout effects
    // (MissilesShoot shrinks the missile over 0.33 s) can play; it hits nothing meanwhile.
    const float TIMEOUT_LINGER = 0.33f;

    private ShootBase _shooter;
    private CollisionControl2D _cc;
    private BoxCollider2D _box;
    private int _targetMask;
    private bool _ended = false;
    // Units, bullets, cover and destructibles already hit; each is hit once until RefreshTargets.
    private List<GameObject> _hit = new List<GameObject>();

    void Awake()
    {
        _cc = gameObject.GetComponent<CollisionControl2D>();
        _box = gameObject.GetComponent<BoxCollider2D>();
    }

    void Start()
    {
        InitSource();
    }

    /// <summary>
    /// Registers the ShootBase whose hooks receive this bullet's events. Calling it again only
    /// registers again.
    /// </summary>
    public void SourceShoot(ShootBase shooter)
    {
        _shooter = shooter;
    }

    /// <summary>
    /// Takes the side of the current Source: it hits the units its Source targets, and the bullets
    /// of the other side. Called again after a deflect changed the Source.
    /// </summary>
    public void InitSource()
    {
        _targetMask = (Source != null) ? TargetFunctions.getTargetMask(Source) : 0;
        _hit.Clear();
    }

    /// <summary>
    /// Forgets what was already hit, so a bounced, chained or returning bullet can hit it again,
    /// and homes on the given target when one is given.
    /// </summary>
    public void RefreshTargets(GameObject target)
    {
        _hit.Clear();
        if (target != null)
        {
            Target = target;
        }
    }

    /// <summary>
    /// Unparents the trail particle and stops it, so it fades out on its own instead of vanishing
    /// with the bullet.
    /// </summary>
    public void DetachParticle()
    {
        ParticleSystem trail = gameObject.GetComponentInChildren<ParticleSystem>();
        if (trail == null || trail.gameObject == gameObject)
        {
            return;
        }
        trail.transform.SetParent(gameObject.transform.parent, true);
        trail.Stop();
        trail.gameObject.AddComponent<ParticleAutoDestroy>();
    }

    public void CancelHoming()
    {
        Homing = 0;
    }

    void FixedUpdate()
    {
        if (_ended)
        {
            return;
        }
        // A bullet outlives neither its weapon nor the unit that carries it.
        if (_shooter == null)
        {
            Destroy(gameObject);
            return;
        }

        steer();
        checkHits();

        if (!_ended)
        {
            TimeOut -= Time.fixedDeltaTime;
            if (TimeOut <= 0)
            {
                // The hook may raise TimeOut to keep the bullet going (a returning orb).
                _shooter.OnBulletTimeout(this);
                if (TimeOut <= 0 && !_ended)
                {
                    _ended = true;
                    DetachParticle();
                    Destroy(gameObject, TIMEOUT_LINGER);
                }
            }
        }
    }

    /// <summary>
    /// Turns the velocity toward the target by Homing per second, keeping the speed, and turns the
    /// sprite with it (heading + 90 + SpriteAngle, as the shooter set it when firing).
    /// </summary>
    private void steer()
    {
        if (Homing <= 0 || Target == null)
        {
            return;
        }
        Vector3 velocity = _cc.GetVelocity();
        Vector2 heading = new Vector2(velocity.x, velocity.y);
        float speed = heading.magnitude;
        Vector3 aim = Target.transform.position + (Vector3)TargetFunctions.getSpriteOffset(Target) - gameObject.transform.position;
        Vector2 dir = Vector2.Lerp(heading.normalized, new Vector2(aim.x, aim.y).normalized, Homing * Time.fixedDeltaTime).normalized;
        if (dir == Vector2.zero)
        {
            return;
        }
        _cc.setVelocityX(dir.x * speed);
        _cc.setVelocityY(dir.y * speed);
        gameObject.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90 + SpriteAngle);
    }

    private void checkHits()
    {
        Bounds bounds = _box.bounds;
        int cover = LayerMask.NameToLayer("Cover");
        int destructibles = LayerMask.NameToLayer("Destructibles");

        if (Intercept && _targetMask != 0)
        {
            foreach (Collider2D col in Physics2D.OverlapAreaAll(bounds.min, bounds.max, 1 << LayerMask.NameToLayer("Bullets")))
            {
                Bullet other = col.GetComponent<Bullet>();
                if (_ended || HP <= 0)
                {
                    return;
                }
                if (other == null || other == this || other._ended || other._targetMask == 0 || other._targetMask == _targetMask || _hit.Contains(other.gameObject))
                {
                    continue;
                }
                hitBullet(other);
            }
        }

        int mask = _targetMask | (1 << cover) | (1 << destructibles);
        foreach (Collider2D col in Physics2D.OverlapAreaAll(bounds.min, bounds.max, mask))
        {
            if (_ended || HP <= 0)
            {
                return;
            }
            GameObject go = col.gameObject;
            if (_hit.Contains(go))
            {
                continue;
            }
            if (go.layer == cover)
            {
                _hit.Add(go);
                CoverPlayer coverPlayer = go.GetComponent<CoverPlayer>();
                if (coverPlayer != null)
                {
                    coverPlayer.OnHit();
                }
                _shooter.OnCoverHit(this, go);
            }
            else if (go.layer == destructibles)
            {
                _hit.Add(go);
                DestructibleLife life = go.GetComponent<DestructibleLife>();
                if (life != null)
                {
                    life.OnHit();
                }
                _shooter.OnDestHit(this, go);
            }
            else
            {
                hitUnit(go);
            }
            if (HP <= 0)
            {
                end();
            }
        }
    }

    /// <summary>
    /// A unit is an object on the target layers with an enabled Entity that is not dead. The hit
    /// costs one HP before the shooter's OnUnitHit sees it, so HP 0 there means the last hit.
    /// </summary>
    private void hitUnit(GameObject unit)
    {
        Entity entity = unit.GetComponent<Entity>();
        if (entity == null || !entity.enabled || entity.IsDead())
        {
            return;
        }
        _hit.Add(unit);
        HP--;
        _shooter.OnUnitHit(this, unit);
        entity.TakeDamage(Damage, this, Source);
        impact();
    }

    /// <summary>
    /// Both bullets lose one HP; the shooter hears OnBulletHit with the other bullet's object, and
    /// either bullet left without HP ends through OnBulletDestroyed, which may still keep it.
    /// </summary>
    private void hitBullet(Bullet other)
    {
        _hit.Add(other.gameObject);
        other._hit.Add(gameObject);
        HP--;
        other.HP--;
        impact();
        _shooter.OnBulletHit(this, other.gameObject);
        other.destroyedByHit();
        destroyedByHit();
    }

    private void destroyedByHit()
    {
        if (HP > 0 || _ended)
        {
            return;
        }
        if (_shooter != null)
        {
            _shooter.OnBulletDestroyed(this);
        }
        if (HP <= 0)
        {
            end();
        }
    }

    private void end()
    {
        if (_ended)
        {
            return;
        }
        _ended = true;
        DetachParticle();
        Destroy(gameObject);
    }

    /// <summary>
    /// The impact effect under the stage, dressed by the shooter's ModifyImpact, and the hit sound.
    /// </summary>
    private void impact()
    {
        if (Explosion != null)
        {
            GameObject fx = (GameObject)Instantiate(Explosion, gameObject.transform.position, gameObject.transform.rotation);
            fx.transform.SetParent(GameObject.Find("GameStage").transform);
            ParticleSystem particle = fx.GetComponent<ParticleSystem>();
            if (particle != null)
            {
                _shooter.ModifyImpact(particle);
                particle.Play();
            }
            fx.AddComponent<ParticleAutoDestroy>();
        }
        AudioManager.Instance.PlayOneShot(SfxExplode, 0.3f);
    }

    /// <summary>
    /// CollisionControl2D bounced the bullet off something in its CollisionMask.
    /// </summary>
    void CCBounceCheck()
    {
        if (_shooter != null && !_ended)
        {
            _shooter.OnBulletBounce(this);
        }
    }
}
