/*
 * Animates the title screen's scrolling backdrop. Start places three rooms 19 units apart and
 * gives each a 16 by 8 RoomBehaviour with destructibles and lights. Update then moves them, and
 * three background objects, left at 5 units a second. Only the rooms wrap around. In web demo
 * mode, Start also resets the save.
 */
using UnityEngine;
using System.Collections.Generic;

public class TitleLooper : MonoBehaviour {

	private GameObject _looper;
	private List<GameObject> _rooms;
    private List<GameObject> _backgrounds;
	
	void Start () {
		_rooms = new List<GameObject> ();
		_rooms.Add (GameObject.Find ("GameStage").transform.Find ("Room1").gameObject);
		_rooms.Add (GameObject.Find ("GameStage").transform.Find ("Room2").gameObject);
		_rooms.Add (GameObject.Find ("GameStage").transform.Find ("Room3").gameObject);
        
        _backgrounds = new List<GameObject> ();
        _backgrounds.Add (GameObject.Find ("GameStage").transform.Find ("4").gameObject);
        _backgrounds.Add (GameObject.Find ("GameStage").transform.Find ("5").gameObject);
        _backgrounds.Add (GameObject.Find ("GameStage").transform.Find ("6").gameObject);
		
		for (int i = 0; i < _rooms.Count; i++) {
			// Rooms start at x -6, 13 and 32.
			_rooms [i].transform.localPosition = new Vector3 (-6 + (21 - 2) * i, 0, 0);
			
			// Size is set before MakeDestructibles and MakeLights run on the new component.
			_rooms [i].AddComponent<RoomBehaviour> ().Size = new Vector2 (16f, 8f);
			_rooms [i].GetComponent<RoomBehaviour> ().MakeDestructibles (true);
			_rooms [i].GetComponent<RoomBehaviour> ().MakeLights ();
		}

        // On every start of this scene in web demo mode, coins are reduced by 999999 and then
        // raised by 2000. Units 0 to 11 also have upgrades 0 to 6 reset and are unlocked.
        if(GameManager.WebDemoMode){
            SaveManager.Instance.AddCoins(-999999);
            SaveManager.Instance.AddCoins(2000);
            SaveManager.Instance.ResetUpgrades();
            for(int i = 0; i < 12; i++){
                SaveManager.Instance.ResetUpgradeForUnit(i, 0);
                SaveManager.Instance.ResetUpgradeForUnit(i, 1);
                SaveManager.Instance.ResetUpgradeForUnit(i, 2);
                SaveManager.Instance.ResetUpgradeForUnit(i, 3);
                SaveManager.Instance.ResetUpgradeForUnit(i, 4);
                SaveManager.Instance.ResetUpgradeForUnit(i, 5);
                SaveManager.Instance.ResetUpgradeForUnit(i, 6);
                SaveManager.Instance.SetUnitUnlocked(i, true);
            }
        }
	}
	
	void Update () {
		foreach (GameObject _room in _rooms) {
			Vector3 pos = _room.transform.localPosition;
			pos.x -= 5f * Time.deltaTime;
			
			// A room past -25 jumps forward 57 units, or three 19-unit spacings, to about 32. The
			// overshoot is kept, so the three rooms stay evenly spaced in a loop.
			if (pos.x <= -25) {
				pos.x += 57;
			}
			
			_room.transform.localPosition = pos;
		}

        // Backgrounds have no wrap check, so they keep drifting left for as long as the scene
        // runs.
        foreach (GameObject _bg in _backgrounds) {
            Vector3 pos = _bg.transform.localPosition;
            pos.x -= 5f * Time.deltaTime;
           
            _bg.transform.localPosition = pos;
        }

	}
}
