// Stand-in for Unity's 2D physics queries (Physics2D, RaycastHit2D) over the enabled colliders of
// active objects, as axis-aligned boxes, with layer masks; triggers are hit too, and a ray that
// starts inside a collider hits it at distance 0 (Unity's defaults). Each fixed step, a collider
// under a Rigidbody2D (on its object or a parent) that starts to overlap a trigger (or a trigger that starts to
// overlap it) gets OnTriggerEnter2D, and so does the other side.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's RaycastHit2D also converts implicitly to bool, true when something was hit; this
    /// stub has no such conversion, so a miss shows only as a null collider.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        static readonly List<Collider2D> _colliders = new List<Collider2D>();
        static HashSet<KeyValuePair<Collider2D, Collider2D>> _touching = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

        internal static void Reset() { _colliders.Clear(); _touching.Clear(); Rigidbody2D.moving.Clear(); }
        internal static void Add(Collider2D c) { _colliders.Add(c); }
        internal static void Remove(Collider2D c) { _colliders.Remove(c); }

        static IEnumerable<Collider2D> Live(int layerMask)
        {
            for (int i = 0; i < _colliders.Count; i++)
            {
                Collider2D c = _colliders[i];
                if ((layerMask & 1 << c.gameObject.layer) != 0 && !c.destroyed && c.isActiveAndEnabled) yield return c;
            }
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Live(layerMask))
            {
                // Each collider is taken as its axis-aligned bounds, whatever its shape, here and
                // in the overlap queries, unlike Unity, which tests circles and rotated boxes by
                // their real outline.
                Bounds b = c.bounds;
                float enter = 0, exit = distance;
                Vector2 normal = Vector2.zero;
                if (!Slab(origin.x, d.x, b.min.x, b.max.x, ref enter, ref exit, ref normal, Vector2.right)
                    || !Slab(origin.y, d.y, b.min.y, b.max.y, ref enter, ref exit, ref normal, Vector2.up)) continue;
                hits.Add(new RaycastHit2D { collider = c, distance = enter, point = origin + d * enter, normal = normal });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        /// <summary>Clips the ray's [enter, exit] span to one axis of a box.</summary>
        static bool Slab(float o, float d, float min, float max, ref float enter, ref float exit, ref Vector2 normal, Vector2 axis)
        {
            if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
            if (t1 > enter) { enter = t1; normal = axis * -Math.Sign(d); }
            exit = Math.Min(exit, t2);
            return enter <= exit;
        }

        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask) { return OverlapAreaAll(pointA, pointB, layerMask).FirstOrDefault(); }
        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB) { return OverlapAreaAll(pointA, pointB, DefaultRaycastLayers); }
        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask)
        {
            Bounds area = new Bounds();
            area.SetMinMax(new Vector3(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y)), new Vector3(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y)));
            return Live(layerMask).Where(c => Flat(c.bounds).Intersects(area)).ToArray();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) { return OverlapCircleAll(point, radius, layerMask).FirstOrDefault(); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Live(layerMask).Where(c =>
            {
                Bounds b = c.bounds;
                Vector2 near = new Vector2(Mathf.Clamp(point.x, b.min.x, b.max.x), Mathf.Clamp(point.y, b.min.y, b.max.y));
                return (near - point).sqrMagnitude <= radius * radius;
            }).ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask) { return OverlapPointAll(point, layerMask).FirstOrDefault(); }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
        {
            return Live(layerMask).Where(c => Flat(c.bounds).Contains(new Vector3(point.x, point.y, 0))).ToArray();
        }

        static Bounds Flat(Bounds b) { b.center = new Vector3(b.center.x, b.center.y, 0); b.extents = new Vector3(b.extents.x, b.extents.y, 0); return b; }

        /// <summary>Moves the bodies given a MovePosition, then sends OnTriggerEnter2D for the pairs that started to overlap this step.</summary>
        internal static void Step()
        {
            Rigidbody2D.ApplyMoves();
            List<Collider2D> live = Live(-1).ToList();
            HashSet<KeyValuePair<Collider2D, Collider2D>> now = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
            foreach (Collider2D a in live)
            {
                if (a.GetComponentInParent<Rigidbody2D>() == null) continue;
                Bounds ab = Flat(a.bounds);
                foreach (Collider2D b in live)
                {
                    // The layer collision matrix is not consulted here, unlike Unity, where a pair
                    // on layers set not to collide never triggers.
                    if (b == a || !(a.isTrigger || b.isTrigger) || b.gameObject == a.gameObject || !ab.Intersects(Flat(b.bounds))) continue;
                    KeyValuePair<Collider2D, Collider2D> pair = a.GetHashCode() < b.GetHashCode()
                        ? new KeyValuePair<Collider2D, Collider2D>(a, b) : new KeyValuePair<Collider2D, Collider2D>(b, a);
                    now.Add(pair);
                }
            }
            HashSet<KeyValuePair<Collider2D, Collider2D>> before = _touching;
            _touching = now;
            // Only enter messages are sent, unlike Unity, which also sends OnTriggerStay2D while a
            // pair keeps overlapping and OnTriggerExit2D when it parts.
            foreach (KeyValuePair<Collider2D, Collider2D> pair in now.Where(p => !before.Contains(p)).ToList())
            {
                if (pair.Key) pair.Key.gameObject.SendMessage("OnTriggerEnter2D", pair.Value, SendMessageOptions.DontRequireReceiver);
                if (pair.Value) pair.Value.gameObject.SendMessage("OnTriggerEnter2D", pair.Key, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
