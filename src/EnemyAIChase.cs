/*
 * Chasing enemy. It patrols horizontally under gravity, stops when the base loop acquires a
 * target, and when the target drifts out of range it walks toward it at reduced speed, jumping if
 * grounded. _resetTime is a cooldown counted down in Update; most actions need it at zero and then
 * set it, which limits how often the enemy turns or jumps. resetOutRange keeps _currentTarget, so
 * the base keeps tracking the same target.
 */
using UnityEngine;

public class EnemyAIChase : EnemyAIBase {
  public float JumpVel = 15.0f;
  private float _resetTime;
  /// <summary>
  /// Set on first acquisition and never cleared here. From then on, edges and walls trigger
  /// jumpChase instead of patrol turns, and the flying patrol limits stop applying.
  /// </summary>
  private bool _hasTarget;
  private GameObject _lastTarget;
  
  void Awake() {
    base.Awake();
  }
  
  void Start() {
	  base.Start();
    
	  _control2D.setUseGravity(true);
    _walkSpeed = DefaultWalk;
    _control2D.setVelocityX(_walkSpeed);
  }
  
  // Update is called once per frame
  void Update () {
    _resetTime = Mathf.Max(0, _resetTime - Time.deltaTime);
    if (IsFlying && !_hasTarget) {
      if (gameObject.transform.position.x <= _startPosition.x - 15.0f && _walkSpeed < 0) {
        reverseWalk();
      }
      if (gameObject.transform.position.x >= _startPosition.x + 15.0f && _walkSpeed > 0) {
        reverseWalk();
      }
    }
	}

  protected override void resetInRange() {
    // Stopping sets _walkSpeed to 0, so further acquisitions while standing still do nothing.
    if (_resetTime == 0 && _walkSpeed != 0 && !_isFiring) {
      _resetTime = 0.1f;
      GOMacros.drawRayTo(gameObject, _currentTarget, Color.blue);
      _walkSpeed = 0;
      _control2D.setVelocityX(_walkSpeed);
      playAnimation("Idle");
      _hasTarget = true;
      _lastTarget = _currentTarget;
    }
  }
  
  protected override void resetOutRange() {
    if (_resetTime == 0 && !_isFiring) {
      _resetTime = 1.0f;
      GOMacros.drawRayTo(gameObject, _currentTarget, Color.red);
      // The sign of the cosine gives the target's horizontal side: 120 degrees gives cos -0.5, so
      // -1 (left). Mathf.Sign treats 0 as positive.
      float dir = Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _currentTarget) * Mathf.Deg2Rad));
      _walkSpeed = Mathf.Abs(DefaultWalk) * dir;
      // Only the velocity is scaled: with DefaultWalk 5 the enemy moves at 3.75, while _walkSpeed
      // keeps 5 for resuming after firing or knockback.
      _control2D.setVelocityX(_walkSpeed * 0.75f);
      
      if ((_control2D.GetVelocity().y < 1) && !IsFlying && _control2D.FrameCollisions.below) {
        _control2D.setVelocityY(JumpVel);
        playAnimation("Jump");
      }
      flipSprite();
      playAnimation("Walk");
    }
  }

  private void reverseWalk() {
    if (_isFiring || _resetTime > 0) {
      return;
    }

    _resetTime = 0.5f;
    // A stopped enemy restarts at -DefaultWalk: speed 0 with DefaultWalk 5 becomes -5.
    if (_walkSpeed == 0) {
      _walkSpeed = DefaultWalk;
    } 

    _walkSpeed *= -1;
    _control2D.setVelocityX(_walkSpeed);
    flipSprite();
    playAnimation("Walk");
  }
  
  private void CCRightEdgeCheck() {
    if (_walkSpeed > 0 && !_hasTarget && _resetTime == 0) {
      reverseWalk();
    } else if (_hasTarget && _resetTime == 0) {
      jumpChase();
    }
  }
  
  private void CCLeftEdgeCheck() {
    if (_walkSpeed < 0 && !_hasTarget && _resetTime == 0) {
      reverseWalk();
    } else if (_hasTarget && _resetTime == 0) {
      jumpChase();
    }
  }
  
  private void CCRightWallCheck(object wall) {
    // Hitting another enemy's collider makes a chasing enemy turn back instead of jumping.
    bool isEnemy = (wall as GameObject).name == "EnemyCollider";
    if (_walkSpeed > 0 && !_hasTarget) {
      reverseWalk();
    } else if (_hasTarget && _resetTime == 0 && !isEnemy) {
      jumpChase();
    } else {
      reverseWalk();
    }
  }
  
  private void CCLeftWallCheck(object wall) {
    bool isEnemy = (wall as GameObject).name == "EnemyCollider";
    if (_walkSpeed < 0 && !_hasTarget) {
      reverseWalk();
    } else if (_hasTarget && _resetTime == 0 && !isEnemy) {
      jumpChase();
    } else {
      reverseWalk();
    }
  }

  private void jumpChase() {
    if (_lastTarget == null) { 
      return;
    }
    float walkDir = Mathf.Sign(_walkSpeed);
    float dir = Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _lastTarget) * Mathf.Deg2Rad));
    
    // The enemy turns to face the target before jumping. reverseWalk is blocked while the cooldown
    // runs, so the cooldown is set only after this turn.
    if (walkDir != dir) {
      reverseWalk();
    }
    // Overwrites the 0.5 cooldown that the turn may have set with 0.2.
    _resetTime = 0.2f;
      
    if (!IsFlying) {
      _control2D.setVelocityY(JumpVel);
      // The jump's horizontal speed is fixed at 4 toward the target, independent of DefaultWalk.
      _control2D.setVelocityX(4.0f * dir);
      playAnimation("Jump");
    }
  }

  protected void EntityOnHealthDamage() {
    playAnimation("Hit");
    
    if (_lastTarget == null) { 
      return;
    }
    
    float walkDir = Mathf.Sign(_walkSpeed);
    float dir = Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _lastTarget) * Mathf.Deg2Rad));
      
    if (walkDir != dir) {
      reverseWalk();
    }
  }
  
  protected void EntityOnShieldDamage() {
    if (_lastTarget == null) { 
      return;
    }
  
    float walkDir = Mathf.Sign(_walkSpeed);
    float dir = Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _lastTarget) * Mathf.Deg2Rad));
    
      
    if (walkDir != dir) {
      reverseWalk();
    }
  }
}
