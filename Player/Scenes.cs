/*
 * Builds the root GameObjects that a named scene would hold; only "RandomMission" has any, and any
 * other name builds nothing. Root makes each root inactive before adding its components, Child
 * hangs already-built children under a root, and Build activates the roots only at the end, so
 * every object exists before the first Awake runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity's part: the root objects each scene holds (scene files are not written). The host builds
/// them when the scene is loaded. All roots exist before any of their Awake runs, as in a scene.
/// </summary>
public static class Scenes
{
    public static void Build(string scene)
    {
        List<GameObject> roots = new List<GameObject>();
        switch (scene)
        {
            case "RandomMission":
                GameObject cam = Root(roots, "Main Camera", typeof(Camera), typeof(CameraTarget), typeof(RoomManager),
                    typeof(UISceneHandler), typeof(AudioManager), typeof(DragonBonesManager));
                // The tag is set before activation, so lookups by the MainCamera tag (as in
                // CameraParallax.Start) find this object.
                cam.tag = "MainCamera";
                cam.transform.position = new Vector3(0, 0, -10);
                // Left empty: bullets parent their impact effects here and Program counts
                // RoomBehaviour objects under it.
                Root(roots, "GameStage");
                Child(Root(roots, "CanvasBackground", typeof(Canvas)), "Image", typeof(UnityEngine.UI.Image));
                GameObject quad = Child(Root(roots, "Backgrounds"), "roomQuad", typeof(MeshFilter), typeof(MeshRenderer), typeof(QuadTextureParallax));
                quad.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture"));
                Root(roots, "RandomMissionUILoader", typeof(RandomMissionUILoader));
                Root(roots, "Preloader", typeof(PreloadManager), typeof(PreloaderFinished));
                break;
        }
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
    }

    static GameObject Root(List<GameObject> roots, string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        // Kept inactive until Build's final loop, so AddComponent does not run Awake yet.
        go.SetActive(false);
        foreach (Type t in components)
        {
            go.AddComponent(t);
        }
        roots.Add(go);
        return go;
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        // Passing false keeps the child's local transform, so it sits at its parent's origin.
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
