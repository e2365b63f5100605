/*
 * Lets an object take hits that show damage sprites and spawn fire particles, and removes it once
 * Health runs out. An object with a PickUpCivilian plays its death animation; any other object
 * plays a coin sound, spills three temporary coins launched upward, and adds to the destroy
 * achievement counter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class DestructibleLife : MonoBehaviour {


    public List<Sprite> Sprites;
    private int _spIndex;

    public int Health = 4;
    bool _didDestroy = false;

	// Use this for initialization
	void Awake ()
    {
        // Sprites set in the inspector are kept; only a missing list is made.
        if (Sprites == null)
            Sprites = new List<Sprite>();
	}
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void OnHit()
    {
        Health--;

        // Only the first Sprites.Count hits change the sprite and add fire. Because the sprite
        // index is _spIndex / 2 in integer division, it advances every second hit: hits one to
        // four show sprites 0, 0, 1, 1.
        if (_spIndex < Sprites.Count)
        {
            this.gameObject.GetComponent<SpriteRenderer>().sprite = Sprites[Mathf.FloorToInt(_spIndex / 2)];
            GameObject particle = GameObject.Instantiate(AssetManager.Instance.Load("DestructibleFire"), gameObject.transform.position, gameObject.transform.rotation) as GameObject;
            ParticleSystem system = particle.GetComponent<ParticleSystem>();
            system.Play();
            particle.transform.SetParent(this.gameObject.transform);

            Vector2 boxSize = gameObject.GetComponent<BoxCollider2D>().size;
            boxSize.x /= 3;
            // Places the fire at a random local spot within a third of the collider width on
            // either side of centre, between 0.15 and the collider height, with z set to 1.
            particle.transform.localPosition = new Vector3(Random.Range(-boxSize.x, boxSize.x), Random.Range(0.15f, boxSize.y), 1);

        }
        _spIndex++;


        if (Health == 0)
        {
            // Moving Health to -1 keeps this branch from running again on later hits before the
            // delayed destroy.
            Health--;
            AudioManager.Instance.PlayOneShot((AudioClip)AssetManager.Instance.Load("Audio/missile_hit"), 1);
            StartCoroutine(fade());
            PickUpCivilian civ = this.gameObject.GetComponent<PickUpCivilian>();
            if (civ != null)
            {
                this.gameObject.GetComponent<Animator>().Play("Death");
                GameObject.Destroy(this.gameObject, 0.25f);
            }
            else
            {
                _didDestroy = true;
            }

            if (_didDestroy)
            {
                AudioManager.Instance.PlayOneShot((AudioClip)AssetManager.Instance.Load("Audio/coins"), 1);
                for (int i = 0; i < 3; i++)
                {
                    GameObject coin = (GameObject)GameObject.Instantiate(AssetManager.Instance.Load("Coins"));
                    coin.GetComponent<PickUpCoin>().Temporary = true;
                    coin.transform.SetParent(GameObject.Find("GameStage").transform);
                    coin.transform.position = gameObject.transform.position + new Vector3(0, 1, 0);
                    // Each coin gets a random launch through its CollisionControl2D: -5 to 5
                    // sideways and 10 to 30 upward.
                    coin.GetComponent<CollisionControl2D>().AddVelocity(new Vector3(Random.Range(-5f, 5f), Random.Range(10f, 30f), 0));
                }

                GameObject.Destroy(this.gameObject, 0.5f);

                AchievementManager.Instance.AddAchievementCounter("DestroyObjects", 1);
            }
        }

    }

    IEnumerator fade()
    {
        yield return new WaitForSeconds(3.0f);
        gameObject.AddComponent<FlashSprite>().SetDuration(0.5f);
    }
    void OnDestroy()
    {


    }
}
