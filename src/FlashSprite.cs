/*
 * Blinks its object by showing it for FrameActive frames and hiding it for FrameInvis frames,
 * counted in frames rather than seconds. With the defaults this is a 12-frame cycle. A Duration
 * above -1, set through SetDuration, stops the blinking after that many seconds, leaves the object
 * visible and removes the component.
 */
using UnityEngine;

public class FlashSprite : MonoBehaviour {
    public int FrameActive = 6;
    public int FrameInvis = 6;
    public float Duration = -1;

    private bool isVisible;

    private float curTime = 0; // Lifespan to destroy self
    private int curFrame = 0;

    private void Start () {
		isVisible = true;
    }

    private void Update () {
        curFrame ++;

        if (isVisible) {
            if (curFrame == FrameActive) {
                curFrame = 0;
                isVisible = false;
                gameObject.SetVisible(false);
            }
        } else {
            if (curFrame == FrameInvis) {
                curFrame = 0;
                isVisible = true;
                gameObject.SetVisible(true);
            }
        }

        if (Duration > -1) {
            curTime += Time.deltaTime;
            if (curTime >= Duration) {
                gameObject.SetVisible(true);
                Destroy(this);
            }
        }
    }

    public void SetDuration(float f) {
        curTime = 0;
        Duration = f;
    }
}
