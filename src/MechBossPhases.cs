/*
 * Runs the boss fight as numbered phases driven by damage callbacks. Each time health damage
 * lands, the health fraction is checked against the next threshold. When it is crossed, the phase
 * advances, the force field is raised, weapons are switched and movement settings change. Weapons
 * enabled by a transition start after a two-second LeanTween delay. Awake caches the sibling
 * components and adds BossDeathDrops.
 */
using UnityEngine;

public class MechBossPhases : MonoBehaviour
{
    //------------------------<AI-CONTROLLED>-----------------------//
    public int Phase;

    private Entity _entity;
    private BossForceField _forcefield;
    private MechBossMovement _movement;
    private MechBossTrackingShot _guns;
    private MechBossRockets _missiles;
    private MechBossVMissiles _vMissiles;

    void Awake ()
    {
        Phase = 1;
        _entity = gameObject.GetComponent<Entity>();
        _forcefield = gameObject.GetComponent<BossForceField>();
        _movement = gameObject.GetComponent<MechBossMovement>();
        _guns = gameObject.GetComponent<MechBossTrackingShot>();
        _missiles = gameObject.GetComponent<MechBossRockets>();
        _vMissiles = gameObject.GetComponent<MechBossVMissiles>();
        gameObject.AddComponent<BossDeathDrops>();
    }
	
	void Start ()
    {
    }
	
	void Update ()
    {
    }

    public void EntityOnHealthDamage(Bullet bullet)
    {
        //! Rotate Boss towards collision if on first phase
        if (Phase == 1 && bullet != null)
        {
            // In phase 1 the boss turns to face whatever hit it. Only the sign of the cosine
            // matters, so a hit from the left flips the sprite.
            float angle = Mathf.Deg2Rad * GOMacros.getAngleTo(gameObject, bullet.gameObject);
            gameObject.GetComponent<SpriteRenderer>().flipX = Mathf.Sign(Mathf.Cos(angle)) < 0;
        }

        // The checks are separate ifs in ascending phase order, so one hit can pass several
        // thresholds. In phase 1, a drop to 0.7 advances to phase 2 and then, since 0.7 is at most
        // 0.73333335, on to phase 3 in the same call. The delayed activations of every step passed
        // are all scheduled.
        if (Phase == 1 && _entity.GetPercHealth() <= 0.8666667f)
        {
            Phase++;
            _forcefield.Activate(true);
            _guns.Activate(false);
            _movement.RunX = true;
            _movement.FollowX = false;
            LeanTween.delayedCall(2, () =>
            {
                _missiles.Activate(true);
            });
        }
        if (Phase == 2 && _entity.GetPercHealth() <= 0.73333335f)
        {
            Phase++;
            _forcefield.Activate(true);
            _missiles.Activate(false);
            _movement.FollowX = true;
            LeanTween.delayedCall(2, () =>
            {
                // Burst is incremented, not assigned, so it builds on the gun's current value;
                // from the 3 set in its Awake it becomes 4.
                _guns.Burst++;
                _guns.Activate(true);
            });
        }
        if (Phase == 3 && _entity.GetPercHealth() <= 0.53333336f)
        {
            Phase++;
            _forcefield.Activate(true);
            _movement.FollowX = false;
            // From the field's starting 0.06, Speed becomes 0.075 here and 0.095 in the last
            // transition, unless set elsewhere.
            _movement.Speed += 0.015f;
            _guns.Activate(false);
            LeanTween.delayedCall(2, () =>
            {
                _vMissiles.Activate(true);
            });
        }
        if (Phase == 4 && _entity.GetPercHealth() <= 0.33333334f)
        {
            Phase++;
            _forcefield.Activate(true);
            _movement.FollowX = true;
            _vMissiles.Activate(false);
            LeanTween.delayedCall(2, () =>
            {
                _guns.Burst = 2;
                _guns.Activate(true); 
                _vMissiles.Burst = 1;
                _vMissiles.Activate(true);
            });
        }
        // The last transition enables no weapon. It switches movement to jumping side swaps, sets
        // RangeToTarget to 5 and raises Speed.
        if (Phase == 5 && _entity.GetPercHealth() <= 0.2f)
        {
            Phase++;
            _forcefield.Activate(true);
            _movement.Jumping = true;
            _movement.RangeToTarget = 5;
            _movement.Speed += 0.02f;
        }
    }

    /// <summary>
    /// Shield hits only update facing; phases advance on health damage alone.
    /// </summary>
    void EntityOnShieldDamage(Bullet bullet)
    {
        //! Rotate Boss towards collision if on first phase
        if (Phase == 1 && bullet != null)
        {
            float angle = Mathf.Deg2Rad * GOMacros.getAngleTo(gameObject, bullet.gameObject);
            gameObject.GetComponent<SpriteRenderer>().flipX = Mathf.Sign(Mathf.Cos(angle)) < 0;
        }
    }

    public void EntityOnDeath ()
    {
        // This needs a child named Armature, which is tweened to local y 0.9 over 0.45833334 s.
        LeanTween.moveLocalY(gameObject.transform.Find("Armature").gameObject, 0.9f, 0.45833334f);
        enabled = false;
    }
}
