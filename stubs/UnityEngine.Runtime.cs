// Stand-in for Unity's runtime services: Time (following EngineHost's frames), Debug (to the
// console), PlayerPrefs (in a file), Application, Screen, Input (state the host sets) and the
// Android share intent (AndroidJavaClass/Object keep what they were asked).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static float frameTime, fixedTime, frameDeltaTime;
        internal static bool inFixedStep;
        static float _fixedDeltaTime = 0.02f;

        public static float time { get { return inFixedStep ? fixedTime : frameTime; } }
        public static float deltaTime { get { return inFixedStep ? _fixedDeltaTime : frameDeltaTime; } }
        public static float fixedDeltaTime { get { return _fixedDeltaTime; } set { _fixedDeltaTime = value; } }
        public static float timeScale { get; set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            frameTime = fixedTime = frameDeltaTime = 0;
            inFixedStep = false;
            _fixedDeltaTime = 0.02f;
            timeScale = 1f;
            unscaledDeltaTime = unscaledTime = 0;
            frameCount = 0;
        }

        static Time() { Reset(); }
    }

    public static class Debug
    {
        /// <summary>Set false to keep the console quiet (the log lines are still counted).</summary>
        public static bool Echo = true;
        public static readonly List<string> Lines = new List<string>();

        static void Write(string kind, object message)
        {
            string line = kind + (message == null ? "Null" : message.ToString());
            Lines.Add(line);
            if (Lines.Count > 10000) Lines.RemoveRange(0, 5000);
            if (Echo) Console.WriteLine(line);
        }
        public static void Log(object message) { Write("", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        /// <summary>
        /// DrawLine and the DrawRay overloads draw nothing here, unlike Unity, which shows these
        /// lines in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    /// <summary>
    /// An int, a float and a string per key (each type kept apart, so GetInt and GetString of one
    /// key do not meet), in PlayerPrefs.json. Save writes the file and the next start reads it. The
    /// folder is PLAYERPREFS_DIR when set, else the user's local data folder.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;

        static string FilePath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("PLAYERPREFS_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityPlayerPrefs");
                return Path.Combine(dir, "PlayerPrefs.json");
            }
        }

        /// <summary>Drops what is held and reads the file again, as a new start would.</summary>
        public static void Reload()
        {
            _values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            foreach (KeyValuePair<string, JsonElement> e in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
                _values[e.Key] = e.Key[0] == 'i' ? e.Value.GetInt32() : e.Key[0] == 'f' ? e.Value.GetSingle() : (object)e.Value.GetString();
        }

        static Dictionary<string, object> Values { get { if (_values == null) Reload(); return _values; } }

        static T Get<T>(string prefix, string key, T defaultValue)
        {
            object v;
            return Values.TryGetValue(prefix + key, out v) ? (T)v : defaultValue;
        }
        public static int GetInt(string key, int defaultValue) { return Get("i:", key, defaultValue); }
        public static float GetFloat(string key, float defaultValue) { return Get("f:", key, defaultValue); }
        public static string GetString(string key, string defaultValue) { return Get("s:", key, defaultValue); }
        public static void SetInt(string key, int value) { Values["i:" + key] = value; }
        public static void SetFloat(string key, float value) { Values["f:" + key] = value; }
        public static void SetString(string key, string value) { Values["s:" + key] = value; }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public static class Application
    {
        /// <summary>
        /// This is fixed to false here, where Unity gives true when running inside the editor;
        /// isMobilePlatform likewise stays false where Unity would report a phone.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static int targetFrameRate { get; set; }
        /// <summary>The URLs the game asked to open; nothing is opened.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
        public static void OpenURL(string url) { OpenedURLs.Add(url); }
        internal static void Reset() { OpenedURLs.Clear(); targetFrameRate = -1; }
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; set; }
        /// <summary>
        /// The new size applies at once here, and preferredRefreshRate is ignored; in Unity a
        /// resolution change takes effect only after the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
        static Screen() { width = 1280; height = 720; }
    }

    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        A = 97, D = 100, S = 115, W = 119,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input read from state that the host sets; a press counts as "down" in its first frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _prevKeys = new HashSet<KeyCode>();
        static readonly bool[] _mouse = new bool[3], _prevMouse = new bool[3];
        static Touch[] _touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get { return _touches; } }
        public static int touchCount { get { return _touches.Length; } }

        public static void SetKey(KeyCode key, bool down) { if (down) _keys.Add(key); else _keys.Remove(key); }
        public static void SetMouseButton(int button, bool down) { _mouse[button] = down; }
        public static void SetTouches(params Touch[] touches) { _touches = touches; }

        static KeyCode Code(string name)
        {
            switch (name)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "space": return KeyCode.Space;
                case "escape": return KeyCode.Escape;
                case "return": return KeyCode.Return;
            }
            KeyCode k;
            // A name that is neither in the table above nor a KeyCode member becomes KeyCode.None,
            // so the string lookups give false, where Unity throws an ArgumentException for an
            // unknown key name.
            return Enum.TryParse(name, true, out k) ? k : KeyCode.None;
        }

        public static bool GetKey(KeyCode key) { return _keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _keys.Contains(key) && !_prevKeys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !_keys.Contains(key) && _prevKeys.Contains(key); }
        public static bool GetKey(string name) { return GetKey(Code(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(Code(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(Code(name)); }
        public static bool GetMouseButton(int button) { return _mouse[button]; }
        public static bool GetMouseButtonDown(int button) { return _mouse[button] && !_prevMouse[button]; }
        public static bool GetMouseButtonUp(int button) { return !_mouse[button] && _prevMouse[button]; }

        internal static void EndFrame()
        {
            _prevKeys.Clear();
            _prevKeys.UnionWith(_keys);
            Array.Copy(_mouse, _prevMouse, 3);
        }

        internal static void Reset()
        {
            _keys.Clear();
            _prevKeys.Clear();
            Array.Clear(_mouse, 0, 3);
            Array.Clear(_prevMouse, 0, 3);
            _touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }

    /// <summary>Stand-in for Android's Java bridge: keeps every call made, runs nothing.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public static readonly List<string> Calls = new List<string>();
        public readonly string className;
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Calls.Add("new " + className + "(" + string.Join(", ", args) + ")");
        }
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Calls.Add(className + "." + fieldName);
            return typeof(FieldType) == typeof(AndroidJavaObject) ? (FieldType)(object)new AndroidJavaObject(className + "." + fieldName) : default(FieldType);
        }
        public void Call(string methodName, params object[] args) { Call<object>(methodName, args); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            Calls.Add(className + "." + methodName + "(" + string.Join(", ", args) + ")");
            return typeof(ReturnType) == typeof(AndroidJavaObject) ? (ReturnType)(object)new AndroidJavaObject(className + "." + methodName) : default(ReturnType);
        }
        /// <summary>
        /// This does nothing here; Unity's Dispose releases the Java reference the object holds.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
