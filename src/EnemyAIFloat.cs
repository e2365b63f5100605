/*
 * Vertical floater that rises at 3 after the base Start. On acquisition it saves its current speed
 * into DefaultWalk and stops; on loss it moves at the negated saved speed (up at 3, then down at
 * 3) and clears the target so searching resumes.
 */
using UnityEngine;

public class EnemyAIFloat : EnemyAIBase {
  void Awake() {
    base.Awake();
  }

  void Start() {
	  base.Start();
    DefaultWalk = 3.0f;
	  _walkSpeed = DefaultWalk;
	  _control2D.setVelocityY(_walkSpeed);
  }

  protected override void resetInRange() {
    DefaultWalk = _walkSpeed;
    _walkSpeed = 0;
    _control2D.setVelocityY(_walkSpeed);
  }
  
  protected override void resetOutRange() {
    _walkSpeed = DefaultWalk * -1;
    _control2D.setVelocityY(_walkSpeed);
    _currentTarget = null;
  }

  private void reverseFloat() {
    if (_walkSpeed == 0) { 
      _walkSpeed = DefaultWalk;
    }
    _walkSpeed *= -1;
    _control2D.setVelocityY(_walkSpeed);
  }

  private void CCCeilingCheck() {
    if (_walkSpeed > 0) {
      reverseFloat();
    }
  }

  private void CCFloorCheck() {
    if (_walkSpeed < 0) {
      reverseFloat();
    }
  }
}
