/*
 * Hurts and knocks back players that enter this obstacle's trigger. Start loads the hit particle
 * and puts the object on the Traps layer. OnTriggerEnter2D accepts only a player's box collider,
 * deals Damage, spawns the particle at the contact point and launches the player away. The
 * _damaged list keeps the same player from being hit again within one second.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObstacleDamage : MonoBehaviour {
    private Collider2D _playerHit;
    private List<GameObject> _damaged;
    private Renderer _renderer;
    private BoxCollider2D _box;
    private Object _particleHit;

    public int Damage = 50;

    // Use this for initialization
    void Start () {
        _damaged = new List<GameObject>();
        _renderer = gameObject.GetComponentInChildren<SpriteRenderer>();
        _box = gameObject.GetComponent<BoxCollider2D>();

        gameObject.layer = LayerMask.NameToLayer("Traps");
        _particleHit = AssetManager.Instance.Load("Particles/TorriNex/EnemyBulletExp");
    }
	
	// Update is called once per frame
	void Update () {

    }

    void OnTriggerEnter2D(Collider2D other) {
        // Only box colliders count; any other collider type casts to null and is ignored.
        _playerHit = other as BoxCollider2D;
        Collider2D hit = _playerHit;
        if (hit != null && hit.gameObject.layer == LayerMask.NameToLayer("Players")
            && !_damaged.Contains(hit.gameObject)) {
            Entity e = hit.gameObject.GetComponent<Entity>();
            e.TakeDamage(Damage, null, gameObject);

            // The player stays in the list for one second, so entering the trigger again sooner
            // deals no damage.
            _damaged.Add(hit.gameObject);
            LeanTween.delayedCall(1f, () => {
                _damaged.Remove(hit.gameObject);
            });

            GameObject p = Instantiate(_particleHit, GOMacros.getPointOfContact(gameObject, hit.gameObject), new Quaternion()) as GameObject;
            p.transform.SetParent(GameObject.Find("GameStage").transform);
            p.name = "ObstacleDamageParticle";
            Destroy(p, 2.0f);

            // The cosine of the angle from obstacle to player picks the side: at 135 degrees it is
            // negative, so the push is 4 to the left. Sign maps zero to 1.
            float hitSign = Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(gameObject, hit.gameObject) * Mathf.Deg2Rad));
            CollisionControl2D cc = hit.gameObject.GetComponent<CollisionControl2D>();
            cc.setVelocityY(4.0f);
            cc.setVelocityX(4.0f * hitSign);
        }
    }
}
