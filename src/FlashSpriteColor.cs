/*
 * Cycles its object's tint through three phases of FrameActive, FrameInvis and FrameNone frames:
 * the active color, then the second color, then plain white. A Duration above -1 ends the tinting
 * after that many seconds, restoring visibility and white before the component removes itself. At
 * -1 it keeps cycling as long as the component exists.
 */
using UnityEngine;

public class FlashSpriteColor : MonoBehaviour {
    public int FrameActive = 9;
    public int FrameInvis = 9;
    public int FrameNone = 9;
    public Color FrameColorActive = new Color(1f, 0.5f, 0.25f);
    public Color FrameColorInvis = new Color(0.5f, 1f, 1f);
    public float Duration = -1;

    private int state;

    private float curTime = 0; // Lifespan to destroy self
    private int curFrame = 0;

    private void Start () {
        state = 0;
    }

    private void Update () {
        curFrame ++;

        if (state == 0) {
            if (curFrame == FrameActive) {
                curFrame = 0;
                state = 1;
                // Channels are scaled to 0–255 and truncated, so the default active color becomes
                // 255, 127, 63 with alpha 255, because the three-argument Color constructor sets
                // alpha to 1.
                gameObject.SetColor((int)(255 * FrameColorActive.r), (int)(255 * FrameColorActive.g),
                    (int)(255 * FrameColorActive.b), (int)(255 * FrameColorActive.a));

            }
        } else if (state == 1) {
            if (curFrame == FrameInvis) {
                curFrame = 0;
                state = 2;
                gameObject.SetColor((int)(255 * FrameColorInvis.r), (int)(255 * FrameColorInvis.g),
                    (int)(255 * FrameColorInvis.b), (int)(255 * FrameColorInvis.a));
            }
        } else if (state == 2) {
            if (curFrame == FrameNone) {
                curFrame = 0;
                state = 0;
                gameObject.SetColor(255, 255, 255, 255);
            }
        }

        if (Duration > -1) {
            curTime += Time.deltaTime;
            if (curTime >= Duration) {
                gameObject.SetVisible(true);
                gameObject.SetColor(255, 255, 255, 255);
                Destroy(this);
            }
        }
    }

    public void SetDuration(float f) {
        curTime = 0;
        Duration = f;
    }
}
