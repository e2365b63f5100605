using UnityEngine;

/// <summary>
/// Moves this object along with the camera by XFactor of each step the camera follows its target,
/// so it seems to lie behind the stage: 0 stays put, 1 moves with the camera.
/// </summary>
public class CameraParallax : MonoBehaviour
{
    public float XFactor;

    private CameraTarget _camTarget;

    void Start()
    {
        GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
        if (cam != null)
        {
            _camTarget = cam.GetComponent<CameraTarget>();
        }
    }

    void FixedUpdate()
    {
        // CameraTarget moves by minus ParallaxX/ParallaxY each physics step, and only while it has
        // a target.
        if (_camTarget != null && _camTarget.targetObject != null)
        {
            gameObject.transform.Translate(new Vector3(-_camTarget.ParallaxX * XFactor, -_camTarget.ParallaxY * XFactor, 0), Space.World);
        }
    }
}
