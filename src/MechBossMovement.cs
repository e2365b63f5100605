/*
 * Steers the boss inside a box on each physics step. It holds a preferred distance from the target
 * shared by its weapons, can track or avoid the target vertically, and when pressed against a side
 * bound crosses to the opposite side by a jump or a three-second tween. Update picks the target
 * lazily and FixedUpdate moves the Rigidbody2D. The _swapping flag blocks normal steering until
 * endSwap clears it. MechBossPhases changes the public flags, Speed and RangeToTarget as the fight
 * advances.
 */
using UnityEngine;

public class MechBossMovement : MonoBehaviour
{
    public float RangeToTarget = 10;
    public float Speed = 0.06f;
    public bool Jumping = false;

    public bool FollowX, RunX, BoundX, FollowY, RunY, BoundY;
    public float BoundMinX, BoundMaxX, BoundMinY, BoundMaxY;

    private MechBossRockets _hMissiles;
    private MechBossTrackingShot _guns;
    private MechBossVMissiles _vMissiles;
    private MechBossPhases _fsm;

    private GameObject _currentTarget;
    private Rigidbody2D _rigidBody, _targetBody;
    private SpriteRenderer _sprite;
    private Vector2 _currentPos;
    private float _angleToTarget;
    private bool _swapping;

    public Vector3 RoomCenter = new Vector3(28, 0.8f);

    void Start ()
    {
        _hMissiles = gameObject.GetComponent<MechBossRockets>();
        _vMissiles = gameObject.GetComponent<MechBossVMissiles>();
        _guns = gameObject.GetComponent<MechBossTrackingShot>();
        _fsm = gameObject.GetComponent<MechBossPhases>();
        _rigidBody = gameObject.GetComponent<Rigidbody2D>();
        _sprite = gameObject.GetComponent<SpriteRenderer>();
        _currentTarget = null;
        _targetBody = null;
        _swapping = false;

        //Adjust boundaries relative to parent
        BoundMinX += gameObject.transform.parent.position.x;
        BoundMaxX += gameObject.transform.parent.position.x;
        BoundMinY += gameObject.transform.parent.position.y;
        BoundMaxY += gameObject.transform.parent.position.y;

        RoomCenter += gameObject.transform.parent.position;
    } 
	
	void Update ()
    {
        if (_rigidBody == null)
        {
            _rigidBody = gameObject.GetComponent<Rigidbody2D>();
        }

        // The target is looked up in a fixed order: rockets, then guns, then vertical missiles.
        // The first non-null result is kept until it becomes null again.
        if (_currentTarget == null)
        {
            _currentTarget = _hMissiles.GetCurrentTarget();
        }

        if (_currentTarget == null)
        {
            _currentTarget = _guns.GetCurrentTarget();
        }

        if (_currentTarget == null)
        {
            _currentTarget = _vMissiles.GetCurrentTarget();
        }

        if (_currentTarget != null)
        {
            _targetBody = _currentTarget.GetComponent<Rigidbody2D>();
        }
    }

    void FixedUpdate()
    {
        // During a side swap the jump or tween controls the position, so normal steering is
        // skipped until endSwap runs.
        if (_currentTarget == null || _swapping)
        {
            //No Target, no move
            return;
        }

        float x1 = (_rigidBody.position.x);
        float y1 = (_rigidBody.position.y);

        float x2 = (_targetBody.position.x);
        float y2 = (_targetBody.position.y);
        float angle = Mathf.Atan2(y2 - (y1), x2 - (x1));
        float dist = GOMacros.getDistanceTo(gameObject, _currentTarget);

        //! The _currentPos will always take the current position
        //! of the boss for easier coding
        _currentPos = _rigidBody.position;

        //!Set new Position relative to boss
        float distToTarg = dist - RangeToTarget;
        // A positive distToTarg means farther away than RangeToTarget, and && binds before ||.
        // With distance 14, range 10 and Speed 0.06, FollowX moves the boss (14 - 10) times 0.06 =
        // 0.24 units along the line to the target. At distance 7, RunX moves it 0.18 units away.
        // Both x and y change.
        if (RunX && distToTarg < 0 || FollowX && distToTarg > 0)
        {
            _currentPos.x += distToTarg * Mathf.Cos(angle) * Speed;
            _currentPos.y += distToTarg * Mathf.Sin(angle) * Speed;
        }

        // Vertical tracking closes (FollowY) or widens (RunY) the height gap by the fraction Speed
        // on each step. FollowY wins when both flags are set.
        distToTarg = y2 - _currentPos.y;
        if (FollowY)
        {
            _currentPos.y += distToTarg * Speed;
        }
        else if (RunY)
        {
            _currentPos.y -= distToTarg * Speed;
        }

        // After clamping, reaching or overshooting a side leaves x exactly on the bound, which is
        // what the equality checks below detect.
        _currentPos.x = Mathf.Clamp(_currentPos.x, BoundMinX, BoundMaxX);
        _currentPos.y = Mathf.Clamp(_currentPos.y, BoundMinY, BoundMaxY);

        // At the left bound the boss either jumps right at (24, 16) with endSwap 0.6 s later, or
        // tweens over 3 s to 8 units inside the right bound at room-centre height with z 10. The
        // right-bound case mirrors this.
        if (_currentPos.x == BoundMinX)
        {
            _swapping = true;
            if (Jumping)
            {
                CollisionControl2D collision = gameObject.GetComponent<CollisionControl2D>();
                collision.setVelocityY(16.0f);
                collision.setVelocityX(24.0f);
                LeanTween.delayedCall(0.6f, endSwap);
            }
            else
            {
                // IdleCharge plays only if the animator is not already in ChargeIdle. The weapons
                // skip their shooting animations while in either state.
                if (!gameObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ChargeIdle"))
                {
                    gameObject.GetComponent<Animator>().Play("IdleCharge");
                }
                LeanTween.move(gameObject, new Vector3(BoundMaxX - 8, RoomCenter.y, 10), 3.0f).setEase(LeanTweenType.easeOutSine).setOnComplete(endSwap);
            }
        }
        if (_currentPos.x == BoundMaxX)
        {
            _swapping = true;
            if (Jumping)
            {
                CollisionControl2D collision = gameObject.GetComponent<CollisionControl2D>();
                collision.setVelocityY(16.0f);
                collision.setVelocityX(-24.0f);
                LeanTween.delayedCall(0.6f, endSwap);
            }
            else
            {
                if (!gameObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ChargeIdle"))
                {
                    gameObject.GetComponent<Animator>().Play("IdleCharge");
                }
                LeanTween.move(gameObject, new Vector3(BoundMinX + 8, RoomCenter.y, 10), 3.0f).setEase(LeanTweenType.easeOutSine).setOnComplete(endSwap);
            }
        }

        // MovePosition still runs on the step a swap begins, which places the boss on the clamped
        // bound.
        _rigidBody.MovePosition(_currentPos);
        // The sprite faces left when the target's x is less than the boss's x.
        _sprite.flipX = Mathf.Cos(angle) < 0;
    }

    /// <summary>
    /// Runs when the jump delay ends or the tween completes. It sets ChargeIdle and then lets
    /// FixedUpdate steer again.
    /// </summary>
    private void endSwap() {
        gameObject.GetComponent<Animator>().Play("ChargeIdle");
        _swapping = false;
    }

    //!Stop MechBoss Behaviour
    public void EntityOnDeath()
    {
        // Cancelling this object's tweens stops a swap tween in progress. Disabling the component
        // stops Update and FixedUpdate.
        LeanTween.cancel(gameObject);
        enabled = false;
    }
}
