using UnityEngine;

// Riot shield gets more resilient to front projectiles, but remains weak towards rear projectiles
public class RiotShield : MonoBehaviour, IDamageModifier {
    private Entity _entity;
    bool _shieldUp = false;

    // Use this for initialization
    void Start () {
        _entity = gameObject.GetComponent<Entity>();

        ShieldUp();
        // Fire settings are set a little later, after the shooter has set its own.
        LeanTween.delayedCall(0.16f, () => {
            gameObject.GetComponent<SoldierShoot>().FireRate = 2.0f;
            gameObject.GetComponent<SoldierShoot>().Burst = 1.0f;
        });
    }
	
	// Update is called once per frame
	void Update () {

    }

    public void ShieldUp() {
        _shieldUp = true;
    }

    public void ShieldDown() {
        _shieldUp = false;
    }

    /// <summary>
    /// Shots from the side the sprite faces do 1 damage; flipX true means facing left, and rear
    /// shots keep full damage. Damage without a bullet (a slam, the out-of-bounds kill) is full.
    /// </summary>
    public int ModifyDamage(int damage, Bullet bullet) {
        if (_shieldUp && bullet != null) {
            var flip = gameObject.GetComponentInChildren<SpriteRenderer>().flipX;

            bool fromFront = false;
            var facingLeftAndBulletFromLeft = bullet.gameObject.transform.position.x < gameObject.transform.position.x && flip;
            var facingRightAndBulletFromRight = bullet.gameObject.transform.position.x > gameObject.transform.position.x && !flip;
            fromFront = facingLeftAndBulletFromLeft || facingRightAndBulletFromRight;
            if (fromFront) {
                return 1;
            }
        }

        return damage;
    }
}
