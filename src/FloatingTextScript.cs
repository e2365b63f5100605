/*
 * Shows a world-space text label. Start sets its colour to transparent white. Initialize parents
 * it, sets its text, and fades it in while it rises 2 units. Once Duration seconds have passed,
 * Update fades it out while it sinks 1 unit and destroys it after 0.5 seconds.
 */
using UnityEngine;

public class FloatingTextScript : MonoBehaviour {

    public float Duration = -1;
    private float _currentTime = 0;
	
	void Awake () {
	
	}

    public void Initialize(GameObject newParent, string newText, float dur = -1) {
        gameObject.transform.parent = newParent.transform;
        gameObject.transform.localPosition = gameObject.transform.localPosition;
        gameObject.GetComponent<TextMesh>().text = newText;
        Duration = dur;

        LeanTween.alpha(gameObject, 1, 0.4f);
        LeanTween.moveLocal(gameObject, gameObject.transform.localPosition + new Vector3(0, 2, 0), 0.5f).setEase(LeanTweenType.easeOutBack);
    }

    // Use this for initialization
    void Start () {
        GOMacros.SetColor(gameObject, 255, 255, 255, 0);
	}
	
	// Update is called once per frame
	void Update () {
        // A Duration of -1 means no timeout. Resetting it to -1 keeps endAnimation from running a
        // second time.
        if(Duration != -1) {
            _currentTime += Time.deltaTime;
            if(_currentTime >= Duration) {
                Duration = -1;
                endAnimation();
            }
        }
	}
    
    void endAnimation() {
        LeanTween.move(gameObject, gameObject.transform.position + new Vector3(0, -1, 0), 0.4f);
        LeanTween.alpha(gameObject, 0, 0.4f);
        Destroy(gameObject, 0.5f);
    }
}
