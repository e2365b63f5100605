/*
 * Advances the boss through phases by its health share after each health hit. At 80 % the kunai
 * stops and the slash follows; at 60 % the boomerang replaces the slash; at 33 % slash and kunai
 * return together. Each change raises the force field, retunes the movement component and starts
 * the next attack after a 2 s LeanTween delay. Shield or health damage reveals the boss life bar,
 * and death tilts the armature.
 */
using UnityEngine;

public class XFemaleBossPhases : MonoBehaviour
{
	public int Phase;
	private Entity _entity;
	private BossForceField _forcefield;
	private XMaleBossAI _movement;
	private XFemaleBossKunai _kunai;
	private XFemaleBossBoomerang _boomerang;
	private XFemaleBossSlash _slash;
	private GameObject _bossLife;

	private void Awake ()
	{
		this.Phase = 1;
		this._entity = this.gameObject.GetComponent<Entity> ();
		this._forcefield = this.gameObject.GetComponent<BossForceField> ();
		this._movement = this.gameObject.GetComponent<XMaleBossAI> ();
		this._kunai = this.gameObject.GetComponent<XFemaleBossKunai> ();
		this._boomerang = this.gameObject.GetComponent<XFemaleBossBoomerang> ();
		this._slash = this.gameObject.GetComponent<XFemaleBossSlash> ();
		this.gameObject.AddComponent<BossDeathDrops> ();
	}

	private void Start ()
	{
		// The life bar stays hidden until the first shield or health hit.
		this._bossLife = GameObject.Find ("CanvasUI").transform.Find ("BossLife").gameObject;
		this._bossLife.SetActive (false);
	}

	private void Update ()
	{
	}

	public void EntityOnShieldDamage (Bullet bullet)
	{
		this._bossLife.SetActive (true);
		this._bossLife.GetComponent<BossLifeHandler> ().SetTarget (this.gameObject);
	}

	public void EntityOnHealthDamage (Bullet bullet)
	{
		this._bossLife.SetActive (true);
		this._bossLife.GetComponent<BossLifeHandler> ().SetTarget (this.gameObject);

		// The three checks run in order within one call, so a single hit can skip a phase. From 90
		// % to 50 %, phase 1 becomes 2 and then 3, and the Phase == 2 guard stops the pending
		// slash call.
		if (this.Phase == 1 && this._entity.GetPercHealth () <= 0.8f) {
			this.Phase++;

			this._forcefield.Activate (true);
			this._kunai.Activate (false);

			this._movement.DefaultWalk = 7f;
			this._movement.RangeToTarget = 4f;
			this._movement.WillFollow = true;
			this._movement.WillRun = false;

			// The 2s delay gives a pause, with the force field up, before the next attack starts,
			// if the boss is still in that phase then. The calls go with the boss, so its death
			// cancels them.
			LeanTween.delayedCall (this.gameObject, 2f, delegate () {
				if (this.Phase == 2) this._slash.Activate (true);
			});
		}
		if (this.Phase == 2 && this._entity.GetPercHealth () <= 0.6f) {
			this.Phase++;

			this._forcefield.Activate (true);

			this._movement.DefaultWalk = 5;
			this._movement.WillFollow = false;
			this._movement.WillRun = true;
			this._movement.RangeToTarget = 6f;
			this._slash.Activate (false);

			LeanTween.delayedCall (this.gameObject, 2f, delegate () {
				if (this.Phase == 3) this._boomerang.Activate (true);
			});

		}
		if (this.Phase == 3 && this._entity.GetPercHealth () <= 0.33333333f) {
			this.Phase++;

			this._forcefield.Activate (true);

			this._movement.DefaultWalk = 7f;
			this._movement.RangeToTarget = 4f;
			this._movement.WillFollow = true;
			this._movement.WillRun = false;
			this._boomerang.Activate (false);


			// This call has no phase guard; Phase never goes past 4, so the call takes effect once
			// the delay passes.
			LeanTween.delayedCall (this.gameObject, 2f, delegate () {
				this._slash.Activate (true);
				this._kunai.Activate (true);
			});
		}
	}

	public void EntityOnDeath ()
	{
		// The Armature drops 0.5 and turns -90° around z over 0.125 s.
		LeanTween.moveLocalY (this.gameObject.transform.Find ("Armature").gameObject, -0.5f, 0.125f);
		LeanTween.rotateLocal (this.gameObject.transform.Find ("Armature").gameObject, new Vector3 (0, 0, -90), 0.125f);
		// This cancels the tweens and pending delayedCalls on this object, not the Armature tweens
		// just started.
		LeanTween.cancel (this.gameObject);
		this.enabled = false;
	}
}
