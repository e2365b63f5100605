/*
 * Makes a boss blink away after a set number of hits and drops a burst of coins when it dies.
 * EntityOnHealthDamage counts hits. When the count reaches _hitMax, it disables the boss's entity,
 * movement, shooters, vision and collider, picks a spot inside the parent room and starts
 * teleport. teleport restores everything after 3 s, resets the count and moves the boss.
 * EntityOnDeath does not depend on the teleport cycle.
 */
using UnityEngine;
using System.Collections;

public class BossTeleport : MonoBehaviour
{
    public int _hitMax = 10;
    private int _hitCounter;
    private Vector3 _newPos;
    private Object _spawnParticle;

    void Awake()
    {
        _spawnParticle = AssetManager.Instance.Load("EnemyTeleport");
    }
    void Start()
    {

    }

    void Update()
    {

    }

    public void EntityOnDeath()
    {
        // Ten coins worth 5 each spawn one unit above the boss and are thrown upward with a random
        // sideways spread.
        for(int i = 0; i < 10; ++i)
        {
            GameObject coin = (GameObject)Instantiate(AssetManager.Instance.Load("Coins"));
            coin.GetComponent<PickUpCoin>().Value = 5;
            coin.GetComponent<PickUpCoin>().Temporary = true;
            coin.transform.SetParent(GameObject.Find("GameStage").transform);
            coin.transform.position = gameObject.transform.position + new Vector3(0f, 1f, 0f);
            coin.GetComponent<CollisionControl2D>().AddVelocity(new Vector3(Random.Range(-10f, 10f), Random.Range(10f, 30f), 0f));
        }
        AchievementManager.Instance.AddAchievementCounter("BossKill", 1);
    }

    public void EntityOnHealthDamage(Bullet bullet)
    {
        _hitCounter++;
        // The equality check makes the teleport fire on exactly the _hitMax-th hit; the counter
        // resets only inside teleport.
        if(_hitCounter == _hitMax)
        {
            gameObject.GetComponent<Entity>().enabled = false;
            gameObject.GetComponent<CollisionControl2D>().enabled = false;
            ShootBase[] shoots = gameObject.GetComponentsInChildren<ShootBase>();
            foreach(var shoot in shoots)
                shoot.enabled = false;
            gameObject.GetComponent<VisionMesh>().enabled = false;
            gameObject.GetComponent<BoxCollider2D>().enabled = false;
            gameObject.AddComponent<FlashSpriteColor>().SetDuration(3f);
            // The parent must carry RoomBehaviour. The new position is local to the room, with
            // 3-unit side margins. For Size 20 by 16, x falls in -7 to 7, and the integer
            // Random.Range gives 4 to 9, so y falls in -4 to 1.
            Vector2 roomSize = gameObject.transform.parent.gameObject.GetComponent<RoomBehaviour>().Size;
            _newPos = new Vector3(Random.Range(3f - roomSize.x / 2f, -3f + roomSize.x / 2f), Random.Range(4, 10) - roomSize.y / 2f);
            GameObject particle = Instantiate(_spawnParticle, _newPos + gameObject.transform.parent.position, new Quaternion()) as GameObject;
            StartCoroutine(teleport());
        }
    }

    IEnumerator teleport()
    {
        yield return new WaitForSeconds(3f);
        _hitCounter = 0;
        gameObject.GetComponent<Entity>().enabled = true;
        gameObject.GetComponent<CollisionControl2D>().enabled = true;
        ShootBase[] shoots = gameObject.GetComponentsInChildren<ShootBase>();
        foreach(var shoot in shoots)
            {
                shoot.enabled = true;
                shoot.Reinitialize();
            }
        gameObject.GetComponent<VisionMesh>().enabled = true;
        gameObject.GetComponent<BoxCollider2D>().enabled = true;
        // localPosition is used because _newPos is relative to the room, the same frame the
        // particle spawn offsets by the parent's position.
        gameObject.transform.localPosition = _newPos;
    }
}
