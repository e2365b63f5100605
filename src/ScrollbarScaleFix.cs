/*
 * Forces this object's Scrollbar handle size to zero in both Awake and Start.
 */
using UnityEngine;

public class ScrollbarScaleFix : MonoBehaviour {
	void Awake () {
		transform.GetComponent<UnityEngine.UI.Scrollbar> ().size = 0f;
	}

	void Start () {
		transform.GetComponent<UnityEngine.UI.Scrollbar> ().size = 0f;
	}
	
}
