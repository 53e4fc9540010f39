// Stand-in for the Unity engine (Collider and its kinds, PhysicsMaterial): colliders hold their shape and give their world
// bounds (a mesh collider is its mesh's bounds, a terrain collider the flat terrain rectangle), which the queries test.
namespace UnityEngine
{
    /// <summary>
    /// Every shape is tested as its axis-aligned world box: ClosestPoint clamps to that box and
    /// Raycast hits it. Unity uses the true sphere, capsule or mesh surface, so a ray passing
    /// through a sphere's box corner hits here but misses in Unity.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds => WorldBounds(transform.localToWorldMatrix, LocalBounds);

        public Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 min = bounds.min, max = bounds.max;
            return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Cast(ray.origin, ray.direction, 0f, maxDistance, out hitInfo);

        internal static Bounds WorldBounds(Matrix4x4 localToWorld, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            var result = new Bounds(localToWorld.MultiplyPoint3x4(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
                result.Encapsulate(localToWorld.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
            return result;
        }

        private static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        // Slab test against the bounds grown by the radius; like Unity, a cast starting inside the collider does not hit it.
        internal bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (direction.sqrMagnitude < 1e-12f) return false;
            direction = direction.normalized;
            Bounds b = bounds;
            b.Expand(radius * 2f);
            float tMin = 0f, tMax = maxDistance;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float o = Axis(origin, i), d = Axis(direction, i), lo = Axis(b.min, i), hi = Axis(b.max, i);
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; axis = i; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (axis < 0) return false;
            float s = Axis(direction, axis) > 0f ? -1f : 1f;
            Vector3 normal = new Vector3(axis == 0 ? s : 0f, axis == 1 ? s : 0f, axis == 2 ? s : 0f);
            hit = new RaycastHit { m_Collider = this, point = origin + direction * tMin - normal * radius, normal = normal, distance = tMin };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * (radius * 2f));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds LocalBounds
        {
            get
            {
                float d = radius * 2f, h = Mathf.Max(height, d);
                return new Bounds(center, new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d));
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds;
    }

    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }
        internal override Bounds LocalBounds
        {
            get
            {
                if (terrainData == null) return base.LocalBounds;
                Vector3 size = terrainData.size;
                return new Bounds(new Vector3(size.x * 0.5f, 0f, size.z * 0.5f), new Vector3(size.x, 0f, size.z));
            }
        }
    }

    public class PhysicsMaterial : Object { }
}
