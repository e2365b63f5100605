/*
 * Drives a boss that patrols between MinX and MaxX in its parent's local space. Every 0.16 s,
 * BossAIRoutine decides whether to jump away from the target, jump toward it, or teleport onto a
 * side platform. _forcedJump is the shared gate. Set when a jump or teleport starts, it blocks
 * bounds turns, range handlers and new decisions until CCFloorCheck clears it after more than five
 * ticks counted in _jumpCounter. _resetTime is a brief lockout that edge, wall and range handlers
 * set so they do not retrigger at once.
 */
using UnityEngine;
using System.Collections;

public class XMaleBossAI : EnemyAIBase
{

    private float _resetTime;
    private bool _hasTarget;
    private GameObject _lastTarget;
    private int _waitCount = 0;
    private Object _spawnParticle;
    
    public float MinX = 12f;
    public float MaxX = 40f;
    public float RangeToTarget = 5.0f;
    public bool WillRun = false;
    public bool WillFollow = false;
    public bool WillPlatform = false;
    public float JumpVel = 15.0f;
    public Vector3 RoomCenter = new Vector3(28, 5);
    private bool _forcedJump;
    private float _jumpCounter;
    private bool _aiStopped;

    private void Awake()
    {
        base.Awake();
        // Set after base.Awake so it replaces whatever range base.Awake assigns.
        _aiRange = 12f;
    }
    
    void Start()
    {
        base.Start();
		_control2D.setUseGravity(true);
        _control2D.setVelocityX(_walkSpeed);
        _spawnParticle = AssetManager.Instance.Load("EnemyTeleport");
        _walkSpeed = DefaultWalk;
        _forcedJump = false;
    }

    private void OnEnable()
    {
        // Started on every enable, because deactivating the object ends all its coroutines.
        StartCoroutine(BossAIRoutine());
        // Hiding the object (BossRoomLock) also stopped the base AI loop started in Start.
        if (_aiStopped)
        {
            _aiStopped = false;
            StartCoroutine(AIUpdateRoutine());
        }
    }

    private void OnDisable()
    {
        // Disabling only the component leaves coroutines running. So only an inactive hierarchy,
        // with _control2D already set, marks the base loop as stopped.
        if (_control2D != null && !gameObject.activeInHierarchy)
            _aiStopped = true;
    }

    private void Update()
    {
        // Clamps at exactly 0, which every _resetTime == 0 test depends on.
        _resetTime = Mathf.Max(0, _resetTime - Time.deltaTime);
            
        // Turns back at a bound only while still moving outward and not in a forced jump, so jumps
        // can carry past the bounds.
        if (gameObject.transform.localPosition.x <= (MinX))
        {
          if (_control2D.GetVelocity().x < 0 && !_forcedJump )
          {
            reverseWalk();
            return;
          }
        }
        if (gameObject.transform.localPosition.x >= (MaxX))
        {
          if (_control2D.GetVelocity().x > 0 && !_forcedJump )
            reverseWalk();
        }
    }

    private IEnumerator BossAIRoutine()
    {
        while (enabled)
        {
            BossAIUpdate();
            yield return new WaitForSeconds (0.16f);
        }        
    }
    
