/*
 * Flies the gunship boss between random points around its room with chained LeanTween moves, each
 * leg starting the next one when it completes. Start launches the loop and then switches it to
 * random mode. SetHighGround, called by GunshipBossPhases, fixes the height of later legs until it
 * is cleared.
 */
using UnityEngine;

public class GunshipBossMovement : MonoBehaviour {

    public Vector3 RoomCenter = new Vector3(28, 5);

    LTDescr _patrolLeft;
    LTDescr _patrolRight;

    bool _isHighGround;
    bool _isRandom;
    float _randX;
    float _randY;
    float _rest;
    float _period;

    void Start() {
        _isRandom = false;
        _period = 4f;
        _rest = 0.016f;

        // StartPatrol runs its first leg before StartRandom, so that leg has no offsets: it goes
        // to (RoomCenter.x, 0) over 4 s after a one-frame rest. Every later leg uses the 2 s
        // period, the 1 s rest and random targets.
        StartPatrol();
        StartRandom();
    }

    void Update() {
    }

    public void StartRandom() {
        _isRandom = true;
        _period = 2f;
        _rest = 1f;
    }

    public void SetHighGround(bool b) {
        _isHighGround = b;
    }

   public void StartPatrol() {
        System.Action left = delegate () { };
        System.Action right = delegate () { };


        left = delegate () {
            if (_isRandom) {
                // _randY is an absolute Y, not an offset. With RoomCenter.y 5, high ground gives
                // exactly 9 because both Range bounds are equal; otherwise Y falls between 4 and
                // 9. X stays within 5 of RoomCenter.x.
                if (_isHighGround) {
                    _randX = UnityEngine.Random.Range(-5f, 5f);
                    _randY = UnityEngine.Random.Range(RoomCenter.y + 4f, RoomCenter.y + 4f);
                } else {
                    _randX = UnityEngine.Random.Range(-5f, 5f);
                    _randY = UnityEngine.Random.Range(RoomCenter.y - 1f, RoomCenter.y + 4f);
                }
            }

            _patrolLeft = LeanTween.moveLocal(
                gameObject,
                new Vector3(RoomCenter.x + _randX , _randY, 0f),
                _period).
                setEase(LeanTweenType.easeOutSine).
                setOnComplete(right).
                setDelay(_rest);
        };
        right = delegate () {
            if (_isRandom) {
                if (_isHighGround) {
                    _randX = UnityEngine.Random.Range(-5f, 5f);
                    _randY = UnityEngine.Random.Range(RoomCenter.y + 4f, RoomCenter.y + 4f);
                } else {
                    _randX = UnityEngine.Random.Range(-5f, 5f);
                    _randY = UnityEngine.Random.Range(RoomCenter.y - 1f, RoomCenter.y + 4f);
                }
            }

            _patrolRight = LeanTween.moveLocal(
                gameObject,
                new Vector3(RoomCenter.x - _randX , _randY, 0f),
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
