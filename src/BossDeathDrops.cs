/*
 * Turns a dying boss into a wreck with loot. When EntityOnDeath runs, it scatters coins, counts a
 * boss kill and plays a particle effect attached to the boss. It also halves game speed until a
 * delayed call restores it and drops a second copy of the effect into the stage. Finally it
 * switches the boss to its crashed, destructible look with fires burning over it. The particle
 * asset is loaded in Awake, so Awake must have run before EntityOnDeath.
 */
using UnityEngine;

public class BossDeathDrops : MonoBehaviour {

    private Object _spawnParticle;

	// Use this for initialization
	void Awake () {
        _spawnParticle = AssetManager.Instance.Load("Particles/TorriNex/TorriNex");
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void EntityOnDeath()
    {
        // Ten coins worth 5 each, so 50 in all, launched upward with a random sideways spread.
        for (int i = 0; i < 10; ++i)
        {
            GameObject coin = (GameObject)Instantiate(AssetManager.Instance.Load("Coins"));
            coin.GetComponent<PickUpCoin>().Value = 5;
            coin.GetComponent<PickUpCoin>().Temporary = true;
            coin.transform.SetParent(GameObject.Find("GameStage").transform);
            coin.transform.position = gameObject.transform.position + new Vector3(0, 1, 0);

            coin.GetComponent<CollisionControl2D>().AddVelocity(new Vector3(Random.Range(-10f, 10f), Random.Range(10f, 30f), 0));
        }

        AchievementManager.Instance.AddAchievementCounter("BossKill", 1);

		GameObject signEffect = Instantiate(_spawnParticle, Vector3.zero, new Quaternion()) as GameObject;
		signEffect.transform.SetParent(gameObject.transform, false);
        // Half speed lasts until the delayed callback below sets the time scale back to 1.
        Time.timeScale = 0.5f;
        LeanTween.delayedCall(1.0f, () =>
        {
            GameObject sign = Instantiate(_spawnParticle, gameObject.transform.position, new Quaternion()) as GameObject;
            sign.transform.SetParent(GameObject.Find("GameStage").transform);
            Time.timeScale = 1.0f;
        });

        gameObject.GetComponent<Animator>().Play("Crash");
        // After the crash the body collides only with the Obstacles layer.
        gameObject.GetComponent<CollisionControl2D>().CollisionMask = 1 << LayerMask.NameToLayer("Obstacles");
        gameObject.layer = LayerMask.NameToLayer("Destructibles");
        gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "Destructibles";

        for (int i = 0; i < 5; i++)
        {
            GameObject fire = Instantiate(AssetManager.Instance.Load("DestructibleFire"),
            gameObject.transform.position, gameObject.transform.rotation) as GameObject;
            ParticleSystem particles = fire.GetComponent<ParticleSystem>();
            particles.Play();

            fire.transform.SetParent(gameObject.transform);
            Vector2 size = gameObject.GetComponent<BoxCollider2D>().size;
            // Offsets run from -size to +size on each axis, so fires can land beyond the
            // collider's edges, at a local z of 1.
            fire.transform.localPosition = new Vector3(Random.Range(-size.x, size.x), Random.Range(-size.y, size.y), 1f);
        }
    }
}
