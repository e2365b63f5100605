// Stand-in for Unity's player loop: the host entry (EngineHost.Step) advances one frame by a
// given time step: fixed steps, Update, coroutines, the animators' step, LateUpdate, tweens, the
// main camera's OnRenderImage, then the end of the frame (end-of-frame waits, deferred destroys, a
// pending scene load). Nothing reads the wall clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        static List<GameObject> _roots = new List<GameObject>();
        static List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static List<KeyValuePair<Object, float>> _pendingDestroy = new List<KeyValuePair<Object, float>>();
        static string _pendingScene;
        internal static string sceneName = "";

        /// <summary>Exceptions thrown by the game's messages and coroutines, logged as Unity does.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>A fresh engine: no objects, time at 0, Random seeded, PlayerPrefs read again.</summary>
        public static void Reset(int seed = 0)
        {
            foreach (GameObject go in AllObjects())
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            _roots.Clear();
            _behaviours.Clear();
            _pendingDestroy.Clear();
            _pendingScene = null;
            sceneName = "";
            Exceptions.Clear();
            Time.Reset();
            Random.InitState(seed);
            PlayerPrefs.Reload();
            Input.Reset();
            Resources.ClearCache();
            SceneManager.sceneLoaded = null;
            Physics2D.Reset();
            LeanTween.reset();
            DragonBones.WorldClock.reset();
            Animator.ResetAll();
            Advertisements.Advertisement.ResetStandIn();
            GoogleMobileAds.Api.RewardBasedVideoAd.ResetStandIn();
            ChartboostSDK.Chartboost.ResetStandIn();
            AndroidJavaObject.Calls.Clear();
            Application.Reset();
            AudioListener.volume = 1f;
        }

        /// <summary>Advances the game by one frame of dt seconds (scaled by Time.timeScale).</summary>
        public static void Step(float dt)
        {
            // What the host did between frames belongs to the frame before: its destroys are done
            // before this frame's scripts run, as Unity does them before the next frame.
            DestroyDue();
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            float scaled = dt * Time.timeScale;
            Time.frameTime += scaled;
            // Every fixed step owed is run here, with no cap. Unity limits how much fixed time one
            // frame may catch up by Time.maximumDeltaTime.
            while (Time.fixedDeltaTime > 0 && Time.fixedTime + Time.fixedDeltaTime <= Time.frameTime + 1e-6f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                RunStarts();
                Broadcast("FixedUpdate");
                Physics2D.Step();
                ResumeWaiting(w => w is WaitForFixedUpdate);
                Time.inFixedStep = false;
            }
            Time.frameDeltaTime = scaled;

            RunStarts();
            Broadcast("Update");
            ResumeWaiting(w => w == null || (w is WaitForSeconds && Time.time >= ((WaitForSeconds)w).seconds) || (w is Coroutine && ((Coroutine)w).done));
            Animator.Advance(Time.deltaTime);
            Broadcast("LateUpdate");
            LeanTween.update();
            RenderImage();
            ResumeWaiting(w => w is WaitForEndOfFrame);
            EndOfFrame();
            Input.EndFrame();
        }

        /// <summary>Advances the game by whole frames until seconds of game time have passed.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0; t < seconds - 1e-6f; t += dt) Step(dt);
        }

        internal static void AddRoot(GameObject go) { if (!_roots.Contains(go)) _roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { _roots.Remove(go); }
        internal static List<GameObject> Roots() { return _roots.Where(r => !r.destroyed).ToList(); }

        /// <summary>Every live object, roots in creation order, each hierarchy depth-first.</summary>
        internal static IEnumerable<GameObject> AllObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject root in _roots.ToList())
                foreach (Transform t in root.transform.Walk(true))
                    if (!t.gameObject.destroyed) all.Add(t.gameObject);
            return all;
        }

        internal static void Register(Component c)
        {
            WakeParticles(c.gameObject);
            if (c is Collider2D) Physics2D.Add((Collider2D)c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            _behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) Activate(mb);
        }

        /// <summary>Brings a cloned hierarchy to life: Awake and OnEnable for its active behaviours.</summary>
        internal static void GoLive(GameObject root)
        {
            List<GameObject> all = root.transform.Walk(true).Select(t => t.gameObject).ToList();
            foreach (GameObject go in all) go.isTemplate = false;
            AddRoot(root);
            foreach (GameObject go in all) _behaviours.AddRange(go.components.OfType<MonoBehaviour>());
            foreach (GameObject go in all) foreach (Collider2D c in go.components.OfType<Collider2D>()) Physics2D.Add(c);
            foreach (Behaviour b in root.ActiveBehaviours()) if (b is MonoBehaviour) Activate((MonoBehaviour)b);
            WakeParticles(root);
        }

        /// <summary>Particle systems set to play on awake start when their object first becomes active.</summary>
        static void WakeParticles(GameObject go)
        {
            foreach (ParticleSystem p in go.GetComponentsInChildren<ParticleSystem>())
                if (p.playOnAwake && !p.woken) { p.woken = true; p.Play(false); }
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        internal static void UpdateActivation(GameObject go, List<Behaviour> before)
        {
            List<Behaviour> after = go.ActiveBehaviours();
            foreach (Behaviour b in before.Where(b => !after.Contains(b)))
            {
                MonoBehaviour mb = b as MonoBehaviour;
                if (mb == null) continue;
                if (mb.enabled) Call(mb, "OnDisable");
                mb.StopAllCoroutines();
            }
            foreach (Behaviour b in after.Where(b => !before.Contains(b)))
                if (b is MonoBehaviour) Activate((MonoBehaviour)b);
            if (go.alive) WakeParticles(go);
        }

        static void Call(MonoBehaviour mb, string message)
        {
            try { mb.Message(message, null, false); }
            catch (Exception e) { LogException(e); }
        }

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in _behaviours.ToList())
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in _behaviours.ToList())
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled && mb.HasMessage(message)) Call(mb, message);
        }

        /// <summary>
        /// The main camera's image, once a frame: OnRenderImage(source, destination) of each enabled
        /// script on the object tagged MainCamera, chained, the last one writing to the screen (null).
        /// </summary>
        static void RenderImage()
        {
            // Only the main camera gets image effects in this stub, whereas Unity calls
            // OnRenderImage on the scripts of every camera that renders.
            Camera cam = Camera.main;
            if (cam == null || !cam.isActiveAndEnabled) return;
            List<MonoBehaviour> effects = cam.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled && OnRenderImage(m) != null).ToList();
            RenderTexture source = new RenderTexture();
            for (int i = 0; i < effects.Count; i++)
            {
                RenderTexture destination = i < effects.Count - 1 ? new RenderTexture() : null;
                try { OnRenderImage(effects[i]).Invoke(effects[i], new object[] { source, destination }); }
                catch (TargetInvocationException e) { LogException(e.InnerException); }
                source = destination;
            }
        }

        static MethodInfo OnRenderImage(MonoBehaviour mb)
        {
            return mb.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>Runs a coroutine until its next yield and records what it waits for.</summary>
        internal static void Resume(Coroutine c)
        {
            try
            {
                while (!c.done && c.stack.Count > 0)
                {
                    IEnumerator top = c.stack.Peek();
                    if (!top.MoveNext()) { c.stack.Pop(); continue; }
                    object y = top.Current;
                    if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
                    if (y is WaitForSeconds) y = new WaitForSeconds(Time.time + ((WaitForSeconds)y).seconds);
                    if (y is Coroutine && ((Coroutine)y).done) continue;
                    c.wait = y;
                    c.frame = Time.frameCount;
                    return;
                }
            }
            catch (Exception e) { LogException(e); }
            c.done = true;
            c.owner.coroutines.Remove(c);
        }

        static void ResumeWaiting(Func<object, bool> ready)
        {
            foreach (MonoBehaviour mb in _behaviours.ToList())
                foreach (Coroutine c in mb.coroutines.ToList())
                {
                    bool yieldedThisFrame = c.wait == null && c.frame == Time.frameCount;
                    if (!c.done && !mb.destroyed && ready(c.wait) && !yieldedThisFrame) Resume(c);
                }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            _pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void DestroyDue()
        {
            foreach (KeyValuePair<Object, float> d in _pendingDestroy.Where(d => d.Value <= Time.time + 1e-6f).ToList())
            {
                _pendingDestroy.Remove(d);
                if (d.Key) DestroyNow(d.Key);
            }
        }

        static void EndOfFrame()
        {
            // In this stub, deferred destroys happen after OnRenderImage and the end-of-frame
            // coroutines. Unity carries out destroys due this frame after the Update loop but
            // before rendering.
            DestroyDue();
            if (_pendingScene != null)
            {
                string name = _pendingScene;
                _pendingScene = null;
                foreach (GameObject root in Roots()) if (!root.keepOnLoad) DestroyNow(root);
                sceneName = name;
                if (SceneManager.sceneLoaded != null) SceneManager.sceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
            }
        }

        internal static void LoadScene(string name) { _pendingScene = name; }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null && go.isTemplate) { Debug.LogError("Destroying assets is not permitted: " + go.name); return; }
            if (go != null)
            {
                List<Transform> all = go.transform.Walk(true).ToList();
                foreach (Behaviour b in go.ActiveBehaviours())
                    if (b is MonoBehaviour && b.enabled) Call((MonoBehaviour)b, "OnDisable");
                foreach (MonoBehaviour mb in all.SelectMany(t => t.gameObject.components).OfType<MonoBehaviour>())
                    if (mb.awoken) Call(mb, "OnDestroy");
                if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
                else RemoveRoot(go);
                foreach (Transform t in all)
                {
                    t.gameObject.destroyed = true;
                    foreach (Component c in t.gameObject.components) Kill(c);
                }
            }
            else if (comp != null)
            {
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null && mb.isActiveAndEnabled) Call(mb, "OnDisable");
                if (mb != null && mb.awoken) Call(mb, "OnDestroy");
                comp.gameObject.components.Remove(comp);
                Kill(comp);
            }
            else obj.destroyed = true;
        }

        static void Kill(Component c)
        {
            c.destroyed = true;
            if (c is Collider2D) Physics2D.Remove((Collider2D)c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            mb.StopAllCoroutines();
            _behaviours.Remove(mb);
        }
    }

    /// <summary>Instantiate: a deep copy of a GameObject hierarchy with references re-pointed.</summary>
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original is Component ? ((Component)original).gameObject : original as GameObject;
            // In this stub, an Object that is neither a GameObject nor a Component comes back as
            // the same instance. Unity's Instantiate makes a copy of it, as it does for a material
            // or a ScriptableObject.
            if (srcRoot == null) return original;
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy = CopyObject(srcRoot, map);
            foreach (KeyValuePair<object, object> pair in map.ToList())
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
            copy.name = srcRoot.name + "(Clone)";
            // The copy is a root, placed where the original stands in the world unless told otherwise.
            copy.transform.localPosition = position ?? srcRoot.transform.position;
            copy.transform.localRotation = rotation ?? srcRoot.transform.rotation;
            copy.transform.localScale = srcRoot.transform.lossyScale;
            EngineHost.GoLive(copy);
            return original is Component ? (Object)map[original] : copy;
        }

        static GameObject CopyObject(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name, true, src.transform is RectTransform);
            map[src] = go;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            go._active = src._active;
            map[src.transform] = go.transform;
            foreach (Component c in src.components.Skip(1))
            {
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = go;
                if (c is Behaviour) ((Behaviour)n).SetEnabledQuiet(((Behaviour)c).enabled);
                go.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform._children)
            {
                GameObject cc = CopyObject(child.gameObject, map);
                cc.transform._parent = go.transform;
                go.transform._children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    // Private fields without [SerializeField] are copied too, unlike Unity's
                    // Instantiate, which copies only serialized fields and leaves the rest at the
                    // new component's initial values.
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly && f.FieldType.IsClass) continue;
                    object v = f.GetValue(src);
                    bool keep;
                    object c = CopyValue(v, f.FieldType, map, out keep);
                    if (!keep) f.SetValue(dst, c);
                }
        }

        /// <summary>Values and Unity objects are copied (re-pointed into the copy); lists, arrays and
        /// [Serializable] classes deeply; anything else keeps the new component's own initial value.</summary>
        static object CopyValue(object v, Type declared, Dictionary<object, object> map, out bool keep)
        {
            keep = false;
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object) { object m; return map.TryGetValue(v, out m) ? m : v; }
            Type type = v.GetType();
            if (type.IsArray)
            {
                Array a = (Array)v;
                Array n = Array.CreateInstance(type.GetElementType(), a.Length);
                bool k;
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), type.GetElementType(), map, out k), i);
                return n;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(type);
                bool k;
                foreach (object e in (IList)v) n.Add(CopyValue(e, type.GetGenericArguments()[0], map, out k));
                return n;
            }
            if ((type.Attributes & TypeAttributes.Serializable) != 0 && !(v is Delegate) && type.Namespace != "System.Collections.Generic")
            {
                object n = Activator.CreateInstance(type, true);
                CopyFields(v, n, type, map);
                return n;
            }
            keep = true;
            return null;
        }
    }
}
