// Stand-in for Unity.Mathematics (float2, float3, float4, float4x4, quaternion, RigidTransform): value types as Unity.Mathematics defines them.
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);
    }

    public struct float3
    {
        public float x, y, z;
        public static readonly float3 zero;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) { x = y = z = v; }
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => b * a;
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }
        public float3 xyz => new float3(x, y, z);
        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator *(float4 a, float b) => new float4(a.x * b, a.y * b, a.z * b, a.w * b);
        /// <summary>
        /// In this stub the indexer is internal, and any index other than 0, 1 or 2 reads or writes
        /// w, so index 7 reaches w. Unity.Mathematics' float4 indexer is public and does not map
        /// out-of-range indices onto w. The float4x4 indexer below treats columns the same way.
        /// </summary>
        internal float this[int i] { get => i == 0 ? x : i == 1 ? y : i == 2 ? z : w; set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else w = value; } }
    }

    public struct float4x4
    {
        public float4 c0, c1, c2, c3;
        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
        /// <summary>
        /// Only Matrix4x4 to float4x4 converts in this stub, while Unity.Mathematics converts both
        /// ways.
        /// </summary>
        public static implicit operator float4x4(Matrix4x4 m) =>
            new float4x4(new float4(m.m00, m.m10, m.m20, m.m30), new float4(m.m01, m.m11, m.m21, m.m31), new float4(m.m02, m.m12, m.m22, m.m32), new float4(m.m03, m.m13, m.m23, m.m33));
        internal float this[int row, int col]
        {
            get => col == 0 ? c0[row] : col == 1 ? c1[row] : col == 2 ? c2[row] : c3[row];
            set { if (col == 0) c0[row] = value; else if (col == 1) c1[row] = value; else if (col == 2) c2[row] = value; else c3[row] = value; }
        }
    }

    public struct quaternion
    {
        public float4 value;
        public static readonly quaternion identity = new quaternion(0, 0, 0, 1);
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }

        // Rotation part of a matrix whose first three columns are (scaled) orthogonal axes.
        public quaternion(float4x4 m) : this(math.normalize(m.c0.xyz), math.normalize(m.c1.xyz), math.normalize(m.c2.xyz)) { }

        internal quaternion(float3 u, float3 v, float3 w)
        {
            float t = u.x + v.y + w.z;
            if (t > 0) { float s = 0.5f / math.sqrt(t + 1); value = new float4((v.z - w.y) * s, (w.x - u.z) * s, (u.y - v.x) * s, 0.25f / s); }
            else if (u.x > v.y && u.x > w.z) { float s = 2 * math.sqrt(1 + u.x - v.y - w.z); value = new float4(0.25f * s, (v.x + u.y) / s, (w.x + u.z) / s, (v.z - w.y) / s); }
            else if (v.y > w.z) { float s = 2 * math.sqrt(1 + v.y - u.x - w.z); value = new float4((v.x + u.y) / s, 0.25f * s, (w.y + v.z) / s, (w.x - u.z) / s); }
            else { float s = 2 * math.sqrt(1 + w.z - u.x - v.y); value = new float4((w.x + u.z) / s, (w.y + v.z) / s, 0.25f * s, (u.y - v.x) / s); }
            value = value * (1 / math.sqrt(value.x * value.x + value.y * value.y + value.z * value.z + value.w * value.w));
        }

        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = math.sin(0.5f * angle);
            return new quaternion(new float4(axis * s, math.cos(0.5f * angle)));
        }

        // Rotation around x first, then y, then z.
        public static quaternion EulerXYZ(float x, float y, float z) =>
            math.mul(AxisAngle(new float3(0, 0, 1), z), math.mul(AxisAngle(new float3(0, 1, 0), y), AxisAngle(new float3(1, 0, 0), x)));

        // forward and up are unit length and not collinear.
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            float3 t = math.normalize(math.cross(up, forward));
            return new quaternion(t, math.cross(forward, t), forward);
        }

        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
    }

    public struct RigidTransform
    {
        public quaternion rot;
        public float3 pos;
        public RigidTransform(quaternion rotation, float3 translation) { rot = rotation; pos = translation; }
        public RigidTransform(float4x4 transform) { rot = new quaternion(transform); pos = transform.c3.xyz; }
    }
}

// Unity.Mathematics.Geometry: imported by DevScreenMotionDebug, which takes nothing from it; an internal marker holds it.
namespace Unity.Mathematics.Geometry { internal static class NamespaceMarker { } }
