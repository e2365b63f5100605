// Stand-in for the DragonBones C# runtime for Unity (DragonBones, DragonBones.Textures) and its
// Json reader (Com.Viperstudio.Utils.Json), only the members that src calls. A plain renderer
// stand-in: Json parses real JSON (through System.Text.Json); the skeleton data is read for its
// armature names only; the factory builds an Armature whose display is a GameObject named after
// the armature with a MeshRenderer; animations played are remembered, not drawn; WorldClock
// advances what it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Com.Viperstudio.Utils
{
    public static class Json
    {
        // Objects become Dictionary<string,object>, arrays List<object>, integral numbers long,
        // other numbers double, plus string, bool and null. Malformed JSON throws JsonException.
        public static object Deserialize(TextReader reader)
        {
            JsonDocumentOptions options = new JsonDocumentOptions();
            options.AllowTrailingCommas = true;
            options.CommentHandling = JsonCommentHandling.Skip;
            using (JsonDocument doc = JsonDocument.Parse(reader.ReadToEnd(), options))
            {
                return Convert(doc.RootElement);
            }
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = Convert(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (e.TryGetInt64(out l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}

namespace DragonBones
{
    public class ArmatureData
    {
        public string name;
    }

    public class DragonBonesData
    {
        public string name;
        private readonly List<ArmatureData> _armatureDataList = new List<ArmatureData>();
        public List<ArmatureData> armatureDataList { get { return _armatureDataList; } }
    }

    public class TextureAtlasData
    {
        public string name;
    }

    public static class ObjectDataParser
    {
        // Reads "name" and one ArmatureData (its "name") per entry of the "armature" list.
        public static DragonBonesData ParseSkeletonData(Dictionary<string, object> rawData)
        {
            if (rawData == null) throw new ArgumentNullException("rawData");
            DragonBonesData data = new DragonBonesData();
            object value;
            if (rawData.TryGetValue("name", out value)) data.name = value as string;
            if (rawData.TryGetValue("armature", out value) && value is List<object>)
            {
                foreach (object entry in (List<object>)value)
                {
                    Dictionary<string, object> raw = entry as Dictionary<string, object>;
                    if (raw == null) continue;
                    ArmatureData armature = new ArmatureData();
                    object name;
                    if (raw.TryGetValue("name", out name)) armature.name = name as string;
                    data.armatureDataList.Add(armature);
                }
            }
            return data;
        }
    }

    public interface IAnimatable
    {
        void advanceTime(float passedTime);
    }

    public class AnimationState
    {
        internal AnimationState(string name, float playTimes)
        {
            this.name = name;
            this.playTimes = playTimes;
        }

        public string name { get; private set; }
        public float playTimes { get; private set; }
        // Seconds this animation has been advanced while playing.
        public float currentTime { get; internal set; }
    }

    public class Animation
    {
        public enum AnimationFadeOutMode
        {
            SameLayerAndGroup
        }

        // Read-back of what was played (the game and tests read it).
        public string lastAnimationName { get; private set; }
        public AnimationState lastAnimationState { get; private set; }
        public bool isPlaying { get; private set; }

        public AnimationState gotoAndPlay(string animationName, float fadeInTime = -1, float duration = -1,
            float playTimes = float.NaN, int layer = 0, string group = null,
            AnimationFadeOutMode fadeOutMode = AnimationFadeOutMode.SameLayerAndGroup,
            bool pauseFadeOut = true, bool pauseFadeIn = true)
        {
            lastAnimationName = animationName;
            lastAnimationState = new AnimationState(animationName, playTimes);
            isPlaying = true;
            return lastAnimationState;
        }

        public void stop()
        {
            isPlaying = false;
        }

        internal void advanceTime(float passedTime)
        {
            if (isPlaying && lastAnimationState != null) lastAnimationState.currentTime += passedTime;
        }
    }

    public class UnityArmatureDisplay
    {
        internal UnityArmatureDisplay(UnityEngine.GameObject display)
        {
            Display = display;
        }

        // The armature's GameObject.
        public object Display { get; private set; }
    }

    public class Armature : IAnimatable
    {
        private readonly Animation _animation = new Animation();
        private readonly UnityArmatureDisplay _display;

        internal Armature(string name, UnityArmatureDisplay display)
        {
            this.name = name;
            _display = display;
        }

        public string name { get; private set; }

        public Animation getAnimation() { return _animation; }

        // A UnityArmatureDisplay.
        public object getDisplay() { return _display; }

        public void advanceTime(float passedTime)
        {
            _animation.advanceTime(passedTime);
        }
    }

    public class UnityFactory
    {
        private readonly Dictionary<string, DragonBonesData> _data = new Dictionary<string, DragonBonesData>();
        private readonly Dictionary<string, object> _atlases = new Dictionary<string, object>();

        // Registers under 'name', or the data's own name when none is given.
        public void addDragonBonesData(DragonBonesData data, string name = null)
        {
            if (data == null) throw new ArgumentNullException("data");
            _data[name ?? data.name ?? ""] = data;
        }

        public void addTextureAtlas(object textureAtlas, string name = null)
        {
            if (textureAtlas == null) throw new ArgumentNullException("textureAtlas");
            Textures.TextureAtlas atlas = textureAtlas as Textures.TextureAtlas;
            string key = name ?? (atlas != null && atlas.textureAtlasData != null ? atlas.textureAtlasData.name : null);
            _atlases[key ?? ""] = textureAtlas;
        }

        // Builds the named armature from the named data (or from any registered data when no name
        // is given); null when no such armature is known. Textures and skins are not drawn.
        public Armature buildArmature(string armatureName, string fromDragonBonesDataName = null,
            string fromTextureAtlasName = null, string skinName = null)
        {
            foreach (KeyValuePair<string, DragonBonesData> entry in _data)
            {
                if (fromDragonBonesDataName != null && entry.Key != fromDragonBonesDataName) continue;
                foreach (ArmatureData armatureData in entry.Value.armatureDataList)
                {
                    if (armatureData.name != armatureName) continue;
                    UnityEngine.GameObject go = new UnityEngine.GameObject(armatureName);
                    // The display draws with the atlas material, which the game tints.
                    go.AddComponent<UnityEngine.MeshRenderer>().sharedMaterial = new UnityEngine.Material(new UnityEngine.Shader { name = "Sprites/Default" });
                    return new Armature(armatureName, new UnityArmatureDisplay(go));
                }
            }
            return null;
        }
    }

    public class WorldClock
    {
        private static WorldClock _clock = new WorldClock();
        private readonly List<IAnimatable> _list = new List<IAnimatable>();

        public static WorldClock clock { get { return _clock; } }

        // Engine hook for a fresh start: a new, empty clock.
        public static void reset()
        {
            _clock = new WorldClock();
        }

        // Adding an animatable already held does nothing.
        public void add(IAnimatable animatable)
        {
            if (animatable != null && !_list.Contains(animatable)) _list.Add(animatable);
        }

        public void remove(IAnimatable animatable)
        {
            _list.Remove(animatable);
        }

        public void advanceTime(float passedTime)
        {
            foreach (IAnimatable animatable in _list.ToArray()) animatable.advanceTime(passedTime);
        }

        public int listSize()
        {
            return _list.Count;
        }
    }
}

namespace DragonBones.Textures
{
    public static class AtlasDataParser
    {
        // Keeps the atlas "name"; the regions are not needed by a renderer that draws nothing.
        public static TextureAtlasData ParseAtlasData(Dictionary<string, object> rawData)
        {
            if (rawData == null) throw new ArgumentNullException("rawData");
            TextureAtlasData data = new TextureAtlasData();
            object value;
            if (rawData.TryGetValue("name", out value)) data.name = value as string;
            return data;
        }
    }

    public class TextureAtlas
    {
        internal UnityEngine.Texture texture;
        internal TextureAtlasData textureAtlasData;

        public TextureAtlas(UnityEngine.Texture texture, TextureAtlasData textureAtlasData)
        {
            this.texture = texture;
            this.textureAtlasData = textureAtlasData;
        }
    }
}
