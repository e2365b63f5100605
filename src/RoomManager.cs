using UnityEngine;
using System.Collections.Generic;

public class RoomManager : MonoBehaviour {
	public struct EnemySpawn {
		public float chance;
		public string path;


		public EnemySpawn(float c, string p) {
			chance = c;
			path = p;
		}
	}


	public float EnemyBias = 1f;
	public int EnemiesCurrent;
	public int SpawnMin = 1;
	public int SpawnMax = 1;
	public float SensorBias = 0.15f;
	public float ReactorBias = 0.15f;
	public Vector3 EntrancePos;



	//Room Stuff
	public int WidthMin = 20;
	public int WidthMax = 28;
	public int HeightMin = 8;
	public int HeightMax = 8;

	public int RoomsMin = 6;
	public int RoomsMax = 12;
	public int EnemiesMin = 3;
	public int EnemiesMax = 3;
	public float ObstacleBias = 0.2f;
	public float HorizontalRoomBias = 0.5f;
	public float RescueBias = 1f;

	public List<EnemySpawn> EnemyList = new List<EnemySpawn>();
	public List<GameObject> RoomList;

	public bool RegenFlag = false;//room is in a loop and should be regenerated
	public string TileAtlas = "";


	void Awake() {
		RoomList = new List<GameObject>();
		EnemyList = new List<EnemySpawn>();
	}



