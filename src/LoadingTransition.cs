/*
 * Slides two door images between an inner offset of 448 and an outer offset of 1280 units,
 * mirrored left and right, while fading a loading overlay in or out. Start places the doors and
 * overlay from InitialOut and, after 0.2 seconds, opens them if InitialAnimate is also set.
 * StartTransition picks the door sprite, sets the start and target offsets and arms the clock.
 * Update then eases the doors over 0.33 seconds and hides them once an opening ends. The offsets,
 * _currentTime and _willUpdate are the state shared between StartTransition and Update.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class LoadingTransition : MonoBehaviour {

	public GameObject DoorLeft;
	public GameObject DoorRight;
	public GameObject FadeLoad;

	float _prevPos;
	float _targetPos;
	/// <summary>
	/// Gates the easing in Update; it is set only by StartTransition and cleared once the duration
	/// has passed.
	/// </summary>
	bool _willUpdate;

	float _currentTime;
	/// <summary>
	/// Length in seconds of one door slide.
	/// </summary>
	float _totalTime = 0.33f;

	public bool InitialOut = true;
	public bool InitialAnimate = true;

	bool _transitionIn;

	// Use this for initialization
	void Start() {
		
		_willUpdate = false;

		_currentTime = 0f;
		// Collapses the Bar child to zero width on the x axis.
		FadeLoad.transform.Find("Bar").localScale = new Vector3(0f, 1f, 1f);

		// Doors start at the inner offset with the overlay fully opaque. Otherwise they start
		// hidden at the outer offset with alpha 0, so a later fade-in begins from transparent.
		if (InitialOut) {
			_prevPos = 448f;
			_targetPos = 1280f;
			DoorLeft.SetActive(true);
			DoorRight.SetActive(true);
			FadeLoad.SetActive(true);
			GOMacros.SetColor(FadeLoad, 255, 255, 255, 255);
			GOMacros.SetColor(FadeLoad.transform.Find("Dim").gameObject, 255, 255, 255, 255);
			GOMacros.SetColor(FadeLoad.transform.Find("Text").gameObject, 255, 255, 255, 255);
			GOMacros.SetColor(FadeLoad.transform.Find("Bar").gameObject, 255, 255, 255, 255);
			GOMacros.SetColor(FadeLoad.transform.Find("BarBG").gameObject, 255, 255, 255, 255);
		} else {
			_prevPos = 1280f;
			_targetPos = 448f;
			DoorLeft.SetActive(false);
			DoorRight.SetActive(false);
			FadeLoad.SetActive(false);
			GOMacros.SetColor(FadeLoad, 255, 255, 255, 0);
			GOMacros.SetColor(FadeLoad.transform.Find("Dim").gameObject, 255, 255, 255, 0);
			GOMacros.SetColor(FadeLoad.transform.Find("Text").gameObject, 255, 255, 255, 0);
			GOMacros.SetColor(FadeLoad.transform.Find("Bar").gameObject, 255, 255, 255, 0);
			GOMacros.SetColor(FadeLoad.transform.Find("BarBG").gameObject, 255, 255, 255, 0);
		}
		
		// The left door gets the negated offset, so both doors mirror around the centre.
		DoorLeft.GetComponent<RectTransform>().anchoredPosition = new Vector2(-_prevPos, 0f);
		DoorRight.GetComponent<RectTransform>().anchoredPosition = new Vector2(_prevPos, 0f);

		StartCoroutine(initOut());
		
	}

	IEnumerator initOut() {
		yield return new WaitForSeconds(0.2f);
		// Both flags must be set. Otherwise the doors stay where Start left them.
		if (InitialOut && InitialAnimate) {
			StartTransition(true);
		}
		yield break;
	}

	public void StartTransition(bool transitionIn) {


		FadeLoad.transform.Find("Bar").localScale = new Vector3(0f, 1f, 1f);
		Sprite loadingSprite = AssetManager.Instance.LoadSprite("Sprites/Stages/Stage" + GameManager.Instance.TileSet + "/loading");

		// A TileSet above the sector count falls back to the Stage1 sprite. For example, TileSet 5
		// with 4 sectors uses Stage1, after the first load has already run.
		if (GameManager.Instance.TileSet > SagaMapManager.Instance.Sectors.Count) {
			loadingSprite = AssetManager.Instance.LoadSprite("Sprites/Stages/Stage1/loading");
		}

		DoorLeft.GetComponent<Image>().sprite = loadingSprite;
		DoorRight.GetComponent<Image>().sprite = loadingSprite;

		DoorLeft.SetActive(true);
		DoorRight.SetActive(true);
		_transitionIn = transitionIn;

		if (transitionIn) {
			_prevPos = 448f;
			_targetPos = 1280f;

			// Opening fades every overlay part to alpha 0 in 0.2 seconds. Only the Text tween's
			// completion deactivates FadeLoad.
			LeanTween.alpha(FadeLoad.GetComponent<RectTransform>(), 0f, 0.2f);
			LeanTween.alpha(FadeLoad.transform.Find("Dim").gameObject.GetComponent<RectTransform>(), 0f, 0.2f);
			LeanTween.alpha(FadeLoad.transform.Find("Text").gameObject.GetComponent<RectTransform>(), 0f, 0.2f).setOnComplete(()=>{
				FadeLoad.SetActive(false);
			});
			LeanTween.alpha(FadeLoad.transform.Find("Bar").gameObject.GetComponent<RectTransform>(), 0f, 0.2f);
			LeanTween.alpha(FadeLoad.transform.Find("BarBG").gameObject.GetComponent<RectTransform>(), 0f, 0.2f);
		} else {
			_prevPos = 1280f;
			_targetPos = 448f;

			// The overlay is activated before its fade-in so the tween is visible. Overlay, Dim
			// and Text wait 0.3 seconds, while Bar and BarBG fade at once.
			FadeLoad.SetActive(true);
			
			LeanTween.alpha(FadeLoad.GetComponent<RectTransform>(), 1f, 0.2f).setDelay(0.3f);
			LeanTween.alpha(FadeLoad.transform.Find("Dim").gameObject.GetComponent<RectTransform>(), 1f, 0.2f).setDelay(0.3f);
			LeanTween.alpha(FadeLoad.transform.Find("Text").gameObject.GetComponent<RectTransform>(), 1f, 0.2f).setDelay(0.3f);
			LeanTween.alpha(FadeLoad.transform.Find("Bar").gameObject.GetComponent<RectTransform>(), 1f, 0.2f);
			LeanTween.alpha(FadeLoad.transform.Find("BarBG").gameObject.GetComponent<RectTransform>(), 1f, 0.2f);

		}

		// Restarting the clock makes Update run the ease again from _prevPos. A call in mid-slide
		// therefore jumps the doors to the new start offset.
		_currentTime = 0f;
		_willUpdate = true;

	}

	// Update is called once per frame
	void Update() {
		if (_willUpdate && _currentTime <= _totalTime) {
			_currentTime += Time.deltaTime;
			float easedTime = _currentTime;

			float totalTime = _totalTime;
			float changeInValue = (_targetPos - _prevPos);
			float startValue = _prevPos;
			float value = 0f;
			// Quadratic ease-in-out: time is scaled to 0..2, and the first half accelerates while
			// the second decelerates. When closing, the change is 448 - 1280 = -832. At scaled
			// time 1 the value is -416 + 1280 = 864, the midpoint. At 2 the value is 416 * (1 *
			// (-1) - 1) + 1280 = 448.
			easedTime /= totalTime / 2;

			if (easedTime < 1) {
				value = changeInValue / 2 * easedTime * easedTime + startValue;
			} else {
				easedTime--;
				value = -changeInValue / 2 * ((easedTime) * (easedTime - 2) - 1) + startValue;
			}
			DoorLeft.GetComponent<RectTransform>().anchoredPosition = new Vector2(-value, 0f);
			DoorRight.GetComponent<RectTransform>().anchoredPosition = new Vector2(value, 0f);
		} 

		// After an opening the doors are deactivated. After a closing they stay shown over the
		// screen.
		if (_currentTime > _totalTime) {
			_willUpdate = false;
			if(_transitionIn){
				DoorLeft.SetActive(false);
				DoorRight.SetActive(false);
			}
		}
	}

}
