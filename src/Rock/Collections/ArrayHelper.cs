/*
 * Static helpers for plain arrays and for the ArrayReader, ArraySlice and list wrappers. Many of
 * them treat a null array as empty instead of throwing. Growth goes through EnsureCapacity, which
 * uses CalculateCapacity's doubling; ArrayList uses the same path. Add and the three-argument
 * RemoveAt work on an array paired with a separate count of used slots. Append, Prepend, Insert
 * and Except instead build a new array one element longer or shorter.
 */
using System;
using System.Collections.Generic;

// Helpers and extension methods for plain arrays (growing, inserting, removing, safe access).
public static partial class ArrayHelper
{
    /// <summary>
    /// Starts from the current capacity but never below 4, then doubles until the required size
    /// fits. For example, current 0 and required 9 go 4 → 8 → 16, giving 16.
    /// </summary>
    public static int CalculateCapacity(int currentCapacity, int requiredCapacity)
    {
        int capacity = Math.Max(currentCapacity, 4);
        while (capacity < requiredCapacity) capacity *= 2;
        return capacity;
    }

    // Grows the array (keeping its elements) so that it holds at least 'capacity' elements.
    public static void EnsureCapacity<T>(ref T[] array, int capacity)
    {
        // A null array counts as length 0, so it is replaced by a new array. An array that is
        // already large enough is kept as the same instance.
        int length = array != null ? array.Length : 0;
        if (length >= capacity) return;
        var result = new T[CalculateCapacity(length, capacity)];
        // Only the old elements are copied; the extra slots hold default values.
        if (length > 0) Array.Copy(array, result, length);
        array = result;
    }

    public static T[] OrEmpty<T>(this T[] array) => array ?? EmptyArray<T>.Value;
    public static ArrayReader<T> OrEmpty<T>(this ArrayReader<T> array) => array.IsNull ? ArrayReader<T>.Empty : array;
    public static ListReader<T> OrEmpty<T>(this List<T> list) => list ?? ListReader<T>.Empty;

    /// <summary>
    /// Casting to uint turns a negative index into a huge value, so one comparison rejects both
    /// negative and too-large indexes. For example, -1 becomes 4294967295, and defaultValue is
    /// returned.
    /// </summary>
    public static T At<T>(this T[] array, int index, T defaultValue = default) => array != null && (uint)index < (uint)array.Length ? array[index] : defaultValue;
    public static T At<T>(this ArrayReader<T> array, int index, T defaultValue = default) => (uint)index < (uint)array.Length ? array[index] : defaultValue;
    public static T At<T>(this ArraySlice<T> slice, int index, T defaultValue = default) => (uint)index < (uint)slice.Count ? slice[index] : defaultValue;
    /// <summary>
    /// This overload has no default parameter, so an out-of-range index returns default(T).
    /// </summary>
    public static T At<T>(this ListReader<T> list, int index) => (uint)index < (uint)list.Count ? list[index] : default;
    public static T At<T>(this List<T> list, int index, T defaultValue = default) => list != null && (uint)index < (uint)list.Count ? list[index] : defaultValue;
    /// <summary>
    /// Throws on an empty or null array.
    /// </summary>
    public static T Last<T>(this T[] array) => array[array.Length - 1];

    public static bool Contains<T>(this T[] array, T item) => array != null && Array.IndexOf(array, item) >= 0;

    public static bool TryGetIndexOf<T>(this T[] array, T item, out int index)
    {
        index = array != null ? Array.IndexOf(array, item) : -1;
        return index >= 0;
    }

    /// <summary>
    /// Unlike CloneArray below, this throws on a null array instead of returning null.
    /// </summary>
    public static T[] ToArray<T>(this T[] array) => (T[])array.Clone();
    public static T[] CloneArray<T>(this T[] array) => array != null ? (T[])array.Clone() : null;

    public static void Clear<T>(this T[] array)
    {
        if (array != null) Array.Clear(array, 0, array.Length);
    }

    // Sets the elements from 'startIndex' to the end to 'value'.
    public static void Fill<T>(this T[] array, T value, int startIndex = 0)
    {
        // A startIndex at or past the end leaves the array unchanged.
        for (int i = startIndex; i < array.Length; i++) array[i] = value;
    }

    public static void Fill(this byte[] array, byte value) => Fill<byte>(array, value);

    public static TResult[] Select<T, TResult>(this T[] array, Func<T, TResult> selector)
    {
        // For a null or empty array the selector is never called, and the shared empty array is
        // returned.
        if (array == null || array.Length == 0) return EmptyArray<TResult>.Value;
        var result = new TResult[array.Length];
        for (int i = 0; i < array.Length; i++) result[i] = selector(array[i]);
        return result;
    }

    /// <summary>
    /// Always allocates a new array; the argument itself is left unchanged.
    /// </summary>
    public static T[] Append<T>(this T[] array, T item)
    {
        int length = array != null ? array.Length : 0;
        var result = new T[length + 1];
        if (length > 0) Array.Copy(array, result, length);
        result[length] = item;
        return result;
    }

    public static T[] Prepend<T>(this T[] array, T item)
    {
        int length = array != null ? array.Length : 0;
        var result = new T[length + 1];
        if (length > 0) Array.Copy(array, 0, result, 1, length);
        result[0] = item;
        return result;
    }

