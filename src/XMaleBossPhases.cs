/*
 * Moves the boss through four phases as its health fraction falls, switching the force field,
 * movement flags and which weapon is active. It reacts only to damage callbacks: Start hides the
 * boss life bar, and any shield or health hit shows it and points it at this boss. The phase
 * checks run one after another in a single call, so a large hit can cross several thresholds at
 * once. For example, dropping from 90% to 50% moves from phase 1 to 3 in one call.
 */
using UnityEngine;
using UnityEngine.UI;

public class XMaleBossPhases : MonoBehaviour
{
    /// <summary>
    /// Runs from 1 to 4. It is only ever increased.
    /// </summary>
    public int Phase;
    Entity _entity;
    BossForceField _forcefield;
    XMaleBossAI _movement;
    XMaleBossSMG _guns;
    XMaleBossShotgun _shots;
    XMaleBossMissile _missiles;
    GameObject _bossLife;

    void Awake()
    {
        Phase = 1;
        _entity = gameObject.GetComponent<Entity>();
        _forcefield = gameObject.GetComponent<BossForceField>();
        _movement = gameObject.GetComponent<XMaleBossAI>();
        _guns = gameObject.GetComponent<XMaleBossSMG>();
        _shots = gameObject.GetComponent<XMaleBossShotgun>();
        _missiles = gameObject.GetComponent<XMaleBossMissile>();
        // The drops component is added at run time.
        gameObject.AddComponent<BossDeathDrops>();
    }

    // Use this for initialization
    void Start()
    {
        // Needs an object named CanvasUI with a child called BossLife. transform.Find also finds
        // the child while it is inactive.
        _bossLife = GameObject.Find("CanvasUI").transform.Find("BossLife").gameObject;
        _bossLife.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void EntityOnShieldDamage(Bullet bullet)
    {
        _bossLife.SetActive(true);
        _bossLife.GetComponent<BossLifeHandler>().SetTarget(gameObject);
    }

    public void EntityOnHealthDamage(Bullet bullet)
    {
        _bossLife.SetActive(true);
        _bossLife.GetComponent<BossLifeHandler>().SetTarget(gameObject);
        // The thresholds are 80%, 60% and one third of health.
        if (Phase == 1 && _entity.GetPercHealth() <= 0.8f)
        {
            Phase++;
            _forcefield.Activate(true);
            _guns.Activate(false);
            _movement.WillFollow = true;
            _movement.WillRun = false;
            // The new weapon starts two seconds after the switch, leaving a gap with no active gun
            // while the force field is up, if the boss is still in that phase then. The calls go
            // with the boss, so its death cancels them.
            LeanTween.delayedCall(gameObject, 2f, delegate ()
            {
                if (Phase == 2) _shots.Activate(true);
            });
        }
        if (Phase == 2 && _entity.GetPercHealth() <= 0.6f)
        {
            Phase++;
            _forcefield.Activate(true);
            _movement.WillPlatform = true;
            _shots.Activate(false);
            LeanTween.delayedCall(gameObject, 2f, delegate ()
            {
                if (Phase == 3) _guns.Activate(true);
            });
        }
        // Phase 4 is the last one, so its delayed missile call has no phase check.
        if (Phase == 3 && _entity.GetPercHealth() <= 0.33333334f)
        {
            Phase++;
            _forcefield.Activate(true);
            _movement.RangeToTarget = 5f;
            _movement.WillRun = true;
            _movement.WillFollow = false;
            _guns.Activate(false);
            LeanTween.delayedCall(gameObject, 2f, delegate ()
            {
                _missiles.Activate(true);
            });
        }
    }

    /// <summary>
    /// Cancels any pending delayed weapon switches tied to this object, so none fire after death.
    /// </summary>
    public void EntityOnDeath()
    {
        LeanTween.cancel(gameObject);
        enabled = false;
    }
}
