using UnityEngine;
using  DragonBones;
using DragonBones.Textures;
using Com.Viperstudio.Utils;
public class DragonBonesManager : MonoBehaviour {
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// This single clock advances every registered armature once per frame.
		WorldClock.clock.advanceTime (Time.deltaTime);
	}
}
