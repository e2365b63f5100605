// Stand-in for Unity's built-in components: renderers, animator, audio, particles, colliders,
// rigidbody, camera, canvas, meshes. They hold their values and draw nothing; Animator and
// AudioSource remember what was played so the game and a test can read it back. An Animator
// entering a state calls the animation events of that state's clip, as its controller lists them.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        public int sortingOrder;
        public bool receiveShadows;
        public bool useLightProbes;
        public ShadowCastingMode shadowCastingMode;
        public ReflectionProbeUsage reflectionProbeUsage;
        public Material sharedMaterial;
        [NonSerialized] bool _ownMaterial;

        /// <summary>Unity hands out a per-renderer copy of the material on first access.</summary>
        public Material material
        {
            get
            {
                if (!_ownMaterial && sharedMaterial != null) sharedMaterial = new Material(sharedMaterial);
                _ownMaterial = true;
                return sharedMaterial;
            }
            set { sharedMaterial = value; _ownMaterial = true; }
        }

        /// <summary>Seen by the camera: enabled on an active object inside the view of Camera.main.</summary>
        public bool isVisible
        {
            // This stub tests only the transform's position against Camera.main's viewport, unlike
            // Unity. In Unity, a renderer counts as visible when any camera, the scene view's
            // included, sees any part of its bounds.
            get { return enabled && gameObject.activeInHierarchy && Camera.InView(transform.position); }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }
    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
        /// <summary>
        /// Optimize, RecalculateBounds and RecalculateNormals do nothing in this stub, whereas
        /// Unity reorders the mesh data and recomputes the bounds and normals.
        /// </summary>
        public void Optimize() { }
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    /// <summary>A controller state: its clip's events (function, string parameter) at its start,
    /// and the state it exits to after length seconds (none when null).</summary>
    internal class AnimatorStateData
    {
        public List<KeyValuePair<string, string>> events = new List<KeyValuePair<string, string>>();
        public float length;
        public string exit;
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        /// <summary>
        /// In this stub, only the bare state name matches, and the layer index given to
        /// GetCurrentAnimatorStateInfo is ignored. Unity also accepts the "Layer.State" form and
        /// keeps a state per layer.
        /// </summary>
        public bool IsName(string name) { return state == name; }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        /// <summary>The states entered, in order; the last is the current one.</summary>
        [NonSerialized] public List<string> Played = new List<string>();
        [NonSerialized] float _stateTime;
        static readonly List<Animator> _timed = new List<Animator>();

        // Playing the current state again goes on with it; another state (or a given start time)
        // is entered afresh.
        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            bool same = Played.Count > 0 && Played[Played.Count - 1] == stateName;
            if (same && float.IsNegativeInfinity(normalizedTime)) return;
            Played.Add(stateName);
            Enter(stateName);
        }
        public void Stop() { Played.Add(null); }

        /// <summary>
        /// Entering a state of the controller (an enabled Animator on an active object) calls its
        /// clip's animation events on the object's scripts, and a state with an exit goes on to it
        /// after its clip's length.
        /// </summary>
        void Enter(string stateName)
        {
            _stateTime = 0;
            AnimatorStateData state;
            if (runtimeAnimatorController == null || !isActiveAndEnabled || !runtimeAnimatorController.states.TryGetValue(stateName, out state)) return;
            // In this stub, all of the clip's events fire at once on entering the state. Unity
            // fires each event at its own time, as playback reaches it in the clip.
            foreach (KeyValuePair<string, string> e in state.events) gameObject.SendMessage(e.Key, e.Value);
            if (state.exit != null && !_timed.Contains(this)) _timed.Add(this);
        }

        /// <summary>The frame's animation step (after Update): timed states run out into their exits.</summary>
        internal static void Advance(float dt)
        {
            foreach (Animator a in _timed.ToArray())
            {
                AnimatorStateData state = null;
                string current = a.Played.Count > 0 ? a.Played[a.Played.Count - 1] : null;
                if (a.destroyed || a.runtimeAnimatorController == null || current == null || !a.runtimeAnimatorController.states.TryGetValue(current, out state) || state.exit == null)
                {
                    _timed.Remove(a);
                    continue;
                }
                if (!a.isActiveAndEnabled) continue;
                a._stateTime += dt * a.speed;
                if (a._stateTime >= state.length) a.Play(state.exit);
            }
        }

        internal static void ResetAll() { _timed.Clear(); }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { state = Played.Count > 0 ? Played[Played.Count - 1] : null };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        [NonSerialized] bool _playing;
        /// <summary>Every clip played, one-shots included, in order.</summary>
        [NonSerialized] public List<AudioClip> Played = new List<AudioClip>();
        /// <summary>
        /// In this stub, isPlaying stays true until Stop, even for a clip that does not loop. In
        /// Unity, it turns false once a non-looping clip has played to its end.
        /// </summary>
        public bool isPlaying { get { return _playing; } }
        public void Play() { _playing = clip != null; if (clip != null) Played.Add(clip); }
        public void Stop() { _playing = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) Played.Add(clip); }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public class ParticleSystem : Component
    {
        public struct Burst
        {
            public float time; public short minCount, maxCount;
            public Burst(float _time, short _minCount, short _maxCount) { time = _time; minCount = _minCount; maxCount = _maxCount; }
        }
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }
        public struct MinMaxGradient
        {
            public Gradient gradient;
            public MinMaxGradient(Gradient gradient) { this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }
        [Serializable] public class EmissionData { public bool enabled = true; public MinMaxCurve rate = 10f; public Burst[] bursts = new Burst[0]; }
        [Serializable] public class ColorData { public MinMaxGradient color; }
        [Serializable] public class SheetData { public bool enabled; public int numTilesX = 1, numTilesY = 1; }

        public struct EmissionModule
        {
            internal EmissionData d;
            public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
            public MinMaxCurve rate { get { return d.rate; } set { d.rate = value; } }
            public void SetBursts(Burst[] bursts) { d.bursts = bursts; }
        }
        public struct ColorOverLifetimeModule
        {
            internal ColorData d;
            public MinMaxGradient color { get { return d.color; } set { d.color = value; } }
        }
        public struct TextureSheetAnimationModule
        {
            internal SheetData d;
            public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
            public int numTilesX { get { return d.numTilesX; } set { d.numTilesX = value; } }
            public int numTilesY { get { return d.numTilesY; } set { d.numTilesY = value; } }
        }

        public Color startColor = Color.white;
        public float startSize = 1f;
        public float startLifetime = 1f;
        public float startRotation;
        public float duration = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public EmissionData emissionData = new EmissionData();
        public ColorData colorData = new ColorData();
        public SheetData sheetData = new SheetData();
        [NonSerialized] bool _playing, _paused;
        [NonSerialized] internal bool woken;
        [NonSerialized] float _startedAt = -1f;

        public EmissionModule emission { get { return new EmissionModule { d = emissionData }; } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule { d = colorData }; } }
        public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule { d = sheetData }; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            if (!_paused || !_playing) _startedAt = Time.time;
            _playing = true;
            _paused = false;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Play(false);
        }
        public void Pause(bool withChildren)
        {
            _paused = true;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Pause(false);
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            // In this stub, Stop makes IsAlive false at once. Unity's Stop by default only halts
            // emission, and the system stays alive until its existing particles die.
            _playing = false;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Stop(false);
        }
        /// <summary>Alive while emitting, or while its last particles live out their lifetime.</summary>
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            // This stub estimates aliveness from timing: the system is alive for duration plus
            // startLifetime after its last start, or forever when looping. Unity instead checks
            // for actual emission or living particles.
            bool alive = _paused || _playing && (loop || Time.time < _startedAt + duration + startLifetime);
            if (withChildren) foreach (ParticleSystem p in Children()) alive |= p.IsAlive(false);
            return alive;
        }
        IEnumerable<ParticleSystem> Children()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) yield return p;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        [NonSerialized] Bounds _box;
        [NonSerialized] int _boxAt = -1;
        [NonSerialized] Vector2 _boxSize, _boxOffset;

        /// <summary>The world box, worked out again only when a transform above it, its size or its offset changed.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = Size;
                if (_boxAt < 0 || size != _boxSize || offset != _boxOffset || transform.ChangedSince(_boxAt))
                {
                    _box = WorldBox();
                    _boxAt = Transform.clock;
                    _boxSize = size;
                    _boxOffset = offset;
                }
                return _box;
            }
        }
        internal virtual Vector2 Size { get { return Vector2.zero; } }
        protected virtual Bounds WorldBox() { return new Bounds(transform.position, Vector3.zero); }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 Size { get { return size; } }
        /// <summary>The world-space box around the collider's corners, rotated ones too.</summary>
        protected override Bounds WorldBox()
        {
            {
                Vector3 a = transform.TransformPoint(offset - size * 0.5f), b = transform.TransformPoint(offset + size * 0.5f);
                Vector3 c = transform.TransformPoint(offset + new Vector2(size.x, -size.y) * 0.5f), d = transform.TransformPoint(offset + new Vector2(-size.x, size.y) * 0.5f);
                Bounds box = new Bounds();
                box.SetMinMax(new Vector3(Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y))),
                    new Vector3(Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x)), Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y))));
                return box;
            }
        }
    }

    public enum CollisionDetectionMode2D { Discrete = 0 }
    public enum RigidbodyInterpolation2D { None }
    public enum RigidbodySleepMode2D { NeverSleep, StartAwake, StartAsleep }
    [Flags]
    public enum RigidbodyConstraints2D { FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

    /// <summary>A kinematic body as the game uses it: MovePosition moves its object at the physics step.</summary>
    public class Rigidbody2D : Component
    {
        public bool isKinematic;
        public bool useAutoMass;
        public float mass = 1f, drag, angularDrag = 0.05f, gravityScale = 1f;
        public CollisionDetectionMode2D collisionDetectionMode;
        public RigidbodyConstraints2D constraints;
        public RigidbodyInterpolation2D interpolation;
        public RigidbodySleepMode2D sleepMode = RigidbodySleepMode2D.StartAwake;
        [NonSerialized] bool _asleep;

        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        [NonSerialized] Vector2? _moveTo;
        internal static readonly List<Rigidbody2D> moving = new List<Rigidbody2D>();

        /// <summary>As in Unity, the body gets there in the physics step after FixedUpdate; the last call wins.</summary>
        public void MovePosition(Vector2 p) { if (_moveTo == null) moving.Add(this); _moveTo = p; _asleep = false; }
        internal static void ApplyMoves()
        {
            foreach (Rigidbody2D rb in moving) { if (!rb.destroyed) rb.position = rb._moveTo.Value; rb._moveTo = null; }
            moving.Clear();
        }
        public bool IsAwake() { return !_asleep; }
        public bool IsSleeping() { return _asleep; }
        public void Sleep() { _asleep = true; }
        public void WakeUp() { _asleep = false; }
    }

    public enum RenderMode { ScreenSpaceOverlay }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    /// <summary>An orthographic camera: plain arithmetic from world to viewport.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        static Camera _main;

        /// <summary>The enabled camera on the object tagged MainCamera (the last one found is kept).</summary>
        public static Camera main
        {
            get
            {
                if (_main != null && _main.isActiveAndEnabled && _main.gameObject.tag == "MainCamera") return _main;
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                _main = go != null ? go.GetComponent<Camera>() : null;
                return _main;
            }
        }

        float Aspect { get { return (float)Screen.width / Screen.height; } }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            // This stub ignores the camera's rotation and projection mode. For example, with
            // orthographicSize 5, a point 5 units above the camera gives y 1, and z is only the
            // difference in z.
            return new Vector3((p.x - c.x) / (2 * orthographicSize * Aspect) + 0.5f, (p.y - c.y) / (2 * orthographicSize) + 0.5f, p.z - c.z);
        }

        internal static bool InView(Vector3 p)
        {
            Camera cam = main;
            if (cam == null) return false;
            Vector3 v = cam.WorldToViewportPoint(p);
            return v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1;
        }
    }

    public static class Graphics
    {
        /// <summary>The last blit: source, destination, material (nothing is drawn).</summary>
        public static object[] LastBlit;
        /// <summary>
        /// Nothing is copied or drawn here, whereas Unity renders the source into the destination,
        /// through the material's shader when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { LastBlit = new object[] { source, dest, null }; }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { LastBlit = new object[] { source, dest, mat }; }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// This stub does nothing, whereas Unity merges the static meshes under the root into
        /// batches.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
    public enum ReflectionProbeUsage { Off }
}
