// Stand-in for the Unity engine (Physics, PhysicsScene, RaycastHit, ColliderHit, QueryParameters, the physics enums):
// raycasts, sphere casts and overlaps test the enabled colliders' world bounds, honouring layer masks, ignored layer pairs
// and QueryTriggerInteraction; with no collider placed they hit nothing. Nothing is simulated.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    [Flags] public enum CollisionFlags { None = 0, Below = 4 }
    public enum CollisionDetectionMode { Discrete = 0, ContinuousDynamic = 2 }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector3 barycentricCoordinate { get; set; }
        public Collider collider => m_Collider;
        public int colliderInstanceID => m_Collider != null ? m_Collider.GetInstanceID() : 0;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public struct ColliderHit
    {
        internal Collider m_Collider;
        public Collider collider => m_Collider;
    }

    public struct QueryParameters
    {
        public int layerMask;
        public bool hitMultipleFaces;
        public QueryTriggerInteraction hitTriggers;
        public bool hitBackfaces;

        public QueryParameters(int layerMask, bool hitMultipleFaces, QueryTriggerInteraction hitTriggers, bool hitBackfaces = false)
        {
            this.layerMask = layerMask; this.hitMultipleFaces = hitMultipleFaces; this.hitTriggers = hitTriggers; this.hitBackfaces = hitBackfaces;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
        private static readonly int[] s_ignoredLayers = new int[32];
        private static readonly HashSet<(Collider, Collider)> s_ignoredPairs = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        /// <summary>
        /// Empty in this stub, unlike Unity, where it pushes pending Transform changes into the
        /// physics scene before a query.
        /// </summary>
        public static void SyncTransforms() { }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (s_ignoredLayers[layer1] & (1 << layer2)) != 0;
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { s_ignoredPairs.Add((collider1, collider2)); s_ignoredPairs.Add((collider2, collider1)); }
            else { s_ignoredPairs.Remove((collider1, collider2)); s_ignoredPairs.Remove((collider2, collider1)); }
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => s_ignoredPairs.Contains((collider1, collider2));

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null, out _) > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo) > 0;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        /// <summary>
        /// Hits come back sorted nearest first, unlike Unity, which does not promise any order for
        /// RaycastAll, so code that depends on this order can pass here and fail in Unity.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, hits, out _);
            return hits.ToArray();
        }
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Fill(RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo) > 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Overlap(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius, layerMask, queryTriggerInteraction);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
        /// <summary>
        /// The oriented box becomes an axis-aligned world box, and colliders are tested against it
        /// only by their bounds, unlike Unity, which tests the rotated box against the real shapes.
        /// A box turned 45 degrees therefore catches more here.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var box = Collider.WorldBounds(Matrix4x4.TRS(center, orientation, Vector3.one), new Bounds(Vector3.zero, halfExtents * 2f));
            return Overlap(c => c.bounds.Intersects(box), layerMask, queryTriggerInteraction);
        }
        /// <summary>
        /// The capsule becomes the axis-aligned box around both end points, grown by radius on each
        /// side. Colliders near its corners count as overlapping here, which Unity's exact capsule
        /// test would not report.
        /// </summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var box = new Bounds(point0, Vector3.zero);
            box.Encapsulate(point1);
            box.Expand(radius * 2f);
            return Overlap(c => c.bounds.Intersects(box), layerMask, queryTriggerInteraction);
        }
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction).Length > 0;
        public static bool CheckBox(Vector3 center, Vector3 halfExtents) => CheckBox(center, halfExtents, Quaternion.identity);
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => OverlapCapsule(start, end, radius, layerMask, queryTriggerInteraction).Length > 0;

        /// <summary>
        /// rotationA and rotationB are ignored, and each collider is its bounds moved to the given
        /// position. The answer is the axis with the smallest overlap, signed from B towards A.
        /// Unity uses the real shapes at the given poses. Bounds that only touch give false.
        /// </summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            Bounds a = colliderA.bounds, b = colliderB.bounds;
            a.center += positionA - colliderA.transform.position;
            b.center += positionB - colliderB.transform.position;
            direction = Vector3.zero;
            distance = 0f;
            if (!a.Intersects(b)) return false;
            distance = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float overlap = Mathf.Min(a.max[axis], b.max[axis]) - Mathf.Max(a.min[axis], b.min[axis]);
                if (overlap >= distance) continue;
                distance = overlap;
                direction = Vector3.zero;
                direction[axis] = a.center[axis] >= b.center[axis] ? 1f : -1f;
            }
            return distance > 0f;
        }

        internal static int Fill<T>(T[] found, T[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        internal static List<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide || query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            var list = new List<Collider>();
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger))
                    list.Add(c);
            return list;
        }

        private static Collider[] Overlap(Predicate<Collider> test, int layerMask, QueryTriggerInteraction query)
            => Candidates(layerMask, query).FindAll(test).ToArray();

        internal static int Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction query, List<RaycastHit> all, out RaycastHit nearest)
        {
            nearest = default;
            int count = 0;
            foreach (var c in Candidates(layerMask, query))
            {
                if (!c.Cast(origin, direction, radius, maxDistance, out var hit)) continue;
                all?.Add(hit);
                if (count++ == 0 || hit.distance < nearest.distance) nearest = hit;
            }
            all?.Sort((x, y) => x.distance.CompareTo(y.distance));
            return count;
        }
    }

    public struct PhysicsScene
    {
        public bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Physics.Raycast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
        public bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Physics.Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Physics.SphereCast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public int SphereCast(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            Physics.Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, hits, out _);
            return Physics.Fill(hits.ToArray(), results);
        }
        public int OverlapSphere(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Physics.OverlapSphereNonAlloc(position, radius, results, layerMask, queryTriggerInteraction);
        public int OverlapBox(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = Physics.AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Physics.Fill(Physics.OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction), results);
        public int OverlapBox(Vector3 center, Vector3 halfExtents, Collider[] results) => OverlapBox(center, halfExtents, results, Quaternion.identity);
        public int OverlapCapsule(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Physics.Fill(Physics.OverlapCapsule(point0, point1, radius, layerMask, queryTriggerInteraction), results);
    }

    public static class PhysicsSceneExtensions
    {
        /// <summary>
        /// Always returns default, so every PhysicsScene here queries the same global set of
        /// colliders from any scene, unlike Unity, where a scene can own a separate physics scene.
        /// </summary>
        public static PhysicsScene GetPhysicsScene(this Scene scene) => default;
    }
}
