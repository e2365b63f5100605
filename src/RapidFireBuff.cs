using UnityEngine;

/// <summary>
/// The RAPID FIRE power-up added by PickUpBase: for Duration seconds a buff in the owner's BuffList
/// halves the shooter's delay between shots and its cooldown, then the buff expires and this
/// component removes itself.
/// </summary>
public class RapidFireBuff : MonoBehaviour
{
    public float Duration = 10.0f;

    private BuffBase _buff;

    void Start()
    {
        ShootBase shoot = gameObject.GetComponent<ShootBase>();

        // ShootBase subtracts the fire rate bonus and adds the cooldown bonus, so both halve here.
        _buff = new BuffBase();
        _buff.AddFireRate(0, 0.5f, shoot);
        _buff.AddCooldown(0, -0.5f, shoot);
        _buff.DisplayIcon = AssetManager.Instance.LoadSprite("Sprites/Powerups/asset_rapid");
        _buff.DisplayText = "RAPID FIRE";
        _buff.Apply(gameObject, gameObject, Duration);
    }

    void Update()
    {
        if (_buff.WillRemove)
        {
            Destroy(this);
        }
    }
}
