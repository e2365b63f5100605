/*
 * Calls PreloadAssets on every active IPreloadable component on this object and its children.
 */
using System.Collections.Generic;
using UnityEngine;

public class PreloadInterface : MonoBehaviour
{
	public List<string> PreloadFolders = new List<string>();
	public List<string> PreloadSprites = new List<string>();


	// Use this for initialization
	void Awake ()
	{
	}

	public void LoadAssetsFromBehaviours()
	{
		IPreloadable [] preloadables = gameObject.GetComponentsInChildren<IPreloadable>();
		
		foreach ( IPreloadable preload in preloadables )
		{
			Debug.Log("Preload " + preload);
			preload.PreloadAssets();
		}

	}
}
