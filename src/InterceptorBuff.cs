using UnityEngine;

/// <summary>
/// The INTERCEPTOR power-up added by PickUpBase: for Duration seconds the owner's bullets also hit
/// enemy bullets, then its own setting comes back. The icon sits in the owner's BuffList meanwhile.
/// </summary>
public class InterceptorBuff : MonoBehaviour
{
    public float Duration = 10.0f;

    private BuffBase _buff;
    private ShootBase _shoot;
    private bool _prevIntercept;

    void Start()
    {
        // A second pickup while one runs restarts the running one instead of stacking on it.
        foreach (InterceptorBuff other in gameObject.GetComponents<InterceptorBuff>())
        {
            if (other != this && other._buff != null)
            {
                other.applyBuff();
                Destroy(this);
                return;
            }
        }

        _shoot = gameObject.GetComponent<ShootBase>();
        _prevIntercept = _shoot.BulletIntercept;
        _shoot.BulletIntercept = true;
        applyBuff();
    }

    void applyBuff()
    {
        if (_buff != null)
        {
            _buff.ForceRemove();
        }
        _buff = new BuffBase();
        _buff.DisplayIcon = AssetManager.Instance.LoadSprite("Sprites/Powerups/asset_interceptor");
        _buff.DisplayText = "INTERCEPTOR";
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
            _shoot.BulletIntercept = _prevIntercept;
        }
    }
}
