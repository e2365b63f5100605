/*
 * Provides the shared pickup behaviour, which subclasses specialise by overriding doPickup. Start
 * picks one of four power-up types at random, sets the matching icon and floating label, and
 * schedules the timed flash and removal. FixedUpdate, while the object is visible, looks for a
 * Players-layer collider within _radius whose CharControl accepts input and hands it to doPickup.
 * The base doPickup destroys the pickup, plays effects on the player and each of its clones,
 * applies the regen buff to all of them, adds a weapon buff component to the player only, and
 * counts the achievement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// Pick up base - extend for each type of pick up
public class PickUpBase : MonoBehaviour {
    // Pickup types
    public enum PickUpType {
        HEALTH,
        RAPIDFIRE,
        INTERCEPTOR,
        SEEKER
    }

    protected GameObject _owner;
    protected PickUpType _type;
    /// <summary>
    /// Detection radius in world units; subclasses reassign it in their own Start.
    /// </summary>
    protected float _radius = 1.0f;

    /// <summary>
    /// Fetched lazily in FixedUpdate instead of in Start.
    /// </summary>
    protected Renderer _renderer = null;

    // Use this for initialization
    void Start() {
        var text = Instantiate(AssetManager.Instance.Load("UI/InGame/FloatingText"), gameObject.transform.position + new Vector3(0, 0f, 0), new Quaternion()) as GameObject;
        // The integer Range excludes its upper bound, so r runs from 0 to 3 and each of the four
        // types has an equal chance.
        int r = Random.Range(0, 4);
        if (r == 0) {
            _type = PickUpType.HEALTH;
            gameObject.transform.Find("Icon").gameObject.GetComponent<SpriteRenderer>().sprite = AssetManager.Instance.LoadSprite("Sprites/Powerups/asset_regen");
            text.GetComponent<FloatingTextScript>().Initialize(gameObject, "REGEN");
        }
        else if (r == 1) {
            _type = PickUpType.RAPIDFIRE;
            gameObject.transform.Find("Icon").gameObject.GetComponent<SpriteRenderer>().sprite = AssetManager.Instance.LoadSprite("Sprites/Powerups/asset_rapid");
            text.GetComponent<FloatingTextScript>().Initialize(gameObject, "RAPID FIRE");
        }
        else if (r == 2) {
            _type = PickUpType.INTERCEPTOR;
            gameObject.transform.Find("Icon").gameObject.GetComponent<SpriteRenderer>().sprite = AssetManager.Instance.LoadSprite("Sprites/Powerups/asset_interceptor");
            text.GetComponent<FloatingTextScript>().Initialize(gameObject, "INTERCEPTOR");
        }
        else if (r == 3) {
            _type = PickUpType.SEEKER;
            gameObject.transform.Find("Icon").gameObject.GetComponent<SpriteRenderer>().sprite = AssetManager.Instance.LoadSprite("Sprites/Powerups/asset_seeker");
            text.GetComponent<FloatingTextScript>().Initialize(gameObject, "SEEKER");
        }
        // Uncollected pickups flash for one second and vanish after seven, except in the Tutorial
        // scene; the call goes with a pickup collected before then.
        LeanTween.delayedCall(gameObject, 7.0f, () => {
            if (gameObject != null) {
                if (SceneManager.GetActiveScene().name != "Tutorial") {
                    gameObject.AddComponent<FlashSprite>().SetDuration(1.0f);
                    Destroy(gameObject, 1.0f);
                }
            }
        });
    }

    protected void FixedUpdate() {
        if (_renderer == null) {
            _renderer = gameObject.GetComponent<Renderer>();
        }

        if (_renderer.isVisible) {
            // The circle is centred on the object's global position and masked to the Players
            // layer; only the single collider returned is checked.
            var t = Physics2D.OverlapCircle(GOMacros.getGlobalPos(gameObject), _radius, 1 << LayerMask.NameToLayer("Players"));
            // Players whose CharControl has input turned off are skipped.
            if (t != null && t.gameObject.GetComponent<CharControl>() && t.gameObject.GetComponent<CharControl>().ReceivePlayerInput) {
                doPickup(t.gameObject);
            }
        }
    }

    // Overwrite this method to set pick up behavior
    protected virtual void doPickup(GameObject go) {
        // Before the game has started, touching the pickup does nothing and it stays in place.
        if (!GameManager.Instance.GameStarted) {
            return;
        }
        
        // Destroy takes effect at the end of the frame, so the rest of this method still runs with
        // the object present.
        Destroy(gameObject);
        _owner = go;

        List<GameObject> pickupList = new List<GameObject>();
        pickupList.Add(_owner);

        AudioManager.Instance.PlayOneShot((AudioClip)AssetManager.Instance.Load("Audio/powerup"), 1.0f);

        var charControl = _owner.GetComponent<CharControl>();
        // Clones of the player also get the effects and the regen buff.
        if (charControl != null) {
            foreach (var clone in charControl.CloneList) {
                pickupList.Add(clone);
            }
        }

        // Vfx
        foreach (var p in pickupList) {
            var e = Instantiate(AssetManager.Instance.Load("YellowExplosion"), p.transform.position + (Vector3)TargetFunctions.getSpriteOffset(p), p.transform.rotation) as GameObject;
            var ps = e.GetComponent<ParticleSystem>();

            // stupid particle system needs to be in sorting layer animations
            ps.GetComponent<Renderer>().sortingLayerName = "Animations";
            // Each recipient gets its own buff object. Only HEALTH configures and applies it, and
            // the particle keeps its default colour for the other types.
            BuffBase buff = new BuffBase();
            switch (_type) {
            case PickUpType.HEALTH:
                ps.startColor = Color.red;

                buff.AddHealth(100, 0, null);
                buff.Apply(p, p, 10.0f);
                buff.DisplayIcon = AssetManager.Instance.Load("Sprites/Powerups/asset_regen") as Sprite;
                buff.DisplayText = "100";
                break;
            case PickUpType.RAPIDFIRE:
                break;
            case PickUpType.INTERCEPTOR:
                break;
            }

            ps.Play();
            e.AddComponent<ParticleAutoDestroy>();
        }

        // Add mods
        switch (_type) {
            case PickUpType.RAPIDFIRE:
                _owner.AddComponent<RapidFireBuff>();
                break;
            case PickUpType.INTERCEPTOR:
                _owner.AddComponent<InterceptorBuff>();
                break;
            case PickUpType.SEEKER:
                _owner.AddComponent<SeekerBuff>();
                break;
        }

        // Achievement
        AchievementManager.Instance.AddAchievementCounter("PickMods", 1);
    }
}
