/*
 * Steps the gunship boss through six stages as its health drops, checking on each damage event.
 * Each threshold raises the force field and swaps its guns, homing missiles, three lasers, flying
 * height and soldier summons. Most of these changes run on timed LeanTween calls that act only if
 * the boss is still in the stage that scheduled them, and Phase is raised after scheduling so
 * those checks name the new stage. The checks run in order within one call, so a large hit can
 * cross several stages at once.
 */
using UnityEngine;

public class GunshipBossPhases : MonoBehaviour {

    public int Phase;
    Entity _entity;
    BossForceField _forcefield;
    GunshipBossMovement _movement;
    GunshipBossGuns _guns;
    GunshipBossHMissiles _missiles;
    GameObject _laserC;
    GameObject _laserL;
    GameObject _laserR;
    Object _spawnParticle;

    void Awake() {
        Phase = 1;
        _entity = gameObject.GetComponent<Entity>();
        _forcefield = gameObject.GetComponent<BossForceField>();
        _movement = gameObject.GetComponent<GunshipBossMovement>();
        _guns = gameObject.GetComponent<GunshipBossGuns>();
        _missiles = gameObject.GetComponent<GunshipBossHMissiles>();
        _laserC = gameObject.transform.Find("LaserCenter").gameObject;
        _laserL = gameObject.transform.Find("LaserLeft").gameObject;
        _laserR = gameObject.transform.Find("LaserRight").gameObject;
        _spawnParticle = AssetManager.Instance.Load("Particles/teleport/teleport_anim");
        gameObject.AddComponent<BossDeathDrops>();
    }

    void Start() {

    }

    void Update() {

    }

    public void EntityOnHealthDamage(Bullet bullet) {
        // For example, at or below 26/30 of full health (about 86.7%), Phase becomes 2 and the 3 s
        // call sees 2, unless a further hit has already taken the boss past 22/30.
        if (Phase == 1 && _entity.GetPercHealth() <= 26f/30f) {
            _guns.Activate(false);
            LeanTween.delayedCall(3f, () => {
                if (Phase == 2) _missiles.Activate(true);
            });
            Phase++;
            _forcefield.Activate(true);
        }
        if (Phase == 2 && _entity.GetPercHealth() <= 22f/30f) {
            _movement.SetHighGround(true);
            LeanTween.delayedCall(3f, () => {
                // Delayed weapons and summons come only if the boss is still in that stage when the
                // call runs, so a quick stage skip cancels them.
                if (Phase == 3) {
                    _guns.Activate(true);
                    summonSoldiers();
                    summonSoldiers();
                }
            });
            LeanTween.delayedCall(12f, () => {
                if (Phase == 3) {
                    summonSoldiers();
                    summonSoldiers();
                }
            });
            // This call has no stage check, so the height goes back down 24 s later whatever the
            // stage is by then.
            LeanTween.delayedCall(24f, () => {
                _movement.SetHighGround(false);
            });
            _missiles.Activate(false);
            _forcefield.Activate(true);
            Phase++;
        }

        // From stage 3 to 4 the boss comes down, the guns stop, two soldiers arrive at once, and
        // all three lasers turn on after 3 s.
        if (Phase == 3 && _entity.GetPercHealth() <= 16f/30f) {
            _movement.SetHighGround(false);
            _guns.Activate(false);
            summonSoldiers();
            summonSoldiers();
            LeanTween.delayedCall(3f, () => {
                if (Phase != 4) return;
                _laserC.SetActive(true);
                _laserL.SetActive(true);
                _laserR.SetActive(true);
            });
            _forcefield.Activate(true);
            Phase++;
        }

        // Stage 4 to 5 follows the stage 2 pattern over a longer span: lasers off, high ground,
        // guns and soldier pairs at 3, 12 and 24 s, and the height back down at 36 s.
        if (Phase == 4 && _entity.GetPercHealth() <= 10f/30f) {
            _laserC.SetActive(false);
            _laserL.SetActive(false);
            _laserR.SetActive(false);
            _movement.SetHighGround(true);
            LeanTween.delayedCall(3f, () => {
                if (Phase == 5) {
                    _guns.Activate(true);
                    summonSoldiers();
                    summonSoldiers();
                }
            });
            LeanTween.delayedCall(12f, () => {
                if (Phase == 5) {
                    summonSoldiers();
                    summonSoldiers();
                }
            });
            LeanTween.delayedCall(24f, () => {
                if (Phase == 5) {
                    summonSoldiers();
                    summonSoldiers();
                }
            });
            LeanTween.delayedCall(36f, () => {
                _movement.SetHighGround(false);
            });
            _missiles.Activate(false);
            _forcefield.Activate(true);
            Phase++;
        }

        // In the last stage the guns stop, and after 3 s the lasers return with missiles firing
        // bursts of 1. Phase 6 has no further threshold.
        if (Phase == 5 && _entity.GetPercHealth() <= 6f/30f) {
            _forcefield.Activate(true);
            summonSoldiers();
            summonSoldiers();
            _guns.Activate(false);
            // The call goes with the centre laser, so a death before it, which destroys the
            // lasers, drops it.
            LeanTween.delayedCall(_laserC, 3f, () => {
                _laserC.SetActive(true);
                _laserL.SetActive(true);
                _laserR.SetActive(true);
                _missiles.Burst = 1f;
                _missiles.Activate(true);
            });
            Phase++;
        }

    }

