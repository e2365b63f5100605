// Stand-in for the LeanTween tweening library (dentedpixel, global namespace): LeanTween,
// LTDescr and LeanTweenType, only the members that src calls. Tweens are real: the engine's
// frame loop calls LeanTween.update() once per frame (after LateUpdate) with Time.deltaTime
// already set, and every tween advances by that scaled time, waits out its delay, reads its
// start value when it starts (after the delay), applies its ease and calls its onComplete at the
// end. A tween whose GameObject has been destroyed stops silently.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    linear,
    easeOutQuad,
    easeOutSine,
    easeOutBack,
    easeOutElastic
}

public class LTDescr
{
    internal enum Kind
    {
        Call, Move, MoveLocal, MoveLocalX, MoveLocalY, MoveRect, RotateAround, RotateLocal, RotateZ,
        Scale, ScaleX, ScaleY, AlphaSprite, AlphaGraphic, ColorGraphic
    }

    // The transform of the tweened object (null for a delayedCall without one).
    public Transform trans;

    internal int _id;
    internal Kind kind;
    internal GameObject target;   // null for a delayedCall without one
    internal RectTransform rect;
    internal float duration, passed, applied;
    public float delay;
    internal bool started, paused, finished;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Vector3 from, to;
    internal float fromF, toF;
    internal Color toColor;
    internal SpriteRenderer[] sprites;
    internal UnityEngine.UI.Graphic[] graphics;
    internal Color[] fromColors;
    internal Material[] materials;
    internal Action onComplete;

    public int id { get { return _id; } }

    public float time { get { return duration; } }

    public LTDescr setDelay(float delay) { this.delay = delay; return this; }

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }

    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    // Reads the start values; runs when the delay is over.
    internal void Begin()
    {
        switch (kind)
        {
            case Kind.Move: from = trans.position; break;
            case Kind.MoveLocal: from = trans.localPosition; break;
            case Kind.MoveLocalX: fromF = trans.localPosition.x; break;
            case Kind.MoveLocalY: fromF = trans.localPosition.y; break;
            case Kind.MoveRect: from = rect.anchoredPosition; break;
            case Kind.RotateLocal: from = trans.localEulerAngles; break;
            case Kind.RotateZ: fromF = trans.localEulerAngles.z; break;
            case Kind.Scale: from = trans.localScale; break;
            case Kind.ScaleX: fromF = trans.localScale.x; break;
            case Kind.ScaleY: fromF = trans.localScale.y; break;
            case Kind.AlphaSprite:
                SpriteRenderer sr = target.GetComponent<SpriteRenderer>();
                sprites = sr != null ? new SpriteRenderer[] { sr } : new SpriteRenderer[0];
                fromColors = new Color[sprites.Length];
                for (int i = 0; i < sprites.Length; i++) fromColors[i] = sprites[i].color;
                // Without a sprite, the material colour of every renderer in the hierarchy fades.
                List<Material> mats = new List<Material>();
                if (sr == null)
                    foreach (Renderer r in target.GetComponentsInChildren<Renderer>(true))
                        if (r.material != null) mats.Add(r.material);
                materials = mats.ToArray();
                fromF = materials.Length > 0 ? materials[0].color.a : 0;
                break;
            case Kind.AlphaGraphic:
            case Kind.ColorGraphic:
                if (kind == Kind.AlphaGraphic)
                    graphics = target.GetComponentsInChildren<UnityEngine.UI.Graphic>();
                else
                {
                    UnityEngine.UI.Graphic g = target.GetComponent<UnityEngine.UI.Graphic>();
                    graphics = g != null ? new UnityEngine.UI.Graphic[] { g } : new UnityEngine.UI.Graphic[0];
                }
                fromColors = new Color[graphics.Length];
                for (int i = 0; i < graphics.Length; i++) fromColors[i] = graphics[i].color;
                break;
        }
    }

    // Sets the tweened value for the eased progress e (0 = start, 1 = end).
    internal void Apply(float e)
    {
        Vector3 v;
        switch (kind)
        {
            case Kind.Move: trans.position = Lerp(from, to, e); break;
            case Kind.MoveLocal: trans.localPosition = Lerp(from, to, e); break;
            case Kind.MoveLocalX: v = trans.localPosition; v.x = Lerp(fromF, toF, e); trans.localPosition = v; break;
            case Kind.MoveLocalY: v = trans.localPosition; v.y = Lerp(fromF, toF, e); trans.localPosition = v; break;
            case Kind.MoveRect:
                v = Lerp(from, to, e);
                rect.anchoredPosition = new Vector2(v.x, v.y);
                break;
            case Kind.RotateAround:
                float angle = toF * e;
                trans.RotateAround(trans.position, to, angle - applied);
                applied = angle;
                break;
            case Kind.RotateLocal: trans.localEulerAngles = Lerp(from, to, e); break;
            case Kind.RotateZ: v = trans.localEulerAngles; v.z = Lerp(fromF, toF, e); trans.localEulerAngles = v; break;
            case Kind.Scale: trans.localScale = Lerp(from, to, e); break;
            case Kind.ScaleX: v = trans.localScale; v.x = Lerp(fromF, toF, e); trans.localScale = v; break;
            case Kind.ScaleY: v = trans.localScale; v.y = Lerp(fromF, toF, e); trans.localScale = v; break;
            case Kind.AlphaSprite:
                for (int i = 0; i < sprites.Length; i++)
                {
                    if (sprites[i] == null) continue;
                    Color c = sprites[i].color;
                    c.a = Lerp(fromColors[i].a, toF, e);
                    sprites[i].color = c;
                }
                foreach (Material m in materials)
                {
                    Color c = m.color;
                    c.a = Lerp(fromF, toF, e);
                    m.color = c;
                }
                break;
            case Kind.AlphaGraphic:
            case Kind.ColorGraphic:
                for (int i = 0; i < graphics.Length; i++)
                {
                    if (graphics[i] == null) continue;
                    Color f = fromColors[i];
                    Color c = graphics[i].color;
                    if (kind == Kind.AlphaGraphic)
                        c.a = Lerp(f.a, toF, e);
                    else
                        c = new Color(Lerp(f.r, toColor.r, e), Lerp(f.g, toColor.g, e), Lerp(f.b, toColor.b, e), Lerp(f.a, toColor.a, e));
                    graphics[i].color = c;
                }
                break;
        }
    }

    internal void Complete()
    {
        if (onComplete != null) onComplete();
    }

    static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
    static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
}

