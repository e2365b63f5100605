/*
 * Adds shared feedback to a UI Button at Start. A click logs the object's name through
 * AnalyticsManager. Pointer down scales the object to 1.05 and plays the Audio/target clip at
 * volume 0.05, and pointer up scales it back to 1, each over 0.15 seconds. Both entries go on the
 * EventTrigger that the attribute requires.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(EventTrigger))]
public class GenericButton : MonoBehaviour {

    private Button _button;
    private EventTrigger _trigger;
    private AudioSource _audioSource;
	
	void Start () {
        _button = gameObject.GetComponent<Button>();
        _button.onClick.AddListener(delegate () {
            AnalyticsManager.Instance.LogButtonEvent(gameObject.name);
        });

        _trigger = gameObject.GetComponent<EventTrigger>();

        //OnPointerUp
        EventTrigger.Entry pointerUp = new EventTrigger.Entry();
        pointerUp.eventID = EventTriggerType.PointerUp;
        pointerUp.callback.AddListener((eventData) => {
            LeanTween.scale(gameObject, new Vector3(1, 1, 1), 0.15f);
        });
        _trigger.triggers.Add(pointerUp);

        // Each Start adds a new AudioSource to the object, and the clip is loaded from Resources
        // again on every press.
        _audioSource = gameObject.AddComponent<AudioSource>();

        //OnPointerDown
        EventTrigger.Entry pointerDown = new EventTrigger.Entry();
        pointerDown.eventID = EventTriggerType.PointerDown;
        pointerDown.callback.AddListener((eventData) => {
            LeanTween.scale(gameObject, new Vector3(1.05f, 1.05f, 1.05f), 0.15f);
            _audioSource.PlayOneShot(Resources.Load<AudioClip>("Audio/target"), 0.05f);
        });
        _trigger.triggers.Add(pointerDown);
    }
	
	void Update () {
	    
	}
}
