/*
 * Makes a civilian that a player collects by touching it, with the reward paid out when the object
 * is destroyed. It shrinks the base detection radius to 0.5 and lets the base FixedUpdate run only
 * once the game has started or on the title screen. doPickup marks it collected once, flashes it,
 * plays its death animation, knocks it away from the player and destroys it after 0.32 seconds.
 * OnDestroy then, for collected civilians only, scatters seven temporary coins during play and
 * spawns the abduction particle.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// Alien pick up
public class PickUpCivilian : PickUpBase {
    private bool _didPickup;
    private Object _particle;

    private bool _willPick; 
    
    // Use this for initialization
    void Start () {
        _particle = AssetManager.Instance.Load("Particles/abduct/abduct_anim");
        _didPickup = false;
        _radius = 0.5f;
        // On the title screen, civilians can be collected even though the game has not started.
        _willPick = GameManager.Instance.GameStarted || SceneManager.GetActiveScene().name == "TitleScreen";

        if (SceneManager.GetActiveScene().name == "TitleScreen") {
            gameObject.GetComponent<EnemyAIRunaway>().DefaultWalk = 6;
        }
    }

    // Update is called once per frame
    void Update () {
    }

    private void FixedUpdate () {
        _willPick = GameManager.Instance.GameStarted || SceneManager.GetActiveScene().name == "TitleScreen";
        if (_willPick) {
            base.FixedUpdate();
        }
    }

    private void OnDestroy() {
        _willPick = GameManager.Instance.GameStarted || SceneManager.GetActiveScene().name == "TitleScreen";
        // _didPickup keeps civilians destroyed for other reasons, such as a scene unload, from
        // paying out.
        if (_didPickup && _willPick) {
            if (GameManager.Instance.GameStarted) {
                AudioManager.Instance.PlayOneShot((AudioClip)AssetManager.Instance.Load("Audio/coins"), 1.0f);
                // Each of the seven coins starts 1 unit above the civilian, with a random sideways
                // speed of up to 13.5 either way and an upward speed of 20 to 30. Marking them
                // Temporary makes them expire.
                for (int i = 0; i < 7; ++i) {
                    GameObject coin = (GameObject)Instantiate(AssetManager.Instance.Load("Coins"));
                    coin.GetComponent<PickUpCoin>().Temporary = true;
                    coin.transform.SetParent(GameObject.Find("GameStage").transform);
                    coin.transform.position = gameObject.transform.position + new Vector3(0, 1.0f, 0);
                    coin.GetComponent<CollisionControl2D>().AddVelocity(new Vector3(Random.Range(-13.5f, 13.5f), Random.Range(20, 30f), 0));
                }
            }

            GameObject particleGO = (GameObject)Instantiate(_particle, gameObject.transform.position + new Vector3(0, 1.0f, 0), new Quaternion());
            particleGO.transform.SetParent(GameObject.Find("GameStage").transform);

            // Half a second after spawning, the particle is moved to the Animations sorting layer
            // at order 0; the delayed call is tied to the particle object.
            LeanTween.delayedCall(particleGO, 0.5f, () => {
                particleGO.GetComponent<ParticleSystemRenderer>().sortingLayerName = "Animations";

                particleGO.GetComponent<ParticleSystemRenderer>().sortingOrder = 0;
            });
        }
    }

    // Do pickup
    protected override void doPickup(GameObject go) {
        _willPick = GameManager.Instance.GameStarted || SceneManager.GetActiveScene().name == "TitleScreen";

        // The flag makes repeated overlaps during the 0.32-second flash count only once.
        if (!_didPickup) {
            _owner = go;
            AudioManager.Instance.PlayOneShot((AudioClip)AssetManager.Instance.Load("Audio/powerup"), 0.5f);
            _didPickup = true;

            gameObject.AddComponent<FlashSprite>().SetDuration(0.32f);
            Destroy(gameObject, 0.32f);

            gameObject.GetComponent<Animator>().Play("Death");

            // The sign of the cosine of the angle from player to civilian picks the side, so the
            // civilian hops 4 away from the player and 6 upward.
            float sign = Mathf.Sign(Mathf.Cos(GOMacros.getAngleTo(_owner, gameObject) * Mathf.Deg2Rad));
            CollisionControl2D cc = gameObject.GetComponent<CollisionControl2D>();
            cc.setVelocityY(6.0f);
            cc.setVelocityX(4.0f * sign);

            // Achievement
            AchievementManager.Instance.AddAchievementCounter("CollectCivs", 1);
        }
    }
}
