using UnityEngine;
using UnityEngine.UI;

public class ShopButtonHandler : MonoBehaviour {

	private ScrollFilmLayer _shopScroller;
	private GameObject _shopInfo;

	// Use this for initialization
	void Start () {
		// Falls back to "Item Info" on click if "Shop Info" is not in the scene at Start.
		_shopInfo = GameObject.Find ("Shop Info");
		_shopScroller = GameObject.Find ("Item Scroller").transform.Find ("Scroll View").GetComponent<ScrollFilmLayer> ();
		gameObject.GetComponent<Button> ().onClick.AddListener (clickListener);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Enlarges this item to full size and shrinks the others to 0.9, then passes the item's
	/// position in the scroller to the info panel (CharInfoHandler.SetInfo and SetUpgrades).
	/// </summary>
	private void clickListener(){
		Debug.Log ("click");

		foreach (GameObject item in _shopScroller.GetItems()) {
            if(item == gameObject){
			    LeanTween.scale(item, new Vector3(1.0f, 1.0f, 1.0f), 0.1f);
            }else{
                LeanTween.scale(item, new Vector3(0.9f, 0.9f, 1.0f), 0.1f);
            }
		}

		if(_shopInfo == null){
			_shopInfo = GameObject.Find ("Item Info");
		}

		_shopInfo.SendMessage ("SetInfo", _shopScroller.GetItems().IndexOf (gameObject));
        // IndexOf returns -1 if this object is not one of the scroller's items.
        _shopInfo.SendMessage ("SetUpgrades", _shopScroller.GetItems().IndexOf (gameObject));
	}

    public void OnPointerDown(){
        Debug.Log("pointerDown");
    }

	void OnDestroy () {
        gameObject.GetComponent<Button> ().onClick.RemoveListener (clickListener);
	}
}