public static class LeanTween
{
    static readonly List<LTDescr> _tweens = new List<LTDescr>();
    static int _lastId = 0;

    // Sizes the real library's tween pool; the list here grows as needed, so nothing to do.
    public static void init(int maxSimultaneousTweens) { }

    // Engine hook: drops every tween (a fresh start). Ids keep increasing so old ids stay unique.
    public static void reset()
    {
        foreach (LTDescr d in _tweens) d.finished = true;
        _tweens.Clear();
    }

    // Engine hook: advances every tween by Time.deltaTime; called once per frame after LateUpdate.
    // Tweens added during this call (from an onComplete) first advance on the next frame.
    public static void update()
    {
        if (_tweens.Count == 0) return;
        float dt = Time.deltaTime;
        LTDescr[] current = _tweens.ToArray();
        foreach (LTDescr d in current)
        {
            if (d.finished || d.paused) continue;
            if ((object)d.target != null && d.target == null)
            {
                Remove(d);   // its GameObject was destroyed: stop without onComplete
                continue;
            }
            float step = dt;
            if (!d.started)
            {
                if (d.delay > 0f)
                {
                    d.delay -= step;
                    if (d.delay > 0f) continue;
                    step = -d.delay;
                    d.delay = 0f;
                }
                d.started = true;
                d.Begin();
            }
            d.passed += step;
            float ratio = d.duration > 0f ? Math.Min(1f, d.passed / d.duration) : 1f;
            d.Apply(Ease(d.ease, ratio));
            if (ratio >= 1f)
            {
                Remove(d);
                try { d.Complete(); } catch (Exception e) { EngineHost.LogException(e); }
            }
        }
    }

    static void Remove(LTDescr d) { d.finished = true; _tweens.Remove(d); }

