using UnityEngine;

/// <summary>
/// Owns the loading screen's holder, where PreloadManager parks its warm-up armatures. The holder
/// belongs to the current scene, so a new one is made when the last went with its scene.
/// </summary>
public class SpriteManager
{
    private static SpriteManager _instance;

    public GameObject LoadingScreenHolder;

    public static SpriteManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SpriteManager();
            }
            if (_instance.LoadingScreenHolder == null)
            {
                _instance.LoadingScreenHolder = new GameObject("LoadingScreenHolder");
            }
            return _instance;
        }
    }
}
