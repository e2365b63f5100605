/*
 * Runs an endlessly wrapping carousel over the direct children of the ScrollRect's
 * Viewport/Content object. DrawItems collects the children, and onSnapEnd lays out three items
 * around the middle of a content strip three pages long: the current item and its wrapped
 * neighbours. Start calls DrawItems when DrawImmediately is set; otherwise a caller must call it
 * after Start. Swipes, snapNext, snapPrev and SnapToIndex change _currentIndex and call snap,
 * which locks input and sets a normalized target. Update eases the ScrollRect toward that target,
 * then onSnapEnd recentres the strip. The object needs a ScrollRect and an EventTrigger.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class CarouselFilmLayer : MonoBehaviour
{
	public Button PrevButton;
	public Button NextButton;
	public bool DrawImmediately = true;
	public int PageSize = 1;
	public int MainIndex = 0;
	public bool IsHorizontal = true;

	int _currentIndex = 0;
	/// <summary>
	/// Starts at -1, so the first Update always differs from _currentIndex and sends OnAutoSelect;
	/// GetAutoItem is only valid after that.
	/// </summary>
	int _autoIndex = -1;
	int _itemCount = 0;

	GameObject _viewPort;
	GameObject _contentLayer;

	RectTransform _viewTransform;
    RectTransform _contentTransform;

 	Vector2 _contentStartPos;
    Vector2 _contentEndPos;

	ScrollRect _scrollRect;

	Vector2 _snapTarget;
	List<GameObject> _items;

	bool _snapH = false;
	bool _snapV = false;
	bool _isScrolling = false;
	
	public List<GameObject> GetItems()
	{
		return _items;
	}
	
	public GameObject GetCurrentItem()
	{
		return _items[_currentIndex];
	}
	
	public GameObject GetAutoItem()
	{
		return _items[_autoIndex];
	}

	void Awake()
	{
		_currentIndex = 0;
		_autoIndex = -1;
		_items = new List<GameObject>();
	}

	// Use this for initialization
	void Start()
	{
		_viewPort = gameObject.transform.FindChild("Viewport").gameObject;
		_viewTransform = _viewPort.GetComponent<RectTransform>();

		_contentLayer = _viewPort.transform.FindChild("Content").gameObject;
		_contentTransform = _contentLayer.GetComponent<RectTransform>();

		_scrollRect = gameObject.GetComponent<ScrollRect>();

		if (DrawImmediately)
		{
			DrawItems();
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		// Lerp clamps t to 1, so each frame closes this fraction of the gap; e.g. elasticity 0.1
		// at 60 fps gives 150 * 0.1 / 60 = 0.25.
		float speed = 150f * _scrollRect.elasticity * Time.deltaTime;
		bool snapped = false;

		if (_snapH)
		{
			_scrollRect.horizontalNormalizedPosition = Mathf.Lerp(_scrollRect.horizontalNormalizedPosition, _snapTarget.x, speed);

			if (Mathf.Abs(_scrollRect.horizontalNormalizedPosition - _snapTarget.x) < .001f)
			{
				_snapH = false;
				snapped = true;
			}
		}

		if( _snapV )
		{
			_scrollRect.verticalNormalizedPosition = Mathf.Lerp(_scrollRect.verticalNormalizedPosition, _snapTarget.y, speed);

			if (Mathf.Abs(_scrollRect.verticalNormalizedPosition - _snapTarget.y) < .001f)
			{
				_snapV = false;
				snapped = true;
			}
		}

		// Input stays locked from snap until here, and onSnapEnd recentres the strip before a new
		// drag is allowed.
		if (snapped)
		{
			onSnapEnd();
			_scrollRect.enabled = true;
			gameObject.GetComponent<EventTrigger>().enabled = true;


			if(PrevButton != null)
			{
				PrevButton.enabled = true;
			}
			
			if(NextButton != null)
			{
				NextButton.enabled = true;
			}
		}

		onAutoSelect();
	}

	void onAutoSelect()
	{
		if( _autoIndex != _currentIndex )
		{
			_autoIndex = _currentIndex;

			gameObject.SendMessage("OnAutoSelect", SendMessageOptions.DontRequireReceiver);
		}
	}

	void resetContentPos()
	{
		// The strip is three views per page long, and normalized position 0.5 shows its middle
		// third, so the current item has a page of room either way; e.g. view width 600 and
		// PageSize 1 give an 1800-wide strip.
		Vector2 viewSize = new Vector2(_viewTransform.rect.width, _viewTransform.rect.height);
		Vector2 pageSize = new Vector2(viewSize.x / PageSize, viewSize.y / PageSize);

		if (IsHorizontal)
		{
			_contentLayer.GetComponent<RectTransform>().sizeDelta = new Vector2(viewSize.x * PageSize * 3f, pageSize.y);
			_contentLayer.GetComponent<RectTransform>().anchoredPosition = new Vector2(viewSize.x * -PageSize, pageSize.y);

			_snapTarget.x = .5f;
			_scrollRect.horizontalNormalizedPosition = .5f;
		}
		else
		{
			_contentLayer.GetComponent<RectTransform>().sizeDelta = new Vector2(pageSize.x, viewSize.y * PageSize * 3f);
			_contentLayer.GetComponent<RectTransform>().anchoredPosition = new Vector2(-pageSize.x, viewSize.y * PageSize);

			_snapTarget.y = .5f;
			_scrollRect.verticalNormalizedPosition = .5f;
		}
	}

	public void DrawItems()
	{	
		resetContentPos();

		RectTransform[] objs = _contentLayer.GetComponentsInChildren<RectTransform>(true);

		_itemCount = 0;
		_items.Clear();

		// The list includes Content itself and every descendant, inactive ones too, so only direct
		// children become items, in hierarchy order.
		foreach (RectTransform o in objs)
		{
			if (o == _contentLayer.transform || o.parent != _contentLayer.transform)
			{
				continue;
			}

			_itemCount++;

			float xPos = 0;
			float yPos = 0;

			if (IsHorizontal)
			{
				xPos = _contentLayer.GetComponent<RectTransform>().rect.width / 2;
				yPos = 0;
			}
			else
			{
				xPos = 0;
				yPos = -_contentLayer.GetComponent<RectTransform>().rect.height / 2;
			}

			o.anchoredPosition = new Vector2(xPos, yPos);

			
			_items.Add(o.gameObject);

			o.gameObject.SetActive(false);
		}


		onSnapEnd();
	}

	void onSnapEnd()
	{
		_isScrolling = false;
		
		resetContentPos();
		
		// Neighbours wrap: with 5 items, index 4 gets next 0 and index 0 gets prev 4. With one or
		// two items the same object is placed more than once, and the previous slot, assigned
		// last, decides where it ends up.
		GameObject obj = _items[_currentIndex];
		GameObject objNext = (_currentIndex + 1 < _items.Count)? _items[_currentIndex + 1] : _items[0];
		GameObject objPrev = (_currentIndex - 1 >= 0)? _items[_currentIndex - 1] : _items[_items.Count -1];
		
		Vector2 viewSize = new Vector2(_viewTransform.rect.width, _viewTransform.rect.height);
		Vector2 pageSize = new Vector2(viewSize.x / PageSize, viewSize.y / PageSize);
		
		foreach (GameObject o in _items)
		{
			o.SetActive(false);
		}
		
		obj.SetActive(true);
		objNext.SetActive(true);
		objPrev.SetActive(true);
		
		if (IsHorizontal)
		{
			float xPos = (_contentLayer.GetComponent<RectTransform>().rect.width / 2);
			
			obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(xPos, 0);
			objNext.GetComponent<RectTransform>().anchoredPosition = new Vector2(xPos + pageSize.x, 0);
			objPrev.GetComponent<RectTransform>().anchoredPosition = new Vector2(xPos - pageSize.x, 0);
		}
		else
		{
			float yPos = -_contentLayer.GetComponent<RectTransform>().rect.height / 2;
			
			obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPos);
			objNext.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPos - pageSize.y);
			objPrev.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPos + pageSize.y);
		}
	}

	bool isFirstItem()
	{
		return _currentIndex == 0;
	}
	
	int lastIndex()
	{
		return _itemCount - 1;
	}
	
	bool isLastItem()
	{
		return _currentIndex == lastIndex();
	}
	
	public void snapNext(int i)
	{

		// Steps forward by i, clamped to the last index, and wraps to 0 only from the last item;
		// e.g. with 5 items, index 3 and i = 3 give 4, and the next call gives 0.
		if( !isLastItem() )
		{
			int nextIndex = Mathf.Min(lastIndex(), _currentIndex + i);

			_currentIndex = nextIndex;
		}
		else if( isLastItem() )
		{
			_currentIndex = 0;
		}

		Debug.Log("NEXT IS " + _currentIndex);

		snap();
	}
	
	public void snapPrev(int i)
	{
		if( !isFirstItem() )
		{
			// Mirrors snapNext: clamped at 0, wrapping to the last index only when already at 0.
			int prevIndex = Mathf.Max(0, _currentIndex - i);
			
			if( prevIndex >= 0 )
			{
				_currentIndex = prevIndex;
			}
		}
		else if( isFirstItem() )
		{
			_currentIndex = lastIndex();
		}

		Debug.Log("PREV IS " + _currentIndex);

		snap();
	}

	public void SnapToIndex(int i)
	{
		// There is no range check, so i must lie between 0 and the item count minus one.
		_isScrolling = false;
		
		_currentIndex = i;
		snap();
	}

	void snap()
	{
		Vector2 contentPos = _contentTransform.anchoredPosition;
		Vector2 viewSize = new Vector2(_viewTransform.rect.width, _viewTransform.rect.height);
		Vector2 pageSize = new Vector2(viewSize.x / PageSize, viewSize.y / PageSize);
		
		_scrollRect.enabled = false;
		gameObject.GetComponent<EventTrigger>().enabled = false;
		
		if(PrevButton != null)
		{
			PrevButton.enabled = false;
		}
		
		if(NextButton != null)
		{
			NextButton.enabled = false;
		}

		if (IsHorizontal)
		{
			_snapH = true;

			// Dividing by twice the view width normalizes over the scrollable length when PageSize
			// is 1; with width 600, the current, next and previous items at x 900, 1500 and 300
			// give 0.5, 1 and 0.
			contentPos.x = _items[_currentIndex].GetComponent<RectTransform>().anchoredPosition.x - (viewSize.x / 2);
			
			_snapTarget.x = contentPos.x / (viewSize.x * 2);
		}
		else
		{
			_snapV = true;

			contentPos.y = _items[_currentIndex].GetComponent<RectTransform>().anchoredPosition.y + (viewSize.y / 2);
			
			// Positions run downward and normalized 1 is the top, hence adding 1; with height 800,
			// the current item at y -1200 gives 0.5, the next at -2000 gives 0 and the previous at
			// -400 gives 1.
			_snapTarget.y = contentPos.y / (viewSize.y * 2);
			_snapTarget.y = 1f + _snapTarget.y;
		}

		_contentStartPos = contentPos;
		_contentEndPos = contentPos;

		gameObject.SendMessage("OnScrollSnap", SendMessageOptions.DontRequireReceiver);
	}

	void setButtonsEnabled(bool e)
	{
		RectTransform[] objs = _contentLayer.GetComponentsInChildren<RectTransform>();

		foreach (RectTransform o in objs)
		{
			Button[] buttons = o.GetComponentsInChildren<Button>();
			foreach (Button button in buttons)
			{
				if( !e )
				{
					button.OnDeselect(null);
				}
			}
		}
	}

	public void OnTouchBegan()
	{
		_contentStartPos = _contentTransform.anchoredPosition;
		_contentEndPos = _contentStartPos;
		_isScrolling = true;
	}

	public void OnTouchMoved()
	{
		if(_itemCount > PageSize || MainIndex != -1)
		{
			_contentEndPos = _contentTransform.anchoredPosition;
		}

		float dist = 0f;

		if (IsHorizontal)
		{
			// Content moves with the finger, so dragging left lowers x and gives a positive
			// distance, meaning next; vertically, dragging up raises y and also means next.
			dist = _contentStartPos.x - _contentEndPos.x;
		}
		else
		{
			dist = _contentEndPos.y - _contentStartPos.y;
		}


		if (Mathf.Abs(dist) >= 10)
		{
			setButtonsEnabled(false);
		}

	}

	public void OnTouchEnded()
	{
		if(!_isScrolling)
		{
			return;
		}

		_isScrolling = false;

		float dist = 0f;
		float itemWidth = 0f;

		if (IsHorizontal)
		{
			dist = _contentStartPos.x - _contentEndPos.x;
			itemWidth = _viewTransform.rect.width / PageSize;
		}
		else
		{
			dist = _contentEndPos.y - _contentStartPos.y;
			itemWidth = _viewTransform.rect.width / PageSize;
		}

		float itemPct = dist / itemWidth;

		setButtonsEnabled(true);

		// A release within 10 units of the start snaps back to the current item.
		if (dist > 10)
		{
			snapNext(1);
		}
		else if (dist < -10)
		{
			snapPrev(1);
		}
		else
		{
			snap();
		}
	}
}