	//generates rooms and sets up the first room behaviour
	public void Generate(GameObject mainParent = null) {

		// Every eighth level is a boss level; level 0 also counts since 0 % 8 == 0.
		bool boss = (GameManager.Instance.CurrentLevel % 8 == 0);
		
		int level = GameManager.Instance.CurrentLevel;
		EnemiesCurrent = 0;	

		//if the player is on the main mode, set up boss levels
		if (GameManager.Instance.Mode == GameMode.ENDLESS) {
			if (boss) {
				EnemyBias = 0;
				ReactorBias = 0f;
				HorizontalRoomBias = 1;//make the boss room horizontal
				RoomsMin = 8;
				RoomsMax = 9;
				SensorBias = 0f;
				EnemiesMin = 0;
				EnemiesMax = 0;
			}
		} else if (GameManager.Instance.Mode == GameMode.BOSSRUSH) {
			boss = true;
		}


		//if demo, disable boss
		if (GameManager.WebDemoMode) {
			boss = false;
		}


		RegenFlag = false;
		if (EnemyList.Count == 0) {
			EnemyList.Add(new EnemySpawn(0.33f, "Enemies/Scout"));
			EnemyList.Add(new EnemySpawn(0.33f, "Enemies/Soldier"));
			EnemyList.Add(new EnemySpawn(0.4f, "Enemies/Tank"));
		}


		RoomBehaviour prev = null;
		int i = 0;
		// Unity's integer Random.Range excludes the max, so with RoomsMin 6 and RoomsMax 12 this
		// yields 6 to 11 rooms.
		int numRooms = Random.Range(RoomsMin,RoomsMax);
		

		// Drawn once before the loop so boss rush uses one fixed value even if the boss step is
		// reached again after a trim.
		float chosenBoss = GameManager.Instance.NextBossEnemy();
		do {
			GameObject r = makeRoomObject();

			//determine if we're making the room pregenerated, make the room if so
			if (i == numRooms - 2 && boss) {
				//the next room after this is a boss. boss rooms will only generate if the next room is on the left or the right of this room
				bool horiz = (prev.ExitLoc == RoomBehaviour.WallLoc.LEFT || prev.ExitLoc == RoomBehaviour.WallLoc.RIGHT);

                // prev is dereferenced above, so a boss level needs at least three rooms or prev
                // is null at index numRooms - 2.
                if (!horiz) {
					//likely next room going vertical, pick a horizontal room instead
					HorizontalRoomBias = 1;//make the room horizontal to accomodate the boss
					// Pushing the boss slot one room later lets the next room, now biased
					// horizontal, leave a side exit for the boss room.
					numRooms++;//increase number of rooms for next boss fail.
				}
			}



			// Same check as above, but numRooms may have just grown, so this only fires once the
			// previous room exits left or right.
			if (i == numRooms - 2 && boss ) {
				DestroyImmediate(r);
				r = null;
				float ran = Random.Range(0f, 1f);
				if (GameManager.Instance.Mode == GameMode.BOSSRUSH) {
					ran = chosenBoss;
				}
				// The thresholds split ran into five equal bands of 0.2; level 8 always gets the
				// first boss.
				if (ran <= 0.2f || level == 8) {
					r = Instantiate(AssetManager.Instance.Load("PregenRooms/DroneBossEndless"))as GameObject;
				} else if (ran <= 0.4f) {
					r = Instantiate(AssetManager.Instance.Load("PregenRooms/HunterBossEndless"))as GameObject;
				} else if (ran <= 0.6f) {
					r = Instantiate(AssetManager.Instance.Load("PregenRooms/GunshipBossEndless"))as GameObject;
				} else if (ran <= 0.8f) {
					r = Instantiate(AssetManager.Instance.Load("PregenRooms/MechBossEndless"))as GameObject;
				} else {
					r = Instantiate(AssetManager.Instance.Load("PregenRooms/XenoBossEndless"))as GameObject;
				}
			}

			RoomBehaviour currentRoomBehaviour = r.GetComponent<RoomBehaviour>();
			currentRoomBehaviour.Manager = this;
            
            
			if (mainParent != null) {
				r.transform.SetParent(mainParent.transform);
			}
		
			if (prev != null) {
				if (i == numRooms -1) {
					//this is the last room
					currentRoomBehaviour.IsLast = true;
                }
                
				//this room is generating off an old room.
				if (currentRoomBehaviour.Pregenerated) {
					currentRoomBehaviour.createPregenerated(prev);
				} else {
					// Integer Random.Range excludes the max, so with defaults the width is 20 to
					// 27 and the height is always 8, since HeightMin equals HeightMax.
					currentRoomBehaviour.create(prev, new Vector2(Random.Range(WidthMin,WidthMax),Random.Range(HeightMin,HeightMax)));
				}
			} else {
				//this is the first room, generate with the default spawn size
				currentRoomBehaviour.IsFirst = true;
				currentRoomBehaviour.create(new Vector2(0,0), new Vector2(Random.Range(WidthMin,WidthMax),Random.Range(HeightMin,HeightMax)));
			}
          
      
			RoomList.Add(r);
			prev = currentRoomBehaviour;
			i++;

			// RegenFlag is set elsewhere through Manager when a room loops back; up to three
			// newest rooms are dropped and rebuilt.
			if (RegenFlag) {
				//trim off some rooms
				int k = 0;//stops trimming too much
				
				// j > 0 keeps the first room, so at least one room always remains for prev.
				for (int j = RoomList.Count - 1; j > 0 && k < 3; j--) {
					Debug.Log("TRIMMING ROOMS BECAUSE OF LOOP.");
					k++;//stops trimming too muuch
					i--;
                    
					GameObject or = RoomList[j];
					or.name = "REJECTED";
					// Removed rooms' enemies come off the running total so makeMinEnemies still
					// tops up to the quota.
					EnemiesCurrent -= or.GetComponent<RoomBehaviour>().EnemyCount;

					DestroyImmediate(or);
					RoomList.RemoveAt(j);
				}
                
				RoomList.TrimExcess();
				prev = RoomList[RoomList.Count-1].GetComponent<RoomBehaviour>();
                
				RegenFlag = false;
			}
		} while (i < numRooms);

		print("ROOMLIST SIZE " + RoomList.Count);

		int l = 0;
		//generate wall objects for each room
		foreach (GameObject roomobj in RoomList) {
			// All walls are made before any cleanup pass, so cleanup sees every neighbouring
			// room's walls.
			roomobj.GetComponent<RoomBehaviour>().MakeWalls ();
		}




		//post processing, generate walls, cleanup
		foreach (GameObject roomobj in RoomList) {
			l ++;
			roomobj.gameObject.name = "ROOM_" + l;
			Debug.Log("ITERATE ROOM " + l);

			roomobj.GetComponent<RoomBehaviour>().CleanUpHangingWalls();//cleanup
			roomobj.GetComponent<RoomBehaviour>().MakeCrates();//makes crates
			roomobj.GetComponent<RoomBehaviour>().MakeDestructibles(false);//make destructible walls
			roomobj.GetComponent<RoomBehaviour>().MakeTraps ();//make traps for extra hards
			roomobj.GetComponent<RoomBehaviour>().MakeStatic();//make static environment
               
		}

		if (Random.Range(0f, 1f) < RescueBias) {
			makeRescue();
		}
    
		
		// Entrance and exit are placed after the rescue, so the rescue's spot is already taken
		// when they look for space.
		makeEntrance();
		makeExit();//places an exit in the last room
		makeMinEnemies();//spawns enemies until the minimum quota is met

		// Respawns start at the entrance until another checkpoint replaces it.
		GameManager.Instance.LastCheckpoint = EntrancePos;
	}