    private void BossAIUpdate()
    {
        if (!_isFiring && _currentTarget != null && !_forcedJump)
        {
            var sx = gameObject.transform.localPosition.x;
            var sy = gameObject.transform.localPosition.y;
            // Brings the target into the parent's space so it compares with the boss's
            // localPosition.
            var tx = gameObject.transform.parent.InverseTransformPoint(_currentTarget.transform.position).x;
            var ty = gameObject.transform.parent.InverseTransformPoint(_currentTarget.transform.position).y;          
            var rad = Mathf.Atan2(ty - sy, tx - sx);
            var dist = Mathf.Abs(sx - tx);
            // With RangeToTarget 5, a target 3 away gives diff -2, which triggers a flee jump if
            // WillRun. A target 8 away gives 3, which triggers a chase jump if WillFollow.
            var diff = dist - RangeToTarget;
            if ((WillRun && diff < 0) || (WillFollow && diff > 0)) {
                // Set at once so later ticks queue no more jumps before the delayed call runs.
                _forcedJump = true;
                var delay = _isFiring ? 0.5f : 0.016f;
                LeanTween.delayedCall(delay, () => {          // duhe pause hud boss sum shootin
                    // If firing started before the call ran, there is no jump and _forcedJump
                    // stays set. Every tenth such wait forces _isFiring back to false.
                    if (_isFiring) {
                        _waitCount++;
                        if (_waitCount >= 10) {
                            _waitCount = 0;
                            _isFiring = false;
                        }
                        Debug.Log(name + " return 2");
                    }else{
                        // A target on the left gives -1. WillRun flips this, so a running boss
                        // jumps right at speed 8 and a following one jumps left.
                        var reversal = Mathf.Sign(Mathf.Cos(rad));
                        if(WillRun){ reversal *= -1; Debug.Log(name + " run"); }else{ Debug.Log(name + " follow"); }
                        _control2D.setVelocityY(16);
                        // _walkSpeed takes the jump direction so the bounds and edge checks see
                        // the new heading.
                        _walkSpeed = 8 * reversal;
                        _control2D.setVelocityX(_walkSpeed);
                        playAnimation("Jump");
                        flipSprite();
                        _jumpCounter = 0;
                    }
                });
            }
            // Teleports up when the boss is more than 3 below RoomCenter while the target stands
            // on ground above that line.
            if(WillPlatform && ( sy<RoomCenter.y-3) && ty>RoomCenter.y-3 && _currentTarget.GetComponent<CollisionControl2D>().FrameCollisions.below == true && !_isFiring ){
                Vector3 platformPos;platformPos = new Vector3();
                platformPos.y = RoomCenter.y +2;
                if(WillRun){
                  // Running picks the side away from the target and following picks the same side.
                  // With RoomCenter x 28 and target x 20, running lands at 37 and following at 19.
                  // With neither flag set, x stays 0.
                  if( tx < RoomCenter.x ){
                    platformPos.x = RoomCenter.x + 9;    
                  }else{
                    platformPos.x = RoomCenter.x - 9; 
                  }
                }else if(WillFollow){
                  if( tx < RoomCenter.x ){
                    platformPos.x = RoomCenter.x - 9;     
                  }else{
                    platformPos.x = RoomCenter.x + 9;   
                  }                    
                }
                _forcedJump = true;
                _jumpCounter = 0;
                // platformPos is parent-local, so the parent position is added for the world-space
                // particle. The 0.016 s move is near instant.
                Instantiate(_spawnParticle, platformPos + gameObject.transform.parent.position, new Quaternion());
                LeanTween.moveLocal(gameObject, platformPos, 0.016f);
            }           
        }else if(_forcedJump){
          // Counts routine ticks spent in a forced jump, which CCFloorCheck reads.
          _jumpCounter ++;  
        }
    }

    protected override void resetInRange()
    {
        // The _walkSpeed != 0 test means this stops the boss only once. It records the target for
        // jumpChase and the wall handlers.
        if (_resetTime == 0 && _walkSpeed != 0 && !_isFiring && !_forcedJump)
        {
            _resetTime = 0.1f;
            GOMacros.drawRayTo(gameObject, _currentTarget, Color.blue);
            _walkSpeed = 0;
            _control2D.setVelocityX(_walkSpeed);
            playAnimation("Walk");
            _hasTarget = true;
            _lastTarget = _currentTarget;
        }
    }

