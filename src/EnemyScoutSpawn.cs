/*
 * Pre-creates hidden enemies for a scout and releases them when Summon is called. At Start, unless
 * the scout is a preloader before the game has begun, Summoned enemies are instantiated from
 * randomly chosen Enemies paths and kept inactive under GameStage. Summon either hands the
 * spawning to the room's RoomBehaviour when Enemies is empty, or runs summonList. summonList
 * starts one summonOne every 0.33 seconds. summonOne plays a particle, records a position in _pos,
 * and after 0.7 seconds activates the matching pre-created enemy there. initSummons must therefore
 * have filled _summons before summonOne reads it by index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DragonBones;

public class EnemyScoutSpawn:MonoBehaviour {
	public int Summoned = 1;
	public List<string> Enemies = new List<string>();
	
	private List<GameObject> _summons = new List<GameObject>();
	private List<Vector3> _pos = new List<Vector3>();
	private Object _spawnParticle;
	private GameObject _target;
	
	private int _index;
	
	private bool _didSpawn;
	
	private void Awake() {
		_spawnParticle = AssetManager.Instance.Load("Particles/teleport/teleport_anim");
		_didSpawn = false;
	}
	
	// Use this for initialization
	private void Start () {
		if ( GameManager.Instance.GameStarted || !gameObject.GetComponent<Entity>().IsPreloader ) {
			initSummons();
		}else {
			Debug.Log("NO SUMMON INIT "+gameObject);
		}
	}
	
	// Update is called once per frame
	private void Update () {
	}
	
	private void OnDestroy() {
		foreach( GameObject summon in _summons ) {
			// Only inactive summons are destroyed, so enemies already released into play outlive
			// the scout.
			if ( !summon.activeSelf ) {
				Destroy(summon);
			}
		}
	}
	
	public void Summon( GameObject target, Collider2D room= null ) {
		_didSpawn = true;
		_target = target;
		
		// An explicit room argument overrides the room found by testing this position against the
		// "Rooms" layer.
		Collider2D spawnRoom = Physics2D.OverlapPoint (gameObject.transform.position, 1 << LayerMask.NameToLayer ("Rooms"));
		if ( room != null ) { spawnRoom = room; }
		
		// With no enemy list the room spawns Summoned enemies itself, after its scouts are
		// removed.
		if ( spawnRoom != null && Enemies.Count == 0 ) {
			spawnRoom.GetComponent<RoomBehaviour>().Player = _target;
			spawnRoom.GetComponent<RoomBehaviour>().RemoveScouts();
			for( int i = 0; i < Summoned; i++ ) {
				spawnRoom.GetComponent<RoomBehaviour>().SpawnEnemy();
			}
		}else {
			StartCoroutine( summonList() );
		}
	}
	
	private void initSummons() {
		if ( Enemies.Count > 0 ) {
			for( int i = 0; i < Summoned; i++ ) {
				// Random.Range with ints excludes the upper bound, so the index is 0 to Count-1.
				GameObject summon = Instantiate ( AssetManager.Instance.Load(Enemies[UnityEngine.Random.Range(0, Enemies.Count)])) as GameObject;
				// disable timeout for preobjects
				summon.GetComponent<Entity>().timeOut = -1.0f;
				summon.transform.SetParent(GameObject.Find("GameStage").transform);
				summon.SetActive( false );
				Debug.Log("SUMMON INIT "+summon);
				_summons.Add( summon );
			}
		}
	}
	
	private IEnumerator summonList() {
		_index = 0;
		if( enabled ) {
			for( int i = 0; i < Summoned; i++ ) {
				// One round: _index runs up to Summoned and indexes both _summons and _pos.
				StartCoroutine(summonOne(_index));
				_index++;
				yield return new WaitForSeconds(0.33f);
			}
			yield return new WaitForSeconds(0.33f);
		}
		yield return new WaitForSeconds(0.1f);
	}
	
	private IEnumerator summonOne(int index) {
		Vector3 offset = Vector3.zero;
		// Random horizontal offset of up to one unit either side, and 0.35 units up.
		offset.x += UnityEngine.Random.Range(-1.0f, 1.0f);
		if( enabled ) {
			offset.y += 0.35f;
			if ( this != null && this.gameObject != null ) {
				 GameObject particle = Instantiate(_spawnParticle, offset+this.gameObject.transform.position, Quaternion.identity) as GameObject;
				 // Each call adds its position before its first wait, and calls start 0.33 seconds
				 // apart, so _pos[index] is this call's position.
				 _pos.Add(offset+this.gameObject.transform.position);
				particle.transform.SetParent( GameObject.Find ("GameStage").transform );
			}
			yield return new WaitForSeconds(0.6f);
		}
		
		yield return new WaitForSeconds(0.1f);
		// The body ends in yield break, so it runs at most once, and only if the component is
		// still enabled.
		while( enabled ) {
			if ( this != null && this.gameObject != null ) {
				GameObject summon = _summons[index];
				summon.SetActive(true);
				summon.transform.position = _pos[index];
				EnemyAIBase ai = summon.GetComponent<EnemyAIBase>();
				if ( ai != null) { ai.SetCurrentTarget( _target ); }
			}
			yield break;
		}
	}
}
