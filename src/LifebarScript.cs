/*
 * Drives a lifebar built from child objects. Awake caches the named children and loads the pip
 * prefab, so it must run before Init or any Refresh call. Init colours the bars, hides the bar and
 * fills the numbers from the parent's Entity. RefreshDisplay scales the bars, RefreshDisplayText
 * writes and places the numbers, and RefreshAmmo shows one pip per round. Both the text and ammo
 * refreshes toggle the shared Dim child, so whichever runs last decides its state.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class LifebarScript : MonoBehaviour
{
	private GameObject _dim, _aHP, _aSH, _tHP, _tSH, _ammo;
	private List<GameObject> _pips;
	private Object _pipPrefab;

	void Awake() 
	{
		_dim = transform.Find("Dim").gameObject;
		_aHP = transform.Find("Anchor_H").gameObject;
		_aSH = transform.Find("Anchor_S").gameObject;
		_tHP = transform.Find("HP").gameObject;
		_tSH = transform.Find("SH").gameObject;
		_ammo = transform.Find("Ammo").gameObject;
		GOMacros.SetScale(_ammo, 0.8f, 0.8f, 1);
		
		_pips = new List<GameObject>();
		_pipPrefab = AssetManager.Instance.Load("Sprites/Lifebar/Ammo");
	}

	// Use this for initialization
	void Start () 
	{
		
	}

	/// <summary>
	/// Expects a parent transform; the numbers are only filled when that parent carries an Entity.
	/// </summary>
	public void Init() 
	{
		GOMacros.SetColor(_aSH.transform.Find("Shield").gameObject, 0, 255, 255, 255);
		GOMacros.SetColor(_aHP.transform.Find("HP").gameObject, 255, 0, 0, 255);
		GOMacros.SetScale(gameObject, 1,1,1);
		GOMacros.SetVisible(gameObject, false);
		_aSH.gameObject.SetActive(false);
		_aHP.gameObject.SetActive(false);
		
		Entity entity = gameObject.transform.parent.GetComponent<Entity>();
		
		if (entity != null) 
		{
			RefreshDisplayText(entity.GetHealth(), entity.GetShield());
		}
	}

	public void SetVisible(bool b) 
	{
		GOMacros.SetVisible(gameObject, b);
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public void RefreshDisplay(float percHP, float percS) 
	{
		GameObject o = _aHP.gameObject;
		GOMacros.SetScale(o, percHP, 1,1);
		o = _aSH.gameObject;
		GOMacros.SetScale(o, percS, 1,1);
	}
	
	public void RefreshDisplayText(int HP, int S) 
	{
		GameObject hpText = _tHP;
		
		hpText.GetComponent<TextMesh>().text = HP.ToString();

		GameObject shieldText = _tSH.gameObject;
		shieldText.GetComponent<TextMesh>().text = S.ToString();

		// The HP text and Dim are toggled only when HP > 0 disagrees with the text's current
		// state, e.g. HP dropping from 3 to 0 hides both.
		if(hpText.activeSelf != HP > 0) {
			hpText.SetActive(HP > 0);
			_dim.gameObject.SetActive(HP > 0);

		}

		// With a shield the HP text moves to x 0.4 to sit beside the shield number; without one it
		// returns to the centre.
		if(S <= 0) {
			shieldText.SetActive(false);
			hpText.transform.localPosition = new Vector3(0,0,0);
		} else {
			shieldText.SetActive(true);
			hpText.transform.localPosition = new Vector3(0.4f,0,0);
		}
	}

	public void RefreshAmmo(int num)
	{
		// Pips are pooled and never destroyed: with 3 pips and num 5, two are created; a later num
		// 2 keeps pips 0 and 1 active and deactivates 2 to 4.
		while(_pips.Count < num) 
		{
			GameObject go = (GameObject)Instantiate(_pipPrefab);
			go.transform.SetParent(_ammo.transform);
			GOMacros.SetScale(go, 1,1,1);
			_pips.Add(go);
		}

		for(int i=0; i < _pips.Count; i++) {
			_pips[i].SetActive(i < num);
		}

		_dim.gameObject.SetActive(num == 0);
	}
}
