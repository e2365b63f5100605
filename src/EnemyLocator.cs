/*
 * Points an on-screen arrow at the nearest enemy. A coroutine picks, once per second, the
 * Enemy-tagged object closest to the main camera, and Update rotates the arrow toward it and
 * places it on the border of a 768 by 432 area through edgeOfView. The arrow shows only while the
 * target's renderer is not visible and the target is more than 10 units from the camera. With
 * AutoUpdate off, the locator destroys itself once its target is no longer valid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class EnemyLocator : MonoBehaviour {

    public GameObject Camera;
    public GameObject Target;
    public bool AutoUpdate = true;

    private Vector2 _screenArea;

	// Use this for initialization
	void Awake () {
        Camera = GameObject.FindGameObjectWithTag("MainCamera");
        Target = null;

        _screenArea = new Vector2(768.0f, 432.00003f);
    }

    void Start() {
        StartCoroutine(searchTarget());
    }

    IEnumerator searchTarget() {
        while(gameObject != null && AutoUpdate) {
            GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
            // Enemies 999 or more units away are never chosen, and when no enemy qualifies, Target
            // keeps its previous value rather than being cleared.
            float minDist = 999;

            foreach(GameObject go in enemies) {
                float dist = GOMacros.getDistanceTo(go, Camera);
                if(dist < minDist) {
                    Target = go;
                    minDist = dist;
                }
            }
            yield return new WaitForSeconds(1);
        }
    }

    // Update is called once per frame
    void Update () {
        bool validTarget = (Target != null && Target.GetComponent<Entity>() != null && Target.GetComponent<Entity>().enabled);
        if(Camera != null && validTarget) {
            Vector3 angle = gameObject.transform.eulerAngles;
            angle.z = GOMacros.getAngleTo(Camera, Target);
            gameObject.transform.eulerAngles = angle;

            gameObject.GetComponent<RectTransform>().anchoredPosition = edgeOfView(_screenArea, angle.z);
            
            // isVisible is negated because the arrow is needed only while the target's first child
            // renderer is not visible to any camera.
            bool visible = !Target.GetComponentInChildren<Renderer>().isVisible;

            visible = visible && GOMacros.getDistanceTo(Target, Camera) > 10.0f;
            gameObject.GetComponent<Image>().enabled = visible;
        }

        if(AutoUpdate && !validTarget) {
            gameObject.GetComponent<Image>().enabled = false;
        }

        if(!AutoUpdate && !validTarget) {
            Destroy(gameObject);
        }

    }

     
    Vector2 edgeOfView(Vector2 rect, float deg) {
        float PI = Mathf.PI;
        float pi2 = PI * 2.0f;
        float radian = Mathf.Deg2Rad * deg;
        while(radian < -PI) {
            radian += pi2;
        }
        while(radian > PI) {
            radian -= pi2;
        }

        float width = rect.x;
        float height = rect.y;

        // bound is the angle of the area's corner, atan(432/768), about 0.512 rad. It splits the
        // border into right (1), top (4), left (3) and bottom (2) sides.
        float bound = Mathf.Atan2(height, width);
        float tan = Mathf.Tan(radian);


        int state;
        if (radian > -bound && radian <= bound)
            state = 1;
        else if (radian > bound && radian <= PI - bound)
            state = 4;
        else if (radian > PI - bound || radian <= -(PI - bound))
            state = 3;
        else
            state = 2;

        Vector2 result = Vector2.zero;
        float sx = 1.0f;
        float sy = -1.0f;
        switch (state)
        {
            case 1:
                sy = 1.0f;
                break;
            case 2:
                sx = -1.0f;
                break;
            case 3:
                sx = -1.0f;
                break;
            case 4:
                sy = 1.0f;
                break;
        }
        // On the left and right edges, x is fixed at ±384 and y follows the tangent. On the top
        // and bottom edges, y is ±216 and x is 216 / tan. For example, 0° gives (384, 0), and -60°
        // gives about (124.7, -216).
        if (state == 1 || state == 3)
        {
            result.x += sx * (width / 2);
            result.y += sy * (width / 2) * tan;
        }
        else
        {
            result.x += sx * (height / (2 * tan));
            result.y += sy * (height / 2);
        }

        return result;
    }
}
