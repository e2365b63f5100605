using UnityEngine;

public class ParticleAutoDestroy : MonoBehaviour
{
}
