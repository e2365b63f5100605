/*
 * Patrolling walker. It moves horizontally under gravity, turns at edges and walls, and stops when
 * a target is acquired. When that target leaves range, it walks away from it and clears
 * _currentTarget so searching resumes. A flying walker is kept within 15 units of its start x, and
 * damage turns it to face the last target it stopped for.
 */
using UnityEngine;

public class EnemyAIWalk : EnemyAIBase {

  /// <summary>
  /// Cooldown in seconds, counted down in Update; reverseWalk and the range hooks act only at zero.
  /// </summary>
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
    if (IsFlying) {
      if (gameObject.transform.position.x <= _startPosition.x - 15.0f && _walkSpeed < 0) {
        reverseWalk();
      }
      if (gameObject.transform.position.x >= _startPosition.x + 15.0f && _walkSpeed > 0) {
        reverseWalk();
      }
    }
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
      // Negating the sign of the target's horizontal side makes the enemy walk away from it.
      _walkSpeed = Mathf.Abs(DefaultWalk) * -1 * Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _currentTarget) * Mathf.Deg2Rad));
      _control2D.setVelocityX(_walkSpeed);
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
    if (_walkSpeed > 0 && _resetTime == 0) {
      reverseWalk();
    } 
  }
  
  private void CCLeftEdgeCheck() {
    if (_walkSpeed < 0 && _resetTime == 0) {
      reverseWalk();
    } 
  }
  
  /// <summary>
  /// Wall turns skip the cooldown check here, but reverseWalk still enforces it.
  /// </summary>
  private void CCRightWallCheck() {
    if (_walkSpeed > 0) {
      reverseWalk();
    } 
  }
  
  private void CCLeftWallCheck() {
    if (_walkSpeed < 0) {
      reverseWalk();
    } 
  }
  
  protected void EntityOnHealthDamage() {
    playAnimation("Hit");
    
    if (_lastTarget == null) { 
      return;
    }
    
    float walkDir = Mathf.Sign(_walkSpeed);
    float dir = Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _lastTarget) * Mathf.Deg2Rad));
      
    // A stopped enemy counts as facing right because Mathf.Sign(0) is 1. A target on the left
    // therefore triggers reverseWalk, which sets -DefaultWalk and walks toward it.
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