    static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeOutQuad:
                return t * (2f - t);
            case LeanTweenType.easeOutSine:
                return (float)Math.Sin(t * Math.PI / 2.0);
            case LeanTweenType.easeOutBack:
                const float s = 1.70158f;
                float u = t - 1f;
                return u * u * ((s + 1f) * u + s) + 1f;
            case LeanTweenType.easeOutElastic:
                if (t <= 0f) return 0f;
                if (t >= 1f) return 1f;
                const float p = 0.3f;
                return (float)(Math.Pow(2.0, -10.0 * t) * Math.Sin((t - p / 4f) * (2.0 * Math.PI) / p) + 1.0);
            default:
                return t;
        }
    }

    static LTDescr Add(LTDescr.Kind kind, GameObject gameObject, float time)
    {
        LTDescr d = new LTDescr();
        d._id = ++_lastId;
        d.kind = kind;
        d.duration = time;
        d.target = gameObject;
        if (kind != LTDescr.Kind.Call)
        {
            d.trans = gameObject.transform;
        }
        _tweens.Add(d);
        return d;
    }

    static LTDescr AddV(LTDescr.Kind kind, GameObject gameObject, Vector3 to, float time) { LTDescr d = Add(kind, gameObject, time); d.to = to; return d; }

    static LTDescr AddF(LTDescr.Kind kind, GameObject gameObject, float to, float time) { LTDescr d = Add(kind, gameObject, time); d.toF = to; return d; }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return delayedCall(null, delayTime, callback);
    }

    // With a GameObject, the call is dropped when that object is destroyed first.
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        LTDescr d = Add(LTDescr.Kind.Call, gameObject, delayTime);
        d.onComplete = callback;
        return d;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return AddV(LTDescr.Kind.Move, gameObject, to, time); }
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return AddV(LTDescr.Kind.MoveLocal, gameObject, to, time); }
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) { return AddF(LTDescr.Kind.MoveLocalX, gameObject, to, time); }
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) { return AddF(LTDescr.Kind.MoveLocalY, gameObject, to, time); }

    // Moves the anchoredPosition of a UI rect (x and y of 'to').
    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        LTDescr d = AddV(LTDescr.Kind.MoveRect, rectTrans.gameObject, to, time);
        d.rect = rectTrans;
        return d;
    }

    // Turns the object by 'add' degrees about 'axis' through its own position.
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        LTDescr d = AddF(LTDescr.Kind.RotateAround, gameObject, add, time);
        d.to = axis;
        return d;
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) { return AddV(LTDescr.Kind.RotateLocal, gameObject, to, time); }
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) { return AddF(LTDescr.Kind.RotateZ, gameObject, to, time); }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return AddV(LTDescr.Kind.Scale, gameObject, to, time); }
    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) { return AddV(LTDescr.Kind.Scale, rectTrans.gameObject, to, time); }
    public static LTDescr scaleX(GameObject gameObject, float to, float time) { return AddF(LTDescr.Kind.ScaleX, gameObject, to, time); }
    public static LTDescr scaleY(GameObject gameObject, float to, float time) { return AddF(LTDescr.Kind.ScaleY, gameObject, to, time); }

    // Fades the SpriteRenderer of the object; without one, the material colour of the renderers
    // of the object and its children (a TextMesh's text, for one).
    public static LTDescr alpha(GameObject gameObject, float to, float time) { return AddF(LTDescr.Kind.AlphaSprite, gameObject, to, time); }

    // Fades every UI Graphic on the rect's object and its (active) children.
    public static LTDescr alpha(RectTransform rectTrans, float to, float time) { return AddF(LTDescr.Kind.AlphaGraphic, rectTrans.gameObject, to, time); }

    // Tweens the colour of the UI Graphic on the rect's object.
    public static LTDescr color(RectTransform rectTrans, Color to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.ColorGraphic, rectTrans.gameObject, time);
        d.toColor = to;
        return d;
    }

    // Removes the object's tweens without calling their onComplete.
    public static void cancel(GameObject gameObject)
    {
        if ((object)gameObject == null) return;
        foreach (LTDescr d in _tweens.ToArray())
        {
            if ((object)d.target == (object)gameObject) Remove(d);
        }
    }

    // Removes the tween with this id; calls its onComplete when asked.
    public static void cancel(int uniqueId, bool callOnComplete)
    {
        LTDescr d = _tweens.Find(t => t._id == uniqueId);
        if (d == null) return;
        Remove(d);
        if (callOnComplete) d.Complete();
    }

    // Freezes every current tween; tweens started afterwards still run.
    public static void pauseAll() { foreach (LTDescr d in _tweens) d.paused = true; }

    public static void resumeAll() { foreach (LTDescr d in _tweens) d.paused = false; }
}
