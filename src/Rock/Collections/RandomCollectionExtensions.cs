using System;
using System.Collections.Generic;
using Rng = UnityEngine.Random;

// Random choices from arrays, spans and lists (with the engine's random generator, so RandomUtil.PushState applies).
public static partial class ArrayHelper
{
    public static T RandomItem<T>(this T[] array) => array[Rng.Range(0, array.Length)];
    public static T RandomItem<T>(this ReadOnlySpan<T> span) => span[Rng.Range(0, span.Length)];

    // A random item among those whose bit is still set in 'remaining'; clears that bit (draws without repeats).
    public static T RandomItem<T>(this ArrayReader<T> reader, ref BitField64 remaining)
    {
        int found = 0, index = -1;
        for (int i = 0; i < reader.Length && i < BitField64.BitCount; i++)
            if (remaining.GetBit(i) && Rng.Range(0, ++found) == 0) index = i;
        remaining.ClearBit(index);
        return reader[index];
    }

    // A random item other than the one at 'exceptIndex' (that one only when it is the only item).
    public static T RandomItemExcept<T>(this T[] array, int exceptIndex)
    {
        if ((uint)exceptIndex >= (uint)array.Length || array.Length == 1) return array.RandomItem();
        int index = Rng.Range(0, array.Length - 1);
        return array[index >= exceptIndex ? index + 1 : index];
    }

    // 'count' different items picked at random (all of them, shuffled, when there are not more).
    public static T[] Random<T>(this T[] array, int count)
    {
        var result = (T[])array.Clone();
        count = Math.Max(0, Math.Min(count, result.Length));
        for (int i = 0; i < count; i++) MathUtil.Swap(ref result[i], ref result[Rng.Range(i, result.Length)]);
        Array.Resize(ref result, count);
        return result;
    }

    public static T[] Random<T>(this List<T> list, int count) => list.ToArray().Random(count);

    public static bool TryGetRandomItem<T>(this ReadOnlySpan<T> span, Func<T, bool> filter, out T item)
    {
        int found = 0;
        item = default;
        foreach (var element in span)
            if (filter(element) && Rng.Range(0, ++found) == 0) item = element;
        return found > 0;
    }

    public static bool TryGetRandomItem<T, TPredicate>(this ReadOnlySpan<T> span, TPredicate predicate, out T item) where TPredicate : IPredicate<T>
    {
        int found = 0;
        item = default;
        foreach (var element in span)
            if (predicate.Test(element) && Rng.Range(0, ++found) == 0) item = element;
        return found > 0;
    }

    public static bool TryGetRandomItem<T, TState>(this ReadOnlySpan<T> span, TState state, Func<TState, T, bool> filter, out T item)
    {
        int found = 0;
        item = default;
        foreach (var element in span)
            if (filter(state, element) && Rng.Range(0, ++found) == 0) item = element;
        return found > 0;
    }

    public static void Shuffle<T>(this Span<T> span)
    {
        for (int i = span.Length - 1; i > 0; i--) MathUtil.Swap(ref span[i], ref span[Rng.Range(0, i + 1)]);
    }

    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Rng.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}

public static class RandomWeightedExtensions
{
    // Picks an index of [0, count) with a probability proportional to its weight; false when all weights are zero.
    public static bool TryGetRandomIndex<TPredicate>(int count, TPredicate predicate, out int index) where TPredicate : IWeightedPredicate<int>
    {
        float total = 0f;
        index = -1;
        for (int i = 0; i < count; i++)
        {
            float weight = predicate.GetWeight(i);
            if (weight <= 0f) continue;
            total += weight;
            if (Rng.value * total <= weight) index = i;
        }
        return index >= 0;
    }
}
