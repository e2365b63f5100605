/*
 * Drives a boss health panel from one target's Entity. SetTarget stores the object and its Entity,
 * and while a target is set, Update writes the Entity's health and shield fractions into the x
 * scale of the HP and SH bars under Window. The panel deactivates itself in Start, so Update runs
 * only after something activates it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossLifeHandler : MonoBehaviour {

    private GameObject _targetObject;
    private Entity _targetEntity;
    private GameObject _healthBar;
    private GameObject _shieldBar;

    private Vector3 _hpScale;
    private Vector3 _shScale;

	// Use this for initialization
	void Awake () {
        _healthBar = gameObject.transform.Find("Window").Find("HP").gameObject;
        _shieldBar = gameObject.transform.Find("Window").Find("SH").gameObject;
    }

    void Start() {
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update () {
        if(_targetObject != null) {
            _hpScale = _healthBar.GetComponent<RectTransform>().localScale;
            _hpScale.x = _targetEntity.GetPercHealth();
            _healthBar.GetComponent<RectTransform>().localScale = _hpScale;

            _shScale = _shieldBar.GetComponent<RectTransform>().localScale;
            // The shield bar's width is a share of the health bar's width. For example, shield 0.5
            // at health 0.6 gives a scale of 0.3.
            _shScale.x = _targetEntity.GetPercShield() * _hpScale.x;
            _shieldBar.GetComponent<RectTransform>().localScale = _shScale;

            _targetEntity.RemoveLifebar();
        }
	}


    public void SetTarget(GameObject target) {
        _targetObject = target;
        if(_targetObject != null) {
            _targetEntity = target.GetComponent<Entity>();
            _targetEntity.RemoveLifebar();
        } else {
            _targetEntity = null;
        }
    }
}
