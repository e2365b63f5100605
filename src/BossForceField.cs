/*
 * Gives a boss a timed shield. Activate(true) replaces any running buff with a new one that adds
 * Regen shield for Duration and shows the field sprite, while Activate(false) removes the buff
 * early. Update hides the sprite once the buff reports it will be removed. Start must run before
 * Activate, because Start creates the sprite.
 */
using UnityEngine;

public class BossForceField : MonoBehaviour, IPreloadable
{
	public float Regen = 10000;
	public float Duration = 20f; 

    private BuffBase _buff;
	private Object _field;
	private GameObject _sprite;

	public void PreloadAssets()
	{
		_field = AssetManager.Instance.Load("Enemies/Bosses/ForcefieldSprite");
	}

	// Use this for initialization
	void Awake () 
	{
        _buff = null;
	}

	// Use this for initialization
	void Start () 
	{
		PreloadAssets();
		_sprite = (GameObject)Instantiate(_field, Vector3.zero, new Quaternion());
		_sprite.transform.SetParent(gameObject.transform, false);
		_sprite.SetActive(false);
	}
	
	public void Activate(bool activate)
	{
		if (activate)
		{
            // Keeps at most one shield buff active at a time.
            if(_buff != null)
            {
                _buff.ForceRemove();
                _buff = null;
            }

            _buff = new BuffBase();
            _buff.AddShield(Regen, 0f, null);
            _buff.Apply(gameObject, gameObject, Duration);
			_sprite.SetActive(true);
		}
		else
		{
            if (_buff != null)
            {
                _buff.ForceRemove();
                _buff = null;
                _sprite.SetActive(false);
            }
		}
	}

    // Update is called once per frame
    void Update()
    {
        if (_buff != null && _buff.WillRemove)
        {
            _sprite.SetActive(false);
            _buff = null;
        }
    }
}
