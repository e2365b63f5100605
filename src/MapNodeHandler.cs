using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//
//  MapNodeHandler.cs
//
//  Handles a single node to spawn a network of nodes to follow
//  one after the other to make a line.
//
public class MapNodeHandler : MonoBehaviour
{
    public MapNodeHandler PrevNode;
    public MapNodeHandler NextNode;
    public GameObject NextDots;

    private Sprite _inactiveDot;
    private Sprite _activeDot;

    // Use this for initialization
    void Start()
    {
        _inactiveDot = Resources.Load<Sprite>("UI/Map/asset_tube_glow_off");
        _activeDot = Resources.Load<Sprite>("UI/Map/asset_tube_glow_on");
    }

    // Update is called once per frame
    void Update()
    {

    }

    //
    //  createDots
    //
    //  creates dot gameobjects that will mark a path from one node, A, to the
    //  next node, B, in a bezeir curve
    // 
    void createDots()
    {
        GameObject ourNode = gameObject;
        GameObject nextNode = NextNode.gameObject;

        Vector2 p0 = ourNode.GetComponent<RectTransform>().anchoredPosition;
        Vector2 p2 = nextNode.GetComponent<RectTransform>().anchoredPosition;
        // Number of dots grows with distance, about one per 90 units plus one; e.g. a 200-unit gap
        // gives ceil(2.22) + 1 = 4 dots.
        float dist = Mathf.Sqrt(Mathf.Pow(p0.y - p2.y, 2) + Mathf.Pow(p0.x - p2.x, 2));
        int dots = Mathf.CeilToInt(dist / 90.0f) + 1;
        Vector2 last_p0 = p0;
        for (int i = 0; i < dots; i++)
        {
            //dot game object
            GameObject dotObj = (GameObject)Instantiate(Resources.Load("UI/MapNodeDot"), Vector3.zero, new Quaternion());
            RectTransform dot = dotObj.GetComponent<RectTransform>();
            // Dots go under the node's parent, not the node, so they are siblings laid out in the
            // same space.
            dot.SetParent(gameObject.transform.parent);
            dot.localScale = new Vector3(1, 1, 1);

            //position
            float t = ((float)1 / dots) * i;
            Vector2 p1 = getBezierLine(t, p0, p2);
            dot.anchoredPosition = p1;
            // Each dot faces along the segment from the previous point; the first one compares
            // against itself and gets angle 0.
            float angle = Mathf.Atan2(p1.y - last_p0.y, p1.x - last_p0.x) * Mathf.Rad2Deg;
            dot.localEulerAngles = new Vector3(0, 0, angle);
            last_p0 = p1;

            //animate
            System.Action up = () => { };
            System.Action down = () => { };
            // Each dot waits 0.2 s times its index before pulsing, making a wave along the path;
            // the wait is applied on every up step, not only the first.
            up = () => { LeanTween.scale(dot, new Vector3(2, 2, 2), 0.3f).setDelay(0.2f * i).setOnComplete(down); };
            down = () => { LeanTween.scale(dot, new Vector3(1, 1, 1), 0.3f).setOnComplete(up); };
            up();
        }

        // Moving this node last draws it above the dots just added to the same parent.
        gameObject.transform.SetAsLastSibling();
    }

    //
    //  getBezierLine
    //
    //  Gets the bezier transform between two points
    //
    Vector2 getBezierLine(float t, Vector2 p0, Vector2 p1)
    {
        // Straight-line interpolation: t = 0 gives p0, t = 1 gives p1.
        float u = 1 - t;
        Vector2 p = u * p0;
        p += t * p1;
        return p;
    }

    //
    //  getBezierQuad
    //
    //  Gets the bezier transform between two points and a control point
    //
    Vector2 getBezierQuad(float t, Vector2 p0, Vector2 p1, Vector2 p2)
    {
        float u = 1 - t;
        float uu = u * u;
        float tt = t * t;

        Vector2 p = uu * p0;
        p += 2 * u * t * p1;
        p += tt * p2;
        return p;
    }

    //
    //  getBezierCube
    //
    //  Gets the bezier transform between two points and two control points
    //
    Vector2 getBezierCube(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
    {
        float u = 1 - t;
        float uu = u * u;
        float uuu = uu * u;
        float tt = t * t;
        float ttt = tt * t;

        Vector2 p = uuu * p0;
        p += 3 * uu * t * p1;
        p += 3 * u * tt * p2;
        p += ttt * p3;
        return p;
    }

    //
    //  AnimateDots
    //
    //  Tell all the small dots in the path to this node to go into
    //  look alive mode
    //
    public void AnimateDots()
    {
        // Index 0 is NextDots itself and is skipped, so dot i starts blinking after i seconds and
        // the path lights in sequence.
        Transform[] dots = NextDots.GetComponentsInChildren<Transform>();
        for (int i = 0; i < dots.Length; i++)
        {
            if (dots[i].gameObject != NextDots)
            {
                // Each call adds another MapDotHandler, so calling this twice on the same path
                // runs two blink loops per dot.
                MapDotHandler dotHandler = dots[i].gameObject.AddComponent<MapDotHandler>();
                dotHandler.ActiveDot = _activeDot;
                dotHandler.InactiveDot = _inactiveDot;
                dotHandler.Delay = i * 1.0f;
            }
        }
    }

    //
    //  VisitedDots
    //
    //  Flips switches of the dots to make it look visited
    //
    public void VisitedDots()
    {
        if (NextDots == null)
        {

        }
        else
        {
            Transform[] dots = NextDots.GetComponentsInChildren<Transform>();
            for (int i = 0; i < dots.Length; i++)
            {
                if (dots[i].gameObject != NextDots)
                {
                    // Alternating on and off sprites marks a travelled path without animation.
                    if (i % 2 == 0)
                    {
                        dots[i].gameObject.GetComponent<Image>().sprite = _activeDot;
                    }
                    else
                    {
                        dots[i].gameObject.GetComponent<Image>().sprite = _inactiveDot;
                    }
                }
            }
        }
    }

    //
    //  StopDots
    //
    //  Stops any animation going on with a path so it looks inactive
    //
    public void StopDots()
    {
        if (NextDots == null)
        {

        }
        else
        {
            Transform[] dots = NextDots.GetComponentsInChildren<Transform>();
            for (int i = 0; i < dots.Length; i++)
            {
                if (dots[i].gameObject != NextDots)
                {
                    // AnimateDots' blink loops go, or they would switch the dot on again.
                    foreach (MapDotHandler h in dots[i].gameObject.GetComponents<MapDotHandler>())
                    {
                        h.StopAllCoroutines();
                        Destroy(h);
                    }
                    dots[i].gameObject.GetComponent<Image>().sprite = _inactiveDot;
                }
            }
        }
    }
}
