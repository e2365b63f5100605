/*
 * Keeps one lazily created shared factory that, for each resource path, loads the skeleton JSON
 * and the texture with its atlas JSON, parses them, and registers them with a UnityFactory under
 * that path. The parsed skeleton data is cached by path, so later requests for the same path skip
 * loading and parsing. Every armature built is posed once and added to the global WorldClock.
 * RemoveArmature only takes it off that clock.
 */
using System.IO;
using System.Collections.Generic;
using DragonBones;
using DragonBones.Textures;
using Com.Viperstudio.Utils;
using UnityEngine;


public class DragonBonesFactory {
	static private DragonBonesFactory _instance;
	public static DragonBonesFactory Instance {
		get { 
			if (_instance == null) {
				_instance = new DragonBonesFactory();
				_instance.init ();	
			}
			return _instance; 
		}
	}

	private UnityFactory _factory;
	private Dictionary<string,DragonBonesData> _factoryData;

	public void init(){
		Debug.Log ("NEW FACTORY");
		_factory = new UnityFactory();
		_factoryData = new Dictionary<string, DragonBonesData> ();
	}

	public void ClearArmatureCache(){
		_factoryData.Clear ();
	}
		
	//builds sprites based on a json file and texture png file in ../Resources/path/skelton and ../Resources/path/texture
	public Armature CreateArmature(string path){
		DragonBonesData rDragonBonesData = null;
		// On a miss TryGetValue leaves the variable null, and that null is what triggers the load
		// branch below.
		_factoryData.TryGetValue(path, out rDragonBonesData);
		if (rDragonBonesData == null) {		
			TextAsset ta = Resources.Load (path+"/skeleton", typeof(TextAsset)) as TextAsset;
			TextReader textAsset = new System.IO.StringReader(ta.text);
			Dictionary<string,object>dictAsset = Json.Deserialize(textAsset) as Dictionary<string,object>;
			DragonBonesData dragonBonesData = ObjectDataParser.ParseSkeletonData(dictAsset);
			// The texture and its atlas JSON share the resource name "texture". The type requested
			// on each load tells the image from the text asset.
			Texture textureAsset = AssetManager.Instance.LoadTexture (path + "/texture");
			ta = Resources.Load (path+"/texture", typeof(TextAsset)) as TextAsset;
			textAsset = new System.IO.StringReader(ta.text );
			Dictionary<string,object> atlasAsset = Json.Deserialize(textAsset) as Dictionary<string,object>;
			DragonBones.TextureAtlasData textureAtlasData = AtlasDataParser.ParseAtlasData(atlasAsset);
			TextureAtlas textureAtlas = new TextureAtlas(textureAsset, textureAtlasData);
			_factory.addDragonBonesData(dragonBonesData, path);
			_factory.addTextureAtlas(textureAtlas, path); 
			rDragonBonesData = dragonBonesData;
			// Only the path dictionary is emptied by ClearArmatureCache. Data already added to
			// _factory under this path stays there.
			_factoryData[path] = dragonBonesData;
		}
		// Only the first armature in the skeleton is built. A file with several armatures yields
		// only armatureDataList[0].
		Armature _dbArmature = _factory.buildArmature (rDragonBonesData.armatureDataList[0].name, path);
		// Zero elapsed time applies the armature's state before it joins the clock.
		_dbArmature.advanceTime (0);
		DragonBones.WorldClock.clock.add(_dbArmature ); 
		return _dbArmature;
	}

	public void RemoveArmature(string path, Armature armature){
		DragonBones.WorldClock.clock.remove (armature);
	}
}
