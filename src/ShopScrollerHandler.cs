/*
 * Receives the scroller's OnScrollSnap and OnAutoSelect messages. On the first of either, it
 * scales the scroller's current item to full size and the rest to 0.9, then sends that item's
 * index to the info panel. Once _scrollFilm is set, later messages do nothing.
 */
using UnityEngine;

public class ShopScrollerHandler : MonoBehaviour {

	
	private GameObject _shopInfo;
	private ScrollFilmLayer _scrollFilm;

	// Use this for initialization
	void Start () {
		_shopInfo = GameObject.Find ("Shop Info");
		// Left null until the first message, so only that message selects an item.
		_scrollFilm = null;
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void OnScrollSnap(ScrollFilmLayer pSender) {
		if (_scrollFilm == null) {
			_scrollFilm = pSender;
			selectItem(_scrollFilm.GetCurrentItem (), _scrollFilm.GetItems().IndexOf (_scrollFilm.GetCurrentItem ()));
		}
	}

    public void OnAutoSelect(ScrollFilmLayer pSender){
        if (_scrollFilm == null) {
            _scrollFilm = pSender;
            selectItem(_scrollFilm.GetCurrentItem (), _scrollFilm.GetItems().IndexOf (_scrollFilm.GetCurrentItem ()));
        }
    }

	private void selectItem(GameObject item, int index){
        foreach (GameObject g in _scrollFilm.GetItems()) {
            if(g == item){
                LeanTween.scale(g, new Vector3(1.0f, 1.0f, 1.0f), 0.1f);
            }else{
                LeanTween.scale(g, new Vector3(0.9f, 0.9f, 1.0f), 0.1f);
            }
        }

        // Falls back to the object named Item Info when Shop Info was not found in Start.
        if(_shopInfo == null){
			_shopInfo = GameObject.Find ("Item Info");
		}

        // The info panel (CharInfoHandler) takes the item's position in the scroller.
        _shopInfo.SendMessage ("SetInfo", index);
        _shopInfo.SendMessage ("SetUpgrades", index);
		
	}
}
