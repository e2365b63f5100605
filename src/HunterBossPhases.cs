/*
 * Runs the boss fight as phases 1 to 5, keyed to remaining health. Each damage report is checked
 * against four health thresholds. Crossing one reconfigures HunterBossMovement and the weapon
 * components, raises the BossForceField, summons a minion and advances Phase. The minion's weapon
 * is chosen from Phase at the moment it actually spawns.
 */
using UnityEngine;
public class HunterBossPhases : MonoBehaviour {

	public int Phase;
	private Entity _entity;
	private BossForceField _forcefield;
	private HunterBossMovement _movement;
	private HunterBossGuns _guns;
	private HunterBossHMissiles _missiles;
	private HunterBossSMissiles _screenMissiles;
	private UnityEngine.Object _spawnParticle;
	// Use this for initialization
	void Awake() {
		Phase = 1;
		_entity = gameObject.GetComponent<Entity>();
		_forcefield = gameObject.GetComponent<BossForceField>();
		_movement = gameObject.GetComponent<HunterBossMovement>();
		_guns = gameObject.GetComponent<HunterBossGuns>();
		_missiles = gameObject.GetComponent<HunterBossHMissiles>();
		_screenMissiles = gameObject.GetComponent<HunterBossSMissiles>();
		_spawnParticle = AssetManager.Instance.Load("Particles/teleport/teleport_anim");
		// BossDeathDrops is added here, so every boss carrying this component gets one.
		gameObject.AddComponent<BossDeathDrops>();
	}
	void Start () {
	}
	
	void Update () {
	}
	
	public void EntityOnHealthDamage(Bullet bullet) {
		// In phase 1 the boss turns to face the bullet that hit it, when a bullet did.
		if(Phase == 1 && bullet != null) {
			float angle = Mathf.Deg2Rad*GOMacros.getAngleTo(gameObject,bullet.gameObject);
			gameObject.GetComponent<SpriteRenderer>().flipX = Mathf.Sign(Mathf.Cos(angle)) < 0f;
		}
		// The checks run in order on the updated Phase, so one large hit can pass several phases
		// at once. Example: in phase 1 with health falling to 0.5, phases 2, 3 and 4 are all
		// entered in this call. It stops there because 0.5 is above 0.333.
		if(Phase == 1 && _entity.GetPercHealth() <= 0.8666667f) {
			_movement.RunX = true;
			_movement.Speed = 0.05f;
			//summon minihunter
			summonHunter();
			_forcefield.Activate(true);
			Phase++;
		}
		if(Phase == 2 && _entity.GetPercHealth() <= 0.73333335f) {
			_guns.Activate(false);
			_missiles.Activate(true);
			summonHunter();
			_forcefield.Activate(true);
			Phase++;
		}
		if(Phase == 3 && _entity.GetPercHealth() <= 0.53333336f) {
			_movement.FollowX = true;
			_missiles.Activate(false);
			summonHunter();
			// The gun comes back 3 s after the switch, not at once.
			LeanTween.delayedCall(3f,()=>{
				_guns.Activate(true);
			});
			_forcefield.Activate(true);
			Phase++;
		}
		if(Phase == 4 && _entity.GetPercHealth() <= 0.33333334f) {
			_movement.Speed = 0.05f;
			_movement.RangeToTarget = 10f;
			// Entering phase 5 makes the gun's bursts shorter and its recoil larger. After 3 s,
			// the screen rockets and the gun run together.
			_guns.Burst = 2f;
			_guns.BulletRecoil = 30f;
			summonHunter();
			LeanTween.delayedCall(3f,()=>{
				_missiles.Activate(false);
				_screenMissiles.Activate(true);
				_guns.Activate(true);
			});
			_forcefield.Activate(true);
			Phase++;
		}
	}
	
	private void summonHunter() {
		string enemy = "Enemies/Bosses/Minihunter";
		// The minion appears 9 units from the room centre on the side away from the boss, at a
		// random height within 6 of centre. Example: centre (28,5) with the boss at x 30 gives x
		// 19.
		int dir = (gameObject.transform.localPosition.x >= _movement.RoomCenter.x) ? -9 : 9;
		Vector3 spawnPos = _movement.RoomCenter + new Vector3(dir,Random.Range(-6f,6f),0f);
		// Both calls are delayed, and the null checks skip them if the boss was destroyed in the
		// meantime. SetParent with worldPositionStays false keeps spawnPos as local coordinates
		// under the boss's parent.
		LeanTween.delayedCall(0.016f,()=>{
			if(this != null && this.gameObject != null) {
				GameObject spawnParticle = (GameObject)GameObject.Instantiate(_spawnParticle,spawnPos,new Quaternion());
				spawnParticle.transform.SetParent((this.gameObject.transform.parent),false);
			}
		});
				
		LeanTween.delayedCall(0.6f,()=>{
			if(this != null && this.gameObject != null) {
				GameObject child = (GameObject)GameObject.Instantiate(AssetManager.Instance.Load(enemy));
				child.GetComponent<Entity>().timeOut = -1f;
				child.transform.SetParent((this.gameObject.transform.parent),false);
				child.transform.localPosition = spawnPos;
				// Phase is read when the call runs, after the caller has incremented it. So the
				// summon made on entering phase 2 gets the gun, and one made on entering phase 5
				// gets the shotgun.
				if(Phase == 2) {
					child.AddComponent<HunterBossGuns>().Burst = 1f;
					child.GetComponent<HunterBossGuns>().BulletSpeed = 3.5f;
					child.GetComponent<HunterBossGuns>().Unclamp();
				}
				if(Phase == 3 || Phase == 5) {
					child.AddComponent<XMaleBossShotgun>().Minimize();
				}
				if(Phase == 4) {
					child.AddComponent<HunterBossHMissiles>().Minimize();
				}
				EnemyAIBase childEnemyAI = child.GetComponent<EnemyAIBase>();
				if(childEnemyAI != null) {
					// The minion starts on the target the boss's gun currently holds.
					childEnemyAI.SetCurrentTarget(_guns.GetCurrentTarget());
				}
			}
		});
	}
	
	private void EntityOnShieldDamage(Bullet bullet) {
		if(Phase == 1 && bullet != null) {
			float angle = Mathf.Deg2Rad*GOMacros.getAngleTo(gameObject,bullet.gameObject);
			gameObject.GetComponent<SpriteRenderer>().flipX = Mathf.Sign(Mathf.Cos(angle)) < 0f;
		}
	}
	
	public void EntityOnDeath() {
		// On death, the Armature child tweens to local y 2.5 over a third of a second, and phase
		// handling stops.
		LeanTween.moveLocalY(gameObject.transform.Find("Armature").gameObject,2.5f,0.33333334f);
		enabled = false;
	}
}
