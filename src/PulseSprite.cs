/*
 * Pulses an object's scale between ScaleBase and ScaleGrow by counting rendered frames. With the
 * defaults, after 15 frames a grow tween runs for 24 × 0.016 = 0.384 s. After 24 more frames a
 * shrink tween runs for 0.24 s. When Duration is at least zero, the object returns to its base
 * scale after that many seconds and this component removes itself.
 */
using UnityEngine;

public class PulseSprite : MonoBehaviour {

	public int FrameActive = 15;
	public int FrameDeactive = 24;
	/// <summary>
	/// A value of -1 or lower means the pulse never stops.
	/// </summary>
	public float Duration = -1f;

	bool isGrow;
	float curTime = 0f;
	public Vector3 ScaleBase = new Vector3(1,1,1);
	public Vector3 ScaleGrow = new Vector3(1.25f,1.25f,1.25f);
	int curFrame = 0;

	// Use this for initialization
	void Start () {
		isGrow = true;
	}
	
	// Update is called once per frame
	void Update () {
		curFrame++;

		if(isGrow){
			if(curFrame == FrameActive){
				curFrame = 0;
				isGrow = false;
				LeanTween.scale(gameObject, ScaleGrow, FrameDeactive * 0.016f);
			}
		} else {
			if(curFrame == FrameDeactive){
				curFrame = 0;
				isGrow = true;
				LeanTween.scale(gameObject, ScaleBase, FrameActive * 0.016f);
			}
		}

		if(Duration > -1f){
			curTime += Time.deltaTime;
			if(curTime >= Duration){
				// Tweens still running are cancelled first so they cannot override the reset
				// scale.
				LeanTween.cancel(gameObject);
				GOMacros.SetScale(gameObject,ScaleBase.x,ScaleBase.y,ScaleBase.z);
				Destroy(this);
			}
		}
	}

	/// <summary>
	/// Restarts the countdown so the new duration counts from this call.
	/// </summary>
	public void SetDuration(float f){
		curTime = 0;
		Duration = f;
	}
}
