/*
 * Holds one temporary stat change. Each stat has a flat part plus a part worked out as a fraction
 * of a source's stat, and the matching getter returns their sum. Apply records the source, target
 * and duration, registers the buff with the target's BuffList if there is one, then runs the
 * onApply hook. BuffList calls UpdateDuration every frame; once Duration has passed, onRemove runs
 * a single time and WillRemove is set, and the list then calls Destructor and drops the buff.
 * ForceRemove does the same one-time removal early.
 */
using UnityEngine;

public class BuffBase
{
    /// <summary>
    /// BuffList.GetBuffsString joins DisplayText values unchanged, so the {target} marker is not
    /// filled in there.
    /// </summary>
    public string DisplayText;//USE {target} in place of target name
    public string GenericName;
    public int GenericBonus;//NUMBER SHOWN AS BONUS WHEN BUFF IS APPEARED GENERICALLY
    public UnityEngine.Sprite DisplayIcon;//Used to show
    /// <summary>
    /// In seconds, measured against _curTime. A value of zero or less never expires through
    /// UpdateDuration, and BuffList's health and shield totals count such a buff as zero.
    /// </summary>
    public float Duration;
    /// <summary>
    /// Starts at 0 and grows by Time.deltaTime on each UpdateDuration call.
    /// </summary>
    protected float _curTime;

    //Stats categories
    //  Health and Shield
    public GameObject Source { get; set; }//Original activator, mostly just null
    public GameObject Target { get; set; }//Target receiving benefits of buff
    /// <summary>
    /// Set once, at removal. It stops onRemove from running twice and tells BuffList to drop the
    /// buff.
    /// </summary>
    public bool WillRemove { get; set; }

    /// <summary>
    /// For each stat the perc field holds the computed amount, not the fraction: fraction times the
    /// source's stat at the moment of the Add call. Later changes to the source do not update it.
    /// </summary>
    protected float _percHealth;
    protected float _flatHealth;
    protected float _percShield;
    protected float _flatShield;

    protected float _percDamage;
    protected float _flatDamage;
    protected float _percCooldown;
    protected float _flatCooldown;
    protected float _percFireRate;
    protected float _flatFireRate;
    protected float _percBulletSpeed;
    protected float _flatBulletSpeed;

    public void Destructor()
    {
        Source = null;
        Target = null;
        DisplayIcon = null;
    }

    /// <summary>
    /// The flat part is replaced, not added to. The percentage part is only recomputed when src is
    /// given; otherwise any earlier value stays. Example: AddHealth(10, 0.1f, e) with e.health 200
    /// gives Health() = 10 + 20 = 30.
    /// </summary>
    public void AddHealth(float flat, float perc = 0, Entity src = null)
    {
        _flatHealth = flat;
        if (src == null)
        {
            return;
        }
        _percHealth = perc * src.health;
    }

    public float Health()
    {
        return (_percHealth + _flatHealth);
    }

    public void AddShield(float flat, float perc = 0, Entity src = null)
    {
        _flatShield = flat;
        if (src == null)
        {
            return;
        }
        _percShield = perc * src.shield;
    }

    public float Shield()
    {
        return (_percShield + _flatShield);
    }

    public void AddDamage(float flat, float perc = 0, ShootBase src = null)
    {
        _flatDamage = flat;
        if (src == null)
        {
            return;
        }
        _percDamage = perc * src.Damage;
    }

    public float Damage()
    {
        return (_percDamage + _flatDamage);
    }

    public void AddCooldown(float flat, float perc = 0, ShootBase src = null)
    {
        _flatCooldown = flat;
        if (src == null)
        {
            return;
        }
        _percCooldown = perc * src.Cooldown;
    }

    public float Cooldown()
    {
        return (_percCooldown + _flatCooldown);
    }

    public void AddFireRate(float flat, float perc = 0, ShootBase src = null)
    {
        _flatFireRate = flat;
        if (src == null)
        {
            return;
        }
        _percFireRate = perc * src.FireRate;
    }

    public float FireRate()
    {
        return (_percFireRate + _flatFireRate);
    }

    public void AddBulletSpeed(float flat, float perc = 0, ShootBase src = null)
    {
        _flatBulletSpeed = flat;
        if (src == null)
        {
            return;
        }
        _percBulletSpeed = perc * src.BulletSpeed;
    }

    public float BulletSpeed()
    {
        return (_percBulletSpeed + _flatBulletSpeed);
    }

    //EVENT FUNCTIONS
    public void Apply(GameObject source, GameObject target, float duration)
    {
        Source = source;
        Target = target;
        Duration = duration;
        // A target without a BuffList still gets onApply, but the buff is kept in no list, so
        // BuffList never ticks or totals it.
        BuffList list = Target.GetComponent<BuffList>();
        if (list != null)
        {
            list.AddBuff(this);
        }
        onApply();
    }

    protected virtual void onApply() { }
    protected virtual void onRemove() { }
    /// <summary>
    /// Only the first call, or the first after expiry, runs onRemove.
    /// </summary>
    public void ForceRemove()
    {
        if (WillRemove == false)
        {
            onRemove();
            WillRemove = true;
        }
    }
    /// <summary>
    /// Example: Duration 2 at 60 frames per second expires after about 120 calls. _curTime keeps
    /// growing after that, but the WillRemove check stops a second onRemove.
    /// </summary>
    public void UpdateDuration()
    {
        _curTime += Time.deltaTime;
        if (Duration > 0 && _curTime >= Duration)
        {
            if (WillRemove == false)
            {
                onRemove();
                WillRemove = true;
            }
        }
    }
}
