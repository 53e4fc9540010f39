/*
 * Draws an animated lightning bolt on a LineRenderer by repeatedly displacing the midpoints of a
 * straight line from (0,0,0) to (0,0,1). Update rebuilds it every frame from a fixed seed. The
 * seed fixes where each point samples simplex noise, and scaled time moves along the noise, so
 * offsets change smoothly. OnValidate previews the shape at DebugTime.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;
using Random = Unity.Mathematics.Random;

public class LineRendererBolt : MonoBehaviour
{
    [NotNull]
    [SerializeField] private LineRenderer m_lineRenderer = null;
    [Range(0, 8)]
    [SerializeField] private int m_subdivitions = 3;
    [SerializeField, Tooltip("Maximum offset relative the length of the bolt")] private float m_maxOffset = 0.5f;
    [SerializeField] private uint m_seed = 123;
    [SerializeField] private Vector2 m_speed = Vector2.one;
    [Slider(0.0f, 1.0f, 32)]
    protected float DebugTime { get; set; } = 0.0f;

    private void Reset()
    {
        TryGetComponent(out m_lineRenderer);
    }
    private void OnValidate()
    {
        Generate(m_seed, DebugTime);
    }
    private void Update()
    {
        Generate(m_seed, Time.time);
    }

    private void Generate(uint seed, float time)
    {
        var generator = new Random(seed);
        // 2^n + 1 points; for example, 3 subdivisions give 9 points, 7 of them interior, and each
        // interior point needs one random pair.
        var length = (1 << m_subdivitions) + 1;
        using var rng = new NativeArray<float2>(length - 2, Allocator.Temp);
        using var result = new NativeArray<float3>(length, Allocator.Temp);

        // Multiplying by m_speed lets the two noise channels, displacement size and spin, advance
        // at different rates.
        Fill(generator, time * m_speed, rng);
        Generate(float3.zero, new float3(0.0f, 0.0f, 1.0f), m_subdivitions, m_maxOffset, rng, result);
        m_lineRenderer.positionCount = length;
        m_lineRenderer.SetPositions(result.Reinterpret<Vector3>());
    }
    private void Fill(Random generator, float2 t, NativeArray<float2> rng)
    {
        for (int i = 0; i < rng.Length; ++i)
        {
            // Same seed and same time give the same bolt, because the random values only pick
            // where on the noise each point samples.
            var random = generator.NextFloat2();
            random.x = noise.snoise(new float2(random.x, t.x));
            random.y = noise.snoise(new float2(random.y, t.y));
            rng[i] = random;
        }
    }
    private static void Generate(float3 startPosition, float3 endPosition, int subdivisions, float maxOffset, NativeArray<float2> rng, NativeArray<float3> result)
    {
        var positionCount = (1 << subdivisions) + 1;
        // Fixed reference vector used to build the displacement direction for every segment.
        var perp = normalize((float3)((Vector3)(endPosition - startPosition)).Perpendicular());

        result[0] = startPosition;
        result[positionCount - 1] = endPosition;

        int n_count = 1;
        int step_offset = positionCount - 1;
        // Each pass fills the midpoints of all current segments. With 2 subdivisions and 5 points,
        // pass one sets index 2 from 0 and 4, and pass two sets 1 and 3. Halving maxOffset per
        // pass gives finer levels smaller offsets.
        for (int i = 0; i < subdivisions; ++i)
        {
            for (int x = 0; x < n_count; ++x)
            {
                var k = x * step_offset;
                var p0 = result[k];
                var p2 = result[k + step_offset];
                var p1 = k + (step_offset / 2);
                // Interior points 1..count-2 map to rng slots 0..count-3, so each point has its
                // own pair.
                var r = CalculateMidPoint(rng[p1 - 1], p0, p2, perp, maxOffset);
                result[p1] = r;
            }
            n_count *= 2;
            step_offset /= 2;
            maxOffset /= 2;
        }
    }

    private static float3 CalculateMidPoint(float2 random, float3 start, float3 end, float3 perp, float maxOffset)
    {
        // The displacement is random.x times maxOffset, and random.y spins it about the segment by
        // up to a full turn. Because cross(dir, perp) is perpendicular to dir, the offset stays at
        // right angles to the segment.
        var angle = random.x * maxOffset;
        var dir = normalize(end - start);
        var a = cross(dir, perp);
        var q = quaternion.AxisAngle(dir, 2.0f * PI * random.y);
        return ((start + end) * 0.5f) + (rotate(q, a) * angle);
    }
}
