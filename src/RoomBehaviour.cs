/*
 * Builds one rectangular room of a procedurally generated level and later fills and drives it. It
 * reads tuning values and enemy counters from the shared RoomManager and sets its RegenFlag when
 * the layout fails. A room is set up by one create overload or by createPregenerated, which size
 * it, choose doors, align it to the previous room's Exit and ExitLoc, add its trigger collider on
 * the Rooms layer and test for overlap. MakeWalls then records wall tiles in _walls, which most of
 * the later Make methods and the trap builders raycast against. At runtime SpawnEnemy, the Spawn
 * placement methods and SetDoorsEnabled act on the finished room.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoomBehaviour : MonoBehaviour
{
    /// <summary>
    /// Sides of a room. TOP to RIGHT name the wall a door or tile sits on. ALL is used only as a
    /// filter in isInDoorRange, where it matches a door on any side.
    /// </summary>
    public enum WallLoc
    {
        ALL = -1,
        TOP = 0,
        BOTTOM = 1,
        LEFT = 2,
        RIGHT = 3
    }

    /// <summary>
    /// One candidate door point per side, in coordinates local to the room centre. The list holds
    /// the candidates that addOpenDoors may still pick from.
    /// </summary>
    public struct DoorLocations
    {
        public Vector3 top;
        public Vector3 bottom;
        public Vector3 left;
        public Vector3 right;
        public List<Vector3> list;
    }

    /// <summary>
    /// Supplies the biases, spawn limits, enemy list and atlas path used here. This room sets its
    /// RegenFlag when the overlap, door placement or wall overlap checks fail.
    /// </summary>
    public RoomManager                                Manager;
    /// <summary>
    /// Local positions of the doors chosen for this room: first the entrance added by
    /// alignPrevious, then any exits from addOpenDoors. MakeWalls leaves gaps around these, and
    /// isInDoorRange reads them.
    /// </summary>
    public List<Vector3>                              DoorPositions;
    /// <summary>
    /// Position given to the room's transform in initParentObject. For a following room it starts
    /// at the previous room's centre, and alignPrevious adds the offset.
    /// </summary>
    public Vector2                                    CenterPosition;
    /// <summary>
    /// Width and height in units, made even by ManageSize. Walls are laid one tile per unit along
    /// each side.
    /// </summary>
    public Vector2                                    Size;
    /// <summary>
    /// Doors chosen so far, including the entrance. addOpenDoors keeps choosing until this reaches
    /// _maxDoors, so a following room with _maxDoors of 2 gets one exit beside its entrance.
    /// </summary>
    public int                                        DoorCount;
    /// <summary>
    /// Side of Exit, the last door addOpenDoors accepted. The next room reads both values in
    /// alignPrevious to set its entrance against this exit. A room that adds no exit keeps the
    /// default values, TOP and the zero vector.
    /// </summary>
    public WallLoc                                    ExitLoc;
    public Vector3                                    Exit;
    public bool                                       HasExitDoor;
    /// <summary>
    /// Set by SpawnEntrance and SpawnExit. While it is true, SpawnEnemy places nothing in this
    /// room.
    /// </summary>
    public bool                                       HasEntranceDoor;
    /// <summary>
    /// Enemies counted against this room. It is raised together with Manager.EnemiesCurrent.
    /// </summary>
    public int                                        EnemyCount;
    /// <summary>
    /// The create methods read these, so they must be set before those calls. IsFirst skips
    /// enemies, alarms and the reactor, IsLast skips the exit, and Pregenerated drops the top and
    /// bottom door candidates.
    /// </summary>
    public bool IsFirst  = false;
    public bool IsLast   = false; 
    public bool Pregenerated = false;
    /// <summary>
    /// Target handed to each teleported enemy's AI.
    /// </summary>
    public GameObject Player = null;

    private List<GameObject>                          _walls = new List<GameObject>();
    private List<GameObject>                          _doorObjects = new List<GameObject>();
    private DoorLocations                             _doorLocs;
    /// <summary>
    /// Number of doors, entrance included, that addOpenDoors tries to reach: 1 for the first room
    /// and 2 for following rooms.
    /// </summary>
    private int                                       _maxDoors;
    /// <summary>
    /// Count of wall cells that isInOtherRoomRange found inside another room. It is never reset, so
    /// the 14 that trigger regeneration add up over all four sides of MakeWalls.
    /// </summary>
    private int                                       _RoomErrors;
    /// <summary>
    /// The room this one was attached to. It is null for the first room, which also stops
    /// ManageSize from swapping width and height.
    /// </summary>
    private RoomBehaviour                             _prevRoom;
    /// <summary>
    /// Teleport effect loaded in Awake and instantiated by teleportEnemy at each spawn point.
    /// </summary>
    private Object                                    _spawnParticle;
    /// <summary>
    /// Sprites looked up by sprite name, filled by initSpriteSheet. Every key used below must exist
    /// in the loaded sheet, or the dictionary indexer throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, Sprite>                _atlas;

    /// <summary>
    /// Lets CleanUpHangingWalls in another room register a hidden door object here. This room's
    /// SetDoorsEnabled then shows and hides it along with its own doors.
    /// </summary>
    public void addDoor(GameObject go)
    {
        _doorObjects.Add(go);
    }
    #region PUBLIC
    public void Awake()
    {
        // Loaded once when the component wakes, so teleportEnemy can instantiate it for each
        // spawn.
        _spawnParticle = AssetManager.Instance.Load("Particles/teleport/teleport_anim");
    }

    private void initSpriteSheet()
    {
        // A new dictionary is made on each call, so repeated calls from create, MakeWalls and
        // MakeDestructibles do not hit Dictionary.Add's duplicate key exception. Two sprites with
        // the same name in one sheet would still throw.
        _atlas = new Dictionary<string, Sprite>();
        Sprite[] sheet = null;

        // The manager's atlas path is used when a manager is set and the path is non-empty.
        // Otherwise the Stage1 tile sheet is loaded as the fallback.
        if (Manager != null && Manager.TileAtlas.Length > 0)
            sheet = Resources.LoadAll<Sprite>(Manager.TileAtlas);
        else
            sheet = Resources.LoadAll<Sprite>("Atlases/Stage1Tiles");

        foreach (Sprite s in sheet)
            _atlas.Add(s.name, s);
    }

    /// <summary>
    /// Used for the first room
    /// </summary>
    /// <param name="position"></param>
    /// <param name="size"></param>
    public void create(Vector2 position, Vector2 size)
    {
        initSpriteSheet();

        // Flooring keeps the centre on whole units. initDoors also ceils every door point to whole
        // units, so rooms aligned from this one stay on the same unit grid.
        position.x = Mathf.Floor(position.x);
        position.y = Mathf.Floor(position.y);

        CenterPosition = position;
        Size = size;

        _prevRoom = null;
        // ManageSize runs after _prevRoom is cleared, so the first room never has its sides
        // swapped. It also runs before initDoors, which places doors from the final Size.
        ManageSize();

        DoorPositions = new List<Vector3>();
        initDoors();

        //Create doors
        _maxDoors = 1;
        // With no entrance, DoorCount starts at 0, and a _maxDoors of 1 makes addOpenDoors choose
        // one exit for the next room or flag regeneration.
        addOpenDoors();
        
        // initParentObject adds the BoxCollider2D that checkRoomOverlap measures, so it must come
        // first.
        initParentObject();
        makeBackground();
        checkRoomOverlap();
        
        // Other rooms built by this overload get an enemy roll only when they are wider than tall.
        if (!IsFirst)
        {
            if (Size.x > Size.y)
                initEnemies();
        }

        if (!IsFirst) 
            initAlarms();

        if (!IsFirst) 
            initReactor();
    }

    public void create(RoomBehaviour prevRoom, Vector2 size)
    {
        // The room starts at the previous room's centre, is sized, and gets door candidates from
        // its final size. alignPrevious then moves it so its entrance meets the previous exit.
        initSpriteSheet();

        _prevRoom = prevRoom;
        CenterPosition = _prevRoom.CenterPosition;
        Size = size;
        ManageSize();

        DoorPositions = new List<Vector3>();
        initDoors();

        alignPrevious();

        // The last room gets no exit, so its DoorCount stays at 1 and Exit and ExitLoc keep their
        // defaults. Other rooms look for one exit beside the entrance.
        if (!IsLast)
        {
            _maxDoors = 2;
            addOpenDoors();
        }

        initParentObject();
        makeBackground();
        checkRoomOverlap();

        if (!IsFirst)
        {
            // Enemies also need a wide room. They are skipped when the previous room exits
            // downward, which makes this room's entrance its top door.
            if (Size.x > Size.y && prevRoom.ExitLoc != WallLoc.BOTTOM)
                initEnemies();
        }
        if (!IsFirst)
            initAlarms();

        if (!IsFirst)
            initReactor();
    }

    /// <summary>
    /// Size is neither set nor adjusted here, so the component must already carry the room's size
    /// before initDoors reads it. No enemies, alarms or reactor are rolled for these rooms.
    /// </summary>
    public void createPregenerated(RoomBehaviour prevRoom)
    {
        _prevRoom = prevRoom;
        CenterPosition = _prevRoom.CenterPosition;
        DoorPositions = new List<Vector3>();
        initDoors();

        alignPrevious();

        _maxDoors = 2;
        addOpenDoors();

        // The existing BoxCollider2D is removed at once. initParentObject's GetComponent and
        // checkRoomOverlap then work with the newly added collider sized from Size.
        DestroyImmediate(gameObject.GetComponent<BoxCollider2D>());
        initParentObject();
        makeBackground();
        checkRoomOverlap();
    }

    /// <summary>
    /// Requires a child named Static. Walls, crates and vertical and horizontal spikes are parented
    /// under it, and only objects already there when Combine runs are batched.
    /// </summary>
    public void MakeStatic()
    {
        GameObject staticall = gameObject.transform.Find("Static").gameObject;
        staticall.isStatic = true;
        Transform[] children = staticall.GetComponentsInChildren<Transform>();
        foreach (Transform child in children)
            child.gameObject.isStatic = true;

        StaticBatchingUtility.Combine(staticall);
    }

    #endregion

    #region PRIVATE
    /// <summary>
    /// Offsets the centre so this room's door on the opposite side lands on the previous exit.
    /// Example: the previous room exits at TOP at (2, 4) local, and this room's bottom door is at
    /// (-3, -4). newPos is (5, 8), and the y decrement gives (5, 7). With both rooms 8 high, the
    /// previous top wall row sits at 3.5 and this room's bottom row at 7 - 3.5 = 3.5, so the two
    /// rooms share one wall row.
    /// </summary>
    private void alignPrevious()
    {
        //Calculate center and doors
        Vector3 newPos = new Vector3();
        switch (_prevRoom.ExitLoc)
        {
            case WallLoc.TOP:
                newPos = _prevRoom.Exit - _doorLocs.bottom;
                newPos.y--;
                DoorPositions.Add(_doorLocs.bottom);
                break;
            case WallLoc.BOTTOM:
                newPos = _prevRoom.Exit - _doorLocs.top;
                newPos.y++;
                DoorPositions.Add(_doorLocs.top);
                break;
            case WallLoc.RIGHT:
                newPos = _prevRoom.Exit - _doorLocs.left;
                newPos.x++;
                DoorPositions.Add(_doorLocs.left);
                break;
            case WallLoc.LEFT:
                newPos = _prevRoom.Exit - _doorLocs.right;
                newPos.x--;
                DoorPositions.Add(_doorLocs.right);
                break;
        }
        // The entrance counts toward _maxDoors, so addOpenDoors later adds only the remaining
        // exit.
        DoorCount++;

        CenterPosition.x += newPos.x;
        CenterPosition.y += newPos.y;
    }

    /// <summary>
    /// Example: a requested (11, 13) becomes (10, 12) after evening, then the tall branch caps it
    /// at (8, 12). If the previous room is also taller than 8, the sides are swapped and the new
    /// width is capped at 16, giving (12, 8).
    /// </summary>
    private void ManageSize()
    {
        // The float remainder equals 1 only for whole odd values, so 11 becomes 10 while 10.5 is
        // left as it is.
        if (Size.x % 2 == 1) Size.x--;
        if (Size.y % 2 == 1) Size.y--;

        if (Size.y > 10)
        {
            Size.y = Mathf.Min(12, Size.y);
            Size.x = Mathf.Min(8, Size.x);
        }
        else
        {
            // Rooms no taller than 10 are raised to at least 8, and their width is not capped.
            Size.y = Mathf.Max(8, Size.y);
        }

        if (Size.y > 8 && _prevRoom != null && _prevRoom.Size.y > 8)
        {
            float temp = Size.y;
            Size.y = Size.x;
            Size.x = temp;
            Size.x = Mathf.Min(16, Size.x);
        }
    }

    private void initParentObject()
    {
        // The collider is a trigger on the Rooms layer that covers the full Size. Overlap tests,
        // the door rays of later rooms, isInOtherRoomRange and CleanUpHangingWalls all find rooms
        // through it.
        gameObject.transform.localPosition = CenterPosition;
        gameObject.AddComponent<BoxCollider2D>().size = Size;
        gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
        gameObject.layer = LayerMask.NameToLayer("Rooms");
        gameObject.name = "Room";
    }

    private void makeBackground()
    {
        GameObject background = (GameObject)Instantiate(AssetManager.Instance.Load("RoomBackground"));
        background.transform.SetParent(gameObject.transform);
        // Placed first among the children and at z 2, so it sits behind the walls and props. Its
        // scale is Size divided by 0.6, e.g. (13.33, 20) for an 8 by 12 room.
        background.transform.SetAsFirstSibling();
        background.transform.localPosition = new Vector3(0, 0, 2);

        float scaleX = 0.6f;
        float scaleY = 0.6f;
        background.transform.localScale = new Vector3(Size.x / scaleX, Size.y / scaleY, 1);
    }

    private void checkRoomOverlap()
    {
        // The area is the collider's bounds grown by one unit on each side. Two hits are allowed:
        // this room and the previous one, whose collider overlaps it by one unit along the wall
        // row shared through alignPrevious. A third room in the area flags regeneration.
        Collider2D[] colliders = Physics2D.OverlapAreaAll(gameObject.GetComponent<BoxCollider2D>().bounds.min - new Vector3(1, 1), gameObject.GetComponent<BoxCollider2D>().bounds.max + new Vector3(1, 1), 1 << LayerMask.NameToLayer("Rooms"));
        
        if (colliders.Length > 2)
        {
            Manager.RegenFlag = true;
        }
    }

    private void initEnemies()
    {
        // The roll must beat EnemyBias, and the manager must be under EnemiesMax. Then 40% of the
        // time a batch spawns now, 30% of the time one spawn is deferred to entering the room, and
        // 30% to leaving it, both through RoomSpawnRuntime. The deferred cases count their enemy
        // here, while the batch is counted per enemy in teleportEnemy.
        if (Random.Range(0f, 1f) < Manager.EnemyBias && Manager.EnemiesCurrent < Manager.EnemiesMax)
        {
            float rand = Random.Range(0f, 1f);
            if (rand <= 0.4f)
            {
                // The int overload of Random.Range excludes its maximum, so the +1 makes SpawnMax
                // itself reachable. For example, SpawnMin 1 and SpawnMax 3 give 1, 2 or 3.
                int count = Random.Range(Manager.SpawnMin, Manager.SpawnMax + 1);
                // SpawnEnemy needs the walls, which are made once every room exists, so the
                // spawns wait until the generator is done.
                LeanTween.delayedCall(0f, () =>
                {
                    // The this check uses Unity's null comparison for destroyed objects, so the
                    // loop stops if the room was destroyed before the delayed call ran.
                    for (int i = 0; i < count && this != null; i++)
                        SpawnEnemy();
                });
            }
            else if (rand <= 0.7f)
            {
                Manager.EnemiesCurrent++;
                EnemyCount++;
                gameObject.AddComponent<RoomSpawnRuntime>().SpawnOnEnter = true;
            }
            else
            {
                Manager.EnemiesCurrent++;
                EnemyCount++;
                gameObject.AddComponent<RoomSpawnRuntime>().SpawnOnExit = true;
            }
        }
    }

    /// <summary>
    /// Rewrites the manager's shared enemy list in place, so every room that picks from it
    /// afterwards gets soldiers where scouts were. Each entry keeps its chance, so the weights
    /// still add up to the same total.
    /// </summary>
    public void RemoveScouts()
    {
        for (int i = 0; i < Manager.EnemyList.Count; i++)
        {
            if (Manager.EnemyList[i].path.Contains("Scout"))
            {
                Manager.EnemyList[i] = new RoomManager.EnemySpawn(Manager.EnemyList[i].chance, "Enemies/Soldier");
            }
        }
    }

    public void SpawnEnemy()
    {
            // Rooms holding the entrance or the exit have HasEntranceDoor set and so never
            // teleport enemies in.
            if (HasEntranceDoor == false)
            teleportEnemy();
    }

    /// <summary>
    /// Weighted pick: chances are summed in list order until the sum passes the roll. Example: with
    /// chances 0.5, 0.3 and 0.2 and a roll of 0.65, the sum reaches 0.5 and then 0.8, so the second
    /// entry is picked.
    /// </summary>
    private void teleportEnemy()
    {
        string enemy = "";
        float rand = Random.Range(0f, 1f);
        float chance = 0;
        foreach (RoomManager.EnemySpawn s in Manager.EnemyList)
        {
            chance += s.chance;
            if (rand < chance)
            {
                enemy = s.path;
                break;
            }
        }

        // A zero result means MakeObjectiveLoc found no floor spot within its attempts. The spawn
        // is then skipped before any counter is raised.
        Vector3 spawnPos = MakeObjectiveLoc(0.5f);
        if (spawnPos == Vector3.zero)
            return;

        // spawnPos is local to the room, and adding the room's position gives the world point for
        // the Cover check. A crate within one unit of that point lifts the spawn by two units.
        spawnPos.y += 0.35f;
        Collider2D[] cols = Physics2D.OverlapCircleAll(spawnPos + gameObject.transform.position, 1.0f, 1 << LayerMask.NameToLayer("Cover"));
        foreach (Collider2D col in cols)
        {
            if (col.gameObject.name.Contains("Crate"))
            {
                spawnPos.y += 2f;
                break;
            }
        }

        // The effect appears after 0.016 s and the enemy after 0.6 s. Both callbacks capture
        // spawnPos after its adjustments and do nothing if the room was destroyed in the meantime.
        LeanTween.delayedCall(0.016f, () =>
        {
            if (this != null)
            {
                if (this.gameObject != null)
                {
                    GameObject particle = (GameObject)Instantiate(_spawnParticle, spawnPos + gameObject.transform.position, new Quaternion());
                    // Parented to the GameStage object rather than the room, so destroying the
                    // room does not take the effect with it.
                    particle.transform.SetParent(GameObject.Find("GameStage").transform);
                }
            }
        });

        LeanTween.delayedCall(0.6f, () =>
        {
            if (this != null)
            {
                if (this.gameObject != null)
                {
                    GameObject e = (GameObject)Instantiate(AssetManager.Instance.Load(enemy));
                    e.GetComponent<Entity>().timeOut = -1;
                    // The enemy is parented to the room, placed at the local spawn point and given
                    // a downward push. It is aimed at Player only when it has an EnemyAIBase.
                    e.transform.SetParent(gameObject.transform);
                    e.transform.localPosition = spawnPos;
                    e.GetComponent<CollisionControl2D>().AddVelocity(new Vector3(0, -1, 0));

                    EnemyAIBase enemyAI = e.GetComponent<EnemyAIBase>();
                    if (enemyAI != null)
                    {
                        enemyAI.SetCurrentTarget(Player);
                    }
                }
            }
        });

        // The counters rise now, before the delayed instantiation, so EnemiesMax checks made in
        // the meantime already include this enemy.
        Manager.EnemiesCurrent++;
        EnemyCount++;
    }

    /// <summary>
    /// Makes an objective (scientist) to be rescued and pass the level
    /// </summary>
    public void SpawnRescue(Vector3 newPos)
    {
        // Placed one unit above the given local point with gravity on. Crates named exactly Crate
        // and any trap overlapping its collider bounds are destroyed.
        GameObject objective = (GameObject)Instantiate(AssetManager.Instance.Load("RescuedUnit"));
        objective.transform.SetParent(gameObject.transform);
        objective.transform.localPosition = newPos + new Vector3(0, 1, 0);
        objective.GetComponent<CollisionControl2D>().setUseGravity(true);
        Collider2D[] cols = Physics2D.OverlapAreaAll(objective.GetComponent<BoxCollider2D>().bounds.min, objective.GetComponent<BoxCollider2D>().bounds.max);
        foreach (Collider2D col in cols)
        {
            if (col.name == "Crate") Destroy(col.gameObject);
            if (col.name.Contains("Trap")) Destroy(col.gameObject);
        }
    }

    /// <summary>
    /// Makes the entrance room exit
    /// </summary>
    public void SpawnEntrance(Vector3 newPos)
    {
        // Placed two units above the point. Then every civilian, crate, enemy and trap under the
        // room is destroyed, along with any RoomSpawnRuntime, so no deferred spawn remains.
        // Destroy takes effect at the end of the frame.
        GameObject entrance = (GameObject)Instantiate(AssetManager.Instance.Load("Entrance"));
        entrance.transform.SetParent(gameObject.transform);
        entrance.transform.localPosition = newPos + new Vector3(0, 2, 0);
        Transform[] children = gameObject.GetComponentsInChildren<Transform>();
        foreach (Transform child in children)
        {
            if (child.gameObject.name.Contains("Civilian") || 
                child.gameObject.name.Contains("Crate") ||
                child.gameObject.tag == "Enemy" ||
                child.gameObject.name.Contains("Trap"))
                Destroy(child.gameObject);
        }

        if (GetComponent<RoomSpawnRuntime>())
            Destroy(GetComponent<RoomSpawnRuntime>());
        // The entrance's world position is shared through the manager, and HasEntranceDoor stops
        // later SpawnEnemy calls here.
        Manager.EntrancePos = entrance.transform.position;
        HasEntranceDoor = true;
    }

    public void SpawnExit(Vector3 newPos)
    {
        // Clears like SpawnEntrance, but only crates named exactly Crate and traps. It also sets
        // HasEntranceDoor, so SpawnEnemy does nothing in the exit room either.
        GameObject exit = (GameObject)Instantiate(AssetManager.Instance.Load("ExitDoor"));
        exit.transform.SetParent(gameObject.transform);
        exit.transform.localPosition = newPos + new Vector3(0, 1.3f, 0);
        Transform[] children = gameObject.GetComponentsInChildren<Transform>();
        foreach (Transform child in children)
        {
            if (child.gameObject.name == "Crate" || child.gameObject.name.Contains("Trap"))
                Destroy(child.gameObject);
        }

        HasEntranceDoor = true;
    }

    /// <summary>
    /// Returns a local point above the floor, or zero when none is found. Each try picks x between
    /// 3 - Size.x / 2 and Size.x / 2 - 3 (-3 to 3 for width 12) at y = 2 - Size.y / 2. It then
    /// casts three 2.5 unit rays downward, starting one unit lower, at x - radius, x and x +
    /// radius. All three must hit an Obstacles collider with WallProperties whose Parent's name
    /// contains ROOM_, so the whole radius rests on room floor.
    /// </summary>
    public Vector3 MakeObjectiveLoc(float radius)
    {
        Vector2 basePos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
        Vector3 pos = new Vector3();
        RaycastHit2D c1;
        RaycastHit2D c2;
        RaycastHit2D c3;
        bool onRoomFloor = false;

        int attempts = 0; 
        do
        {
            attempts++;
            pos = new Vector3(Random.Range(3 - (Size.x / 2), -3 + (Size.x / 2)), -1 - (Size.y / 2) + 3);
            c1 = Physics2D.Raycast(new Vector2(pos.x - radius, pos.y - 1) + basePos, Vector2.down, 2.5f, 1 << LayerMask.NameToLayer("Obstacles"));
            c2 = Physics2D.Raycast(new Vector2(pos.x, pos.y - 1) + basePos, Vector2.down, 2.5f, 1 << LayerMask.NameToLayer("Obstacles"));
            c3 = Physics2D.Raycast(new Vector2(pos.x + radius, pos.y - 1) + basePos, Vector2.down, 2.5f, 1 << LayerMask.NameToLayer("Obstacles"));

            // A continue in a do-while jumps to the loop condition, so a missed ray leaves
            // onRoomFloor false and uses up an attempt.
            if (c1.collider == null || c2.collider == null || c3.collider == null)
                continue;

            GameObject c1Go = c1.collider.gameObject;
            GameObject c2Go = c2.collider.gameObject;
            GameObject c3Go = c3.collider.gameObject;
            onRoomFloor = c1Go != null && c2Go != null && c3Go != null;
            onRoomFloor = onRoomFloor && c1Go.GetComponent<WallProperties>() != null && c2Go.GetComponent<WallProperties>() != null && c3Go.GetComponent<WallProperties>() != null;
            onRoomFloor = onRoomFloor && c1Go.GetComponent<WallProperties>().Parent.gameObject.name.Contains("ROOM_") && c2Go.GetComponent<WallProperties>().Parent.gameObject.name.Contains("ROOM_") && c3Go.GetComponent<WallProperties>().Parent.gameObject.name.Contains("ROOM_");
        }
        while (onRoomFloor == false && attempts < 15);

        if (attempts >= 15)
        {
            return Vector3.zero;
        }

        // Debug rays only, drawn in the Scene view and kept visible for 10000 seconds.
        Debug.DrawRay(new Vector2(pos.x - radius, pos.y) + basePos, Vector2.down, Color.green, 10000);
        Debug.DrawRay(new Vector2(pos.x, pos.y) + basePos, Vector2.down, Color.green, 10000);
        Debug.DrawRay(new Vector2(pos.x + radius, pos.y) + basePos, Vector2.down, Color.green, 10000);

        return pos;
    }

    private void initReactor()
    {
        // Rolled against ReactorBias. The reactor starts at the room's centre height, at a random
        // x kept 3 units from each side, and falls under gravity.
        if (Random.Range(0f, 1f) < Manager.ReactorBias)
        {
            GameObject reactor = (GameObject)Instantiate(AssetManager.Instance.Load("Sprites/Reactor/Reactor"));
            reactor.GetComponent<Entity>().timeOut = -1;
            reactor.transform.SetParent(gameObject.transform);
            reactor.transform.localPosition = new Vector3(Random.Range(3 - (Size.x / 2), -3 + (Size.x / 2)), 0);
            reactor.GetComponent<CollisionControl2D>().setUseGravity(true);
        }
    }

    private void initAlarms()
    {
        // One roll against SensorBias decides whether there is an alarm, then thirds choose
        // between the three kinds. Gravity is off, so the alarm stays where it is placed: 3 units
        // in from the sides and 4 from the top and bottom. In an 8 high room the y range is 0 to
        // 0, the centre line.
        if (Random.Range(0f, 1f) < Manager.SensorBias)
        {
            GameObject alarm = null;
            float halfBias = Random.Range(0f, 1f);
            if (halfBias <= 0.33f)
            {
                alarm = (GameObject)Instantiate(AssetManager.Instance.Load("Enemies/Alarm"));
            }
            else if (halfBias <= 0.66f)
            {
                alarm = (GameObject)Instantiate(AssetManager.Instance.Load("Enemies/AlarmDrone"));
            }
            else
            {
                alarm = (GameObject)Instantiate(AssetManager.Instance.Load("Enemies/AlarmLaser"));
            }
            alarm.GetComponent<Entity>().timeOut = -1;
            alarm.transform.SetParent(gameObject.transform);
            alarm.transform.localPosition = new Vector3(Random.Range(3 - (Size.x / 2), -3 + (Size.x / 2)), Random.Range(4 - (Size.y / 2), -4 + (Size.y / 2)));
            alarm.GetComponent<CollisionControl2D>().setUseGravity(false);
        }
    }

    /// <summary>
    /// For each edge of the room, makes a door location and adds it to a set of door locations
    /// </summary>
    private void initDoors()
    {
        // Example, Size (12, 8): halfSize is (6, 4). Top and bottom x fall between -3 and 3, left
        // sits at x -5.5, right at x 5, and the side doors' y range is 0 to 0. Because the room is
        // no taller than 10, any nonzero top or bottom x is pushed out to ±2. Ceil then turns -5.5
        // into -5, so every door lies on whole units.
        Vector2 halfSize = Size / 2;
        _doorLocs = new DoorLocations();
        //All possible doors if connected in a corner
        _doorLocs.bottom = new Vector3(Random.Range(-halfSize.x + 3, halfSize.x - 3), -halfSize.y, 0);
        _doorLocs.top = new Vector3(Random.Range(-halfSize.x + 3, halfSize.x - 3), halfSize.y, 0);
        _doorLocs.left = new Vector3(-halfSize.x + 0.5f, Random.Range(-halfSize.y + 4, halfSize.y - 4), 0);
        _doorLocs.right = new Vector3(halfSize.x - 1f, Random.Range(-halfSize.y + 4, halfSize.y - 4), 0);

        if (Size.y <= 10)
        {
            if (_doorLocs.bottom.x < 0)
                _doorLocs.bottom.x = -(Size.x / 2) + 4;
            if (_doorLocs.bottom.x > 0)
                _doorLocs.bottom.x = Size.x / 2 - 4;

            if (_doorLocs.top.x < 0)
                _doorLocs.top.x = -(Size.x / 2) + 4;
            if (_doorLocs.top.x > 0)
                _doorLocs.top.x = Size.x / 2 - 4;
        }

        _doorLocs.bottom.x = Mathf.Ceil(_doorLocs.bottom.x);
        _doorLocs.bottom.y = Mathf.Ceil(_doorLocs.bottom.y);

        _doorLocs.top.x = Mathf.Ceil(_doorLocs.top.x);
        _doorLocs.top.y = Mathf.Ceil(_doorLocs.top.y);

        _doorLocs.left.x = Mathf.Ceil(_doorLocs.left.x);
        _doorLocs.left.y = Mathf.Ceil(_doorLocs.left.y);

        _doorLocs.right.x = Mathf.Ceil(_doorLocs.right.x);
        _doorLocs.right.y = Mathf.Ceil(_doorLocs.right.y);

        _doorLocs.list = new List<Vector3>();

        if (!Pregenerated)
            _doorLocs.list.Add(_doorLocs.bottom);

        if (!Pregenerated)
            _doorLocs.list.Add(_doorLocs.top);

        _doorLocs.list.Add(_doorLocs.left);
        _doorLocs.list.Add(_doorLocs.right);
    }

    /// <summary>
    /// Chooses the axis first, horizontal with probability HorizontalRoomBias, then a random
    /// candidate on that axis. It returns the zero vector when that axis has no candidate, and
    /// addOpenDoors refuses that value.
    /// </summary>
    private Vector3 getDoorBiased()
    {
        List<Vector3> horizontal = new List<Vector3>();
        List<Vector3> vertical = new List<Vector3>();

        if (_doorLocs.list.Contains(_doorLocs.left)) horizontal.Add(_doorLocs.left);
        if (_doorLocs.list.Contains(_doorLocs.right)) horizontal.Add(_doorLocs.right);

        if (_doorLocs.list.Contains(_doorLocs.top)) vertical.Add(_doorLocs.top);
        if (_doorLocs.list.Contains(_doorLocs.bottom)) vertical.Add(_doorLocs.bottom);

        if (Random.Range(0f, 1f) < Manager.HorizontalRoomBias)
        {
            if (horizontal.Count == 0)
                return Vector3.zero;
            else
                return horizontal[Random.Range(0, horizontal.Count)];
        }
        else
        {
            if (vertical.Count == 0)
                return Vector3.zero;
            else
                return vertical[Random.Range(0, vertical.Count)];
        }
    }

    /// <summary>
    /// Each pass takes a biased candidate and casts a 60 unit ray from the centre along the door's
    /// offset. The door is accepted only if it is nonzero, not already used (this also excludes the
    /// entrance) and no other room is in the way. Exit becomes the last accepted door. Once six
    /// passes have run, RegenFlag is set and the method returns before ExitLoc is set.
    /// </summary>
    private void addOpenDoors()
    {
        int attempts = 0;
        do
        {
            Vector3 op = getDoorBiased();

            Vector2 origin = CenterPosition;
            // The ray runs from the centre toward the door. Any hit on a room collider other than
            // this one blocks that door choice.
            RaycastHit2D[] hits = Physics2D.RaycastAll(origin, new Vector2(op.x, op.y), 60, 1 << LayerMask.NameToLayer("Rooms"));
            bool blocked = false;
            foreach (RaycastHit2D h in hits)
            {
                if (h.collider.gameObject != gameObject)
                {
                    blocked = true;
                }
            }

            if (op != Vector3.zero && !DoorPositions.Contains(op) && !blocked)
            {
                DoorPositions.Add(op);
                DoorCount++;
                Exit = op;
            }

            attempts++;
            if (attempts > 5)
            {
                Manager.RegenFlag = true;
                return;
            }
        }
        while (DoorCount < _maxDoors);

        //Set wall type
        if (Exit == _doorLocs.bottom)
            ExitLoc = WallLoc.BOTTOM;
        else if (Exit == _doorLocs.top)
            ExitLoc = WallLoc.TOP;
        else if (Exit == _doorLocs.left)
            ExitLoc = WallLoc.LEFT;
        else if (Exit == _doorLocs.right)
            ExitLoc = WallLoc.RIGHT;
    }

    /// <summary>
    /// Picks the next floor tile number. 1 is always followed by 4 and then 5, and any other value
    /// leads to a random 1, 2 or 3, since the int range excludes 4. Starting from 0, a run might
    /// read 2, 1, 4, 5, 3.
    /// </summary>
    private int floorRandomizer(int last)
    {
        if (last == 1) { return 4; }
        if (last == 4) { return 5; }

        return Random.Range(1, 4);
    }

    /// <summary>
    /// Lays one tile per unit at cell centres half a unit in from the edges. The bottom and top
    /// rows span the full width, and the side columns fill only rows 1 to Size.y - 2, so the
    /// corners are not doubled. Cells within 3 units of a door on their side become hidden RoomDoor
    /// objects instead of tiles. Example, a bottom door at x 2 in a 12 wide room: cells -0.5 to 4.5
    /// become doors, and -1.5 and 5.5, within 4 units, get the corner sprite.
    /// </summary>
    public void MakeWalls()
    {
        // The atlas is built here because createPregenerated never loads it, and the floor,
        // corner, left and right sprites below are read from it.
        initSpriteSheet();
        Vector2 halfSize = Size / 2;
        int shuffle = 0;
        Vector3 loc = new Vector3(-halfSize.x + 0.5f, -halfSize.y + 0.5f, 0);

        //Bottom
        for (int x = 0; x < Size.x; x++, loc.x++)
        {
            bool isEnd = (x == 0 || x == Size.x - 1);
            // End cells never become doors, so the corners stay solid even when a door range
            // reaches them.
            bool hasDoor = isInDoorRange(loc, 3, WallLoc.BOTTOM) && !isEnd;
            bool isOther = isInOtherRoomRange(loc);

            if (!hasDoor)
            {
                GameObject wall = (GameObject)Instantiate(AssetManager.Instance.Load("RoomWall"));
                // Wall tiles go under Static for MakeStatic's batching, while doors are parented
                // directly to the room and are not batched.
                wall.transform.SetParent(gameObject.transform.FindChild("Static"));
                wall.transform.localPosition = loc;
                wall.GetComponent<WallProperties>().Parent = this;
                wall.GetComponent<WallProperties>().Location = WallLoc.BOTTOM;
                if (isEnd)
                {
                    wall.GetComponent<SpriteRenderer>().sprite = _atlas["corner"];
                    wall.GetComponent<WallProperties>().IsCorner = true;
                }
                else if (isInDoorRange(loc, 4, WallLoc.ALL))
                {
                    wall.GetComponent<SpriteRenderer>().sprite = _atlas["corner"];
                }
                else
                {
                    shuffle = floorRandomizer(shuffle);
                    wall.GetComponent<SpriteRenderer>().sprite = _atlas["floor" + shuffle];
                }

                _walls.Add(wall);
                // A shadow goes below bottom and top wall tiles unless the cell lies inside
                // another room, as happens where two rooms share a wall row.
                if (!isOther)
                {
                    GameObject shadow = (GameObject)Instantiate(AssetManager.Instance.Load("RoomShadow"));
                    shadow.transform.SetParent(wall.transform);
                    shadow.transform.localPosition = new Vector3(0, -1, 0);
                }
            }
            else if (hasDoor)
            {
                GameObject door = (GameObject)Instantiate(AssetManager.Instance.Load("RoomDoor"));
                door.transform.SetParent(gameObject.transform);
                door.transform.localPosition = loc;
                door.GetComponent<WallProperties>().Parent = this;
                door.GetComponent<WallProperties>().Location = WallLoc.BOTTOM;
                door.GetComponent<WallProperties>().IsDoor = true;

                _doorObjects.Add(door);
            }
        }
        //Left
        loc = new Vector3(-halfSize.x + 0.5f, -halfSize.y + 1 + 0.5f, 0);

        // Rows 0 and Size.y - 1 belong to the bottom and top loops, so the side walls fill only
        // the rows between them.
        for (int y = 1; y < Size.y - 1; y++, loc.y++)
        {
            bool hasDoor = isInDoorRange(loc, 3, WallLoc.LEFT);
            bool isOther = isInOtherRoomRange(loc);

            if (!hasDoor)
            {
                GameObject wall = (GameObject)Instantiate(AssetManager.Instance.Load("RoomWall"));
                wall.transform.SetParent(gameObject.transform.Find("Static"));
                wall.transform.localPosition = loc;
                wall.GetComponent<WallProperties>().Parent = this;
                wall.GetComponent<WallProperties>().Location = WallLoc.LEFT;
                if (isInDoorRange(loc, 4, WallLoc.ALL))
                {
                    wall.GetComponent<SpriteRenderer>().sprite = _atlas["corner"];
                }
                else
                {
                    wall.GetComponent<SpriteRenderer>().sprite = _atlas["left"];
                }
                _walls.Add(wall);

            }
            else if (hasDoor)
            {
                GameObject door = (GameObject)Instantiate(AssetManager.Instance.Load("RoomDoor"));
                door.transform.SetParent(gameObject.transform);
                door.transform.localPosition = loc;
                _doorObjects.Add(door);

                door.GetComponent<WallProperties>().Parent = this;
                door.GetComponent<WallProperties>().Location = WallLoc.LEFT;
                door.GetComponent<WallProperties>().IsDoor = true;
            }
        }
        //Top
        loc = new Vector3(-halfSize.x + 0.5f, halfSize.y - 1 + 0.5f, 0);

        for (int x = 0; x < Size.x; x++, loc.x++)
        {
            bool isEnd = (x == 0 || x == Size.x - 1);
            bool hasDoor = isInDoorRange(loc, 3, WallLoc.TOP) && !isEnd;
            bool isOther = isInOtherRoomRange(loc);

            if (!hasDoor)
            {
                GameObject wall = (GameObject)Instantiate(AssetManager.Instance.Load("RoomWall"));
                wall.transform.SetParent(gameObject.transform.Find("Static"));
                wall.transform.localPosition = loc;
                wall.GetComponent<WallProperties>().Parent = this;
                wall.GetComponent<WallProperties>().Location = WallLoc.TOP;
                if (isEnd)
                {
                    wall.GetComponent<SpriteRenderer>().sprite = _atlas["corner"];
                    wall.GetComponent<WallProperties>().IsCorner = true;
                }
                else if (isInDoorRange(loc, 4, WallLoc.ALL))
                {
                    wall.GetComponent<SpriteRenderer>().sprite = _atlas["corner"];
                }
                else
                {
                    shuffle = floorRandomizer(shuffle);
                    wall.GetComponent<SpriteRenderer>().sprite = _atlas["floor" + shuffle];

                }

                _walls.Add(wall);
                if (!isOther)
                {
                    GameObject shadow = (GameObject)Instantiate(AssetManager.Instance.Load("RoomShadow"));
                    shadow.transform.SetParent(wall.transform);
                    shadow.transform.localPosition = new Vector3(0, -1, 0);
                }
            }
            else if (hasDoor)
            {
                GameObject door = (GameObject)Instantiate(AssetManager.Instance.Load("RoomDoor"));
                door.transform.SetParent(gameObject.transform);
                door.transform.localPosition = loc;
                door.GetComponent<WallProperties>().Parent = this;
                door.GetComponent<WallProperties>().Location = WallLoc.TOP;
                door.GetComponent<WallProperties>().IsDoor = true;
                _doorObjects.Add(door);
            }
        }

        loc = new Vector3(halfSize.x - 1 + 0.5f, -halfSize.y + 1 + 0.5f, 0);

        for (int y = 1; y < Size.y - 1; y++, loc.y++)
        {
            
            bool hasDoor = isInDoorRange(loc, 3, WallLoc.RIGHT);
            bool isOther = isInOtherRoomRange(loc);

            if (!hasDoor)
            {
                GameObject wall = (GameObject)Instantiate(AssetManager.Instance.Load("RoomWall"));
                wall.transform.SetParent(gameObject.transform.Find("Static"));
                wall.transform.localPosition = loc;
                wall.GetComponent<WallProperties>().Parent = this;
                wall.GetComponent<WallProperties>().Location = WallLoc.RIGHT;
                if (isInDoorRange(loc, 4, WallLoc.ALL))
                {
                    wall.GetComponent<SpriteRenderer>().sprite = _atlas["corner"];
                }
                else
                {
                    wall.GetComponent<SpriteRenderer>().sprite = _atlas["right"];
                }

                _walls.Add(wall);

            }
            else if (hasDoor)
            {
                GameObject door = (GameObject)Instantiate(AssetManager.Instance.Load("RoomDoor"));
                door.transform.SetParent(gameObject.transform);
                door.transform.localPosition = loc;
                door.GetComponent<WallProperties>().Parent = this;
                door.GetComponent<WallProperties>().Location = WallLoc.RIGHT;
                door.GetComponent<WallProperties>().IsDoor = true;
                _doorObjects.Add(door);
            }
        }

        // Every door made so far starts hidden, scaled to zero and inactive until
        // SetDoorsEnabled(true). MakeLights runs last, so every room that gets walls also gets
        // lights.
        foreach (GameObject door in _doorObjects)
        {
            door.SetVisible(false);
            door.SetScale(0, 0, 0);
            door.SetActive(false);
        }
        MakeLights();
     }

    public void MakeCrates()
    {
        // A bias of exactly 0 disables crates. Any other value allows them, since the bias is not
        // used as a probability in this method.
        Vector2 halfSize = Size / 2;
        if (Manager.ObstacleBias == 0.0f) 
            return;

        List<int> randomShuffle = new List<int>();
        // One random height from 0 to 3 is rolled per 1.5 unit column, giving ceil(Size.x / 1.5 -
        // 2) columns. Each of the three passes replaces a value with the lower of itself and its
        // right neighbour. A stack therefore ends as the minimum of four neighbouring rolls, and
        // tall stacks appear only in runs.
        for (int x = 0; x < Size.x / 1.5f - 2; x++)
        {
            randomShuffle.Add(Random.Range(0, 4));
        }

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);
        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);
        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);


        // Columns run from 3 to Count - 4. Width 12 gives 6 columns, so none qualify. Width 16
        // gives 9 columns, with stacks at columns 3 to 5, at local x -3, -1.5 and 0.
        for (int x = 3; x < randomShuffle.Count - 3; x++)
        {
            for (int y = 0; y < randomShuffle[x]; y++)
            {
                Vector3 loc = new Vector3(x * 1.5f - halfSize.x + 0.5f, y - halfSize.y + 1.75f);
                Vector2 basePos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
                // A crate is placed only where a 1 unit downward ray hits a wall object this room
                // created, so spots over door gaps or other rooms' tiles stay empty.
                RaycastHit2D c1 = Physics2D.Raycast(new Vector2(loc.x, loc.y) + basePos, Vector2.down, 1.0f, 1 << LayerMask.NameToLayer("Obstacles"));

                if (c1.collider != null && _walls.Contains(c1.collider.gameObject))
                {
                    GameObject crate = (GameObject)Instantiate(AssetManager.Instance.Load("Crate"));
                    crate.name = "Crate";
                    crate.GetComponent<SpriteRenderer>().sprite = _atlas["crate" + Random.Range(1, 4)];
                    crate.transform.SetParent(gameObject.transform.Find("Static"));
                    crate.transform.localPosition = loc;
                }
            }
        }
    }

    public void MakeDestructibles(bool title = false)
    {
        // The atlas is loaded only if missing. With title set, the wall test below is also
        // skipped.
        if (_atlas == null)
            initSpriteSheet();
        Vector2 halfSize = Size / 2;

        List<int> randomShuffle = new List<int>();
        // One roll from 0 to 5 per unit of width, then a single pass takes the lower of each pair
        // of neighbours. Every second column from 2 to Count - 3 gets an item when its value
        // exceeds 1.
        for (int x = 0; x < Size.x; x++)
        {
            randomShuffle.Add(Random.Range(0, 6));
        }

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int x = 2; x < randomShuffle.Count - 2; x += 2)
        {
            if (randomShuffle[x] > 1)
            {
                // For width 12, Floor(1 - 6) is -5, so column 2 sits at local x -3. The y value is
                // 0.74375 above the bottom edge.
                Vector3 loc = new Vector3(x + Mathf.Floor(1 - halfSize.x), -halfSize.y + 0.75f - 0.00625f);
                Vector2 basePos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
                // The three rays start one unit above the item at x - 1.5, x and x + 1.5, and all
                // must hit something on Obstacles. The middle ray must also hit a wall this room
                // created.
                RaycastHit2D c1 = Physics2D.Raycast(new Vector2(loc.x - 1.5f, loc.y + 1) + basePos, Vector2.down, 1.0f, 1 << LayerMask.NameToLayer("Obstacles"));
                RaycastHit2D c2 = Physics2D.Raycast(new Vector2(loc.x, loc.y + 1) + basePos, Vector2.down, 1.0f, 1 << LayerMask.NameToLayer("Obstacles"));
                RaycastHit2D c3 = Physics2D.Raycast(new Vector2(loc.x + 1.5f, loc.y + 1) + basePos, Vector2.down, 1.0f, 1 << LayerMask.NameToLayer("Obstacles"));
                bool allHit = c1.collider != null && c2.collider != null && c3.collider != null;

                if (title || (allHit && _walls.Contains(c2.collider.gameObject)))
                {
                    // A roll of 5 (one in five, since the int range is 1 to 5) gives a civilian
                    // two units higher. Rolls 1 to 4 give a destructible whose base sprite and
                    // three damage frames are named from the roll: 3 gives dest_0030, then
                    // dest_0031 to dest_0033.
                    int rand = Random.Range(1, 6);
                    if (rand >= 5)
                    {
                        GameObject civilian = (GameObject)Instantiate(AssetManager.Instance.Load("Civilian"));
                        civilian.name = "Civilian_" + x + "_" + randomShuffle[x];
                        civilian.transform.SetParent(gameObject.transform);
                        loc.y += 2;
                        civilian.transform.localPosition = loc;
                    }
                    else
                    {
                        GameObject destructible = (GameObject)Instantiate(AssetManager.Instance.Load("Destructible"));
                        destructible.GetComponent<SpriteRenderer>().sprite = _atlas["dest_" + rand.ToString("D3") + "0"];
                        destructible.GetComponent<DestructibleLife>().Sprites.Add(_atlas["dest_" + rand.ToString("D3") + "1"]);
                        destructible.GetComponent<DestructibleLife>().Sprites.Add(_atlas["dest_" + rand.ToString("D3") + "2"]);
                        destructible.GetComponent<DestructibleLife>().Sprites.Add(_atlas["dest_" + rand.ToString("D3") + "3"]);
                        destructible.name = "Destructible_" + x + "_" + randomShuffle[x];
                        destructible.transform.SetParent(gameObject.transform);
                        destructible.transform.localPosition = loc;
                        destructible.AddComponent<BoxCollider2D>().isTrigger = true;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Uses the same column pattern as MakeDestructibles, but with a threshold above 2, so fewer
    /// columns qualify on average. Each light sits 2.5 units below the top edge (y 1.5 for an 8
    /// high room), with one of two sprites and a flare child.
    /// </summary>
    public void MakeLights()
    {
        Vector2 halfSize = Size / 2;

        List<int> randomShuffle = new List<int>();
        for (int x = 0; x < Size.x; x++)
        {
            randomShuffle.Add(Random.Range(0, 6));
        }

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int x = 2; x < randomShuffle.Count - 2; x += 2)
        {
            if (randomShuffle[x] > 2)
            {
                Vector3 loc = new Vector3(x + Mathf.Floor(1 - halfSize.x), halfSize.y - 1.5f - 1.0f);
                Vector2 basePos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
                GameObject light = (GameObject)Instantiate(AssetManager.Instance.Load("Destructible"));

                int rand = Random.Range(1, 3);
                light.GetComponent<SpriteRenderer>().sprite = _atlas["light_" + rand.ToString("D4")];
                light.name = "Light_" + x + "_" + randomShuffle[x];
                light.transform.SetParent(gameObject.transform);
                light.transform.localPosition = loc;
                // The light reuses the Destructible prefab, but gets a non-trigger collider and a
                // small CameraParallax XFactor.
                light.AddComponent<BoxCollider2D>();
                light.GetComponent<CameraParallax>().XFactor = 0.01f;

                GameObject flareParent = (GameObject)Instantiate(AssetManager.Instance.Load("LightFlare"));
                flareParent.GetComponent<SpriteRenderer>().sprite = _atlas["light_flare"];
                flareParent.transform.SetParent(light.transform);
                flareParent.transform.localPosition = Vector3.zero;
            }
        }
    }

    public void MakeTraps() 
    {
        float rand = Random.Range(0f, 1f);

        int count = 0;
        // Boss rush uses level 24, which unlocks every trap kind and the reroll below.
        int level = GameManager.Instance.CurrentLevel;

        if (GameManager.Instance.Mode == GameMode.BOSSRUSH)
        {
            level = 24;
        }

        // Roll ranges: up to 0.2 gives vertical spikes from level 4, up to 0.4 horizontal spikes
        // from level 8, up to 0.6 lasers from level 12, and up to 0.8 saws from level 16. A roll
        // whose level is not reached falls to the later tests, so level 6 with a roll of 0.3
        // places nothing. Spikes and lasers are retried until one succeeds, at most eleven calls,
        // each with a fresh layout.
        do
        {
            rand = Random.Range(0f, 1f);
            count = 0;
            if (rand <= 0.2f && level >= 4)
            {
                while (!makeSpikesVertical() && count < 10)
                {
                    count++;
                }
            }
            else if (rand <= 0.4f && level >= 8)
            {
                while (!makeSpikesHorizontal() && count < 10)
                {
                    count++;
                }
            }
            else if (rand <= 0.6f && level >= 12)
            {
                while (!makeLaserVertical() && count < 10)
                {
                    count++;
                }
            }
            else if (rand <= 0.8f && level >= 16)
            {
                makeSaws();
            }
            else if (level >= 24)
            {
                // From level 24, a roll above 0.8 sets count to 10, which the loop condition turns
                // into a reroll. A spike or laser placement that fails all eleven calls also
                // rerolls. Below level 24 the method ends after one roll.
                count = 10;
            }
        }
        while (count >= 10 && level >= 24);
    }

    /// <summary>
    /// Each column rolls 0 or 1, and four min passes keep a 1 only where it and the next four rolls
    /// are all 1, one chance in 32. Only columns 3 to 6 (and below Count - 3) are tried, so a call
    /// often places nothing and returns false for MakeTraps to retry. Spikes sit on the floor 35%
    /// of the time.
    /// </summary>
    private bool makeSpikesVertical()
    {
        Vector2 halfSize = Size / 2;

        List<int> randomShuffle = new List<int>();
        for (int x = 0; x < Size.x - 2; x++)
        {
            randomShuffle.Add(Random.Range(0, 2));
        }

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        bool onFloor = Random.Range(0f, 1f) < 0.35f;
        bool placed = false;
        for (int x = 3; x < randomShuffle.Count - 3 && x < 7; x++)
        {
            if (randomShuffle[x] == 0) continue;
            // When onFloor is true the trap sits on the floor. When it is false it hangs from the
            // ceiling and is turned 180 degrees.
            Vector3 loc = new Vector3(x - halfSize.x + 0.5f, onFloor ? -halfSize.y + 1.4f : halfSize.y - 1.4f);
            Vector2 basePos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
            // For an 8 high room the floor spot is y -2.6, and the 1 unit ray reaches -3.6, past
            // the floor row's centre at -3.5. The hit must be one of this room's walls, so no
            // spike lands over a door gap.
            RaycastHit2D c1 = Physics2D.Raycast(new Vector2(loc.x, loc.y) + basePos, onFloor ? Vector2.down : Vector2.up, 1.0f, (1 << LayerMask.NameToLayer("Obstacles")) | (1 << LayerMask.NameToLayer("Cover")));
            Debug.DrawRay(loc, Vector2.up);
            
            if (c1.collider != null && _walls.Contains(c1.collider.gameObject))
            {
                GameObject trap = (GameObject)Instantiate(AssetManager.Instance.Load("Traps/Spike"));
                trap.name = "SpikeVertical Trap";
                trap.GetComponent<SpriteRenderer>().sprite = _atlas["Spike"];
                trap.transform.SetParent(gameObject.transform.Find("Static"));
                trap.transform.localPosition = loc;
                trap.GetComponentInChildren<ObstacleDamage>().Damage = 10;

                if (!onFloor)
                {
                    trap.transform.localEulerAngles = new Vector3(0, 0, 180);
                }

                placed = true;
            }
        }

        return placed;
    }

    private bool makeSpikesHorizontal()
    {
        Vector2 halfSize = Size / 2;

        // Rolls run along the height, 0 to 3 each, with three min passes, so a row gets spikes
        // only where four neighbouring rolls are all nonzero. An 8 high room has 6 rolls and tries
        // rows 2 and 3, at y -0.5 and 0.5.
        List<int> randomShuffle = new List<int>();
        for (int x = 0; x < Size.y - 2; x++)
        {
            randomShuffle.Add(Random.Range(0, 4));
        }

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        bool onLeft = Random.Range(0f, 1f) < 0.50f;
        bool placed = false;
        // The rows run from 2 up to Count-3 of the side wall, and all spikes go on a single side
        // chosen by onLeft.
        for (int y = 2; y < randomShuffle.Count - 2; y++)
        {
            if (randomShuffle[y] == 0) continue;
            // x is 1.5 units in from the side edge, so the 1 unit sideways ray reaches the wall
            // column centred 0.5 in. A door gap there gives no wall hit and so no spike. Spikes on
            // the right turn 90 degrees, those on the left -90.
            Vector3 loc = new Vector3(onLeft ? -halfSize.x + 1.5f : halfSize.x - 1.5f, y  - halfSize.y + 1.5f);
            Vector2 basePos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
            RaycastHit2D c1 = Physics2D.Raycast(new Vector2(loc.x, loc.y) + basePos, onLeft ? Vector2.left : Vector2.right, 1.0f, 1 << LayerMask.NameToLayer("Obstacles"));

            if (c1.collider != null && _walls.Contains(c1.collider.gameObject))
            {
                GameObject trap = (GameObject)Instantiate(AssetManager.Instance.Load("Traps/Spike"));
                trap.name = "SpikeHorizontal Trap";
                trap.GetComponent<SpriteRenderer>().sprite = _atlas["Spike"];
                trap.transform.SetParent(gameObject.transform.Find("Static"));
                trap.transform.localPosition = loc;
                trap.GetComponentInChildren<ObstacleDamage>().Damage = 10;

                if (!onLeft)
                {
                    trap.transform.localEulerAngles = new Vector3(0, 0, 90);
                }
                else
                {
                    trap.transform.localEulerAngles = new Vector3(0, 0, -90);
                }

                placed = true;
            }
        }

        return placed;
    }

    private void makeSaws()
    {
        // halfSize is shrunk by one, so the saw starts one unit in from the edges. A 12 by 8 room
        // starts it at x ±5, y 3. Its EndPoint is (±10, 0) for a horizontal run or (0, -6) for a
        // drop, the distance between the shrunk corners.
        Vector2 halfSize = Size / 2;
        halfSize.x--;
        halfSize.y--;

        bool startLeft = Random.Range(0f, 1f) < 0.50f;
        bool mayRunHorizontal = Random.Range(0f, 1f) < 0.66f;
        GameObject trap = (GameObject)Instantiate(AssetManager.Instance.Load("Traps/Blade"));
        trap.name = "Saw Trap";
        trap.transform.SetParent(gameObject.transform);
        // mayRunHorizontal has no effect on the position here, so the saw always starts in a top
        // corner.
        trap.transform.localPosition = new Vector3(startLeft ? -halfSize.x : halfSize.x, mayRunHorizontal ? halfSize.y : halfSize.y);
        // The armature path is built from GameManager's TileSet number. Period is 1 or 2 at even
        // odds.
        trap.GetComponent<DragonBonesSprite>().DragonBonesPath = "Sprites/Stages/Stage" + GameManager.Instance.TileSet + "/Traps/saw";
        // The prefab is kept inactive so that the armature is built from this path on activation.
        trap.SetActive(true);
        ObstacleMove move = trap.GetComponent<ObstacleMove>();
        move.Period = Random.Range(0f, 1f) < 0.50f ? 1 : 2;
        trap.GetComponentInChildren<ObstacleDamage>().Damage = 10;

        if (mayRunHorizontal)
        {
            if (Random.Range(0f, 1f) < 0.50f)
            {
                if (startLeft)
                    move.EndPoint = new Vector3(Size.x - 2, 0, 0);
                else
                    move.EndPoint = new Vector3(-Size.x + 2, 0, 0);
            }
            else
            {
                move.EndPoint = new Vector3(0, -Size.y + 2);
            }
        }
        else
        {
            // A horizontal run is possible only when mayRunHorizontal is true and a further coin
            // flip lands on it. In all other cases the saw drops down through the room height
            // minus 2.
            move.EndPoint = new Vector3(0, -(Size.y - 2));
        }
    }

    private bool makeLaserVertical()
    {
        Vector2 halfSize = Size / 2;

        // Rolls 0 to 2 with seven min passes, so a column qualifies only where eight consecutive
        // rolls are nonzero, and only columns 3 to 5 are tried. All lasers from one call share one
        // delay of 3 to 6, since the int range excludes 7.
        List<int> randomShuffle = new List<int>();
        for (int x = 0; x < Size.x - 2; x++)
        {
            randomShuffle.Add(Random.Range(0, 3));
        }

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        for (int i = 0; i < randomShuffle.Count - 1; i++)
            randomShuffle[i] = Mathf.Min(randomShuffle[i], randomShuffle[i + 1]);

        bool onFloor = Random.Range(0f, 1f) < 0.5f;
        int delay = Random.Range(3, 7);
        bool placed = false;

        for (int x = 3; x < randomShuffle.Count - 3 && x < 6; x++)
        {
            if (randomShuffle[x] == 0) continue;
            Vector3 loc = new Vector3(x - halfSize.x + 0.5f, onFloor ? -halfSize.y + 1.4f : halfSize.y - 1.4f);
            Vector2 basePos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
            RaycastHit2D c1 = Physics2D.Raycast(new Vector2(loc.x, loc.y) + basePos, onFloor ? Vector2.down : Vector2.up, 1.0f, (1 << LayerMask.NameToLayer("Obstacles")) | (1 << LayerMask.NameToLayer("Cover")));
            Debug.DrawRay(loc, Vector2.up);

            if (c1.collider != null && _walls.Contains(c1.collider.gameObject))
            {
                GameObject trap = (GameObject)Instantiate(AssetManager.Instance.Load("Traps/LaserVariable"));
                trap.name = "Laser Trap";
                trap.transform.SetParent(gameObject.transform);
                // Ceiling and floor lasers are rotated in opposite directions and nudged 0.1
                // toward the surface they sit on.
                if (!onFloor)
                {
                    trap.transform.localEulerAngles = new Vector3(0, 0, -90);
                    trap.transform.localPosition = loc + new Vector3(0, 0.1f, 0);
                }
                else
                {
                    trap.transform.localEulerAngles = new Vector3(0, 0, 90);
                    trap.transform.localPosition = loc + new Vector3(0, -0.1f, 0);
                }
                trap.GetComponent<ObstacleLaser>().ActiveTime = 2f;
                trap.GetComponent<ObstacleLaser>().Delay = delay;
                // Beam length grows with room height: Size.y * 3 - 7 gives 17 for an 8 high room
                // and 29 for a 12 high one.
                trap.transform.Find("Beam").localScale = new Vector3(Size.y * 3 - 7, 1.7f);
                trap.GetComponentInChildren<ObstacleDamage>().Damage = 10;


                placed = true;
            }
        }

        return placed;
    }

    /// <summary>
    /// Top and bottom doors match a cell within radius along x and within 0.5 along y, and side
    /// doors the reverse. The 0.5 covers the half-unit offset between a door point and its wall
    /// row. w chooses which kind of door counts, and ALL accepts both kinds.
    /// </summary>
    private bool isInDoorRange(Vector3 pos, float radius, WallLoc w)
    {
        foreach (Vector3 v in DoorPositions)
        {
            //Horizontal
            bool hd = v == _doorLocs.bottom || v == _doorLocs.top;
            if (hd && (w == WallLoc.TOP || w == WallLoc.BOTTOM || w == WallLoc.ALL))
            {
                if (Mathf.Abs(pos.x - v.x) <= radius && Mathf.Abs(pos.y - v.y) <= 0.5f)
                    return true;
                else
                    continue;
            }
            //Vertical
            bool vd = v == _doorLocs.left || v == _doorLocs.right;
            if (vd && (w == WallLoc.LEFT || w == WallLoc.RIGHT || w == WallLoc.ALL))     
                if (Mathf.Abs(pos.y - v.y) <= radius && Mathf.Abs(pos.x - v.x) <= 0.5f)
                    return true;
        }
        return false;
    }

    /// <summary>
    /// Works like the horizontal part of isInDoorRange, but only for Exit and only when Exit is a
    /// top or bottom door.
    /// </summary>
    private bool isInDoorRangeExit(Vector3 pos, float radius)
    {
        foreach (Vector3 v in DoorPositions)
        {
            if (v == Exit)
                if (v == _doorLocs.bottom || v == _doorLocs.top)
                    if (Mathf.Abs(pos.x - v.x) <= radius && Mathf.Abs(pos.y - v.y) <= 0.5f)
                        return true;
        }
        return false;
    }

    /// <summary>
    /// The cell is tested in world space. One hit is this room, and more hits mean another room's
    /// collider also covers the cell.
    /// </summary>
    private bool isInOtherRoomRange(Vector3 pos)
    {
        //Looking inwards
        int LAYER_MASK = 1 << LayerMask.NameToLayer("Rooms");
        Collider2D[] hitColliders = Physics2D.OverlapPointAll(new Vector2(pos.x + gameObject.transform.position.x, pos.y + gameObject.transform.position.y), LAYER_MASK);
        
        if (hitColliders.Length > 1)
        {
            _RoomErrors++;
            if (_RoomErrors >= 14)
                Manager.RegenFlag = true;
            // The edge columns (wall cells at -Size.x/2 + 0.5 and Size.x/2 - 0.5) return false.
            if (pos.x == Size.x / 2 - 0.5f || pos.x == -Size.x / 2 + 0.5f)
                return false;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds wall tiles of rooms whose name contains ROOM_ inside this room's area. A non-corner
    /// tile covered by two room colliders, or any tile covered by three, lies between rooms. The
    /// overlapping rooms are visited in the order returned. Each room visited before one with this
    /// room's CenterPosition.x gets a hidden RoomDoor at the tile, registered through addDoor for
    /// its SetDoorsEnabled. Reaching such a room keeps the tile; otherwise the tile is destroyed at
    /// once, so later queries no longer find it.
    /// </summary>
    public void CleanUpHangingWalls()
    {
        Vector2 halfSize = Size / 2;
        Vector2 areaMin = new Vector2(gameObject.transform.position.x - halfSize.x, gameObject.transform.position.y - halfSize.y);
        Vector2 areaMax = new Vector2(gameObject.transform.position.x + halfSize.x, gameObject.transform.position.y + halfSize.y);
        Collider2D[] hitColliders = Physics2D.OverlapAreaAll(areaMin, areaMax, 1 << LayerMask.NameToLayer("Obstacles"));
        bool isLeft = Exit.x < 0;

        int cleared = 0;
        int clearing = 0;
        //Sets a door pointer if it gets bricked off
        foreach (Collider2D col in hitColliders)
        {
            WallProperties wp = col.gameObject.GetComponent<WallProperties>();
            if(wp == null)
            {
                continue;
            }
            if (wp != null && wp.IsDoor)
            {
                continue;
            }

            if (!wp.Parent.gameObject.name.Contains("ROOM_"))
                continue;
            cleared++;
            int LAYER_MASK = 1 << LayerMask.NameToLayer("Rooms");
            Collider2D[] roomCols = Physics2D.OverlapPointAll(col.transform.position, LAYER_MASK);

            if (roomCols.Length > 1 && !col.gameObject.GetComponent<WallProperties>().IsCorner || roomCols.Length > 2)
            {
                clearing++;

                bool keepWall = false;
                foreach (Collider2D room in roomCols)
                {
                    if (CenterPosition.x == room.gameObject.GetComponent<RoomBehaviour>().CenterPosition.x)
                    {
                        keepWall = true;
                        clearing--;
                        break;
                    }
                    GameObject ghost = (GameObject)Instantiate(AssetManager.Instance.Load("RoomDoor"));
                    ghost.transform.position = col.gameObject.transform.position;
                    ghost.transform.SetParent(room.gameObject.transform);
                    ghost.GetComponent<WallProperties>().IsDoor = true;
                    ghost.SetVisible(false);
                    ghost.SetScale(0, 0, 0);
                    ghost.SetActive(false);
                    room.gameObject.GetComponent<RoomBehaviour>().addDoor(ghost);
                    ghost.GetComponent<WallProperties>().Parent = room.gameObject.GetComponent<RoomBehaviour>();
                }
                if (!keepWall)
                    DestroyImmediate(col.gameObject);
            }
        }
        _walls.TrimExcess();
    }

    /// <summary>
    /// Acts on the doors MakeWalls made and on those other rooms added through addDoor. Enabling
    /// shows and activates them at once and tweens them to scale 2.2 over 0.3 s. Disabling tweens
    /// them to zero first and hides and deactivates them only when that tween completes.
    /// </summary>
    public void SetDoorsEnabled(bool b)
    {
        if (b)
        {
            foreach (GameObject door in _doorObjects)
            {
                door.SetVisible(true);
                LeanTween.scale(door, new Vector3(2.2f, 2.2f, 2.2f), 0.3f);
                door.SetActive(true);
            }
        }
        else
        {
            foreach (GameObject door in _doorObjects)
            {
                LeanTween.scale(door, new Vector3(0, 0, 0), 0.3f).setOnComplete(() => 
                {
                    door.SetActive(false);
                    door.SetVisible(false);
                });
            }
        }
    }
    #endregion
}
