/*
 * Every frame, finds coin objects within Radius on the Bullets layer and adds them to a remembered
 * set. It then pulls each remembered coin that reports Ready straight toward this object at a
 * fixed speed. A coin stays in the set until it is destroyed, so it keeps being pulled after it
 * leaves the radius. Coins that are not ready yet stay in the set and are checked again the next
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BuffList))]
public class CoinMagnet : MonoBehaviour
{
    /// <summary>
    /// In world units, measured from this object's position.
    /// </summary>
    public float Radius = 5f;
    /// <summary>
    /// Kept across frames. Destroyed coins compare equal to null in Unity and are pruned from it
    /// each frame.
    /// </summary>
    List<GameObject> _collected;
    // Use this for initialization
    void Awake()
    {
        _collected = new List<GameObject>();
    }

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Shifting 1 by the layer index builds a mask for that single layer.
        Collider2D[] cols = Physics2D.OverlapCircleAll(gameObject.transform.position,
                                                       Radius,
                                                        (1 << LayerMask.NameToLayer("Bullets")));
        float angle = 0;

        foreach (Collider2D c in cols)
        {
            if (c.gameObject.GetComponent<PickUpCoin>() &&
                !_collected.Contains(c.gameObject))
            {
                _collected.Add(c.gameObject);
            }
        }
        //Find and clear null entries
        int i = 0;
        while (i < _collected.Count)
        {
            if (_collected[i] == null)
            {
                _collected.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
        _collected.TrimExcess();

        foreach (GameObject c in _collected)
        {
            // Speed 12 is split along the angle: for example, an angle of 0 gives velocity (12,
            // 0).
            angle = GOMacros.getAngleTo(c, gameObject)*Mathf.Deg2Rad;
            CollisionControl2D cc = c.GetComponent<CollisionControl2D>();
            PickUpCoin coinScript = c.GetComponent<PickUpCoin>();
            if (coinScript.Ready)
            {
                c.GetComponent<SpriteRenderer>().sortingLayerName = "Animations";
                // The coin stops colliding and ignores gravity so it flies straight in. Cancelling
                // its tweens stops any running tween from fighting the set velocity.
                cc.CollisionMask = 0;
                cc.setUseGravity(false);
                cc.setVelocityX(Mathf.Cos(angle)*12f);
                cc.setVelocityY(Mathf.Sin(angle)*12f);
                LeanTween.cancel(c.gameObject);
            }
        }
    }
}
