/*
 * Squeezes a rotation into one uint and back: Pack normalizes it, stores its largest component's
 * index in bits 30-31 and the other three, in index order, at shifts 20, 10 and 0. Unpack rebuilds
 * the dropped component from unit length.
 */
using UnityEngine;

/// <summary>A rotation in 32 bits for the network: the largest component's index and the other three in 10 bits each.</summary>
public static class QuaternionPack
{
    private const float m_range = 0.70710678f;
    private const int m_scale = 511;

    public static uint Pack(Quaternion rotation)
    {
        float x = rotation.x, y = rotation.y, z = rotation.z, w = rotation.w;
        float length = Mathf.Sqrt(x * x + y * y + z * z + w * w);
        // A zero quaternion packs to 0, which Unpack returns as default; every other input has
        // non-zero fields, so never packs to 0.
        if (length == 0f)
            return 0;
        var components = new[] { x / length, y / length, z / length, w / length };
        int largest = 0;
        for (int i = 1; i < 4; i++)
        {
            if (Mathf.Abs(components[i]) > Mathf.Abs(components[largest]))
                largest = i;
        }
        // q and -q are the same rotation, so the flip leaves the dropped component positive, as
        // Unpack's square root needs.
        float sign = components[largest] < 0f ? -1f : 1f;
        uint packed = (uint)largest << 30;
        for (int i = 0, shift = 20; i < 4; i++)
        {
            if (i == largest)
                continue;
            // The smaller components lie within ±1/√2 and map to 1..1023; for example, 0.5 gives
            // round(0.7071*511)+512 = 873.
            int value = Mathf.RoundToInt(Mathf.Clamp(components[i] * sign / m_range, -1f, 1f) * m_scale) + m_scale + 1;
            packed |= (uint)value << shift;
            shift -= 10;
        }
        return packed;
    }

    public static Quaternion Unpack(uint packed)
    {
        if (packed == 0)
            return default;
        int largest = (int)(packed >> 30);
        var components = new float[4];
        float sum = 0f;
        for (int i = 0, shift = 20; i < 4; i++)
        {
            if (i == largest)
                continue;
            components[i] = ((int)((packed >> shift) & 1023) - m_scale - 1) / (float)m_scale * m_range;
            sum += components[i] * components[i];
            shift -= 10;
        }
        components[largest] = Mathf.Sqrt(Mathf.Max(0f, 1f - sum));
        return new Quaternion(components[0], components[1], components[2], components[3]);
    }
}
