/*
 * Component with empty Start and Update hooks that add no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeSlotHandler : MonoBehaviour {
	
	void Start() {
	}

	void Update() {
		
	}
}
