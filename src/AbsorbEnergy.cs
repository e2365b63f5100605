using UnityEngine;
/// <summary>
/// Each hit grants a 2-second buff of -0.5 cooldown; overlapping hits stack as separate entries.
/// </summary>
[RequireComponent(typeof(BuffList))]
public class AbsorbEnergy : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {

    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void EntityOnHealthDamage(Bullet bullet)
    {
        BuffBase buff = new BuffBase();
        // No source is passed, so only the flat -0.5 counts.
        buff.AddCooldown(-0.5f, 0f);
        buff.Apply(gameObject, gameObject, 2f);
    }
}
