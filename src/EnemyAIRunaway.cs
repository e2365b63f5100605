/*
 * Fleeing enemy with the same patrol and cooldown scheme as the chasing one. It stops when it
 * spots a target, and when the target leaves range it walks away at full speed, jumping if
 * grounded, then clears _currentTarget so the base loop searches again. Edge and wall callbacks
 * turn it when it moves toward the obstacle and jump while it has a target. Damage turns it when
 * it walks toward the last target, or turns it outright when none is known.
 */
using UnityEngine;

public class EnemyAIRunaway : EnemyAIBase {

  private float _resetTime;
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
	}

  protected override void resetInRange() {
    if (_resetTime == 0 && _walkSpeed != 0 && !_isFiring) {
      _resetTime = 0.1f;
      GOMacros.drawRayTo(gameObject, _currentTarget, Color.blue);
      _walkSpeed = 0;
      _control2D.setVelocityX(_walkSpeed);
      playAnimation("Idle");
      flipSprite();
      _hasTarget = true;
      _lastTarget = _currentTarget;
    }
  }
  
  protected override void resetOutRange() {
    if (_resetTime == 0 && !_isFiring) {
      _resetTime = 1.0f;
      GOMacros.drawRayTo(gameObject, _currentTarget, Color.red);
      // A target at 30 degrees gives a cosine above 0 and a sign of 1, so the speed becomes
      // -DefaultWalk and the enemy runs left, away from it.
      _walkSpeed = Mathf.Abs(DefaultWalk) * -1 * Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _currentTarget) * Mathf.Deg2Rad));
      
      _control2D.setVelocityX(_walkSpeed);
      if ((_control2D.GetVelocity().y < 1) && !IsFlying && _control2D.FrameCollisions.below) {
        _control2D.setVelocityY(15.0f);
        playAnimation("Jump");
      }
      flipSprite();
      playAnimation("Walk");
      _currentTarget = null;
    }
  }

  private void reverseWalk() {
    if (_isFiring || _resetTime > 0) {
      return;
    }
  
    _resetTime = 0.5f;
    if (_walkSpeed == 0) {
      _walkSpeed = DefaultWalk;
    } 

    _walkSpeed *= -1;
    _control2D.setVelocityX(_walkSpeed);
    flipSprite();
    playAnimation("Walk");
  }
  
  private void CCRightEdgeCheck() {
    // A turn sets the 0.5 cooldown, so the jump check below passes only when no turn happened.
    if (_walkSpeed > 0 && _resetTime == 0) {
      reverseWalk();
    } 
    if (_hasTarget && _resetTime == 0) {
      jumpRun();
    }
  }
  
  private void CCLeftEdgeCheck() {
    if (_walkSpeed < 0 && _resetTime == 0) {
      reverseWalk();
    } 
    if (_hasTarget && _resetTime == 0) {
      jumpRun();
    }
  }
  
  private void CCRightWallCheck(object wall) {
    bool isEnemy = (wall as GameObject).name == "EnemyCollider";
    // After a turn the cooldown is nonzero, so the else branch's reverseWalk returns at once.
    if (_walkSpeed > 0) {
      reverseWalk();
    } 
    if (_hasTarget && _resetTime == 0 && !isEnemy) {
      jumpRun();
    } else {
      reverseWalk();
    }
  }
  
  private void CCLeftWallCheck(object wall) {
    bool isEnemy = (wall as GameObject).name == "EnemyCollider";
    if (_walkSpeed < 0) {
      reverseWalk();
    } 
    if (_hasTarget && _resetTime == 0 && !isEnemy) {
      jumpRun();
    } else {
      reverseWalk();
    }
  }

  private void jumpRun() {
    if (_lastTarget == null) { 
      return;
    }
    // The cooldown is set before the jump, so edge and wall callbacks cannot trigger another jump
    // for 0.2 seconds.
    _resetTime = 0.2f;
    
    if (!IsFlying) {
      _control2D.setVelocityY(15.0f);
      playAnimation("Jump");
    }
    
    float walkDir = Mathf.Sign(_walkSpeed);
    float dir = Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _lastTarget) * Mathf.Deg2Rad));
    
    if (walkDir == dir) {
      reverseWalk();
    }
  }
  
  protected void EntityOnHealthDamage() {
    playAnimation("Hit");
    
    if (_lastTarget == null) { 
      // With no known target, damage just turns the enemy, subject to the cooldown.
      reverseWalk();
      return;
    }
    
    float walkDir = Mathf.Sign(_walkSpeed);
    float dir = Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _lastTarget) * Mathf.Deg2Rad));
      
    if (walkDir == dir) {
      reverseWalk();
    }
  }
  
  protected void EntityOnShieldDamage() {
    if (_lastTarget == null) { 
      reverseWalk();
      return;
    }
  
    float walkDir = Mathf.Sign(_walkSpeed);
    float dir = Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _lastTarget) * Mathf.Deg2Rad));
    
      
    if (walkDir == dir) {
      reverseWalk();
    }
  }
}
