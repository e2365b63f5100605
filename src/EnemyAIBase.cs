/*
 * Gives the enemy types their shared targeting loop. Start caches the collision controller and
 * animator, turns the height limits into world positions and starts a coroutine that runs AIUpdate
 * every 0.16 seconds while the component is enabled. Each tick either searches a circle for a
 * target or checks whether the held one has left range, then calls the virtual resetInRange or
 * resetOutRange hook that subclasses override. Subclasses and the public fire, knockback and death
 * handlers share _walkSpeed and _isFiring, which decide what horizontal velocity is restored.
 */
using UnityEngine;
using System.Collections;

public class EnemyAIBase : MonoBehaviour {
  /// <summary>
  /// Search radius. A held target counts as lost only past this plus 1, so with 4 a target is
  /// picked up within 4 units and dropped beyond 5.
  /// </summary>
  protected float _aiRange = 4.0f;
  public float DefaultWalk = 5.0f;

  protected CollisionControl2D _control2D;
  protected Vector2 _spriteOffset;
  protected GameObject _currentTarget;
  protected Animator _animator;
  protected Vector3 _startPosition;
  protected float _prevWalkSpeed;
  protected float _walkSpeed;
  protected bool _isFiring;
  public bool IsFlying = false;
  
  public float DefaultFlight = 3.0f;
  /// <summary>
  /// MinHeight and MaxHeight are entered as offsets. Start adds the start y in place, so with start
  /// y 2 and MaxHeight 10 the limit becomes 12.
  /// </summary>
  public float MinHeight = 0.0f;
  public float MaxHeight = 10.0f;
  protected float _flightSpeed;

  protected void Awake() {
  }
  
  // Use this for initialization
  protected void Start() {
    _control2D = gameObject.GetComponent<CollisionControl2D>();
    _animator = gameObject.GetComponentInChildren<Animator>();
    _currentTarget = null;
    _spriteOffset = TargetFunctions.getSpriteOffset(gameObject);
    _flightSpeed = DefaultFlight;
    _isFiring = false;
    // The first AIUpdate runs only after the first 0.16 second wait, so the start position and
    // height limits set below are ready by then.
    StartCoroutine(AIUpdateRoutine());
    _startPosition = gameObject.transform.position;
    MinHeight = _startPosition.y + MinHeight;
    MaxHeight = _startPosition.y + MaxHeight;
  }
  
  protected IEnumerator AIUpdateRoutine() {
    while (true) {
      yield return new WaitForSeconds(0.16f);

      // Disabling the component, as EntityOnDeath does, skips AIUpdate but leaves this loop
      // running.
      if (enabled) {
        AIUpdate();
      }
    }
  }
  
  private void AIUpdate() {
    // Runs once for a flier that still has gravity: gravity is switched off and it starts rising
    // at _flightSpeed.
    if (IsFlying && _control2D.UseGravity) {
      _control2D.setUseGravity(false);
      _control2D.setVelocityY(_flightSpeed);
    }

    if (IsFlying) {
      // The ceiling and floor checks reverse only when moving toward the crossed limit, so an
      // enemy that has overshot does not flip again every tick.
      if (gameObject.transform.position.y <= MinHeight) {
        CCFloorCheck();
      }
      
      if (gameObject.transform.position.y >= MaxHeight) {
        CCCeilingCheck();
      }
    }

    if (_currentTarget == null) {
      checkPlayerInRange();
    } else {
      checkPlayerOutRange();
    }
  }
  
  private void checkPlayerInRange() {
    float x1 = gameObject.transform.position.x + _spriteOffset.x;
    float y1 = gameObject.transform.position.y + _spriteOffset.y;
    int mask = TargetFunctions.getTargetMask(gameObject);
    float radius = _aiRange;
    
    Collider2D[] colliders = Physics2D.OverlapCircleAll(new Vector2(x1,y1), radius, mask);
    foreach(Collider2D collider in colliders) {
      // Only box colliders are candidates; other shapes on the target layers are skipped.
      if (!(collider as BoxCollider2D)) {
        continue;
      }
      
      Vector2 dest_offset = TargetFunctions.getSpriteOffset(collider.gameObject);
      
      float x2 = collider.gameObject.transform.position.x + dest_offset.x;
      float y2 = collider.gameObject.transform.position.y + dest_offset.y;
      float angleTo = Mathf.Atan2(y2-y1,x2-x1);
      float angleFor = Mathf.Rad2Deg * angleTo;
      float distance = Mathf.Sqrt(Mathf.Pow(y2-y1,2) + Mathf.Pow(x2-x1,2));
      
      bool isLineOfSight = TargetFunctions.checkLineOfSight(gameObject, collider, new Vector2(x1, y1), angleFor, distance);
      
      // Each passing collider assigns itself and calls the hook, so with several valid colliders
      // the hook may run more than once and the last one stays the target.
      if (TargetFunctions.isValidTarget(gameObject, collider, false) && TargetFunctions.isValidAngle(gameObject, angleFor, 180.0f) && isLineOfSight) {
        _currentTarget = collider.gameObject;
        resetInRange();
      }
    }
  }

