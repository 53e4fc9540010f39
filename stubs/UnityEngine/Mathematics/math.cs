// Stand-in for Unity.Mathematics (math, noise, Random): the functions as Unity.Mathematics computes them.
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public const float PI = 3.14159265358979323846f;

        public static int min(int a, int b) => a < b ? a : b;
        public static float min(float a, float b) => a < b ? a : b;
        public static int max(int a, int b) => a > b ? a : b;
        public static float max(float a, float b) => a > b ? a : b;
        public static float sqrt(float x) => (float)Math.Sqrt(x);
        public static float sin(float x) => (float)Math.Sin(x);
        public static float cos(float x) => (float)Math.Cos(x);
        public static float acos(float x) => (float)Math.Acos(x);
        public static float floor(float x) => (float)Math.Floor(x);
        public static float abs(float x) => Math.Abs(x);
        public static float radians(float x) => x * 0.0174532925f;

        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float lengthsq(float3 x) => dot(x, x);
        public static float length(float3 x) => sqrt(dot(x, x));
        public static float distancesq(float3 x, float3 y) => lengthsq(y - x);
        public static float distance(float3 x, float3 y) => length(y - x);
        public static float3 normalize(float3 x) => x * (1 / length(x));
        public static float3 normalizesafe(float3 x, float3 defaultvalue = default)
        {
            float len = dot(x, x);
            return len > 1.175494351e-38f ? x * (1 / sqrt(len)) : defaultvalue;
        }

        public static float3 up() => new float3(0, 1, 0);
        public static float3 forward() => new float3(0, 0, 1);
        public static float3 forward(quaternion q) => rotate(q, forward());

        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new quaternion(p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y, p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
                p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w, p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }

        public static float3 mul(quaternion q, float3 v) => rotate(q, v);

        public static float3 rotate(quaternion q, float3 v)
        {
            float3 u = q.value.xyz, t = 2 * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }

        public static RigidTransform mul(RigidTransform a, RigidTransform b) => new RigidTransform(mul(a.rot, b.rot), rotate(a.rot, b.pos) + a.pos);
        public static float3 transform(RigidTransform a, float3 pos) => rotate(a.rot, pos) + a.pos;
        public static float3 transform(float4x4 a, float3 b) => (a.c0 * b.x + a.c1 * b.y + a.c2 * b.z + a.c3).xyz;

        public static float4x4 inverse(float4x4 m)
        {
            // Gauss-Jordan elimination with partial pivoting.
            var r = new float4x4(new float4(1, 0, 0, 0), new float4(0, 1, 0, 0), new float4(0, 0, 1, 0), new float4(0, 0, 0, 1));
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int i = c + 1; i < 4; i++) if (Math.Abs(m[i, c]) > Math.Abs(m[p, c])) p = i;
                for (int j = 0; j < 4; j++)
                {
                    (m[c, j], m[p, j]) = (m[p, j], m[c, j]);
                    (r[c, j], r[p, j]) = (r[p, j], r[c, j]);
                }
                float d = 1 / m[c, c];
                for (int j = 0; j < 4; j++) { m[c, j] *= d; r[c, j] *= d; }
                for (int i = 0; i < 4; i++)
                {
                    if (i == c) continue;
                    float f = m[i, c];
                    for (int j = 0; j < 4; j++) { m[i, j] -= f * m[c, j]; r[i, j] -= f * r[c, j]; }
                }
            }
            return r;
        }
    }

    // Gradient noise after Ashima Arts / Stefan Gustavson, as Unity.Mathematics' noise.
    public static class noise
    {
        static float mod289(float x) => x - math.floor(x * (1.0f / 289.0f)) * 289.0f;
        static float permute(float x) => mod289((34.0f * x + 1.0f) * x);
        static float fract(float x) => x - math.floor(x);

        // Simplex noise.
        public static float snoise(float2 v)
        {
            const float cx = 0.211324865405187f, cy = 0.366025403784439f, cz = -0.577350269189626f, cw = 0.024390243902439f;
            float ix = math.floor(v.x + (v.x + v.y) * cy), iy = math.floor(v.y + (v.x + v.y) * cy);
            float x0 = v.x - ix + (ix + iy) * cx, y0 = v.y - iy + (ix + iy) * cx;
            float i1x = x0 > y0 ? 1 : 0, i1y = x0 > y0 ? 0 : 1;
            float x1 = x0 + cx - i1x, y1 = y0 + cx - i1y, x2 = x0 + cz, y2 = y0 + cz;
            ix = mod289(ix); iy = mod289(iy);
            Span<float> p = stackalloc float[3] { permute(permute(iy) + ix), permute(permute(iy + i1y) + ix + i1x), permute(permute(iy + 1) + ix + 1) };
            Span<float> px = stackalloc float[3] { x0, x1, x2 }, py = stackalloc float[3] { y0, y1, y2 };
            float sum = 0;
            for (int k = 0; k < 3; k++)
            {
                float m = math.max(0.5f - (px[k] * px[k] + py[k] * py[k]), 0);
                m *= m; m *= m;
                float x = 2 * fract(p[k] * cw) - 1, h = math.abs(x) - 0.5f, a0 = x - math.floor(x + 0.5f);
                m *= 1.79284291400159f - 0.85373472095314f * (a0 * a0 + h * h);
                sum += m * (a0 * px[k] + h * py[k]);
            }
            return 130.0f * sum;
        }

        // Classic Perlin noise.
        public static float cnoise(float2 P)
        {
            float pix = math.floor(P.x), piy = math.floor(P.y);
            float fx0 = P.x - pix, fy0 = P.y - piy, fx1 = fx0 - 1, fy1 = fy0 - 1;
            float ix0 = mod289(pix), iy0 = mod289(piy), ix1 = mod289(pix + 1), iy1 = mod289(piy + 1);
            float Grad(float ix, float iy, float fx, float fy)
            {
                float i = permute(permute(ix) + iy);
                float gx = fract(i * (1.0f / 41.0f)) * 2 - 1, gy = math.abs(gx) - 0.5f;
                gx -= math.floor(gx + 0.5f);
                float norm = 1.79284291400159f - 0.85373472095314f * (gx * gx + gy * gy);
                return norm * (gx * fx + gy * fy);
            }
            float n00 = Grad(ix0, iy0, fx0, fy0), n10 = Grad(ix1, iy0, fx1, fy0), n01 = Grad(ix0, iy1, fx0, fy1), n11 = Grad(ix1, iy1, fx1, fy1);
            float ux = fx0 * fx0 * fx0 * (fx0 * (fx0 * 6 - 15) + 10), uy = fy0 * fy0 * fy0 * (fy0 * (fy0 * 6 - 15) + 10);
            float nx0 = n00 + (n10 - n00) * ux, nx1 = n01 + (n11 - n01) * ux;
            return 2.3f * (nx0 + (nx1 - nx0) * uy);
        }
    }

    // Xorshift generator with Unity.Mathematics' state handling.
    public struct Random
    {
        public uint state;

        /// <summary>
        /// A zero seed is accepted here and leaves state at zero, so every draw returns the same
        /// value. Unity.Mathematics requires a non-zero seed.
        /// </summary>
        public Random(uint seed)
        {
            state = seed;
            NextState();
        }

        uint NextState()
        {
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        public int NextInt() => (int)NextState() ^ -2147483648;
        public int NextInt(int min, int max) => (int)(((ulong)NextState() * (uint)(max - min)) >> 32) + min;
        public uint NextUInt() => NextState() - 1u;
        public float NextFloat() => BitConverter.Int32BitsToSingle((int)(0x3f800000u | (NextState() >> 9))) - 1.0f;
        public float NextFloat(float min, float max) => NextFloat() * (max - min) + min;
        public float2 NextFloat2() => new float2(NextFloat(), NextFloat());
    }
}
