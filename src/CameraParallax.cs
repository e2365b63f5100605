using UnityEngine;

public class CameraParallax : MonoBehaviour
{
    public float XFactor;
}
