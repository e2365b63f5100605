/*
 * Lays out the saga map from SagaMapManager's saved progress. Sectors up to the last unlocked one
 * show their average stars and can be pressed, while later ones are dimmed and disabled. Visited
 * paths get a fixed dot pattern, and only the path into the newest sector blinks. An intro dialog
 * appears while sector 1's dialog flag is unset. LevelSelectHandler calls SelectNode to ring a
 * sector, and UnlockMap and ResetMap change and save the sector data, then reload this scene to
 * redraw it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//
//  SagaMapHandler.cs
//
//  Saga Mode - Map Screen
//
public class SagaMapHandler : MonoBehaviour
{
    public List<GameObject> MapNodes = new List<GameObject>();
    /// <summary>
    /// This is one-based: the node at index i counts as unlocked when i &lt; _lastSector.
    /// </summary>
    private int _lastSector = 1;

    // Use this for initialization
    void Start()
    {
        _lastSector = SagaMapManager.Instance.LastSector;
        StartCoroutine(afterStart());

        // LevelSelectHandler sets this flag the first time sector 1's pop-up opens, so the intro
        // repeats on each map visit until then.
        if (SagaMapManager.Instance.Sectors[0].didDialog == false)
        {
            DialogManager.Instance.CreateDialog(gameObject.transform.parent.gameObject, "UI/Dialog/alienguy_ex" + Random.Range(1, 6), "You’ve broken free from human captivity! Time to rescue your fellow aliens And fight your way out!");
        }
    }

    //
    //  afterStart
    //
    //  Waits until the end of the first frame, then sets up the nodes:
    //  stars, colors, buttons and the dot paths between them.
    //
    IEnumerator afterStart()
    {
        // Waiting until the end of the first frame means MapNodeHandler.Start has already loaded
        // the dot sprites that VisitedDots and StopDots assign.
        yield return new WaitForEndOfFrame();
        SelectNode(_lastSector);
        for (int i = 0; i < MapNodes.Count; i++)
        {
            if (i < _lastSector)
            {
                MapNodes[i].GetComponent<MapNodeHandler>().VisitedDots();
                MapNodes[i].transform.Find("Stars").gameObject.SetActive(true);
                MapNodes[i].transform.Find("Stars").Find("1").gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Map/icon_star_sml_empty");
                MapNodes[i].transform.Find("Stars").Find("2").gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Map/icon_star_sml_empty");
                MapNodes[i].transform.Find("Stars").Find("3").gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Map/icon_star_sml_empty");

                // SectorAverageStars is passed the zero-based node index, unlike the Sectors[i-1]
                // lookups elsewhere. An average of 2 fills stars "1" and "2".
                for (int j = 0; j < SagaMapManager.Instance.SectorAverageStars(i); j++)
                {
                    string idx = "" + (j + 1);
                    MapNodes[i].transform.Find("Stars").Find(idx).gameObject.GetComponent<Image>().sprite = AssetManager.Instance.LoadSprite("UI/Map/icon_star_sml_full");
                }
                MapNodes[i].transform.Find("Image").gameObject.GetComponent<Image>().color = Color.white;
                MapNodes[i].GetComponent<Button>().interactable = true;
            }
            else
            {
                MapNodes[i].GetComponent<MapNodeHandler>().StopDots();
                MapNodes[i].transform.Find("Stars").gameObject.SetActive(false);
                MapNodes[i].transform.Find("Image").gameObject.GetComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f);
                MapNodes[i].GetComponent<Button>().interactable = false;
            }
            // Example with _lastSector = 3: nodes 0 and 1 get visited dots. Node 2, the newest,
            // has its outgoing path stopped. Node 1's path into node 2 is stopped and then
            // animated, and nodes 3 and up are dimmed.
            if (i == _lastSector - 1)
            {
                MapNodes[i].GetComponent<MapNodeHandler>().StopDots();
            }
            if (i == _lastSector - 2)
            {
                MapNodes[i].GetComponent<MapNodeHandler>().StopDots();
                // StopDots runs first so it removes any earlier blink handlers, and AnimateDots
                // doesn't stack a second set of loops on the same dots.
                MapNodes[i].GetComponent<MapNodeHandler>().AnimateDots();
            }
        }
    }


    // Update is called once per frame
    void Update()
    {

    }

    //
    //  SelectNode
    //
    //  turns on the border for the node, i
    //
    public void SelectNode(int i)
    {
        // Only node i-1 shows its ring and glow; an i of 0 or past the count clears them on every
        // node.
        for (int x = 0; x < MapNodes.Count; x++)
        {
            if (x == i - 1)
            {
                MapNodes[x].transform.Find("Ring").gameObject.SetActive(true);
                MapNodes[x].transform.Find("Glow").gameObject.SetActive(true);
            }
            else
            {
                MapNodes[x].transform.Find("Ring").gameObject.SetActive(false);
                MapNodes[x].transform.Find("Glow").gameObject.SetActive(false);
            }
        }
    }

    //
    //  UnlockMap
    //
    //  unlocks the rest of the world
    //
    public void UnlockMap()
    {
        SagaMapManager.Instance.UnlockSectors();
        SagaMapManager.Instance.SaveSectors();
        // Reloading the scene reruns Start and afterStart, which redraw every node from the saved
        // sector data; ResetMap relies on the same step.
        SceneManager.LoadScene("MapScreen");
    }

    public void ResetMap()
    {
        SagaMapManager.Instance.ResetSectors();
        SagaMapManager.Instance.SaveSectors();
        SceneManager.LoadScene("MapScreen");
    }
}
