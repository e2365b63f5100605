/*
 * Makes a coin worth Value that drifts to a stop and then hovers until a player collects it. For
 * its first half second, FixedUpdate damps the coin's velocity. After that the coin is marked
 * Ready, loses gravity, is damped harder and starts the base proximity check. 0.33 seconds later
 * it begins an endless bobbing tween around where it settled. Temporary coins flash and disappear
 * after seven seconds, and collecting a coin adds Value to the score once.
 */
using UnityEngine;
using System;

// Coin pick up
public class PickUpCoin : PickUpBase {
    public int Value = 1;

    public bool Ready = false;

    private float _delay = 0;

    public bool Temporary = false;
    private float _timeOut = 0;

    private bool _fade = false;

    private bool _didGet = false;

    // Use this for initialization
    void Start() {
        _radius = 1.0f;

        // Bigger values draw bigger coins: Value 1 scales to 1.25 and Value 4 to 2.
        GOMacros.SetScale(gameObject, 1.0f + Value/4.0f, 1.0f + Value / 4.0f, 1.0f);
        _cc = gameObject.GetComponent<CollisionControl2D>();
    }

    // Update is called once per frame
    void Update() {
        if (Temporary) {
            _timeOut += Time.deltaTime;
            // _fade keeps the flash and Destroy from being added again on later frames.
            if (_timeOut > 7f && !_fade) {
                _fade = true;
                gameObject.AddComponent<FlashSprite>().SetDuration(1.0f);
                Destroy(gameObject, 1.0f);
            }
        }
    }

    private CollisionControl2D _cc;
    Vector3 _startPos = Vector3.zero;
    private void FixedUpdate() {
        // Delay
        if (_delay < 0.5f) {
            _delay += Time.fixedDeltaTime;
            // Velocity shrinks by 8% each step. At a 0.02-second fixed step, the half second is 25
            // steps, leaving about an eighth of the launch speed.
            _cc.setVelocityX(_cc.GetVelocity().x * 0.92f);
            _cc.setVelocityY(_cc.GetVelocity().y * 0.92f);
        }
        // no more delay, pick up good to go
        else {
            Ready = true;

            _cc.setUseGravity(false);
            _cc.setVelocityX(_cc.GetVelocity().x * 0.9f);
            _cc.setVelocityY(_cc.GetVelocity().y * 0.9f);

            // The zero start position marks that hovering has not begun; the hover base is taken
            // 0.33 seconds later, once the coin has slowed, unless it was collected by then.
            if (_startPos == Vector3.zero) {
                _startPos = gameObject.transform.position;

                LeanTween.delayedCall(gameObject, 0.33f, () => {
                    _startPos = gameObject.transform.position;

                    addHover();
                });
            }

            base.FixedUpdate();
        }
    }

    void addHover() {
        // Both delegates are declared first so each lambda can capture the other variable and see
        // its later reassignment when it runs.
        Action up = delegate { };
        Action down = delegate { };

        up = delegate {
            // Up moves the coin to 0.33 above its base, with a random sideways offset of up to
            // 0.15, over 1.5 seconds and then calls down. Down returns the coin to base height and
            // calls up again.
            LeanTween.move(this.gameObject, _startPos + new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f), 0.33f), 1.5f).setOnComplete(down);
        };
        down = delegate {
            LeanTween.move(this.gameObject, _startPos + new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f), 0f), 1.5f).setOnComplete(up);
        };

        up();
    }

    protected override void doPickup(GameObject go) {
        if (GameManager.Instance.GameStarted && !_didGet) {
            // Setting the flag first stops a second overlap, before Destroy takes effect, from
            // scoring twice.
            _didGet = true;
           
            GameObject cg = (GameObject)Instantiate(AssetManager.Instance.Load("Particles/CoinGet"));
            cg.transform.SetParent(GameObject.Find("GameStage").transform);
            cg.transform.position = gameObject.transform.position;
            Destroy(cg, 1.0f);

            // Add to score
            AudioManager.Instance.PlayOneShot((AudioClip)AssetManager.Instance.Load("Audio/coins"), 0.25f);
            GameManager.Instance.AddScore(Value);
            Destroy(gameObject);
        }
    }
}
