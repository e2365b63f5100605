/*
 * Asks its ancestors to spawn enemies when its vision locks, keeping the parent's count of enemy
 * AI low. It sends one or two SpawnEnemy messages while fewer than two exist, and one when exactly
 * two exist.
 */
using UnityEngine;

public class BossVisionSpawn : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {

    }

    void OnVisionLocked()
    {
        if(gameObject.transform.parent.gameObject.GetComponentsInChildren<EnemyAIBase>().Length < 2)
            gameObject.SendMessageUpwards("SpawnEnemy", null, SendMessageOptions.DontRequireReceiver);
        if(gameObject.transform.parent.gameObject.GetComponentsInChildren<EnemyAIBase>().Length < 3)
            gameObject.SendMessageUpwards("SpawnEnemy", null, SendMessageOptions.DontRequireReceiver);
    }
}
