// Stand-in for Unity's 2D physics queries (Physics2D, RaycastHit2D) over the enabled colliders of
// active objects.
using System;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;

        internal static void Reset() { }
        internal static void Step() { }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { throw new NotImplementedException(); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) { throw new NotImplementedException(); }
        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask) { throw new NotImplementedException(); }
        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB) { throw new NotImplementedException(); }
        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask) { throw new NotImplementedException(); }
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) { throw new NotImplementedException(); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) { throw new NotImplementedException(); }
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) { throw new NotImplementedException(); }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask) { throw new NotImplementedException(); }
    }
}
