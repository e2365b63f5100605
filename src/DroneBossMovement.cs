/*
 * Moves the drone boss back and forth across its room with chained LeanTween moves, each leg
 * starting the next one when it completes. StartPatrol begins the loop. StartRandom later
 * lengthens the rests, shortens the legs and adds random offsets, which each leg reads as it
 * starts. From phase 6 of DroneBossPhases, every leg also switches on the all-direction gun.
 */
using UnityEngine;

public class DroneBossMovement : MonoBehaviour {

    public Vector3 RoomCenter = new Vector3(28, 5);

    LTDescr _patrolLeft;
    LTDescr _patrolRight;
    bool _isRandom;
    float _randX;
    float _randY;
    float _rest;
    float _period;

    DroneBossPhases _fsm;
    DroneBossAllDir _allDir;

    void Start() {
        _fsm = gameObject.GetComponent<DroneBossPhases>();
        _allDir = gameObject.GetComponent<DroneBossAllDir>();

        _isRandom = false;
        // By default each leg takes 4 s after a one-frame rest. _randX and _randY stay 0 until
        // StartRandom, so with RoomCenter (28, 5) the legs run between x 20 and x 36 at y 5.
        _period = 4f;
        _rest = 0.016f;
    }

	void Update () {
	}
    
    public void StartRandom() {
        _isRandom = true;
        _period = 2.5f;
        _rest = 2f;
    }

   public void StartPatrol() {
        // Both start as empty delegates so each closure can name the other. setOnComplete reads
        // the variable when a leg runs, and by then both have been assigned.
        System.Action left = delegate () { };
        System.Action right = delegate () { };


        left = delegate () {
            if (_isRandom) {
                // The integer Range excludes its maximum, so the X offset is -2 to 2 and the Y
                // offset is -4 to 3.
                _randX = UnityEngine.Random.Range(-2, 3);
                _randY = UnityEngine.Random.Range(-4, 4);
            }

            if (_fsm.Phase == 6) {
                _allDir.Activate(true);
            }

            _patrolLeft = LeanTween.moveLocal(
                gameObject,
                new Vector3(RoomCenter.x - 8f + _randX, RoomCenter.y + _randY, 0f),
                _period).
                setEase(LeanTweenType.easeOutSine).
                setOnComplete(right).
                setDelay(_rest);
        };
        right = delegate () {
            if (_isRandom) {
                _randX = UnityEngine.Random.Range(-2, 3);
                _randY = UnityEngine.Random.Range(-4, 4);
            }

            if (_fsm.Phase == 6) {
                _allDir.Activate(true);
            }

            _patrolRight = LeanTween.moveLocal(
                gameObject,
                new Vector3(RoomCenter.x + 8f - _randX, RoomCenter.y + _randY, 0f),
                _period).
                setEase(LeanTweenType.easeOutSine).
                setOnComplete(left).
                setDelay(_rest);
        };

        left();
    }

    public void EntityOnDeath() {
        // cancel the tweens
        LeanTween.cancel(gameObject);
        enabled = false;
    }

}
