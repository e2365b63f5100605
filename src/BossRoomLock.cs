/*
 * Locks a boss room when players walk into it, brings its boss units in with a warning and
 * teleport effects, and reopens the room once the units are dead or the players have left. Start
 * hides the units and the boss life bar, then starts doorLocks. doorLocks polls the room's
 * BoxCollider2D area every 0.33 s and starts doorLock or doorUnlock. Both of those set _locked
 * before their first wait, so later polls cannot start them twice. They also set _isAnimating,
 * which pauses the polling until the doors and units have settled. doorLock hands off to
 * endWarning, which clears _isAnimating.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossRoomLock : MonoBehaviour
{
    bool _locked = false;
    Object _spawnParticle;
    bool _wasActivated;
    private bool _isAnimating;
    private GameObject _bossLife;
    public List<GameObject> BossUnits = new List<GameObject>();
    void Start()
    {
        _spawnParticle = AssetManager.Instance.Load("Particles/teleport_weld/tp_anim");
        _wasActivated = false;
        _isAnimating = false;
        StartCoroutine(doorLocks());
        foreach(var unit in BossUnits)
            unit.SetActive(false);
        // The scene must hold CanvasUI with a BossLife child; otherwise Find returns null and the
        // .gameObject access throws.
        _bossLife = GameObject.Find("CanvasUI").transform.Find("BossLife").gameObject;
        _bossLife.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
    }


    IEnumerator doorLocks()
    {
        yield return new WaitForSeconds(3f);
        while(true)
        {
            Vector3 min = GetComponent<BoxCollider2D>().bounds.min;
            Vector3 max = GetComponent<BoxCollider2D>().bounds.max;
            // Trims one unit off the top and bottom of the area that detects players.
            min.y += 1;
            max.y -= 1;

            // Before the fight, only the middle half of the room's width detects players. For
            // bounds x from 0 to 20, extents.x is 10, so min.x becomes 5 and max.x becomes 15.
            // Once the room is activated the full width counts.
            if( !_wasActivated )
            {
                min.x += GetComponent<BoxCollider2D>().bounds.extents.x * 0.5f;
                max.x -= GetComponent<BoxCollider2D>().bounds.extents.x * 0.5f;
            }
            if(!_isAnimating)
            {
                Collider2D[] entriesColliders = Physics2D.OverlapAreaAll(min, max, 1<<LayerMask.NameToLayer("Players"));
                Collider2D[] enemiesColliders = Physics2D.OverlapAreaAll(GetComponent<BoxCollider2D>().bounds.min, GetComponent<BoxCollider2D>().bounds.max, 1<<LayerMask.NameToLayer("Enemies"));
                List<GameObject> bossUnits = new List<GameObject>(BossUnits);
                // Dead units are pruned from a copy. i advances only when nothing was removed,
                // because a removal shifts the next unit into slot i.
                for( int i = 0; i < bossUnits.Count; )
                {
                    if(bossUnits[i].GetComponent<Entity>().IsDead())
                    {
                        bossUnits.Remove(bossUnits[i]);
                        bossUnits.TrimExcess();
                    }
                    else
                        ++i;
                }
                BossUnits = bossUnits;
                // Branch order matters: a cleared room, with no living boss units and no enemies
                // in the bounds, unlocks even with players inside, because this check runs before
                // the lock check.
                if(BossUnits.Count == 0 && enemiesColliders.Length == 0)
                    StartCoroutine(doorUnlock());
                else if(entriesColliders.Length > 0)
                    StartCoroutine(doorLock());
                else if(entriesColliders.Length == 0 && enemiesColliders.Length == 0 && !_wasActivated)
                    StartCoroutine(doorUnlock());
                else if(entriesColliders.Length == 0 && enemiesColliders.Length >= 0 && _wasActivated)
                { 
                    _wasActivated = false;
                    StartCoroutine(doorUnlock());
                }
            }
            yield return new WaitForSeconds(0.33f);
        }
    }

    IEnumerator doorUnlock()
    {
        if(_locked)
        { 
            // The flags flip before the 3 s wait, so the polling loop skips its checks during the
            // wait.
            _isAnimating = true;
            _locked = false;
            yield return new WaitForSeconds(3f);
            _locked = false;
            gameObject.GetComponent<RoomBehaviour>().SetDoorsEnabled(false);
            // Surviving units are hidden and their shooters stopped, so a later entry starts them
            // fresh in endWarning.
            foreach(var unit in BossUnits)
            {
                unit.SetActive(false);
                ShootBase[] shoots = unit.GetComponentsInChildren<ShootBase>();
                foreach(var shoot in shoots)
                    shoot.enabled = false;
            }
            _isAnimating = false;
            _bossLife.SetActive(false);
            _bossLife.GetComponent<BossLifeHandler>().SetTarget(null);
        }
    }

    IEnumerator doorLock()
    {
        if(!_locked)
        {
         _isAnimating = true;
           _wasActivated = true;
            _locked = true;
            GameObject warning = GameObject.Find("CanvasTransition").transform.Find("Warning").gameObject;
            warning.SetActive(true);
            warning.SetScale(1f, 0f, 1f);
            LeanTween.scaleY(warning, 1f, 0.1f);
            warning.transform.Find("Image").gameObject.AddComponent<PulseSprite>().SetDuration(6f);
            // The warning shows first, the doors close 1 s later, and the teleport effects follow
            // 2 s after that. endWarning activates the units 2.5 s later still, about 5.5 s after
            // entry.
            yield return new WaitForSeconds(1f);
            gameObject.GetComponent<RoomBehaviour>().SetDoorsEnabled(true);
            yield return new WaitForSeconds(2f);
            foreach(var unit in BossUnits)
            {
                GameObject particle = Instantiate(_spawnParticle, unit.transform.position, new Quaternion()) as GameObject;
                particle.SetScale(1.7f, 1.7f, 1.7f);
                AudioManager.Instance.PlayOneShot((AudioClip)AssetManager.Instance.Load("Audio/teleportin"), 1f);
            }
            StartCoroutine(endWarning());
        }
    }

    IEnumerator endWarning()
    {
        yield return new WaitForSeconds(2.5f);
        foreach(var unit in BossUnits)
        {
            unit.SetActive(true);
            ShootBase[] shoots = unit.GetComponentsInChildren<ShootBase>();
            foreach(var shoot in shoots)
            {
                shoot.enabled = true;
                shoot.Reinitialize();
            }
            // The life bar is retargeted for each unit in turn, so it ends on the last entry in
            // BossUnits.
            _bossLife.SetActive(true);
            _bossLife.GetComponent<BossLifeHandler>().SetTarget(unit);
        }
        // Checks for the Warning object first, so a missing one is skipped instead of throwing.
        if(GameObject.Find("CanvasTransition").transform.Find("Warning"))
        {
            GameObject warning = GameObject.Find("CanvasTransition").transform.Find("Warning").gameObject;
            LeanTween.scaleY(warning, 0f, 0.1f);
        }
        _isAnimating = false;
    }
}
