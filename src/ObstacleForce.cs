/*
 * Launches players who stand in this obstacle's box by polling each frame rather than using
 * trigger events. Update runs only while the sprite is visible and uses the box bounds as an
 * overlap area on the Players layer. It applies knockback stun, sets the player's velocity to
 * Force and spawns the jump particle. The _damaged list blocks a repeat launch of the same player
 * until Stun plus 0.16 seconds have passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObstacleForce : MonoBehaviour {
    private Collider2D _playerHit;
    private List<GameObject> _damaged;
    private Renderer _renderer;
    private BoxCollider2D _box;
    private Object _particleHit;

    public float Stun = 0.5f;
    public Vector2 Force = new Vector2(0, 32);

    void Start () {
        _damaged = new List<GameObject>();
        _renderer = gameObject.GetComponentInChildren<SpriteRenderer>();
        _box = gameObject.GetComponent<BoxCollider2D>();

        _particleHit = AssetManager.Instance.Load("JumpTrapParticle");
    }

    void Update () {
        if (_renderer != null && _renderer.isVisible) {
            Vector2 topLeft = (Vector2)_box.bounds.min;
            Vector2 bottomRight = (Vector2)_box.bounds.max;
            // OverlapArea returns at most one collider, so with two players inside only one is
            // launched in a given frame.
            _playerHit = Physics2D.OverlapArea(topLeft, bottomRight, 1 << LayerMask.NameToLayer("Players"));

            Collider2D hit = _playerHit;
            if (hit != null && !_damaged.Contains(hit.gameObject)) {
                hit.gameObject.GetComponent<CharControl>().AddKnockback(Stun);
                hit.gameObject.GetComponent<CollisionControl2D>().setVelocityX(Force.x);
                hit.gameObject.GetComponent<CollisionControl2D>().setVelocityY(Force.y);

                _damaged.Add(hit.gameObject);
                // With the default Stun of 0.5, the same player can be launched again after 0.66
                // seconds.
                LeanTween.delayedCall(Stun + 0.16f, () => {
                    _damaged.Remove(hit.gameObject);
                });

                GameObject p = Instantiate(_particleHit, GOMacros.getPointOfContact(gameObject, hit.gameObject), new Quaternion()) as GameObject;
                p.transform.SetParent(GameObject.Find("GameStage").transform);
                p.name = "ObstacleDamageParticle";
                Destroy(p, 2.0f);
            }
        }
    }
}
