using UnityEngine;

public class DeflectBullets : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Turns an incoming bullet back on its shooter: source and target are swapped, then InitSource
    /// is called for the new owner. Damage without a bullet has nothing to turn.
    /// </summary>
    public void EntityOnHealthDamage(Bullet bullet)
    {
        if (bullet == null)
        {
            return;
        }
        Debug.Log("deflect damage");
        GameObject temp = bullet.Source;
        bullet.Source = gameObject;
        bullet.Target = temp;
        bullet.InitSource();
        Debug.Log("rotation before" + bullet.transform.localRotation.eulerAngles);
        float angle = GOMacros.getAngleTo(bullet.Source, bullet.Target);
        Quaternion newRotation = bullet.transform.localRotation;
        newRotation.eulerAngles = new Vector3(0, 0, angle);
        bullet.transform.localRotation = newRotation;
        Debug.Log("rotation after" + bullet.transform.localRotation.eulerAngles);
        // Adds one HP, which may keep the bullet alive after this hit.
        bullet.HP += 1;
        CollisionControl2D cc = bullet.GetComponent<CollisionControl2D>();
        Vector3 vels = cc.GetVelocity();
        // Reverses the velocity and scales it up by half again; for example (4, 0) becomes (-6,
        // 0).
        cc.setVelocityX(vels.x * -1.5f);
        cc.setVelocityY(vels.y * -1.5f);

    }
}
