using UnityEngine;

/// <summary>
/// The SEEKER power-up added by PickUpBase: for Duration seconds the owner's bullets turn toward
/// their target by Homing more, then its own homing comes back. The icon sits in the owner's
/// BuffList meanwhile.
/// </summary>
public class SeekerBuff : MonoBehaviour
{
    public float Duration = 10.0f;
    public float Homing = 3.0f;

    private BuffBase _buff;
    private ShootBase _shoot;
    private float _prevHoming;

    void Start()
    {
        // A second pickup while one runs restarts the running one instead of stacking on it.
        foreach (SeekerBuff other in gameObject.GetComponents<SeekerBuff>())
        {
            if (other != this && other._buff != null)
            {
                other.applyBuff();
                Destroy(this);
                return;
            }
        }

        _shoot = gameObject.GetComponent<ShootBase>();
        _prevHoming = _shoot.BulletHoming;
        _shoot.BulletHoming = _prevHoming + Homing;
        applyBuff();
    }

    void applyBuff()
    {
        if (_buff != null)
        {
            _buff.ForceRemove();
        }
        _buff = new BuffBase();
        _buff.DisplayIcon = AssetManager.Instance.LoadSprite("Sprites/Powerups/asset_seeker");
        _buff.DisplayText = "SEEKER";
        _buff.Apply(gameObject, gameObject, Duration);
    }

    void Update()
    {
        if (_buff != null && _buff.WillRemove)
        {
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        if (_shoot != null)
        {
            _shoot.BulletHoming = _prevHoming;
        }
    }
}
