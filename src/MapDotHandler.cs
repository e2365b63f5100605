using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//
//  MapDotHandler.cs
//
//  Determines the sprite for each dot along the path between two
//  map nodes
//
public class MapDotHandler : MonoBehaviour
{
    public Sprite ActiveDot;
    public Sprite InactiveDot;
    public float Delay;

    // Use this for initialization
    void Start()
    {
        StartCoroutine(spriteLoop());
    }

    //
    //  spriteLoop
    //
    //  animates the sprite
    //
    IEnumerator spriteLoop()
    {
        // Waits first so dots in one path start blinking at staggered times.
        yield return new WaitForSeconds(Delay);
        // Runs until the object is destroyed or disabled, toggling every second.
        while (1 == 1)
        {
            gameObject.GetComponent<Image>().sprite = ActiveDot;
            yield return new WaitForSeconds(1f);
            gameObject.GetComponent<Image>().sprite = InactiveDot;
            yield return new WaitForSeconds(1f);
        }
    }
}