	void makeMinEnemies() {
		//spawn enemies until the min quota is met
		Debug.Log("Current Enemies " + EnemiesCurrent);
		int saftey = 0;

		// The attempt cap of 10 ends the loop even if spawns fail to raise EnemiesCurrent.
		while (EnemiesCurrent < EnemiesMin && saftey < 10) {
			saftey ++;
			Debug.Log("Make More Enemies " + EnemiesCurrent + " " + EnemiesMin);
			// The range is 2 to Count-3, so the first two and last two rooms never get extra
			// enemies; it needs at least five rooms.
			int ri = Random.Range(2,RoomList.Count-2);

			RoomBehaviour RoomB = RoomList[ri].GetComponent<RoomBehaviour>();
			RoomB.SpawnEnemy();
			
		}
	}

	//Spawns gameplay relevant objects
	void makeEntrance(){
		Vector3 entranceLoc = new Vector3(0,0,0);
		// A zero vector means no spot was found, so rooms are tried in order from the first; this
		// throws if no room has space.
		int tri = -1;//the room index to put the entrance in. starts at - 1 because the iteration loop iterates at the start
		
		do {
			tri ++;
			entranceLoc = RoomList[tri].GetComponent<RoomBehaviour> ().MakeObjectiveLoc(3f);
			
		} while(entranceLoc == Vector3.zero);


	
		RoomList[tri].GetComponent<RoomBehaviour>().SpawnEntrance(entranceLoc);
	}

	void makeRescue() {
		Vector3 objloc = new Vector3(0,0,0);
		int ri = 0;//the room index to put the rescue + door camera in
		 
		int tries = 0;//try 5 times to make a room. 
		do {
			// The range is 1 to Count-3, so the first room and the last two rooms are skipped.
			ri = Random.Range(1,RoomList.Count - 2);//not the entrance or exit screen
			objloc = RoomList[ri].GetComponent<RoomBehaviour> ().MakeObjectiveLoc(3f);
			tries ++;
		} while(objloc == Vector3.zero && tries < 5);
		
		// If five picks all fail, the stage has no rescue.
		if (objloc != Vector3.zero) {
			RoomList[ri].GetComponent<RoomBehaviour>().SpawnRescue(objloc);
		}
	}
	void makeExit() {
		Vector3 exitLoc = new Vector3(0,0,0);
		// Rooms are searched backwards from the last one until a spot is found.
		int tri = RoomList.Count;//the room index to put the exit in. starts at the room count because the iteration loop decrements at the start
		
		do {
			tri --;
		
			exitLoc = RoomList[tri].GetComponent<RoomBehaviour> ().MakeObjectiveLoc(3f);
			
		} while(exitLoc == Vector3.zero);
		
		RoomList[tri].GetComponent<RoomBehaviour>().SpawnExit(exitLoc);
	}

	GameObject makeRoomObject () {
		GameObject r = new GameObject();
		r.AddComponent<RoomBehaviour> ();

		//generate walls as a static env
		GameObject walls = new GameObject();
		walls.name = "Static";
		walls.transform.SetParent(r.transform);

		return r;
	}

	//generates the assets for a stage, sorting them by stage number
	public void MakeStageAssets(int i) {
		//gets and assigns a new background to the backdrop areas
		string outerPath = "Sprites/Stages/Stage" + i + "/outerBackground";
		string roomPath = "Sprites/Stages/Stage" + i + "/roomBackground";
		string atlasPath = "Atlases/Stage" + i + "Tiles";

		TileAtlas = atlasPath;

		//this background is the gradiant
		GameObject.Find ("CanvasBackground").transform.Find ("Image").gameObject.GetComponent<UnityEngine.UI.Image> ().sprite = AssetManager.Instance.LoadSprite(outerPath);
		GameObject.Find("Backgrounds").transform.Find("roomQuad").gameObject.GetComponent<MeshRenderer>().material.mainTexture = AssetManager.Instance.LoadTexture(roomPath);
	}
}
