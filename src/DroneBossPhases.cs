/*
 * Drives the drone boss through six stages as its health falls, checking on every damage event.
 * Each threshold raises the force field, changes the laser, the all-direction gun, movement or
 * summons on sibling components, and moves Phase on. The checks run in order within one call, so a
 * single large hit can pass several stages. Summoned enemies appear after a teleport effect, with
 * the game's level values briefly overridden while they initialise.
 */
using UnityEngine;

public class DroneBossPhases : MonoBehaviour {

    public int Phase;
    Entity _entity;
    BossForceField _forcefield;
    DroneBossMovement _movement;
    DroneBossLaser _laser;
    DroneBossAllDir _allDir;
    GameObject _beam;
    Object _spawnParticle;

    void Awake() {
        Phase = 1;
        _entity = gameObject.GetComponent<Entity>();
        _forcefield = gameObject.GetComponent<BossForceField>();
        _movement = gameObject.GetComponent<DroneBossMovement>();
        _laser = gameObject.GetComponent<DroneBossLaser>();
        _allDir = gameObject.GetComponent<DroneBossAllDir>();
        _beam = gameObject.transform.Find("LaserVariable").gameObject;
        _spawnParticle = AssetManager.Instance.Load("Particles/teleport/teleport_anim");
        gameObject.AddComponent<BossDeathDrops>();
    }

    void Start() {

    }

    void Update() {

    }

    public void EntityOnHealthDamage(Bullet bullet) {
        // The thresholds are 26/30, 22/30, 16/30, 10/30 and 6/30 of full health.
        if (Phase == 1 && _entity.GetPercHealth() <= 0.8666667f) {
            // Phase is raised before summonDrones, which reads it. Here it is 2, so this summon is
            // an AlarmLaser.
            Phase++;
            summonDrones();
            _forcefield.Activate(true);
        }
        if (Phase == 2 && _entity.GetPercHealth() <= 0.73333335f) {
            _forcefield.Activate(true);
            _movement.StartPatrol();
            // Phase is still 2 at this call, so this is another AlarmLaser. The increment after it
            // moves the boss to stage 3, where summons become AlarmDrone.
            summonDrones();
            Phase++;
        }

        if (Phase == 3 && _entity.GetPercHealth() <= 0.53333336f) {
            _forcefield.Activate(true);
            _laser.Activate(false);
            summonDrones();
            // The all-direction gun starts 1.5 s after the shield goes up, if the boss is still in
            // this stage then (a later stage, or death, has moved Phase on).
            LeanTween.delayedCall(1.5f, () => {
                if (Phase == 4) _allDir.Activate(true);
            });
            Phase++;
        }

        if (Phase == 4 && _entity.GetPercHealth() <= 0.33333334f) {
            // beam
            _forcefield.Activate(true);
            // From here the laser fires in bursts of 4 with a 1.5 s cooldown, and movement
            // switches to random legs with longer rests.
            _laser.Cooldown = 1.5f;
            _laser.Burst = 4f;
            // The beam comes 2 s later, if the boss is still in this stage then; death, which
            // destroys the beam, moves Phase on too.
            LeanTween.delayedCall(2f, () => {
                if (Phase != 5) return;
                _beam.SetActive(true);
                _laser.Activate(true);
            });
            _allDir.Activate(false);
            _movement.StartRandom();
            Phase++;
        }

        if (Phase == 5 && _entity.GetPercHealth() <= 0.2f) {
            // stop laser
            summonDrones();
            summonDrones();
            _forcefield.Activate(true);
            _laser.Activate(false);
            // In the final stage the all-direction gun is unclamped with a burst of 1. Phase 6
            // also makes every later movement leg re-activate it.
            _allDir.NoClamp();
            _allDir.Burst = 1f;
            _allDir.Activate(true);
            Phase++;
        }

    }

    void summonDrones() {
        string enemy = "Enemies/AlarmLaser";
        if (Phase >= 3) enemy = "Enemies/AlarmDrone";
        // spawnPos ends up as a local position in the boss's parent, because SetParent with
        // worldPositionStays false keeps it as local. X falls within 7 of RoomCenter, and Y runs
        // from 3 below to 4 above.
        Vector3 spawnPos = _movement.RoomCenter + new Vector3(Random.Range(-7f, 7f), Random.Range(-3f, 4f), 0f);
        // These values are captured now, before both delays, and are the ones restored after the
        // spawn.
        int savedLevel = GameManager.Instance.CurrentLevel;
        int savedAlarmLevel = GameManager.Instance.AlarmLevel;
        LeanTween.delayedCall(0.016f, () => {
            // Unity's overloaded null check skips the effect and the spawn if the boss was
            // destroyed during the delay.
            if (this != null && gameObject != null) {
                GameObject particle = Instantiate(_spawnParticle, spawnPos, new Quaternion()) as GameObject;
                particle.transform.SetParent(gameObject.transform.parent, false);
            }
        });
        LeanTween.delayedCall(0.6f, () => {
            if (this != null && gameObject != null) {
                // spawn drone
                // Level and alarm level are overridden until the enemy's Start has read them (the
                // next frame); both are then restored to the values from before the summon.
                GameManager.Instance.CurrentLevel = 9;
                GameManager.Instance.AlarmLevel = 3;

                GameObject drone = Instantiate(AssetManager.Instance.Load(enemy)) as GameObject;
                // The summoned drone gets a timeOut of -1, a random facing for its 12-unit,
                // 20-degree vision cone, no walking AI, and a burst of 2 for whichever shooter it
                // carries.
                drone.GetComponent<Entity>().timeOut = -1;
                drone.GetComponent<VisionMesh>().StartAngle = Random.Range(0, 360);
                drone.GetComponent<VisionMesh>().Range = 12f;
                drone.GetComponent<VisionMesh>().Arc = 20f;
                if (drone.GetComponent<EnemyAIWalk>()) Destroy(drone.GetComponent<EnemyAIWalk>());
                if (drone.GetComponent<AlarmDroneShoot>()) drone.GetComponent<AlarmDroneShoot>().Burst = 2f;
                if (drone.GetComponent<AlarmLaserShoot>()) drone.GetComponent<AlarmLaserShoot>().Burst = 2f;
                drone.transform.SetParent(gameObject.transform.parent, false);
                drone.transform.localPosition = spawnPos;

                LeanTween.delayedCall(0.016f, () => {
                    GameManager.Instance.CurrentLevel = savedLevel;
                    GameManager.Instance.AlarmLevel = savedAlarmLevel;
                });
            }
        });
    }

    public void EntityOnDeath() {
        Destroy(_beam);
        enabled = false;
    }

}
