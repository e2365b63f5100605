/*
 * Finds six named child images, makes them transparent and gives each a UIHover bob, then lights
 * them in turn forever. Every 0.128 seconds the next dot fades to white over 0.256 seconds and
 * then back to clear, so several dots are lit at once as a running trail. The index wraps around
 * the list.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class ProgressDotsHandler : MonoBehaviour {

	List<GameObject> _dots = new List<GameObject>();

	
	// Use this for initialization
	void Awake() {
		// Filling the list in Awake makes the dots exist before the coroutine in Start reads them.
		initDots();
	}

	void Start() {

		StartCoroutine(spinDots());

	}

	void initDots() {

		_dots.Add(gameObject.transform.Find("Ehdi").gameObject);
		_dots.Add(gameObject.transform.Find("Matta").gameObject);
		_dots.Add(gameObject.transform.Find("Queen").gameObject);
		_dots.Add(gameObject.transform.Find("Lucy").gameObject);
		_dots.Add(gameObject.transform.Find("Ballsy").gameObject);
		_dots.Add(gameObject.transform.Find("Raffa").gameObject);

		foreach(GameObject dot in _dots) {
			dot.GetComponent<Image>().color = Color.clear;
			dot.AddComponent<UIHover>();
		}

	}

	int _currentIndex = 0;

	IEnumerator spinDots() {

		while (true) {

			RectTransform current = _dots[_currentIndex].GetComponent<RectTransform>();
			LeanTween.color(current, Color.white, 0.256f).setOnComplete(() => {
				// Integer division: with six dots the fade-out lasts 0.128 * 3 = 0.384 seconds.
				LeanTween.color(current, Color.clear, 0.128f * (_dots.Count / 2));
			});

			_currentIndex++;
			// Wraps the index, for example from 5 back to 0 with six dots.
			_currentIndex = _currentIndex % _dots.Count;

			yield return new WaitForSeconds(0.128f);

		}

	}


	// Update is called once per frame
	void Update() {

	}
}
