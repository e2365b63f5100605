/*
 * Keeps an enemy hidden and inactive until a player comes near, then teleports it in. On start,
 * every gameplay and rendering component is switched off. A coroutine then checks four times a
 * second for colliders on the "Players" layer within Radius. The first time a player enters, or,
 * when OnEnter is false, the first time all players leave, spawn plays a teleport particle and
 * sets the AI's target. It then re-enables the entity 0.7 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DragonBones;

public class EnemyLateSpawn:MonoBehaviour {
	/// <summary>
	/// World-unit radius of the circle around this object that is checked for player colliders.
	/// </summary>
	public float Radius = 4.0f;
	/// <summary>
	/// When false, the spawn waits until players that came inside the radius have all left it
	/// again.
	/// </summary>
	public bool OnEnter = true;
	
	private Coroutine _loop;
	
	private bool _didEnter;
	private bool _didExit;
	private bool _hasPlayer;
	private bool _willUpdate;
	private float _currentTime;
	private float _prevZoom;
	private float _targetZoom;
	
	private GameObject _player;
	private Object _spawnParticle;
	
	private void Awake() {
		_spawnParticle = AssetManager.Instance.Load("Particles/teleport/teleport_anim");
	}
	
	// Use this for initialization
	private void Start () {
		_didEnter = false;
		_didExit = false;
		_hasPlayer = false;
		
		 
		StartCoroutine( searchLoop() );
	}
	
	/// <summary>
	/// Components that are absent from the object are skipped, so this works on enemies with any
	/// subset of them.
	/// </summary>
	private void enableEntity( bool b ) {
		if ( gameObject.GetComponent<ShootBase>() != null ) {
			gameObject.GetComponent<ShootBase>().enabled = b;
		}
		if ( gameObject.GetComponent<CollisionControl2D>() != null ) {
			gameObject.GetComponent<CollisionControl2D>().enabled = b;
		}
		if ( gameObject.GetComponent<EnemyAIBase>() != null ) {
			gameObject.GetComponent<EnemyAIBase>().enabled = b;
		}
		if ( gameObject.GetComponent<Entity>() != null ) {
			gameObject.GetComponent<Entity>().enabled = b;
		}
		if ( gameObject.GetComponent<BoxCollider2D>() != null ) {
			gameObject.GetComponent<BoxCollider2D>().enabled = b;
		}
		
		if ( gameObject.GetComponent<DragonBonesSprite>() != null ) {
			if ( !b ) {
				gameObject.GetComponent<DragonBonesSprite>().StopAnimation();
			}
			gameObject.GetComponent<DragonBonesSprite>().EnableWorldClock(b);
			gameObject.GetComponent<DragonBonesSprite>().ActivateArmature(b);
		}
		
		GOMacros.SetVisible(gameObject, b);
	}
	
	private IEnumerator searchLoop() {
		// Coroutines run synchronously up to their first yield, so the enemy is already hidden
		// during Start.
		enableEntity(false);
		yield return new WaitForEndOfFrame();
		while( gameObject != null ) {
			searchPlayer();
			yield return new WaitForSeconds(0.25f);
		}
	}
	
	private void searchPlayer() {
		Collider2D[] others = Physics2D.OverlapCircleAll (gameObject.transform.position, Radius, 1 << LayerMask.NameToLayer ("Players"));
		// _hasPlayer makes doEnter and doExit fire only on a change of state, not on every poll;
		// _player keeps the first collider returned.
		if ( !_hasPlayer && others.Length > 0 ) {
			doEnter();
			_hasPlayer = true;
			_player = others [0].gameObject;
		}else if ( _hasPlayer && others.Length == 0 ) {
			doExit();
			_hasPlayer = false;
		}
	}
	
	private void doEnter() {
		if ( !_didEnter && OnEnter ) {
			StartCoroutine( spawn() );
		}
		// Set even when no spawn starts, so each trigger kind can start spawn at most once.
		_didEnter = true;
	}
	
	private void doExit() {
		if ( !_didExit && !OnEnter ) {
			StartCoroutine( spawn() );
		}
		_didExit = true;
	}
	
	private IEnumerator spawn() {
		yield return new WaitForEndOfFrame();
		
		GameObject particle = Instantiate(_spawnParticle, gameObject.transform.position, Quaternion.identity) as GameObject;
		particle.transform.SetParent( GameObject.Find ("GameStage").transform );
		
		EnemyAIBase ai = gameObject.GetComponent<EnemyAIBase>();
		if ( ai != null) { ai.SetCurrentTarget( _player ); }
		// The entity stays hidden while the particle plays, then appears 0.7 seconds later.
		yield return new WaitForSeconds(0.7f);
		enableEntity (true);
	}
}
