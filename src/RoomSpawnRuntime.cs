/*
 * Spawns enemies when a player enters or leaves a room. A coroutine polls the room's area for
 * players every 0.25 s, and the first entry or exit, depending on SpawnOnEnter and SpawnOnExit,
 * starts a random number of teleport spawns. Each spawn plays a particle, then after a delay rolls
 * a weighted enemy type, places it in the room, aims its AI at the detected player and knocks back
 * nearby players.
 */
using UnityEngine;
using System.Collections;

public class RoomSpawnRuntime : MonoBehaviour
{
	public bool SpawnOnEnter = false;
	public bool SpawnOnExit = false;
	RoomBehaviour _behaviour;

	bool _didEnter;
	bool _didExit;

	bool _hasPlayer;

	Object _spawnParticle;
	GameObject _player;
	GameObject _enemy;

	void Awake () 
	{
		// The teleport effect is loaded once here and instantiated for each spawn in
		// teleportEnemy.
		_spawnParticle = AssetManager.Instance.Load("Particles/teleport/teleport_anim");
	}

	void Start () 
	{
		_behaviour = this.gameObject.GetComponent<RoomBehaviour>();
		_didEnter = false;
		_didExit = false;
		_hasPlayer = false;

		StartCoroutine(searchLoop());
	}

	void rollEnemy()
	{
		string enemyPath = "";
		// Picks the first entry whose running total of chances exceeds the roll; with chances 0.5
		// and 0.3, a roll of 0.6 picks the second. If the roll lands past them all (a roll of 1,
		// or chances summing below 1), the last entry is taken.
		float rand = Random.Range(0f, 1f);
		float currenttotal = 0;
		foreach(RoomManager.EnemySpawn es in _behaviour.Manager.EnemyList)
		{
			currenttotal += es.chance;
			enemyPath = es.path;
			if(rand < currenttotal)
			{
				break;
			}

		}
		Debug.Log(enemyPath+ " " + rand);
		_enemy = (GameObject)Instantiate(AssetManager.Instance.Load(enemyPath));

		_enemy.SetActive(false);
	}

	IEnumerator searchLoop()
	{
		while(gameObject != null)
		{
			searchPlayer();
			yield return new WaitForSeconds(0.25f);
		}
	}
	
	void searchPlayer()
	{
		// These are half extents of the room. With SpawnOnExit the box narrows to 35% of the half
		// width, so the player counts as having left sooner.
		Vector2 size = _behaviour.Size / 2f;
		if(SpawnOnExit)
		{
			size.x *= 0.35f;
		}

		Collider2D[] hits = Physics2D.OverlapAreaAll(
			new Vector2( 
						gameObject.transform.position.x - size.x, 
						gameObject.transform.position.y - size.y), 
			new Vector2( 
						gameObject.transform.position.x + size.x, 
						gameObject.transform.position.y + size.y),
			1<<LayerMask.NameToLayer("Players"));

		// Only changes of state act here. On entry the first player hit becomes the AI target, and
		// exit fires once no player overlaps.
		if(!_hasPlayer && hits.Length > 0)
		{
			doEnter();
			_player = hits[0].gameObject;
			_hasPlayer = true;
		}
		else if (_hasPlayer && hits.Length == 0)
		{
			doExit();
			_hasPlayer = false;
		}


		
	}

	void doEnter()
	{
		// _didEnter is never cleared, so spawning on enter happens at most once for this
		// component.
		if(!_didEnter)
		{
			if(SpawnOnEnter)
			{
				// The int overload of Random.Range excludes its upper bound, hence the +1. With
				// SpawnMin 2 and SpawnMax 4 the count is 2, 3 or 4.
				int spawnNum = Random.Range(_behaviour.Manager.SpawnMin, _behaviour.Manager.SpawnMax+1);
				for(int i = 0; i < spawnNum; i++)
				{
					teleportEnemy();
				}
			}
		} 
		_didEnter = true;		
	}

