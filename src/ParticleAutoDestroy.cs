using UnityEngine;

/// <summary>
/// Particle life manager: destroys its object once every particle system on it and its children
/// is done.
/// </summary>
public class ParticleAutoDestroy : MonoBehaviour
{
    void Update()
    {
        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
        {
            if (particles.IsAlive())
            {
                return;
            }
        }
        Destroy(gameObject);
    }
}
