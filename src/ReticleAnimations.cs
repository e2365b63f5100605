/*
 * Animates a four-piece reticle. Awake places the arms 1.4 units out and transparent, and Start
 * fades them in while pulling them to 0.7. Update spins the whole reticle, and RemoveSelf reverses
 * the entry and then destroys the object.
 */
using UnityEngine;

public class ReticleAnimations : MonoBehaviour {

	GameObject _left;
	GameObject _down;
	GameObject _right;
	GameObject _up;

	// Use this for initialization
	void Awake () {
		_left = gameObject.transform.Find ("Left").gameObject;
		_down = gameObject.transform.Find ("Down").gameObject;
		_right = gameObject.transform.Find ("Right").gameObject;
		_up = gameObject.transform.Find ("Up").gameObject;

		_left.transform.localPosition = new Vector3(-1.4f, 0f);
		_down.transform.localPosition = new Vector3(0f, -1.4f);
		_right.transform.localPosition = new Vector3(1.4f, 0f);
		_up.transform.localPosition = new Vector3(0f, 1.4f);

		_left.SetColor (255, 255, 255, 0);
		_down.SetColor (255, 255, 255, 0);
		_right.SetColor (255, 255, 255, 0);
		_up.SetColor (255, 255, 255, 0);
	}

    void Start()
    {
        LeanTween.alpha(_left, 1, 0.3f);
        LeanTween.alpha(_down, 1, 0.3f);
        LeanTween.alpha(_right, 1, 0.3f);
        LeanTween.alpha(_up, 1, 0.3f);

        LeanTween.moveLocalX(_left, -0.7f, 0.3f);
        LeanTween.moveLocalX(_right, 0.7f, 0.3f);
        LeanTween.moveLocalY(_up, 0.7f, 0.3f);
        LeanTween.moveLocalY(_down, -0.7f, 0.3f);
    }

	// Update is called once per frame
	void Update () {
		Vector3 angles = gameObject.transform.eulerAngles;
		// Rotation is scaled by frame time to 75 degrees per second; at 60 fps that is 1.25
		// degrees a frame.
		angles.z += -75f * Time.deltaTime;
		gameObject.transform.eulerAngles = angles;
	}

    public void RemoveSelf()
    {
        LeanTween.alpha(_left, 0, 0.3f).setDelay(0.15f);
        LeanTween.alpha(_down, 0, 0.3f).setDelay(0.15f);
        LeanTween.alpha(_right, 0, 0.3f).setDelay(0.15f);
        LeanTween.alpha(_up, 0, 0.3f).setDelay(0.15f);

        LeanTween.moveLocalX(_left, -1.4f, 0.3f).setDelay(0.15f);
        LeanTween.moveLocalX(_right, 1.4f, 0.3f).setDelay(0.15f);
        LeanTween.moveLocalY(_up, 1.4f, 0.3f).setDelay(0.15f);

        // All exit tweens share the 0.15 second delay and 0.3 second length, so the one on _down
        // finishing marks the end, and the object is destroyed 0.016 seconds later.
        LeanTween.moveLocalY(_down, -1.4f, 0.3f).setDelay(0.15f).setOnComplete(() => Destroy(gameObject, 0.016f));
    }
}
