using UnityEngine;

[RequireComponent(typeof(VisionMesh))]
public class AlarmDoor : MonoBehaviour {

    private GameObject _target;
    private GameObject _currentRoom;

	private bool _isLocked = false;

	// Use this for initialization
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
		// Bonuses rise in steps every third level: LevelScale 7 gives floor(7/3)=2, so +6 health
		// and +4 shield.
		gameObject.GetComponent<Entity>().health += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3.0f) * 3.0f);
		gameObject.GetComponent<Entity>().shield += (int)(Mathf.Floor(GameManager.Instance.LevelScale() / 3.0f) * 2.0f);
        gameObject.GetComponent<Entity>().ResetEntity();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void EntityOnDeath() {
		_isLocked = false;
		sendDoorMessage();
	}

	/// <summary>
	/// Runs on every vision lock. The room is looked up at the target's position, not the door's.
	/// </summary>
	void OnVisionLocked(GameObject target) {
		_isLocked = true;
		_target = target;

		//find current room so that we send door locked to the room
		Collider2D room = Physics2D.OverlapPoint(_target.transform.position, 1 << LayerMask.NameToLayer("Rooms"));
		if(room != null) {
			_currentRoom = room.gameObject;
			sendDoorMessage();
		}

		// Runs even when no room is found, so room may be null here.
		gameObject.GetComponent<EnemyScoutSpawn>().Summon(_target, room);
        
		Debug.Log("LOCKED");
	}

	void OnVisionLost() {
        // Don't unlock if not already locked
        // This will prevent unlocking if another entity triggers the vision lost without being locked in the first place
		if(_isLocked) {
			_isLocked = false;
			sendDoorMessage();
			Debug.Log("LOST");
		}
    }

	void sendDoorMessage() {
		if(_currentRoom != null) {
			// DontRequireReceiver lets rooms without a SetDoorsEnabled handler ignore the message.
			_currentRoom.SendMessage("SetDoorsEnabled", _isLocked, SendMessageOptions.DontRequireReceiver);
		}
	}

}
