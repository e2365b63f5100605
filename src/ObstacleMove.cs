/*
 * Moves an object back and forth between its start position and an offset from it, stepping a
 * kinematic rigidbody in FixedUpdate. Start records both end points and, if no Rigidbody2D exists,
 * adds a kinematic one with frozen position and rotation. FixedUpdate waits Delay, eases toward
 * the target over Period, rests for RestTime, then swaps direction. After the return leg it
 * optionally waits GroupDelay and runs the initial delay again. Every physics step, moving or not,
 * DeltaPos is set to the rigidbody's displacement since the previous step.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObstacleMove : MonoBehaviour {
    public float Delay;
    public float Period;
    public Vector3 EndPoint;
    public float RestTime;
    public Vector2 DeltaPos;
    /// <summary>
    /// The default of -1 means no group pause, so the Delay wait happens only once, at the start.
    /// </summary>
    public float GroupDelay = -1;

    private float _curDelay;
    private float _currentTime;
    private float _curRest;
    private float _curGroup;
    private Vector3 _startPos;
    private Vector3 _endPos;
    private Vector3 _targetPos;
    private Vector3 _prevPos;
    private Vector3 _curPos;
    private Vector2 _preDeltaPos;
    private Rigidbody2D _rigidBody;

    private bool _reverse;

    // Use this for initialization
    void Start () {
        _rigidBody = gameObject.GetComponent<Rigidbody2D>();
        if (_rigidBody == null) {
            _rigidBody = gameObject.AddComponent<Rigidbody2D>();
            _rigidBody.useAutoMass = false;
            _rigidBody.mass = 1.0f;
            _rigidBody.drag = 0;
            _rigidBody.angularDrag = 0;
            _rigidBody.gravityScale = 1;
            _rigidBody.isKinematic = true;
            _rigidBody.interpolation = RigidbodyInterpolation2D.None;
            _rigidBody.sleepMode = RigidbodySleepMode2D.StartAwake;
            _rigidBody.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
            _rigidBody.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation | RigidbodyConstraints2D.FreezePositionX;
        }
        _startPos = gameObject.transform.position;
        _endPos = gameObject.transform.position + EndPoint;

        _prevPos = _startPos;
        _targetPos = _endPos;
        // Seeding with the start position makes the first DeltaPos measure movement from the spawn
        // point.
        _preDeltaPos = _startPos;

        _curDelay = 0;
        _currentTime = 0;
        _curRest = 0;
        _curGroup = 0;

        _reverse = false;
    }
	
	void FixedUpdate () {
        // A zero EndPoint leaves the object still, but DeltaPos below is still updated.
        if (EndPoint != Vector3.zero) {
            if (_curDelay < Delay) {
                _curDelay += Time.fixedDeltaTime;
            }
            else if (_currentTime <= Period) {
                if (_rigidBody.IsSleeping()) {
                    _rigidBody.WakeUp();
                }

                float t = _currentTime;
                float d = Period;
                Vector3 delta = _targetPos - _prevPos;
                Vector3 begin = _prevPos;
                // Ease-in-out quadratic, with t rescaled to run from 0 to 2 over Period. With
                // Period 2 and 0.5 seconds elapsed, t is 0.5 and the object is 1/8 of the way. At
                // 1.5 seconds, t drops to 0.5 after the decrement and the factor is 0.875. At 2
                // seconds the object reaches the target.
                t /= d / 2f;

                if (t < 1) {
                    _curPos.x = delta.x / 2f * t * t + begin.x;
                    _curPos.y = delta.y / 2f * t * t + begin.y;
                }
                else {
                    t--;
                    _curPos.x = -delta.x / 2f * ((t) * (t - 2) - 1) + begin.x;
                    _curPos.y = -delta.y / 2f * ((t) * (t - 2) - 1) + begin.y;
                }

                _rigidBody.MovePosition(_curPos);

                _currentTime += Time.fixedDeltaTime;
            }
            else if (_curRest < RestTime) {
                if (_rigidBody.IsAwake()) {
                    _rigidBody.Sleep();
                }

                _curRest += Time.fixedDeltaTime;

                // Bug fix for moving platforms
                if (gameObject.tag == "MovingPlatform") {
                    // During the rest, position y is snapped to one decimal, so 3.46 becomes 3.5.
                    _curPos.y = Mathf.Round(_curPos.y * 10f) / 10f;
                    _rigidBody.MovePosition(_curPos);
                }
            }
            else if (!_reverse) {
                _curRest = 0;
                _currentTime = 0;
                _curPos = _targetPos;
                _targetPos = _prevPos;
                _prevPos = _curPos;

                _reverse = true;
            }
            else if (GroupDelay != -1f && _curGroup < GroupDelay) {
                _curGroup += Time.deltaTime;
            }
            else {
                // _curDelay is cleared only when a group pause is set, so only then is Delay
                // waited again before the next outward leg.
                if (GroupDelay != -1f) {
                    _curDelay = 0;
                    _curGroup = 0;
                }

                _curRest = 0;
                _currentTime = 0;
                _curPos = _targetPos;
                _targetPos = _prevPos;
                _prevPos = _curPos; 

                _reverse = false;
            }
        }
        // Measured from the rigidbody's position at each step, so it is zero while the object sits
        // still.
        DeltaPos = _rigidBody.position - _preDeltaPos;
        _preDeltaPos = _rigidBody.position;
    }
}
