/*
 * Lays out the direct children of a ScrollRect's Content as fixed-size slots, PageSize to a
 * viewport, and snaps the scroll position to whole slots. DrawItems sizes Content and calls snap.
 * snap turns _currentIndex into a normalized target, and Update eases toward it each frame. The
 * touch handlers measure how far Content moved between OnTouchBegan and OnTouchEnded and turn that
 * into a step count for snapNext or snapPrev. Listeners on the same GameObject get OnScrollSnap on
 * each snap, and OnAutoSelect when the item lined up with the start edge changes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ScrollFilmLayer : MonoBehaviour {

	/// <summary>
	/// Index of the item snapped to the start edge; with MainIndex set, this is the item resting in
	/// the main slot.
	/// </summary>
	private int _currentIndex;
    /// <summary>
    /// Last index onAutoSelect found lined up with the start edge; only a change raises
    /// OnAutoSelect.
    /// </summary>
    private int _autoIndex;
	private int _itemCount;

	private GameObject _viewPort;
	private GameObject _contentLayer;

	private RectTransform _viewTransform;
	private RectTransform _contentTransform;

	/// <summary>
	/// Content anchored positions at touch start and at the latest move; their difference is the
	/// drag measured in OnTouchEnded.
	/// </summary>
	private Vector2 _contentStartPos;
	private Vector2 _contentEndPos;

	public Button PrevButton;
	public Button NextButton;

	private ScrollRect _scrollRect;

	/// <summary>
	/// Normalized ScrollRect positions that Update eases toward; only the axis being snapped is
	/// used.
	/// </summary>
	private Vector2 _snapTarget;
	
	private List<GameObject> _items;

	public bool DrawImmediately = true;
	/// <summary>
	/// Slots per viewport; each item takes the viewport size divided by PageSize along the scroll
	/// axis.
	/// </summary>
	public int PageSize = 3;
    /// <summary>
    /// Slot in the viewport where the current item rests. With -1, items sit flush with no padding
    /// and paging stops at the last full page.
    /// </summary>
    public int MainIndex = 0;

	public bool IsAutoSelect = false;
	public bool IsHorizontal = true;
    public bool IsInfinite = false;

	/// <summary>
	/// Minimum drag, in Content units, that counts as a swipe and deselects buttons.
	/// </summary>
	public float Threshold = 10.0f;
	public float SnapSpeed = 100.0f;
	
	private bool _isScrolling;

	/// <summary>
	/// Set by snap and cleared by a touch or on arrival; while one is set, Update moves that axis.
	/// </summary>
	private bool _snapH;
	private bool _snapV;

    /// <summary>
    /// Set when a step wraps around, so Update snaps ten times faster.
    /// </summary>
    private bool _snapInf;

	public List<GameObject> GetItems(){
        return _items;
    }

    public GameObject GetCurrentItem(){
        return _items[_currentIndex];
    }

    public GameObject GetAutoItem(){
        return _items[_autoIndex];
    }

	/// <summary>
	/// Awake runs before any Start, so DrawItems in Start finds these references set. It expects
	/// children named Viewport and Viewport/Content, and a ScrollRect on this object.
	/// </summary>
	void Awake () {
		_currentIndex = 0;
        _snapInf = false;
		_items = new List<GameObject> ();
		_viewPort = gameObject.transform.FindChild ("Viewport").gameObject;
		_viewTransform = _viewPort.GetComponent<RectTransform>();
		_contentLayer = _viewPort.transform.FindChild ("Content").gameObject;
		_contentTransform = _contentLayer.GetComponent<RectTransform> ();
		_scrollRect = gameObject.GetComponent<ScrollRect> ();
	}
	
	// Use this for initialization
	void Start () {
		
        if (DrawImmediately) {
			DrawItems ();
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Used as the Lerp fraction, which Mathf.Lerp clamps to 0..1. With SnapSpeed 100,
		// elasticity 0.1 and a 0.016 s frame it is 0.16, so each frame closes 16% of the gap. The
		// tenfold wrap speed gives 1.6, a jump in one frame.
		float speed = SnapSpeed * _scrollRect.elasticity * Time.deltaTime;

        if (_snapInf) {
            speed *= 10;
        }

        bool snapCheck = false;	

        if (_snapH) {	
            _scrollRect.horizontalNormalizedPosition = Mathf.Lerp (_scrollRect.horizontalNormalizedPosition, _snapTarget.x, speed);	
            if (Mathf.Abs (_scrollRect.horizontalNormalizedPosition - _snapTarget.x) < 0.001f) {	
                _snapH = false;
                snapCheck = true;
            }
        }	
        if (_snapV) {	
            _scrollRect.verticalNormalizedPosition = Mathf.Lerp (_scrollRect.verticalNormalizedPosition, _snapTarget.y, speed);	
            if (Mathf.Abs (_scrollRect.verticalNormalizedPosition - _snapTarget.y) < 0.001f) {	
                _snapV = false;
                snapCheck = true;
            }
        }	

        // Arrival on either axis ends the wrap speed-up and clears _isScrolling.
        if (snapCheck) {
            _snapInf = false;
            onSnapEnd();
        }	

        if (IsAutoSelect) {	
            onAutoSelect ();
        }	
	}

    private void onAutoSelect(){	
        for (int i=0; i < _itemCount; i++) {	
            // Gives the normalized position at which item i sits at the left (or top) edge. With a
            // 300-wide viewport, PageSize 3 and 900-wide content, item 2 gives 200 / 600 = 0.33.
            float _width = (IsHorizontal ? _viewTransform.rect.width : _viewTransform.rect.height) / PageSize;	
            float x = i * _width;	
            x /= IsHorizontal ? (_contentTransform.rect.width - _viewTransform.rect.width) : (_contentTransform.rect.height - _viewTransform.rect.height);	

            // Vertical normalized position is 1 at the top, so it is flipped to measure from the
            // top, like x. The 0.05 window makes the message fire as the item passes the edge, not
            // only on exact arrival.
            if (Mathf.Abs((IsHorizontal ? _scrollRect.horizontalNormalizedPosition : 1 - _scrollRect.verticalNormalizedPosition) - x) < 0.05f) {	
                if(i != _autoIndex){	
                    _autoIndex = i;	
                    gameObject.SendMessage("OnAutoSelect", this, SendMessageOptions.DontRequireReceiver);	
                }	
            }
        }
    }

    private void onSnapEnd(){	
        _isScrolling = false;
    }

	private void addItems(){
	}
	
	public void DrawItems(){
		Vector2 _size = new Vector2 (_viewTransform.rect.width, _viewTransform.rect.height);
		Vector2 _pageSize = new Vector2 (_size.x / PageSize, _size.y / PageSize);
		// Starts at the centre of the first slot, shifted by MainIndex slots of leading padding.
		// Example: a 300 viewport with PageSize 3 gives 100-unit slots, and MainIndex 1 gives 150.
		float _offset = IsHorizontal ? _pageSize.x * 0.5f : _pageSize.y * 0.5f;

        if (MainIndex > -1) {
            _offset += IsHorizontal ? (_pageSize.x * MainIndex) : (_pageSize.y * MainIndex);
        }

        RectTransform[] _childrens = _contentLayer.GetComponentsInChildren<RectTransform>();
        _itemCount = 0;
        _items.Clear();

		foreach (RectTransform child in _childrens) {
            // Only direct children of Content are laid out, in hierarchy order; deeper descendants
            // are skipped.
            if(child == _contentLayer || child.parent != _contentLayer.transform) continue; 

            _itemCount ++;
			float offsetX = 0.0f, offsetY = 0.0f;

			if(IsHorizontal){
				offsetX =  _offset;
				offsetY = 0.0f;
			}else{
				offsetX = 0.0f;
				offsetY = -_offset;
			}

			_offset += IsHorizontal ? _pageSize.x : _pageSize.y;
			child.anchoredPosition = new Vector2(offsetX, offsetY);

            // Items stretched horizontally are inset 10 units on each side.
            if(child.anchorMin.x != child.anchorMax.x){
				child.offsetMax = new Vector2(-10.0f, child.offsetMax.y);
				child.offsetMin = new Vector2(10.0f, child.offsetMin.y);
			}

            _items.Add(child.gameObject);
        }

		// Turns the running centre into a total length and adds trailing padding, so the last item
		// can reach the main slot. Four items from the example end at 550; less 50, plus 100 for
		// one trailing slot, gives 600. That is a scroll range of 300, in which item 3 sits at
		// normalized 1.
		_offset -= IsHorizontal ? _pageSize.x * 0.5f : _pageSize.y * 0.5f;

        if (MainIndex > -1) {
            _offset += IsHorizontal ? (_pageSize.x * (PageSize - MainIndex - 1)) : (_pageSize.y * (PageSize - MainIndex - 1));
        }

        RectTransform _content = _contentLayer.GetComponent<RectTransform>();

        if (IsHorizontal) {
            // If Content stretches across the other axis, it keeps its parent's size there;
            // otherwise it is one slot thick and offset by half its size.
            if(_content.anchorMin.y != _content.anchorMax.y){
                _content.sizeDelta = new Vector2(_offset, 0);
                _content.anchoredPosition = new Vector2(0, 0);
            } else {
                _content.sizeDelta = new Vector2(_offset, _pageSize.y);
                _content.anchoredPosition = new Vector2(0, _content.rect.height * 0.5f);
            }
        } else {
            if(_content.anchorMin.x != _content.anchorMax.x){
                _content.sizeDelta = new Vector2(0, _offset);
                _content.anchoredPosition = new Vector2(0, 0);
            } else {
                _content.sizeDelta = new Vector2(_pageSize.x, _offset);
                _content.anchoredPosition = new Vector2(-_content.rect.width * 0.5f, 0);			
            }
        }

        // Re-snaps to _currentIndex so the new size takes effect at once.
        snap ();
	}


	private bool isFirstItem(){
		return _currentIndex == 0;
	}

	/// <summary>
	/// Highest index snapping can reach. With MainIndex -1 it is the start of the last full page (5
	/// items with PageSize 3 give 2); otherwise every item can be reached. isLastItem clamps a
	/// negative result to 0.
	/// </summary>
	private int lastIndex(){
        if (MainIndex == -1) {
            return (_itemCount - PageSize);
        } else {
            return (_itemCount - 1);
        }
    }

	private bool isLastItem(){
        return _currentIndex == Mathf.Max(0, (lastIndex()));
	}

	/// <summary>
	/// Steps forward i items, stopping at lastIndex. At the end it wraps to 0 only when IsInfinite,
	/// and otherwise re-snaps in place.
	/// </summary>
	public void snapNext(int i){
		if (!isLastItem()) {
			int _next = Mathf.Min (lastIndex (), _currentIndex + i);
			Debug.Log ("NEXT IS " + _next);
			_currentIndex = _next;
		} else if(isLastItem() && IsInfinite){
            _currentIndex = 0;
            _snapInf = true;
        }

		snap ();
	}

	/// <summary>
	/// Mirror of snapNext: steps back, stopping at 0, and wraps to the last reachable index only
	/// when IsInfinite.
	/// </summary>
	public void snapPrev(int i){
		if (!isFirstItem ()) {
			int _prev = Mathf.Max (0, _currentIndex - i);
			
			if (_prev >= 0) {
				Debug.Log ("PREV IS " + _prev);
				_currentIndex = _prev;
			}
		} else if(isFirstItem() && IsInfinite){
            _currentIndex = Mathf.Max(0, lastIndex());
            _snapInf = true;
        }

		snap ();
	}

    /// <summary>
    /// Takes the index as given, without clamping, and clears _isScrolling so a pending
    /// OnTouchEnded is ignored.
    /// </summary>
    public void SnapToIndex(int i){
        _isScrolling = false;
        _currentIndex = i;
        snap();
    }
	
	private void snap(){
		Vector2 pos = _contentTransform.anchoredPosition;

		if (IsHorizontal) {
            _snapH = true;
			float _width = _viewTransform.rect.width / PageSize;
			// The content moves left as the list scrolls on, so its anchored x is negative.
			pos.x = -_currentIndex * _width;
            
			// The normalized position is the pixel offset divided by how far the content can
			// scroll. Content no larger than the viewport cannot scroll and stays at 0.
			float _range = _contentTransform.rect.width - _viewTransform.rect.width;
			_snapTarget.x = _range > 0 ? -pos.x / _range : 0;
		} else {
            _snapV = true;
			float _height = _viewTransform.rect.height / PageSize;
			pos.y = _currentIndex * _height;
						
			float _range = _contentTransform.rect.height - _viewTransform.rect.height;
			_snapTarget.y = _range > 0 ? pos.y / _range : 0;
            _snapTarget.y = 1 - _snapTarget.y;
		}

        // Both drag endpoints become the target position, so no earlier drag carries over.
        _contentStartPos = pos;
        _contentEndPos = pos;

		gameObject.SendMessage ("OnScrollSnap", this, SendMessageOptions.DontRequireReceiver);	
	}

	/// <summary>
	/// With false, deselects every button under Content so a drag leaves none highlighted; with
	/// true it changes nothing.
	/// </summary>
	private void setButtonsEnabled(bool e){
        Debug.Log("BUTTONS " + e);
		RectTransform[] _childrens = _contentLayer.GetComponentsInChildren<RectTransform>();
		
		foreach (RectTransform child in _childrens) {
			Button [] buttons = child.GetComponentsInChildren<Button>();

			foreach(Button b in buttons){
                if(!e){
				    b.OnDeselect (null);
				}
			}
		}
	}

    /// <summary>
    /// Stops any snap in progress so the finger moves Content freely, and arms OnTouchEnded.
    /// </summary>
    public void OnTouchBegan(){
		_contentStartPos = _contentTransform.anchoredPosition;	
		_snapH = false;
        _snapV = false;

        _isScrolling = true;
	}

	public void OnTouchMoved(){
        // When content cannot scroll (items fit in one page and MainIndex is -1), the end position
        // is left as last set.
        if(_itemCount > PageSize || MainIndex != -1)
            _contentEndPos = _contentTransform.anchoredPosition;	

		float diff = 0.0f;

		if (IsHorizontal) {
			diff = _contentStartPos.x - _contentEndPos.x;
		} else {
			diff = _contentEndPos.y - _contentStartPos.y;
		}

		if (Mathf.Abs(diff) >= Threshold) {
			setButtonsEnabled(false);
		}

	}
	
	public void OnTouchEnded(){		
        if (!_isScrolling) {
            return;
        }

		_isScrolling = false;

		float diff = 0.0f;
		float _width = 0.0f;
		
		// A positive diff means moving toward later items: Content shifted left (x fell) or up (y
		// rose).
		if (IsHorizontal) {
			diff = _contentStartPos.x - _contentEndPos.x;
			_width = _viewTransform.rect.width / PageSize;
		} else {
			diff = _contentEndPos.y - _contentStartPos.y;
			_width = _viewTransform.rect.height / PageSize;
		}

		// Drag length in slots. With 100-unit slots, a 150 drag gives 1.5, rounded up to 2 steps;
		// -150 floors to -2, which gives snapPrev(2). A drag within Threshold just re-snaps to the
		// current item.
		float _check = diff / _width;

		setButtonsEnabled(true);

		// check for next
        if(diff > Threshold){
			snapNext(Mathf.CeilToInt(_check));

        // check for prev
		} else if(diff < -Threshold) {
			snapPrev(-Mathf.FloorToInt(_check));
		}else{
			snap();
		}
	}
}