  protected virtual void resetInRange() {
  }
  
  private void checkPlayerOutRange() {
    float x1 = gameObject.transform.position.x + _spriteOffset.x;
    float y1 = gameObject.transform.position.y + _spriteOffset.y;
    Vector2 dest_offset = TargetFunctions.getSpriteOffset(_currentTarget.gameObject);
    float x2 = _currentTarget.gameObject.transform.position.x + dest_offset.x;
    float y2 = _currentTarget.gameObject.transform.position.y + dest_offset.y;
    float angleTo = Mathf.Atan2(y2-y1,x2-x1);
    float angleFor = Mathf.Rad2Deg * angleTo;
    float distance = Mathf.Sqrt(Mathf.Pow(y2-y1,2) + Mathf.Pow(x2-x1,2));

    // _currentTarget is not cleared here, so the hook runs every tick while the target stays away
    // unless the subclass clears it.
    if (distance > _aiRange + 1.0f || !TargetFunctions.isValidAngle(gameObject, angleFor, 180.0f)) {
      resetOutRange();
    }
  }

  protected virtual void resetOutRange() {
  }

  /// <summary>
  /// A stopped flier restarts from DefaultFlight before negating: with DefaultFlight 3 and speed 0
  /// the new speed is -3.
  /// </summary>
  private void reverseFloat() {
    if (_flightSpeed == 0) { 
      _flightSpeed = DefaultFlight;
    }
    _flightSpeed *= -1;
    _control2D.setVelocityY(_flightSpeed);
  }

  private void CCCeilingCheck() {
    if (IsFlying && _flightSpeed > 0) {
      reverseFloat();
    }
  }

  private void CCFloorCheck() {
    if (IsFlying && _flightSpeed < 0) {
      reverseFloat();
    }
  }

  public void StopAndFire() {
    // In the chasing, runaway and walking subclasses, _isFiring blocks turns and range hooks until
    // ResumeAfterFire clears it.
    _isFiring = true;
    _control2D.setVelocityX(0);
    playAnimation("Idle");
  }

  public void ResumeAfterFire() {
    _isFiring = false;
    _control2D.setVelocityX(_walkSpeed);
    if (!!_animator) {
      if (_walkSpeed != 0) {
        playAnimation("Walk");
      } else {
        playAnimation("Idle");
      }
    }
    flipSprite();
  }

  /// <summary>
  /// The default speeds are zeroed too, so later reverseFloat or reverseWalk calls compute 0 and
  /// cannot restart movement.
  /// </summary>
  protected void EntityOnDeath() {
    playAnimation("Death");
    LeanTween.cancel(gameObject);
    _control2D.setVelocityX(0);
    _control2D.setVelocityY(0);
    _walkSpeed = 0;
    _prevWalkSpeed = 0;
    DefaultWalk = 0;
    DefaultFlight = 0;
    IsFlying = false;
    enabled = false;
  }

  public void SetCurrentTarget(GameObject go) {
    _currentTarget = go;
  }
  
  protected void playAnimation(string anim) {
    bool blocked = anim != "Death";
    // blocked ends up true only when a non-death animation is asked for while the Entity is dead.
    blocked = blocked && (gameObject.GetComponent<Entity>() && gameObject.GetComponent<Entity>().IsDead());
    
    if (blocked) { // cant animate if dead, allow death anim to play if called
      return;
    }

    // Hit is never played, a Jump or Death state on layer 0 keeps other animations from replacing
    // it, and only Death may replace Death.
    if (!!_animator && anim != "Hit" && ((!_animator.GetCurrentAnimatorStateInfo(0).IsName("Jump") && !_animator.GetCurrentAnimatorStateInfo(0).IsName("Death")) || anim == "Death")) {
      _animator.Play(anim);
    }
  }

  protected void flipSprite() {
    if (!!gameObject.GetComponent<SpriteRenderer>() && _walkSpeed != 0) {
      gameObject.GetComponent<SpriteRenderer>().flipX = _walkSpeed < 0;
    }
  }

  public void AfterKnockback() {
    // Walking resumes only for a live Entity that is not firing; with no Entity component, or when
    // dead or firing, both velocities are zeroed.
    if (!_isFiring && gameObject.GetComponent<Entity>() && !gameObject.GetComponent<Entity>().IsDead()) {
      _control2D.setVelocityX(_walkSpeed);
      return;
    }
    
    _control2D.setVelocityX(0);
    _control2D.setVelocityY(0);
  }
}
