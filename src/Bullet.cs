using UnityEngine;

/// <summary>
/// The projectile on the Resources/Bullet prefab, fired and configured by ShootBase and the
/// weapons.
/// </summary>
public class Bullet : MonoBehaviour
{
    public GameObject Source;
    public GameObject Target;
    public float TimeOut;
    public int Damage;
    public float Homing;
    public bool Intercept;
    public int HP;
    public Object Explosion;
    public AudioClip SfxExplode;
    public float SpriteAngle;

    public void SourceShoot(ShootBase shooter)
    {
        throw new System.NotImplementedException();
    }

    public void InitSource()
    {
        throw new System.NotImplementedException();
    }

    public void RefreshTargets(GameObject target)
    {
        throw new System.NotImplementedException();
    }

    public void DetachParticle()
    {
        throw new System.NotImplementedException();
    }

    public void CancelHoming()
    {
        throw new System.NotImplementedException();
    }
}
