//custom sprite used to insert dragonbones animations while still being able to interface with sprite renderer
using System;

using UnityEngine;

/// <summary>
/// Hosts a DragonBones armature as a child object. Each frame the armature copies the flip, sorting
/// and colour of this object's SpriteRenderer. While the object is off screen it leaves the world
/// clock.
/// </summary>
public class DragonBonesSprite : MonoBehaviour {
	public string DefaultAnimation = null;								//if not set to null will play this animation on start
	public string DragonBonesPath;
	public Vector3 OffsetPos;
	public Vector3 Scale;

	private String _lastAnimation;
	/// <summary>
	/// Set false as soon as an off-screen removal is scheduled, so only one delayed check is queued
	/// at a time.
	/// </summary>
	private bool _inClock = false;

	private GameObject _armatureObject = null;
	private DragonBones.Armature _dbArmature = null;
	private SpriteRenderer _parentSprite = null;
	private Animator _animator = null;
	private RuntimeAnimatorController _controller = null;
	private Renderer _armatureRenderer;
	private float _flipSign;
	private Vector3 _flipScale;

	//======================================
	void Awake() {
		// Awake runs before Start, so DragonBonesPath must already be set. CreateArmature has
		// already added the armature to the world clock, which is why _inClock starts true.
		_dbArmature = DragonBonesFactory.Instance.CreateArmature(DragonBonesPath);
		_armatureObject = (_dbArmature.getDisplay() as DragonBones.UnityArmatureDisplay).Display as GameObject;
		_armatureObject.name = "Armature";
		_armatureObject.transform.SetParent (this.gameObject.transform);
		// The z values of OffsetPos and Scale are ignored. Depth and z scale are fixed at 1.
		_armatureObject.transform.localPosition = new Vector3(OffsetPos.x, OffsetPos.y,1);
		_armatureObject.transform.localScale = new Vector3 (Scale.x, Scale.y, 1f);
		_armatureObject.transform.localRotation = new Quaternion ();
	
		_inClock = true;
	}

	//======================================
	void OnDestroy() {
		DragonBonesFactory.Instance.RemoveArmature (DragonBonesPath, _dbArmature);
		Debug.Log ("DragonBonesSprite Destroyed " + DragonBonesPath + " list " + DragonBones.WorldClock.clock.listSize ());
	}

	//======================================
	void Start(){
		if (DefaultAnimation != null && DefaultAnimation.Length > 0 && _dbArmature !=null) {
			_dbArmature.getAnimation ().gotoAndPlay (DefaultAnimation, -1f, -1f, 0, 0, "", DragonBones.Animation.AnimationFadeOutMode.SameLayerAndGroup,true,true);

		}

		//setup this game objects properties
		_parentSprite = gameObject.GetComponent<SpriteRenderer>();
		// Clearing the sprite leaves only the armature drawn, while the SpriteRenderer still
		// supplies flip, sorting and colour.
		_parentSprite.sprite = null;
		_armatureRenderer = _armatureObject.GetComponent<Renderer> ();

		_animator = gameObject.GetComponent<Animator> ();
		if (_animator != null) {
			_controller = _animator.runtimeAnimatorController;
		}
	}
		
	//======================================
	public void PlayAnimation(string name){
		_lastAnimation = name;
		if (_dbArmature != null) {
		 _dbArmature.getAnimation ().gotoAndPlay (name, -1f, -1f, 0, 0, "", DragonBones.Animation.AnimationFadeOutMode.SameLayerAndGroup,true,true);	
		}
	}

	//======================================
	public void PlayAnimationLoop(string name){
		// Repeating the same name does not restart the animation, so this can be called every
		// frame. PlayAnimation restarts every time.
		if (_lastAnimation != name) {
			_lastAnimation = name;
			if (_dbArmature != null) {
			  _dbArmature.getAnimation ().gotoAndPlay (name, -1f, -1f, 0, 0, "", DragonBones.Animation.AnimationFadeOutMode.SameLayerAndGroup,true,true);	
			}
		}
	}

	//======================================
	public void StopAnimation(){
		if (_dbArmature != null) {
			_dbArmature.getAnimation ().stop ();	
		}
	}
	//======================================
	//hides the armature
	public void PlayDeathRemoveArmature(){
		SetArmatureVisible (false);
	}

	//======================================
	public void SetArmatureVisible(bool b){
		GOMacros.SetVisible (_armatureObject, b);	
		GOMacros.SetColor (_armatureObject, 0, 0, 0, 0);
	}

	//======================================
	public void ActivateArmature(bool b){
		_armatureObject.SetActive (b);
	}

	//======================================
	public void EnableWorldClock(bool b){
		// Pauses or resumes the armature by moving it on or off the shared clock. The Unity
		// Animator is stopped and disabled alongside it.
		if (b == true) {
			DragonBones.WorldClock.clock.add (_dbArmature);
			if (_animator != null) {
				_animator.enabled = true;
			}
		} else {
			DragonBones.WorldClock.clock.remove (_dbArmature);
			if (_animator != null) {
				_animator.Stop ();
				_animator.enabled = false;
			}
		}
	}

	//======================================
	void Update () {
		// Covers an Update that arrives before Start has fetched the renderer.
		if (_parentSprite == null) {
			_parentSprite = gameObject.GetComponent<SpriteRenderer>();
			_parentSprite.sprite = null;
		}
			
		if (_parentSprite == null || _armatureObject == null || _armatureRenderer == null) {
			return;
		}
		// Flip is applied through a negative x scale. For example, Scale.x 2 with flipX true gives
		// localScale.x of -2.
		_flipSign = _parentSprite.flipX ? -1:1;

		_flipScale.x = Scale.x * _flipSign;
		_flipScale.y = Scale.y;
		_flipScale.z = 1;

		_armatureObject.transform.localScale = _flipScale;
		_armatureRenderer.sortingLayerName = _parentSprite.sortingLayerName;
		_armatureRenderer.sortingOrder = _parentSprite.sortingOrder;
		_armatureRenderer.material.color = _parentSprite.color;



		//turn off world clock when not seen by camera - http://docs.unity3d.com/ScriptReference/Renderer-isVisible.html
		//this should increase performance on maps that are highly populated with monsters
		if (_parentSprite != null  && _parentSprite.isVisible == false && gameObject.tag != "Player") {
			if (_inClock == true) {
				_inClock = false;
				// The armature is removed only if it is still unseen one second later. If it
				// became visible again in that time, only the flag is restored, because the
				// armature never left the clock.
				LeanTween.delayedCall(1, () => {
					if (_parentSprite != null  && _parentSprite.isVisible == false) {
						EnableWorldClock (false);
					} else {
						_inClock = true;
					}
				});
			}
		} else {
			// Runs once when the object becomes visible again after a removal, putting the
			// armature back on the clock.
			if (_inClock == false) {
				_inClock = true;
				EnableWorldClock (true);
			}
		}
	}

}
