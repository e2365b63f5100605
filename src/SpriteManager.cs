using UnityEngine;

/// <summary>
/// Owns the loading screen's holder, where PreloadManager parks its warm-up armatures.
/// </summary>
public class SpriteManager
{
    public GameObject LoadingScreenHolder;

    public static SpriteManager Instance
    {
        get { throw new System.NotImplementedException(); }
    }
}
