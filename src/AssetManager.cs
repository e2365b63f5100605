using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Caches loaded resources by path. A path that failed to load is cached as null and is not tried
/// again.
/// </summary>
public class AssetManager
{
	private static AssetManager _instance;

	private Dictionary<string, UnityEngine.Object> _resources;

	public AssetManager()
	{
            UnityEngine.Debug.Log("NEW ASSET MANAGER");        
	}

	public static AssetManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new AssetManager();
				_instance.init();
			}
			return _instance;
		}
	}

	public void init()
	{
		_resources = new Dictionary<string, UnityEngine.Object>();
	}

	/// <summary>
	/// Typed loaders share this cache. A path first loaded as a different type comes back from the
	/// typed methods as null through the as cast; materials are kept apart, since a material may
	/// share its path with a prefab.
	/// </summary>
	public UnityEngine.Object Load(string path)
	{
		UnityEngine.Object value = null;
		if (_resources.TryGetValue(path, out value))
		{
			return value;
		}
		value = Resources.Load(path);
		_resources.Add(path, value);
		return value;
	}

	public Sprite LoadSprite(string path)
	{
		UnityEngine.Object value = null;
		if (_resources.TryGetValue(path, out value))
		{
			return value as Sprite;
		}
		value = Resources.Load<Sprite>(path);
		_resources.Add(path, value);
		return value as Sprite;
	}

	public Material LoadMaterial(string path)
	{
		UnityEngine.Object value = null;
		if (_resources.TryGetValue(path + ".mat", out value))
		{
			return value as Material;
		}
		value = Resources.Load<Material>(path);
		_resources.Add(path + ".mat", value);
		return value as Material;
	}

	public Texture LoadTexture(string path)
	{
		UnityEngine.Object value = null;
		if (_resources.TryGetValue(path, out value))
		{
			return value as Texture;
		}
		value = Resources.Load<Texture>(path);
		_resources.Add(path, value);
		return value as Texture;
	}

	public RuntimeAnimatorController LoadRuntimeAnimatorController(string path)
	{
		UnityEngine.Object value = null;
		if (_resources.TryGetValue(path, out value))
		{
			return value as RuntimeAnimatorController;
		}
		value = Resources.Load<RuntimeAnimatorController>(path);
		_resources.Add(path, value);
		return value as RuntimeAnimatorController;
	}
}