    protected override void resetOutRange()
    {
        if (_resetTime == 0 && !_isFiring && !_forcedJump)
        {
            _resetTime = 1f;
            GOMacros.drawRayTo(gameObject, _currentTarget, Color.red);
            // An angle of 180 gives -1, so the boss walks left at DefaultWalk speed. The velocity
            // applied is three quarters of _walkSpeed.
            var reversal =
                Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _currentTarget)*Mathf.Deg2Rad));
            _walkSpeed = Mathf.Abs(DefaultWalk)*reversal;
            _control2D.setVelocityX(_walkSpeed * 0.75f);
            flipSprite();
            playAnimation("Walk");
        }
    }

    private void jumpChase()
    {
        // Needs a target recorded by resetInRange. The 0.2 s lockout keeps other handlers from
        // overriding the jump.
        if (_lastTarget == null) return;
        _resetTime = 0.2f;
        var walkingDir = Mathf.Sign(_walkSpeed);
        var dir = Mathf.Sign(
           Mathf.Cos(GOMacros.getAngleTo(gameObject, _lastTarget)*Mathf.Deg2Rad));
        if (walkingDir != dir)
            reverseWalk();
        
        if (!IsFlying) 
        {
            _control2D.setVelocityY(16);
            _control2D.setVelocityX(8*dir);
            playAnimation("Jump");
          _forcedJump = true;
          _jumpCounter = 0;
        }
    }

    private void reverseWalk()
    {
        // Ignored while firing. A stopped boss takes DefaultWalk first, so with DefaultWalk 3 it
        // turns to -3 and starts moving.
        if (_isFiring) return;
        _resetTime = 0.2f;
        if (_walkSpeed == 0) _walkSpeed = DefaultWalk;
        _walkSpeed *= -1f;
        _control2D.setVelocityX(_walkSpeed);
        flipSprite();
        playAnimation("Walk");
        Debug.Log(name + " reverse walk");
    }
    
    private void CCFloorCheck()
    {
        // A floor contact within the first five ticks of a jump leaves the jump in force; a later
        // contact ends it.
        if (_forcedJump && _jumpCounter > 5 ) {
           Debug.Log(name + " end jump " + _jumpCounter);
           _forcedJump = false;
           _jumpCounter = 0; 
        }
    }       
    
    private void CCRightEdgeCheck()
    {
        // If the boss is moving toward this edge it turns back. Otherwise a known target makes it
        // jump the gap.
        if (_walkSpeed > 0 && _resetTime == 0)
            reverseWalk();
        else if (_hasTarget && _resetTime == 0) 
            jumpChase();
    }
    
    private void CCLeftEdgeCheck()
    {
        if (_walkSpeed < 0 && _resetTime == 0)
            reverseWalk();
        else if (_hasTarget && _resetTime == 0) 
            jumpChase();        
    }

    private void CCRightWallCheck(object wall)
    {
        var isEnemyCollider = (wall as GameObject).name == "EnemyCollider";
        // Without a target the boss turns. With one, it jumps the wall unless the wall is an enemy
        // collider. Every other case, including during the lockout, turns back.
        if (_walkSpeed > 0 && !_hasTarget && _resetTime == 0)
            reverseWalk();
        else if (_hasTarget && _resetTime == 0 && !isEnemyCollider)
            jumpChase();
        else reverseWalk();
    }

    private void CCLeftWallCheck(object wall)
    {
        var isEnemyCollider = (wall as GameObject).name == "EnemyCollider";
        if (_walkSpeed < 0 && !_hasTarget && _resetTime == 0)
            reverseWalk();
        else if (_hasTarget && _resetTime == 0 && !isEnemyCollider)
            jumpChase();
        else reverseWalk();
    }

    protected void EntityOnHealthDamage()
    {
        if (_lastTarget == null) return;
        // Being hit turns the boss toward its last target if it is walking the other way.
        var walkingDir = Mathf.Sign(_walkSpeed);
        var dir = Mathf.Sign(
           Mathf.Cos(GOMacros.getAngleTo(gameObject, _lastTarget)*Mathf.Deg2Rad));
        if (walkingDir != dir)
            reverseWalk();
    }  
    
    protected void EntityOnShieldDamage()
    {
        if (_lastTarget == null) return;
        var walkingDir = Mathf.Sign(_walkSpeed);
        var dir = Mathf.Sign(
           Mathf.Cos(GOMacros.getAngleTo(gameObject, _lastTarget)*Mathf.Deg2Rad));
        if (walkingDir != dir)
            reverseWalk();
    }
    
    public void EntityOnDeath()
    {
        // Zeroing DefaultWalk as well means reverseWalk would only flip 0. Disabling the component
        // ends Update and the BossAIRoutine loop.
        LeanTween.cancel(gameObject);
        _control2D.setVelocityX(0);
        _control2D.setVelocityY(0);
        _walkSpeed = 0;
        _prevWalkSpeed = 0;
        DefaultWalk = 0;
        enabled = false;
    }    
}