	void doExit()
	{
		if(!_didExit)
		{
			if(SpawnOnExit)
			{
				int spawnNum = Random.Range(_behaviour.Manager.SpawnMin, _behaviour.Manager.SpawnMax+1);
				for(int i = 0; i < spawnNum; i++)
				{
					teleportEnemy();
				}
			}
		}
		_didExit = true;
	}

	void teleportEnemy()
	{
		// The location is relative to the room, since it is added to the room position below.
		// Vector3.zero signals that none was found.
		Vector3 spawnPos = _behaviour.MakeObjectiveLoc(0.5f);
		if(spawnPos == Vector3.zero)
		{
			Debug.Log("NO VALID SPAWN LOC");
			return;
		}
		spawnPos.y += 0.35f;


		// If a crate on the Cover layer lies within 1 unit, the spawn point is lifted 2 more
		// units.
		Collider2D[] crate = Physics2D.OverlapCircleAll((Vector2)(spawnPos + gameObject.transform.position), 1f, 1<<LayerMask.NameToLayer("Cover"));
		foreach(Collider2D c in crate)
		{
			if(c.gameObject.name.Contains("Crate"))
			{
				Debug.Log("Spawn in Crate");
				spawnPos.y += 2f;
				break;
			}
		}

		LeanTween.delayedCall(0.016f, () => 
		{
			if(this != null)
			{
				GameObject particle = (GameObject)GameObject.Instantiate(_spawnParticle, spawnPos+ gameObject.transform.position, new Quaternion());
				particle.transform.SetParent(GameObject.Find("GameStage").transform);
			}
		});

		
		// Enemy appears after the 0.6 s teleport effect; the null check covers the room being
		// destroyed meanwhile (this, not gameObject, which throws on a destroyed component).
		LeanTween.delayedCall(0.6f, ()=> 
		{
			if(this == null)
				return;
			rollEnemy();
			_enemy.SetActive(true);
			_enemy.GetComponent<Entity>().timeOut = -1f;
			_enemy.transform.SetParent(gameObject.transform);
			_enemy.transform.localPosition = spawnPos;
			_enemy.GetComponent<CollisionControl2D>().AddVelocity(new Vector3(0, -1, 0));
			if(_enemy.GetComponent<ShootBase>())
				_enemy.GetComponent<ShootBase>().enabled = false;

			EnemyAIBase ai = _enemy.GetComponent<EnemyAIBase>();
			if(ai != null)
			{
				ai.SetCurrentTarget(_player);
			}

			// _enemy is overwritten by each later spawn, so this enemy is kept in a local for the
			// 1 s callback that re-enables its shooting.
			GameObject spawned = _enemy;
			LeanTween.delayedCall(1f, ()=> 
			{
				if(spawned != null && spawned.GetComponent<ShootBase>() != null)
					spawned.GetComponent<ShootBase>().enabled = true;
			});

			GameObject arrow = (GameObject)GameObject.Instantiate(AssetManager.Instance.Load("UI/InGame/EnemyPointer"));
			arrow.transform.SetParent(GameObject.Find("CanvasUI").transform.Find("Locators").transform);
			GOMacros.SetScale(arrow, 0.7f, 0.7f, 1.0f);
			arrow.GetComponent<EnemyLocator>().AutoUpdate = false;
			arrow.GetComponent<EnemyLocator>().Target = _enemy;

			//SPAWN DAMAGE
			Collider2D[] hit = Physics2D.OverlapCircleAll(_enemy.transform.position, 2f, 1<<LayerMask.NameToLayer("Players"));
			foreach(Collider2D h in hit)
			{
				float angle = GOMacros.getAngleTo(_enemy, h.gameObject);
				// Only the horizontal side matters. A negative cosine pushes the player left at
				// 12, otherwise right, and always up at 12.
				float sign = Mathf.Sign(Mathf.Cos(Mathf.Deg2Rad * angle));
				h.gameObject.GetComponent<CollisionControl2D>().setVelocityX(sign*12f);
				h.gameObject.GetComponent<CollisionControl2D>().setVelocityY(12f);
				h.gameObject.GetComponent<CharControl>().AddKnockback(0.5f);
			}
        });
	}
}
