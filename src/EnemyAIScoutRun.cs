/*
 * Scout enemy that flees like the runaway enemy. Once activated by spotting, losing or being hurt
 * by a target, it counts down 5 seconds, shown as whole numbers on its Warning child text. Each
 * drop of the whole number pulses the text, and at zero the text is hidden and
 * EnemyScoutSpawn.Summon is called once, guarded by _didSpawn. Health and shield grow with the
 * level scale in Start. Unlike the other walkers, its turns and range hooks ignore _isFiring.
 */
using UnityEngine;

public class EnemyAIScoutRun : EnemyAIBase {

  private float _resetTime;
  private bool _hasTarget;
  private GameObject _lastTarget;
  private bool _didActivate;
  private bool _didSpawn;
  private float _countdown;
  private int _prevCount;
  private TextMesh _text;
  
  void Awake() {
    base.Awake();
    // Set before base.Start runs; the search radius doubles from the base 4 to 8.
    _aiRange = 8.0f;
    DefaultWalk = 5.0f;
    _didActivate = false;
    _didSpawn = false;
    _countdown = 5.0f;
  }
  
  void Start() {
	  base.Start();
	  
	  _control2D.setUseGravity(true);
    _walkSpeed = DefaultWalk;
    _control2D.setVelocityX(_walkSpeed);
    _text = gameObject.transform.Find("Warning").GetComponent<TextMesh>();
    // Level scale 7 gives floor(7/3) = 2, times 2, so 4 extra health and 4 extra shield.
    // ResetEntity is called after both increments.
    gameObject.GetComponent<Entity>().health += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3.0f) * 2.0f);
    gameObject.GetComponent<Entity>().shield += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3.0f) * 2.0f);
    gameObject.GetComponent<Entity>().ResetEntity();
    // Starts at 5 so the first drop to 4 is detected as a change.
    _prevCount = (int) _countdown;
  }
  
  // Update is called once per frame
  void Update () {
    _resetTime = Mathf.Max(0, _resetTime - Time.deltaTime);
    if (_didActivate && !_didSpawn) {
      _countdown = Mathf.Max(0, _countdown - Time.deltaTime);
      // The cast truncates, so 4.7 seconds left shows as 4.
      _text.text = ((int)_countdown) + "";
      // Mathf.Max clamps at zero, so this exact comparison is reached.
      if (_countdown == 0) {
        _text.gameObject.SetActive(false);
        _text.text = "";
        spawnNewEnemies();
      }
      if ((int) _countdown < _prevCount) {
        // Scales the text to 1.5 over 0.25 seconds, then back to 1 over another 0.25.
        LeanTween.scale(_text.gameObject, new Vector3(1.5f,1.5f,1.5f), 0.25f).setOnComplete(()=> {
          LeanTween.scale(_text.gameObject, new Vector3(1f,1f,1f), 0.25f);
        });
      }
      _prevCount = (int) _countdown;
    }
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
    if (_resetTime == 0 && _walkSpeed != 0) {
      _resetTime = 0.1f;
      GOMacros.drawRayTo(gameObject, _currentTarget, Color.blue);
      _walkSpeed = 0;
      _control2D.setVelocityX(_walkSpeed);
      playAnimation("Idle");
      _hasTarget = true;
      _lastTarget = _currentTarget;
      _didActivate = true;
    }
  }
  
  protected override void resetOutRange() {
    if (_resetTime == 0) {
      // The flee uses only a 0.1 second cooldown, and the Jump animation is requested even when
      // the grounded check applies no jump velocity.
      _resetTime = 0.1f;
      GOMacros.drawRayTo(gameObject, _currentTarget, Color.red);
      _walkSpeed = Mathf.Abs(DefaultWalk) * -1 * Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, _currentTarget) * Mathf.Deg2Rad));
      _control2D.setVelocityX(_walkSpeed);
      
      if ((_control2D.GetVelocity().y < 1) && !IsFlying && _control2D.FrameCollisions.below) {
        _control2D.setVelocityY(15.0f);
      }
      flipSprite();
      playAnimation("Jump");
      _currentTarget = null;
      // Losing a target also starts the countdown.
      _didActivate = true;
    }
  }

  private void reverseWalk() {
    if (_resetTime > 0) {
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
    // Any health or shield damage starts the countdown, even when no target has been seen.
    _didActivate = true;
    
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
  
  protected void EntityOnShieldDamage() {
    _didActivate = true;
    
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
  
  private void spawnNewEnemies() {
    _didSpawn = true;
    // Passes the target held at that moment, which is null if the last range check cleared it.
    gameObject.GetComponent<EnemyScoutSpawn>().Summon(_currentTarget);
  }
  
  public void EntityOnDeath() {
    // Destroys the warning text before the base handler stops movement and plays Death.
    Destroy(_text.gameObject);
    base.EntityOnDeath();
  }
}
