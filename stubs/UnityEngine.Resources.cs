// Stand-in for Unity's asset loading (Resources, LayerMask's names) and asset types. Assets are
// read from the Resources/ folder beside the binaries: a prefab is a JSON template (X.prefab),
// art is a blank placeholder file named like the asset (.png, .wav, .controller, .mat, ...),
// text is a TextAsset (.json, .txt). An animator controller may list its states' animation
// events and exits (see RuntimeAnimatorController.Read). A missing path gives null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class RenderTexture : Texture { }
    public class Sprite : Object
    {
        public Texture2D texture;
        /// <summary>
        /// Every sprite gets a fixed one-unit box centred on the origin, unlike Unity, where a
        /// sprite's bounds follow its size in pixels and its pixels-per-unit setting.
        /// </summary>
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
    }
    public class AudioClip : Object { }
    public class RuntimeAnimatorController : Object
    {
        internal readonly Dictionary<string, AnimatorStateData> states = new Dictionary<string, AnimatorStateData>();

        /// <summary>A blank placeholder has no states; otherwise {"states": {"Name": {"events":
        /// [{"functionName", "stringParameter"}], "length": seconds, "exit": "Other"}}}.</summary>
        internal static RuntimeAnimatorController Read(string text)
        {
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            if (text.Trim() == "") return controller;
            using (JsonDocument doc = JsonDocument.Parse(text))
                foreach (JsonProperty p in doc.RootElement.GetProperty("states").EnumerateObject())
                {
                    AnimatorStateData state = new AnimatorStateData();
                    JsonElement v;
                    if (p.Value.TryGetProperty("events", out v))
                        foreach (JsonElement e in v.EnumerateArray())
                            state.events.Add(new KeyValuePair<string, string>(e.GetProperty("functionName").GetString(),
                                e.TryGetProperty("stringParameter", out v) ? v.GetString() : null));
                    if (p.Value.TryGetProperty("length", out v)) state.length = v.GetSingle();
                    if (p.Value.TryGetProperty("exit", out v)) state.exit = v.GetString();
                    controller.states[p.Name] = state;
                }
            return controller;
        }
    }
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, unlike Unity, whose Shader.Find returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }
    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// The copy takes only the shader, colour, main texture and name, not the values set
        /// through SetFloat or SetTextureOffset, unlike Unity, which copies every property of the
        /// source material.
        /// </summary>
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { textureOffsets[name] = value; }
    }
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public struct LayerMask
    {
        int _mask;
        public int value { get { return _mask; } set { _mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask._mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m._mask = intVal; return m; }

        static Dictionary<string, int> _layers;
        /// <summary>Layer numbers from the project's settings file ProjectSettings/Layers.txt.</summary>
        public static int NameToLayer(string layerName)
        {
            if (_layers == null)
            {
                _layers = new Dictionary<string, int>();
                foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.txt")))
                {
                    string[] p = line.Split(new[] { ' ' }, 2);
                    if (p.Length == 2) _layers[p[1].Trim()] = int.Parse(p[0]);
                }
            }
            int n;
            return _layers.TryGetValue(layerName, out n) ? n : -1;
        }
        public static string LayerToName(int layer)
        {
            NameToLayer("");
            return _layers.Where(e => e.Value == layer).Select(e => e.Key).FirstOrDefault() ?? "";
        }
        /// <summary>
        /// A name that is not a layer gives -1, and 1 &lt;&lt; -1 shifts by 31, so an unknown name
        /// sets the sign bit and makes the mask negative, unlike Unity, which leaves unknown names
        /// out of the mask.
        /// </summary>
        public static int GetMask(params string[] layerNames) { return layerNames.Aggregate(0, (m, n) => m | 1 << NameToLayer(n)); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        internal static void ClearCache() { _cache.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(path);
            foreach (string file in Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem)
                         .OrderBy(f => f.EndsWith(".prefab") ? 0 : 1).ThenBy(f => f, StringComparer.Ordinal))
            {
                Object asset = LoadFile(file, systemTypeInstance);
                if (asset != null) return asset;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string full = Path.Combine(Root, path);
            List<T> found = new List<T>();
            if (Directory.Exists(full))
                foreach (string file in Directory.GetFiles(full).OrderBy(f => f))
                {
                    Object a = LoadFile(file, typeof(T));
                    if (a != null) found.Add((T)a);
                }
            string sheet = full + ".sprites";
            // Sprites listed in a .sprites file get only a name and no texture, unlike Unity,
            // where each sprite cut from a sheet refers to the sheet's texture.
            if (typeof(T).IsAssignableFrom(typeof(Sprite)) && File.Exists(sheet))
                foreach (string n in File.ReadAllLines(sheet).Where(l => l.Trim() != ""))
                    found.Add((T)(Object)new Sprite { name = n.Trim() });
            else if (found.Count == 0)
            {
                Object one = Load(path, typeof(T));
                if (one != null) found.Add((T)one);
            }
            return found.ToArray();
        }

        static Object LoadFile(string file, Type type)
        {
            string key = file + "|" + type.Name;
            Object asset;
            if (_cache.TryGetValue(key, out asset)) return asset;
            // Assets are built from the extension alone: image files give blank textures or
            // sprites, and every material gets the Sprites/Default shader and white colour, unlike
            // Unity, whose assets carry the data imported from the file.
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            asset = null;
            if (ext == ".prefab") asset = PrefabReader.Read(File.ReadAllText(file));
            else if (ext == ".png" || ext == ".jpg" || ext == ".psd")
                asset = type == typeof(Sprite) ? (Object)new Sprite { texture = new Texture2D { name = name } } : new Texture2D();
            else if (ext == ".wav" || ext == ".ogg" || ext == ".mp3") asset = new AudioClip { name = name };
            else if (ext == ".controller") asset = RuntimeAnimatorController.Read(File.ReadAllText(file));
            else if (ext == ".mat") asset = new Material(new Shader { name = "Sprites/Default" }) { name = name };
            else if (ext == ".shader") asset = new Shader { name = name };
            else if (ext == ".txt" || ext == ".json" || ext == ".bytes") asset = new TextAsset { name = name, text = File.ReadAllText(file) };
            if (asset != null && !type.IsInstanceOfType(asset)) asset = null;
            if (asset != null) asset.name = name;
            _cache[key] = asset;
            return asset;
        }
    }

    /// <summary>
    /// Reads a prefab template: {"name", "tag", "layer" (name or number), "active", "rect",
    /// "position", "rotation" (z degrees), "scale", "components": [{"type": T, field: value, ...}],
    /// "children": [...]}. A field value "#a/b" names an object of this prefab by path (component
    /// fields take that object's component), "res:Path" a Resources asset.
    /// </summary>
    static class PrefabReader
    {
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static GameObject Read(string json)
        {
            List<Action> links = new List<Action>();
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                GameObject root = Build(doc.RootElement, null, links);
                foreach (Action link in links) link();
                return root;
            }
        }

        static GameObject Build(JsonElement e, GameObject root, List<Action> links)
        {
            JsonElement v;
            GameObject go = new GameObject(Str(e, "name", "GameObject"), true, e.TryGetProperty("rect", out v) && v.GetBoolean());
            if (root == null) root = go;
            if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
            if (e.TryGetProperty("layer", out v)) go.layer = v.ValueKind == JsonValueKind.Number ? v.GetInt32() : LayerMask.NameToLayer(v.GetString());
            if (e.TryGetProperty("active", out v)) go._active = v.GetBoolean();
            if (e.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3)Convert(v, typeof(Vector3), root, links);
            if (e.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3)Convert(v, typeof(Vector3), root, links);
            if (e.TryGetProperty("rotation", out v)) go.transform.localEulerAngles = new Vector3(0, 0, v.GetSingle());
            if (e.TryGetProperty("components", out v))
                foreach (JsonElement ce in v.EnumerateArray())
                {
                    Type t = FindType(ce.GetProperty("type").GetString());
                    Component c = t == typeof(Transform) || t == typeof(RectTransform) ? go.transform : go.AddComponent(t);
                    foreach (JsonProperty p in ce.EnumerateObject())
                        if (p.Name == "enabled") ((Behaviour)c).SetEnabledQuiet(p.Value.GetBoolean());
                        else if (p.Name != "type") Set(c, p.Name, p.Value, root, links);
                    EmptyLists(c);
                }
            if (e.TryGetProperty("children", out v))
                foreach (JsonElement ch in v.EnumerateArray())
                {
                    GameObject child = Build(ch, root, links);
                    child.transform._parent = go.transform;
                    go.transform._children.Add(child.transform);
                }
            return go;
        }

        /// <summary>Unity's serializer leaves no serialized list or array field of a prefab's script null.</summary>
        static void EmptyLists(Component c)
        {
            if (!(c is MonoBehaviour)) return;
            for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Members | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && f.GetValue(c) == null
                        && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                        f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
        }

        static string Str(JsonElement e, string key, string def)
        {
            JsonElement v;
            return e.TryGetProperty(key, out v) ? v.GetString() : def;
        }

        internal static Type FindType(string name)
        {
            Type t;
            if (_types.TryGetValue(name, out t)) return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (string prefix in new[] { "", "UnityEngine.", "UnityEngine.UI.", "UnityEngine.EventSystems." })
                    if ((t = a.GetType(prefix + name)) != null) return _types[name] = t;
            throw new InvalidOperationException("Unknown component type in prefab: " + name);
        }

        static void Set(object target, string member, JsonElement value, GameObject root, List<Action> links)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(member, Members | BindingFlags.DeclaredOnly);
                if (f != null) { Assign(value, f.FieldType, root, links, x => f.SetValue(target, x)); return; }
                PropertyInfo p = t.GetProperty(member, Members | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite) { Assign(value, p.PropertyType, root, links, x => p.SetValue(target, x)); return; }
            }
            throw new InvalidOperationException("No member " + member + " on " + target.GetType().Name);
        }

        /// <summary>References into the prefab are set once the whole prefab is built.</summary>
        static void Assign(JsonElement value, Type type, GameObject root, List<Action> links, Action<object> set)
        {
            if (value.ValueKind == JsonValueKind.String && value.GetString().StartsWith("#")
                || value.ValueKind == JsonValueKind.Array && value.EnumerateArray().Any(x => x.ValueKind == JsonValueKind.String && x.GetString().StartsWith("#")))
            {
                JsonElement copy = value.Clone();
                links.Add(() => set(Convert(copy, type, root, links)));
            }
            else set(Convert(value, type, root, links));
        }

        static object Convert(JsonElement v, Type type, GameObject root, List<Action> links)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (type == typeof(string)) return v.GetString();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt32());
            if (type == typeof(LayerMask)) return (LayerMask)(v.ValueKind == JsonValueKind.Number ? v.GetInt32()
                : v.EnumerateArray().Aggregate(0, (m, n) => m | 1 << LayerMask.NameToLayer(n.GetString())));
            if (type.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), type);
            if (typeof(Object).IsAssignableFrom(type))
            {
                string s = v.GetString();
                if (s.StartsWith("res:")) return Resources.Load(s.Substring(4), type);
                Transform t = s == "#" ? root.transform : root.transform.Find(s.Substring(1));
                if (t == null) throw new InvalidOperationException("No object " + s + " in prefab " + root.name);
                return type == typeof(GameObject) ? t.gameObject : (object)t.gameObject.GetComponent(type);
            }
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type el = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                List<object> items = v.EnumerateArray().Select(x => Convert(x, el, root, links)).ToList();
                if (type.IsArray)
                {
                    Array a = Array.CreateInstance(el, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object o in items) list.Add(o);
                return list;
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                float[] n = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
                if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0);
                if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
            }
            object obj = Activator.CreateInstance(type, true);
            foreach (JsonProperty p in v.EnumerateObject()) Set(obj, p.Name, p.Value, root, links);
            return obj;
        }
    }
}
