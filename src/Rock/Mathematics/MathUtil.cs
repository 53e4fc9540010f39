using System;

// Number helpers missing from Math/Mathf (wrapping, positive modulo, bytes and bits of integers...).
public static partial class MathUtil
{
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

    // Modulo with a result in [0, divisor).
    public static int Mod(int value, int divisor)
    {
        int result = value % divisor;
        return result < 0 ? result + divisor : result;
    }

    public static float Mod(float value, float divisor)
    {
        float result = value % divisor;
        return result < 0 ? result + divisor : result;
    }

    // Wraps an integer into [0, max] or [min, max] (both ends included).
    public static int Wrap(int value, int max) => Wrap(value, 0, max);
    public static int Wrap(int value, int min, int max) => max < min ? min : min + Mod(value - min, max - min + 1);

    // Wraps a number into [0, max) or [min, max).
    public static float Wrap(float value, float max) => Wrap(value, 0f, max);
    public static float Wrap(float value, float min, float max) => max <= min ? min : value >= min && value < max ? value : min + Mod(value - min, max - min);

    // Division rounded up (of non-negative numbers).
    public static int DivByCeil(this int value, int divisor) => (value + divisor - 1) / divisor;

    public static float Square(this float value) => value * value;

    public static void Swap<T>(ref T a, ref T b)
    {
        T tmp = a;
        a = b;
        b = tmp;
    }

    // Linear interpolation, 't' is not clamped.
    public static float Lerp(float a, float b, float t) => a + (b - a) * t;

    // Inverse of Lerp: where 'value' lies between 'a' and 'b' (not clamped).
    public static float ILerp(float value, float a, float b) => a == b ? 0f : (value - a) / (b - a);

    public static bool NearEqual(float a, float b) => WithinEpsilon(a, b, 1e-5f);
    public static bool WithinEpsilon(float a, float b, float epsilon) => Math.Abs(a - b) <= epsilon;

    // True when the numbers differ by at most 'fraction' of the larger of them.
    public static bool WithinFraction(float a, float b, float fraction) => Math.Abs(a - b) <= fraction * Math.Max(Math.Abs(a), Math.Abs(b));

    // Fraction of the distance to cover in 'deltaTime' for a damping of 'lambda' (frame rate independent).
    public static float Damp(float lambda, float deltaTime) => 1f - (float)Math.Exp(-lambda * deltaTime);

    // Gaussian bell with its peak (1) at 'mean'.
    public static float GaussNormalized(float value, float mean, float variance) => (float)Math.Exp(-(value - mean) * (value - mean) / (2 * variance));

    // Volume in decibels of a linear volume (0 gives -80 dB, the mixer's silence).
    public static float LinearToDecibel(float linear) => linear > 0.0001f ? 20f * (float)Math.Log10(linear) : -80f;

    // True when a multiple of 'step' lies in (oldValue, newValue].
    public static bool CrossedThresholdRepeat(int oldValue, int newValue, int step) => step > 0 && FloorDiv(newValue, step) > FloorDiv(oldValue, step);

    private static int FloorDiv(int value, int divisor) => value >= 0 ? value / divisor : (value - divisor + 1) / divisor;

    public static int GetLog2Floor(int value) => GetLog2Floor(unchecked((uint)value));

    public static int GetLog2Floor(uint value)
    {
        int result = -1;
        for (; value != 0; value >>= 1) result++;
        return result;
    }

    // Index of the lowest set bit, -1 when no bit is set.
    public static int BitScanLow(uint value)
    {
        if (value == 0) return -1;
        int index = 0;
        for (; (value & 1) == 0; value >>= 1) index++;
        return index;
    }

    public static byte GetByte(int value, int byteIndex) => (byte)(value >> (byteIndex * 8));
    public static int SetByte(int value, int byteIndex, byte byteValue) => value & ~(0xFF << (byteIndex * 8)) | byteValue << (byteIndex * 8);

    public static int GetBitLength<T>() where T : struct, IBitField<T> => default(T).Length;
    public static bool GetBit<T>(ref T bits, int index) where T : struct, IBitField<T> => bits.GetBit(index);
    public static void SetBit<T>(ref T bits, int index) where T : struct, IBitField<T> => bits.SetBit(index);
}