    // Returns 'target' with 'items' appended.
    public static T[] AppendTo<T>(T[] items, T[] target)
    {
        // When either side is empty, the other side's own instance is returned without a copy. The
        // elements of target come first: items {3} and target {1,2} give {1,2,3}.
        if (items == null || items.Length == 0) return target.OrEmpty();
        if (target == null || target.Length == 0) return items;
        var result = new T[target.Length + items.Length];
        Array.Copy(target, result, target.Length);
        Array.Copy(items, 0, result, target.Length, items.Length);
        return result;
    }

    // Appends to an array used with a separate count of used elements.
    public static void Add<T>(ref T[] array, ref int count, T item)
    {
        // Because growth doubles the capacity, repeated adds rarely reallocate. The count advances
        // only after the item is stored.
        EnsureCapacity(ref array, count + 1);
        array[count++] = item;
    }

    public static void Insert<T>(ref T[] array, int index, T item)
    {
        int length = array != null ? array.Length : 0;
        var result = new T[length + 1];
        // index may range from 0 to length, and inserting at length appends. For example, {a,b,c}
        // with x at index 1 gives {a,x,b,c}.
        if (index > 0) Array.Copy(array, result, index);
        result[index] = item;
        if (index < length) Array.Copy(array, index, result, index + 1, length - index);
        array = result;
    }

    /// <summary>
    /// The array is replaced by a new one, so other references to the old array still see the
    /// removed element.
    /// </summary>
    public static void RemoveAt<T>(ref T[] array, int index) => array = array.Except(index);

    // Removes from an array used with a separate count of used elements (order is kept).
    public static void RemoveAt<T>(T[] array, ref int count, int index)
    {
        // Shifts the elements after index left by one, then clears the freed last slot so no stale
        // value stays. For example, count 4 and index 1: count becomes 3, slots 2 and 3 move to 1
        // and 2, and slot 3 is cleared.
        count--;
        Array.Copy(array, index + 1, array, index, count - index);
        array[count] = default;
    }

    // New array without the element at 'index'.
    public static T[] Except<T>(this T[] array, int index)
    {
        // A one-element array yields the shared empty array, whatever index is passed.
        if (array.Length == 1) return EmptyArray<T>.Value;
        var result = new T[array.Length - 1];
        Array.Copy(array, result, index);
        Array.Copy(array, index + 1, result, index, result.Length - index);
        return result;
    }

    // Moves the element at 'from' to 'to', shifting the elements between.
    public static void Move<T>(this T[] array, int from, int to)
    {
        if (from == to) return;
        T item = array[from];
        // Moving forward shifts the elements between one slot left. For example, {a,b,c,d} with
        // Move(0,2) copies b and c into slots 0 and 1, then puts a at 2, giving {b,c,a,d}.
        if (from < to) Array.Copy(array, from + 1, array, from, to - from);
        else Array.Copy(array, to, array, to + 1, from - to);
        array[to] = item;
    }

    // True when both hold the same items (in any order).
    public static bool SetEquals<T>(this T[] array, IEnumerable<T> other) => new HashSet<T>(array.OrEmpty()).SetEquals(other ?? EmptyArray<T>.Value);

    public static bool EqualsElements<T>(this T[] array, IEnumerable<T> other)
    {
        // If either side is null, the two count as equal only when both are null or empty. The
        // other sequence is checked for emptiness by starting an enumeration of it.
        if (array == null || other == null) return (array == null || array.Length == 0) == (other == null || !other.GetEnumerator().MoveNext());
        int i = 0;
        var comparer = EqualityComparer<T>.Default;
        foreach (var item in other)
            if (i >= array.Length || !comparer.Equals(array[i++], item)) return false;
        // An extra item in other fails inside the loop, while a shorter other fails here.
        return i == array.Length;
    }

    public static bool IsSorted<T>(this T[] array, IComparer<T> comparer, bool descending = false, bool unique = false)
    {
        for (int i = 1; i < array.Length; i++)
        {
            // Descending flips the sign of each comparison, and unique makes equal neighbours
            // fail. Arrays with fewer than two elements always count as sorted.
            int order = comparer.Compare(array[i - 1], array[i]);
            if (descending) order = -order;
            if (order > 0 || unique && order == 0) return false;
        }
        return true;
    }

    public static IEnumerable<T> Filtered<T>(this T[] array, Func<T, bool> predicate)
    {
        // Evaluated lazily: the predicate runs only as the result is enumerated, and a null array
        // yields nothing.
        foreach (var item in array.OrEmpty())
            if (predicate(item)) yield return item;
    }

    // Replaces the contents of 'target' with the elements of the array.
    public static void CopyToAndClear<T>(this T[] array, ICollection<T> target)
    {
        // The target is emptied even when the array is null.
        target.Clear();
        foreach (var item in array.OrEmpty()) target.Add(item);
    }

    public static string JoinString(this IEnumerable<string> items, string separator) => string.Join(separator, items);

    /// <summary>
    /// Walks from the last element to the first; a null array enumerates nothing.
    /// </summary>
    public static ArrayReverseEnumerator<T> Reverse<T>(this T[] array) => new ArrayReverseEnumerator<T>(array.OrEmpty());

    /// <summary>
    /// A null array gives an enumerator over zero elements.
    /// </summary>
    public static ArraySlice<T>.Enumerator GetArrayEnumerator<T>(this T[] array) => new ArraySlice<T>.Enumerator(array, 0, array != null ? array.Length : 0);
}

public static class ArrayExtensions
{
    // True when no item is there twice.
    public static bool IsDistinct<T>(ArrayReader<T> items) => items.HasUniqueElements();
}
