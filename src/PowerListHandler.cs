/*
 * Mirrors the buff list of whatever object Source points at as a centred row of icons, refreshed
 * every frame. Icons are created from Prefab only when more are needed and are reused afterwards;
 * surplus icons are hidden rather than destroyed. Start clears Source, so nothing shows until
 * other code assigns it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PowerListHandler : MonoBehaviour {
	public GameObject Source;
	public GameObject Prefab;

	private GameObject _list;
	private List<GameObject> _icons;

	// Use this for initialization
	private void Start () {
		Source = null;
		_list = this.gameObject.transform.Find ("Text").gameObject;
		_icons = new List<GameObject> ();
	}
	
	// Update is called once per frame
	private void Update () {
		if (Source != null) {
			UpdatePowerList ();
		}
	}

	public void UpdatePowerList() {
		List<BuffBase> buffList = Source.GetComponent<BuffList> ()._list;
		// With a null list the existing icons are left as they are.
		if (buffList == null) {
			return;
		}
		while (_icons.Count < buffList.Count) {
			GameObject newIcon = Instantiate (Prefab, Vector3.zero, new Quaternion ());
			newIcon.transform.SetParent (this.gameObject.transform);
			GOMacros.SetScale (newIcon, 1.0f, 1.0f, 1.0f);
			_icons.Add (newIcon);
		}

		Vector3 pos = new Vector3 (0.0f, -20, 10.0f);
		for (int ii = 0; ii < buffList.Count; ii++) {
			_icons [ii].SetActive (true);
			_icons [ii].transform.Find ("Icon").gameObject.GetComponent<Image> ().sprite = buffList [ii].DisplayIcon;
			_icons [ii].transform.Find ("Ammo").Find ("Text").gameObject.GetComponent<Text> ().text = buffList [ii].DisplayText;
			// Centres the row on x = 0 with 80-unit spacing. For 3 buffs the offset is -40 + 120 =
			// 80, giving x = -80, 0 and 80; a single buff sits at 0.
			_icons [ii].GetComponent<RectTransform>().anchoredPosition3D = pos - new Vector3 (-40 + ((buffList.Count * 80.0f) / 2), 0, 0);
            pos.x += 80;
		}

		// Icons beyond the current buff count stay in the pool but are hidden.
		for (int ii = buffList.Count; ii < _icons.Count; ii++) {
			_icons [ii].SetActive (false);
		}
	}
}
