/*
 * Animates the main menu's entrance, all started from Awake. The left and right panes slide back
 * in from off-screen, and six character images start at the center, flash from transparent to
 * black to white, then spring out to their laid-out positions. The title scales up from nothing,
 * and each of six menu icons gets a glow copy whose alpha pulses endlessly. Every motion is a
 * LeanTween with a delay of at least 0.3 seconds, so the pieces arrive in a staggered order.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

//
//  MainMenuAnimator.cs
//
//  Handles animation for the main menu
//

public class MainMenuAnimator : MonoBehaviour
{
    //
    //  Awake
    //
    void Awake()
    {
        //fade in on all game objects
        moveChars();
        // Each method records the layout's current positions as end points before displacing the
        // objects, so the records must be taken before anything else moves them.
        movePanes();
        buttonGlows();
    }

    //
    //  Setup
    //
    void Start()
    {

    }

    //
    //  Update
    //
    void Update()
    {
        
    }

    //
    //  buttonGlows
    //
    //  fade in/fade out loop on the icons so they
    //  stand out
    //
    void buttonGlows()
    {
        // Every path here is a fixed child name; if one is renamed, Find returns null and this
        // throws.
        List<GameObject> icons = new List<GameObject>();
        icons.Add(gameObject.transform.Find("Left").Find("Story").gameObject);
        icons.Add(gameObject.transform.Find("Left").Find("Endless").gameObject);
        icons.Add(gameObject.transform.Find("Left").Find("Boss").gameObject);
        icons.Add(gameObject.transform.Find("Right").Find("Tutorial").gameObject);
        icons.Add(gameObject.transform.Find("Right").Find("Achievements").gameObject);
        icons.Add(gameObject.transform.Find("Right").Find("More").gameObject);

        foreach (GameObject icon in icons)
        {
            // The glow is a centered child image with the icon's sprite at native size and a glow
            // material. It starts fully transparent, so it only adds light while its alpha is
            // raised.
            GameObject glow = new GameObject();
            glow.transform.SetParent(icon.gameObject.transform);
            glow.AddComponent<Image>();
            glow.name = "Glow";
            glow.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            glow.GetComponent<Image>().sprite = icon.GetComponent<Image>().sprite; 
            glow.SetScale(1, 1, 1);
            glow.GetComponent<Image>().SetNativeSize();
            glow.GetComponent<Image>().material = AssetManager.Instance.LoadMaterial("Particles/TorriNex/glow");
            glow.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            // Both actions are declared before being assigned so that each lambda can capture the
            // other. Because the variables themselves are captured, each one calls the other's
            // final body. One pulse runs alpha 0 to 0.5 over 2 s and back to 0 over 2 s, then
            // repeats.
            System.Action loopUp = () => { };
            System.Action loopDown = () => { };
            loopUp = () => { LeanTween.alpha(glow.GetComponent<RectTransform>(), 0.5f, 2f).setOnComplete(loopDown); };
            loopDown = () => { LeanTween.alpha(glow.GetComponent<RectTransform>(), 0, 2f).setOnComplete(loopUp); };
            loopUp();
        }
    }

    //
    //  movePanes
    //
    //  slide in the panes
    //
    void movePanes()
    {
        // The laid-out position is saved, the pane is pushed 500 units to the left (the right pane
        // 500 to the right), and it is tweened back over 0.5 s after a 0.3 s delay.
        Transform panel = gameObject.transform.Find("Left");
        Vector2 p1 = panel.GetComponent<RectTransform>().anchoredPosition;
        panel.GetComponent<RectTransform>().anchoredPosition += new Vector2(-500, 0);
        LeanTween.move(panel.GetComponent<RectTransform>(), p1, 0.5f).setDelay(0.3f);

        Transform panel2 = gameObject.transform.Find("Right");
        Vector2 p2 = panel2.GetComponent<RectTransform>().anchoredPosition;
        panel2.GetComponent<RectTransform>().anchoredPosition += new Vector2(500, 0);
        LeanTween.move(panel2.GetComponent<RectTransform>(), p2, 0.5f).setDelay(0.3f);
    }

    //
    //  moveChars
    //
    //  Roll in the characters
    //
    void moveChars()
    {
        List<GameObject> chars = new List<GameObject>();
        chars.Add(gameObject.transform.Find("Center").Find("Ehdi").gameObject);
        chars.Add(gameObject.transform.Find("Center").Find("Raffa").gameObject);
        chars.Add(gameObject.transform.Find("Center").Find("Queen").gameObject);
        chars.Add(gameObject.transform.Find("Center").Find("Lucy").gameObject);
        chars.Add(gameObject.transform.Find("Center").Find("Matta").gameObject);
        chars.Add(gameObject.transform.Find("Center").Find("Ballsy").gameObject);
        List<Vector3> target_ps = new List<Vector3>();
        foreach (GameObject C in chars)
        {
            Vector2 target_p = C.GetComponent<RectTransform>().anchoredPosition;
            target_ps.Add(target_p);
            // Every character starts at anchored position zero, the point its anchors define, and
            // later springs out to the position saved just above.
            C.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            // The float Random.Range returns 0.3 to 0.9, so the delay is 0.6 to 1.2 s. For
            // example, 0.5 gives a delay of 0.8 s: fade to black over 0.8 to 1.0 s, to white over
            // 1.0 to 1.2 s, and the move runs over 0.8 to 1.6 s.
            float delay = Random.Range(0.3f, 0.9f) + 0.3f;

            //suprise glow
            C.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            // The color starts as transparent black, so tweening to black only raises the alpha,
            // and tweening to white then restores the sprite's own colors.
            LeanTween.color(C.GetComponent<RectTransform>(), Color.black, 0.2f).setDelay(delay);
            LeanTween.color(C.GetComponent<RectTransform>(), Color.white, 0.2f).setDelay(delay + 0.2f);

            // UIHover is attached only once the elastic move completes, so it starts on a
            // character already at its final position.
            LeanTween.move(C.GetComponent<RectTransform>(), target_p, 0.8f).setEase(LeanTweenType.easeOutElastic).setDelay(delay).setOnComplete(() => { C.AddComponent<UIHover>(); });
        }

        GameObject logo = gameObject.transform.Find("Center").Find("Title").gameObject;
        // Scaled from zero to full size over 0.8 s after 0.3 s; the elastic ease overshoots before
        // settling.
        logo.SetScale(0, 0, 0);
        LeanTween.scale(logo.GetComponent<RectTransform>(), new Vector3(1, 1, 1), 0.8f).setEase(LeanTweenType.easeOutElastic).setDelay(0.3f);

    }
}
