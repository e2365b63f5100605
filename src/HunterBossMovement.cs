/*
 * Moves the boss toward or away from its target each physics step, inside a box of world bounds.
 * When that movement pins it to the left or right bound, both weapons switch off and a four-second
 * tween carries it to the far side. The target is taken from the missile launcher or, failing
 * that, the gun. HunterBossPhases edits the public flags, Speed and RangeToTarget during the
 * fight, and endSwap reads its Phase to pick which weapon to restore.
 */
using UnityEngine;

public class HunterBossMovement : MonoBehaviour {
	public float RangeToTarget = 10f;
	public bool FollowX;
	public bool RunX;
	public bool BoundX;
	public float BoundMinX;
	public float BoundMaxX;
	public bool FollowY;
	public bool RunY;
	public bool BoundY;
	public float BoundMinY;
	public float BoundMaxY;
	public float Speed = 0.06f;
	public Vector3 RoomCenter = new Vector3(28f,5f);
	private Vector3 _roomCenter = new Vector3(28f,5f);
	private HunterBossHMissiles _hMissiles;
	private HunterBossGuns _guns;
	private HunterBossPhases _fsm;
	private GameObject _currentTarget;
	private Rigidbody2D _rigidBody;
	private Rigidbody2D _targetBody;
	private SpriteRenderer _sprite;
	private Vector2 _currentPos;
	private float _angleToTarget;
	
	private bool _swapping;
	
	void Start() {
		_hMissiles = gameObject.GetComponent<HunterBossHMissiles>();
		_guns = gameObject.GetComponent<HunterBossGuns>();
		_fsm = gameObject.GetComponent<HunterBossPhases>();
		_rigidBody = gameObject.GetComponent<Rigidbody2D>();
		_sprite = gameObject.GetComponent<SpriteRenderer>();
		_currentTarget = null;
		_targetBody = null;
		_swapping = false;
		// The bounds are entered relative to the parent and shifted to world space once here, so
		// the object needs a parent transform.
		BoundMinX += gameObject.transform.parent.position.x;
		BoundMaxX += gameObject.transform.parent.position.x;
		BoundMinY += gameObject.transform.parent.position.y;
		BoundMaxY += gameObject.transform.parent.position.y;
	}
	
	void Update () {
		if(_rigidBody == null) {
			_rigidBody = gameObject.GetComponent<Rigidbody2D>();
		}
		
		// Once found, a target is kept until it becomes null. The rigidbody lookup above retries
		// in case the component was missing at Start.
		if(_currentTarget == null) {
			_currentTarget = _hMissiles.GetCurrentTarget();
			if(_currentTarget == null) {
				_currentTarget = _guns.GetCurrentTarget();
			}
			if(_currentTarget != null) {
				_targetBody = _currentTarget.GetComponent<Rigidbody2D>();
			}
		}
	}
	
	void FixedUpdate() {
		if(_currentTarget == null || _swapping) {
			//do nothing
		} else {
			float ex = _rigidBody.position.x;
			float ey = _rigidBody.position.y;
			float tx = _targetBody.position.x;
			float ty = _targetBody.position.y;
			float angle = Mathf.Atan2(ty - ey, tx - ex);
			//axis range
			float distTo = GOMacros.getDistanceTo(gameObject,_currentTarget);
		
			_currentPos = _rigidBody.position;
			
			// A positive diffRange means the boss is too far away. Example: distance 14, range 10
			// and Speed 0.06 give a 0.24 step along the line to the target. With RunX at distance
			// 6, the step is −0.24, which moves away. Both coordinates move, despite the X in the
			// flag names.
			float diffRange = distTo - RangeToTarget;
			if((RunX && diffRange < 0f) || (FollowX && diffRange > 0f)) {
				_currentPos.x += diffRange * Mathf.Cos(angle) * Speed;
				_currentPos.y += diffRange * Mathf.Sin(angle) * Speed;
			}
			
			//axis follow
			float diffAxisY = ty - _currentPos.y;
			if(FollowY) {
				_currentPos.y += diffAxisY * Speed;
			} else if(RunY) {
				_currentPos.y -= diffAxisY * Speed;
			}
			
			_currentPos.x = Mathf.Clamp(_currentPos.x,BoundMinX,BoundMaxX);
			_currentPos.y = Mathf.Clamp(_currentPos.y,BoundMinY,BoundMaxY);
			
			// The clamp sets x exactly to a bound whenever a step would cross it, so equality here
			// means the boss has reached a side. The tween then carries it to 8 units inside the
			// opposite bound, and FixedUpdate does nothing until endSwap clears _swapping.
			if(_currentPos.x == BoundMinX) {
				_swapping = true;
				_guns.Activate(false);
				_hMissiles.Activate(false);
				gameObject.GetComponent<Animator>().Play("Move");
				LeanTween.move(gameObject,new Vector3(BoundMaxX-8f,_currentPos.y),4f).setEase(LeanTweenType.easeOutSine).setOnComplete(endSwap);
			}
			if(_currentPos.x == BoundMaxX) {
				_swapping = true;
				_guns.Activate(false);
				_hMissiles.Activate(false);
				gameObject.GetComponent<Animator>().Play("Move");
				LeanTween.move(gameObject,new Vector3(BoundMinX+8f,_currentPos.y),4f).setEase(LeanTweenType.easeOutSine).setOnComplete(endSwap);
			}
			
			_rigidBody.MovePosition(_currentPos);
			
			// The sprite faces left whenever the target is left of the rigidbody.
			_sprite.flipX = Mathf.Cos(angle) < 0f;
		}
	}
	
	/// <summary>
	/// Weapons return according to phase: the gun in phases 2, 4 and 5, the launcher in phase 3,
	/// and neither in phase 1.
	/// </summary>
	private void endSwap() {
		_swapping = false;
		gameObject.GetComponent<Animator>().Play("Idle");
		if(_fsm.Phase == 2 || _fsm.Phase == 4 || _fsm.Phase == 5) {
			_guns.Activate(true);
		} else if(_fsm.Phase == 3) {
			_hMissiles.Activate(true);
		}
	}
	
	public void EntityOnDeath() {
		// Cancelling the tweens also stops a running swap, so endSwap cannot switch a weapon back
		// on after death.
		LeanTween.cancel(gameObject);
		enabled = false;
	}
}
