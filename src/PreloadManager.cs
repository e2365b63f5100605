/*
 * Warms up the DragonBones armatures of every object from GameManager.ListAllPreloadables, then
 * hands control to PreloaderFinished. Start clears the armature cache and starts loadRoutine. The
 * routine builds each distinct armature path once, parks it under the loading-screen holder, and
 * yields two frames after each object. It then clears the cache again, destroys the listed objects
 * and calls StartGame. PreloaderFinished must sit on this same GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PreloadManager : MonoBehaviour
{
	public List<GameObject> PreloadObjects;
	// Use this for initialization
	void Awake ()
	{
	}

	void Start ()
	{
		PreloadObjects = GameManager.Instance.ListAllPreloadables ();
		DragonBonesFactory.Instance.ClearArmatureCache ();
		StartCoroutine (loadRoutine ());
	}

	IEnumerator loadRoutine ()
	{
		List<string> builtPaths = new List<string> ();
		yield return new WaitForEndOfFrame ();

		{
			// The holder is hidden before the armatures are parented under it, so the built
			// displays never show.
			SpriteManager.Instance.LoadingScreenHolder.SetActive (false);
			foreach (GameObject go in PreloadObjects)
			{
				string dbLoad = "";
				
				foreach (DragonBonesSprite db in go.GetComponentsInChildren<DragonBonesSprite>())
				{
					// The builtPaths list dedupes by DragonBonesPath across all objects, so a shared
					// armature is built only once.
					if (!builtPaths.Contains (db.DragonBonesPath))
					{
						builtPaths.Add (db.DragonBonesPath);
						
						GameObject armatureObject = (DragonBonesFactory.Instance.CreateArmature (db.DragonBonesPath).getDisplay () as DragonBones.UnityArmatureDisplay).Display as GameObject;
						armatureObject.gameObject.name = armatureObject.gameObject.name.Replace ("(Clone)", "");
						armatureObject.gameObject.transform.SetParent (SpriteManager.Instance.LoadingScreenHolder.transform);
						// Moves each built armature to x = -1000, which keeps it out of the play
						// area.
						GOMacros.SetPosition (armatureObject.gameObject, -1000, 0, 0);
						dbLoad += armatureObject.gameObject.name + "_";
					}
				}
				// Each object gets two frames, which spreads the build work across frames.
				yield return new WaitForEndOfFrame ();
				yield return new WaitForEndOfFrame ();
			}
		}

		DragonBonesFactory.Instance.ClearArmatureCache ();

		// The copies from ListAllPreloadables belong to this warm-up, which removes them.
		foreach (GameObject go in PreloadObjects)
			Destroy (go);
		
		yield return new WaitForEndOfFrame ();
		// Runs a frame after the destroys so the removed objects are gone before the game starts.
		GetComponent<PreloaderFinished> ().StartGame ();
		yield break;
	}

}
