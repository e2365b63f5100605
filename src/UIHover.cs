/*
 * Bobs a UI element up 10 units and back forever, each leg taking 2 seconds with ease-out. Each
 * element starts after its own random delay of up to one second.
 */
using UnityEngine;

public class UIHover : MonoBehaviour {

	Vector2 _startPos;

	void Start() {

		// The base position is captured once. Later moves of the element by other code are
		// overwritten by the bob.
		_startPos = gameObject.GetComponent<RectTransform>().anchoredPosition;
		LeanTween.delayedCall(Random.Range(0f, 1f), () => {
			hover();
		});

	}

	void Update() {
		
	}

	void hover() {

		// Both actions are declared first so each lambda can call the other. The closures read the
		// variables, so they see the reassigned bodies.
		System.Action up = () => { };
		System.Action down = () => { };

		up = () => {
			LeanTween.move(gameObject.GetComponent<RectTransform>(),
				(_startPos + new Vector2(0f, 10f)), 2f
			).setEase(LeanTweenType.easeOutQuad).setOnComplete(down);
		};

		down = () => {
			LeanTween.move(gameObject.GetComponent<RectTransform>(),
				(_startPos + new Vector2(0f, 0f)), 2f
			).setEase(LeanTweenType.easeOutQuad).setOnComplete(up);
		};

		up();

	}

}