    void summonSoldiers() {
        string enemy = "Enemies/SoldierHunter";
        // Soldiers spawn 5 units below the boss and within 6 to either side, in the boss's parent
        // space. They are pushed downward and aimed at the main gun's current target.
        Vector3 spawnPos = gameObject.transform.localPosition + new Vector3(Random.Range(-6f, 6f), -5f, 0f);
        // The values captured here, before both delays, are the ones restored after the spawn.
        int savedLevel = GameManager.Instance.CurrentLevel;
        int savedSoldierLevel = GameManager.Instance.SoldierLevel;
        LeanTween.delayedCall(0.016f, () => {
            // Unity's overloaded null check skips the effect and the spawn if the boss has been
            // destroyed in the meantime.
            if (this != null && gameObject != null) {
                GameObject particle = Instantiate(_spawnParticle, spawnPos, new Quaternion()) as GameObject;
                particle.transform.SetParent(gameObject.transform.parent, false);
            }
        });
        LeanTween.delayedCall(0.6f, () => {
            if (this != null && gameObject != null) {
                // Level values are overridden until the soldier's Start has read them (the next
                // frame), then restored to the values from before the summon.
                GameManager.Instance.CurrentLevel = 4;
                GameManager.Instance.SoldierLevel = 2;

                GameObject soldier = (GameObject)Instantiate(AssetManager.Instance.Load(enemy));
                soldier.GetComponent<Entity>().timeOut = -1f;
                soldier.GetComponent<SoldierShoot>().BulletLife = 1f;
                soldier.transform.SetParent(gameObject.transform.parent, false);
                soldier.transform.localPosition = spawnPos;
                soldier.GetComponent<CollisionControl2D>().AddVelocity(new Vector3(0f, -1f, 0f));
                EnemyAIBase ai = soldier.GetComponent<EnemyAIBase>();
                if (ai != null) {
                    ai.SetCurrentTarget(_guns.GetCurrentTarget());
                }

                LeanTween.delayedCall(0.016f, () => {
                    GameManager.Instance.CurrentLevel = savedLevel;
                    GameManager.Instance.SoldierLevel = savedSoldierLevel;
                });
            }
        });
    }

    public void EntityOnDeath() {
        // On death the Armature child rises to local Y 1.75 over 0.125 s, and child ObstacleMove
        // objects and the lasers are removed before this component stops.
        LeanTween.moveLocalY(gameObject.transform.Find("Armature").gameObject, 1.75f, 0.125f);
        foreach(ObstacleMove obstacle in gameObject.GetComponentsInChildren<ObstacleMove>()) {
            Destroy(obstacle.gameObject);
        }
        Destroy(_laserC);
        Destroy(_laserL);
        Destroy(_laserR);
        enabled = false;
    }

}
