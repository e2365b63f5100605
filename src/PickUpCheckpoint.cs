using UnityEngine;

// Checkpoint pick up
public class PickUpCheckpoint : PickUpBase {

    /// <summary>
    /// The floating label sits 1.33 below the checkpoint.
    /// </summary>
    GameObject _alienText;

    private bool _willUpdate;

    // Use this for initialization
    void Start() {
        _willUpdate = true;

        _alienText = Instantiate(AssetManager.Instance.Load("UI/InGame/FloatingText"), gameObject.transform.position + new Vector3(0, -1.33f, 0), new Quaternion()) as GameObject;
        _alienText.GetComponent<FloatingTextScript>().Initialize(gameObject, "CHECKPOINT");
        _alienText.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
    }

    private void FixedUpdate() {
        // only update if last checkpoint not already saved
        if (_willUpdate) {
            // After being taken, the checkpoint stops checking for players, so it saves once.
            base.FixedUpdate();
        }
    }
    // Do pickup
    protected override void doPickup(GameObject go) {
        // It is not destroyed; it stays enlarged as the saved marker.
        _willUpdate = false;

        GameManager.Instance.LastCheckpoint = gameObject.transform.position;

        // Visual feedback
        gameObject.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);       
    }
}
