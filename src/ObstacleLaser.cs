/*
 * Cycles a laser through charge, fire, hold and pause phases, driven by timers in Update. Start
 * saves the beam's scale as the target and then hides the beam by zeroing that scale. The Delay
 * phase starts the charging animation half a second before it ends. The Period phase grows the
 * beam and plays the fire animation, the beam holds for ActiveTime, and an optional GroupDelay
 * pause comes before all timers reset. Parent objects receive OnLaserCharge, OnLaserFire and
 * OnLaserEnd through SendMessageUpwards, and the _charging, _firing and _idle flags make each
 * message and animation fire once per cycle.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObstacleLaser : MonoBehaviour {
    private Vector3 _finalScale;
    private GameObject _beam;
    private GameObject _end;
    private DragonBonesSprite _animator;

    public float Delay;
    public float Period;
    public float ActiveTime;
    public float GroupDelay;

    private float _curDelay;
    private float _currentTime;
    private float _curRest;
    private float _curGroup;
    private Vector3 _prevScale;
    private Vector3 _curScale;
    private bool _charging;
    private bool _firing;
    private bool _idle;

    void Awake () {
        _animator = gameObject.GetComponent<DragonBonesSprite>();
        _beam = gameObject.transform.Find("Beam").gameObject;
        _end = _beam.transform.Find("End").gameObject;
    }

    // Use this for initialization
    void Start () {
        _curDelay = 0;
        _currentTime = 0;
        _curRest = 0;
        _curGroup = 0;
        _charging = false;
        _firing = false;
        _idle = false;

        // The beam's authored scale is what the growth phase works toward, so it must be read
        // before it is zeroed.
        _finalScale = _beam.transform.localScale;
        _beam.transform.localScale = Vector3.zero;
        
        // The end piece's x scale is the inverse of a quarter of the beam's final x; a final x of
        // 2 gives 2.
        _end.transform.localScale = new Vector3(1 / (_finalScale.x * 0.25f), 1.5f, 1.5f);
    }
	
	// Update is called once per frame
	void Update () {
        if (_curDelay < Delay) {
            _curDelay += Time.deltaTime;
            // Charging starts once less than 0.5 seconds of delay remain; a Delay under 0.5
            // triggers it on the first frame.
            if (!_charging && Delay - _curDelay < 0.5f) {
                gameObject.SendMessageUpwards("OnLaserCharge", null, SendMessageOptions.DontRequireReceiver);

                _animator.PlayAnimation("charging");
                _charging = true;
            }
            if (_beam.activeSelf) {
                _beam.SetActive(false);
            }
        }
        else if (_currentTime <= Period) {
            float t = _currentTime;
            float d = Period;
            // Each frame the beam scale is set to t/d of the gap between its current scale and
            // twice the final scale, plus _prevScale. Because the gap is taken from the live
            // scale, it shrinks as the beam grows.
            Vector3 delta = _finalScale * 2f - _beam.transform.localScale;
            Vector3 begin = _prevScale;
            float b = begin.x;
            float c = delta.x;
            _curScale.x = (c * (t) / d + b);
            b = begin.y;
            c = delta.y;
            _curScale.y = (c * (t) / d + b);
            _curScale.z = 1;
            _beam.transform.localScale = _curScale;

            _currentTime += Time.deltaTime;

            if (!_firing) {
                gameObject.SendMessageUpwards("OnLaserFire", null, SendMessageOptions.DontRequireReceiver);

                _animator.PlayAnimation("fire");
                _firing = true;
                _idle = false;
                _beam.SetActive(true);
            }
        }
        else if (_curRest < ActiveTime) {
            _curRest += Time.deltaTime;
        }
        else if (_curGroup < GroupDelay && GroupDelay != -1) {
            _curGroup += Time.deltaTime;

            _beam.transform.localScale = Vector3.zero;

            if (!_idle) {
                _animator.PlayAnimation("idle");

                gameObject.SendMessageUpwards("OnLaserEnd", null, SendMessageOptions.DontRequireReceiver);

                _idle = true;
                _charging = false;
                _firing = false;
            }
            if (_beam.activeSelf) {
                _beam.SetActive(false);
            }
        }
        else {
            // Clearing every timer sends the cycle back to the Delay phase on the next frame.
            _curDelay = 0;
            _currentTime = 0;
            _curRest = 0;
            _curGroup = 0;

            _beam.transform.localScale = Vector3.zero;
            
            if (!_idle) {
                _animator.PlayAnimation("idle");

                gameObject.SendMessageUpwards("OnLaserEnd", null, SendMessageOptions.DontRequireReceiver);

                _idle = true;
                _charging = false;
                _firing = false;
            }
            if (_beam.activeSelf) {
                _beam.SetActive(false);
            }
        }
    }
}
