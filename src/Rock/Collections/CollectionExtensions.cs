/*
 * Adds helpers for List, HashSet, Dictionary and spans: scratch collections, order-changing
 * removal, sorted insertion, lookups that create missing entries, and comparisons. ClearToken is
 * returned by the Temporary overloads and holds one array, collection or IClearable, clearing it
 * in Dispose, so a scratch container kept in a field is emptied at the end of a using block. Some
 * helpers give views tied to the source, such as AsSpan over the list's own storage and the
 * reverse span enumerator.
 */
using System;
using System.Collections.Generic;

// Extension methods for lists, sets and dictionaries.
public static partial class CollectionExtensions
{
    // Clears the collection (or array) it was taken from when disposed: 'using (m_tmpList.Temporary()) { ... }'.
    public readonly struct ClearToken<T> : IDisposable
    {
        /// <summary>
        /// Each constructor sets only one of the three fields; Dispose clears whichever is
        /// non-null, and a default token clears nothing.
        /// </summary>
        private readonly ICollection<T> m_collection;
        private readonly T[] m_array;
        private readonly IClearable m_clearable;

        public ClearToken(ICollection<T> collection) { m_collection = collection; m_array = null; m_clearable = null; }
        public ClearToken(T[] array) { m_collection = null; m_array = array; m_clearable = null; }
        public ClearToken(IClearable clearable) { m_collection = null; m_array = null; m_clearable = clearable; }

        public void Dispose()
        {
            if (m_array != null) Array.Clear(m_array, 0, m_array.Length);
            m_collection?.Clear();
            m_clearable?.Clear();
        }
    }

    public static ClearToken<T> Temporary<T>(ICollection<T> collection) => new ClearToken<T>(collection);
    public static ClearToken<T> Temporary<T>(this List<T> list) => new ClearToken<T>(list);
    public static ClearToken<T> Temporary<T>(this HashSet<T> set) => new ClearToken<T>(set);
    /// <summary>
    /// A dictionary is an ICollection of its key-value pairs, so the token's element type is
    /// KeyValuePair.
    /// </summary>
    public static ClearToken<KeyValuePair<TKey, TValue>> Temporary<TKey, TValue>(this Dictionary<TKey, TValue> dictionary) => new ClearToken<KeyValuePair<TKey, TValue>>(dictionary);
    public static ClearToken<T> Temporary<T>(this T[] array) => new ClearToken<T>(array);
    public static ClearToken<T> Temporary<T>(this ArrayStore<T> store) => new ClearToken<T>(store);

    // Removes the element by moving the last one in its place (order is not kept).
    public static void RemoveAtFast<T>(this List<T> list, int index)
    {
        int last = list.Count - 1;
        list[index] = list[last];
        list.RemoveAt(last);
    }

    // Removes the first element equal to 'item' by the comparer.
    public static bool Remove<T>(this List<T> list, T item, IEqualityComparer<T> comparer)
    {
        int index = list.FindIndex(x => comparer.Equals(x, item));
        if (index >= 0) list.RemoveAt(index);
        return index >= 0;
    }

    public static T Pop<T>(this List<T> list)
    {
        // An empty list gives last = -1, so the indexer throws; TryPop checks Count first.
        int last = list.Count - 1;
        T item = list[last];
        list.RemoveAt(last);
        return item;
    }

    public static bool TryPop<T>(this List<T> list, out T item)
    {
        if (list.Count == 0)
        {
            item = default;
            return false;
        }
        item = list.Pop();
        return true;
    }

    public static bool TryGetIndex<T>(this List<T> list, T item, out int index)
    {
        index = list.IndexOf(item);
        return index >= 0;
    }

    public static T First<T>(this IEnumerable<T> items)
    {
        using (var e = items.GetEnumerator())
            return e.MoveNext() ? e.Current : throw new InvalidOperationException("The sequence is empty");
    }

    public static T FirstOrDefault<T>(this List<T> list) => list.Count > 0 ? list[0] : default;
    public static T FirstOrDefault<T>(this ListReader<T> list) => list.Count > 0 ? list[0] : default;
    public static T Last<T>(this List<T> list) => list[list.Count - 1];

    /// <summary>
    /// The generic constraint lets struct enumerators be advanced without boxing; the enumerator is
    /// consumed from its current position.
    /// </summary>
    public static void AddRange<T, TEnumerator>(this List<T> list, TEnumerator items) where TEnumerator : IEnumerator<T>
    {
        while (items.MoveNext()) list.Add(items.Current);
    }

    public static void AddRangeFast<T>(this List<T> list, T[] items)
    {
        // Grow factor 1 grows to exactly the needed size: Count 5, capacity 8 and 10 items give
        // capacity 15 before the adds.
        list.EnsureCapacity(list.Count + items.Length, 1f);
        for (int i = 0; i < items.Length; i++) list.Add(items[i]);
    }

    // Grows the capacity to at least 'count', by 'growFactor' times the current capacity when it has to grow.
    public static void EnsureCapacity<T>(this List<T> list, int count, float growFactor)
    {
        // Only grows; capacity 8, count 10 and factor 2 give max(10, 16) = 16.
        if (list.Capacity < count) list.Capacity = Math.Max(count, (int)(list.Capacity * growFactor));
    }

    // Inserts the item after all the items that are not greater than it.
    public static void InsertSorted<T>(this List<T> list, T item, IComparer<T> comparer = null)
    {
        comparer = comparer ?? Comparer<T>.Default;
        // Binary search for the first element greater than item, in a list already sorted by the
        // comparer; equal elements stay before the new one.
        int low = 0, high = list.Count;
        while (low < high)
        {
            int mid = (low + high) / 2;
            // Trace for [1, 2, 2, 3] inserting 2: mid 2 holds 2 so low becomes 3, mid 3 holds 3 so
            // high becomes 3, and 2 is inserted at 3, after both 2s.
            if (comparer.Compare(list[mid], item) <= 0) low = mid + 1;
            else high = mid;
        }
        list.Insert(low, item);
    }

    // The list's own storage: writes through the span change the list.
    public static Span<T> AsSpan<T>(this List<T> list) => new Span<T>((T[])ListItems<T>.Field.GetValue(list), 0, list.Count);

    private static class ListItems<T>
    {
        /// <summary>
        /// Looked up once per element type, as each closed ListItems&lt;T&gt; has its own static
        /// field. AsSpan reads this array once, so after the list grows into a new array an earlier
        /// span no longer reflects it.
        /// </summary>
        public static readonly System.Reflection.FieldInfo Field = typeof(List<T>).GetField("_items", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
    }

    public static ArrayReverseEnumerator<T> ReverseReader<T>(this List<T> list) => new ArrayReverseEnumerator<T>(list);

    // Copies the set into the array (grown when too small) and gives the copied part: the set may change meanwhile.
    public static ArraySlice<T> CopyTo<T>(this HashSet<T> set, ref T[] array)
    {
        ArrayHelper.EnsureCapacity(ref array, set.Count);
        set.CopyTo(array);
        return new ArraySlice<T>(array, 0, set.Count);
    }

    // Enumerates the items, the list is cleared when the enumeration ends.
    public static IEnumerable<T> EnumerateAndClear<T>(this List<T> list)
    {
        // An iterator: nothing runs until the first MoveNext, and the finally runs when
        // enumeration ends or the enumerator is disposed early, as by break in foreach. A sequence
        // never enumerated leaves the list uncleared.
        try
        {
            foreach (var item in list) yield return item;
        }
        finally
        {
            list.Clear();
        }
    }

    public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items) => set.UnionWith(items);

    // Adds the item when 'contains' is true, removes it otherwise.
    public static bool Set<T>(this HashSet<T> set, T item, bool contains) => contains ? set.Add(item) : set.Remove(item);

    public static T RemoveFirst<T>(this HashSet<T> set)
    {
        using (var enumerator = set.GetEnumerator())
        {
            // Takes whichever element enumeration reaches first; Current is read before the
            // Remove, and MoveNext is not called again after it, since changing the set
            // invalidates the enumerator.
            if (!enumerator.MoveNext()) throw new InvalidOperationException("Set is empty");
            T item = enumerator.Current;
            set.Remove(item);
            return item;
        }
    }

    public static TValue GetOrCreate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
    {
        // One lookup when the key exists; otherwise the assignment inside the call stores the new
        // value in both the dictionary and the local.
        if (!dictionary.TryGetValue(key, out var value)) dictionary.Add(key, value = new TValue());
        return value;
    }

    // Adds the value to the key's list (created when missing).
    public static void Add<TKey, TValue>(this Dictionary<TKey, List<TValue>> dictionary, TKey key, TValue value) => dictionary.GetOrCreate(key).Add(value);

    public static bool SetEquals<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> other)
    {
        // The same reference, including both null, is equal; then null or a count mismatch is not.
        // With equal counts, finding every key with an equal value means the same entries, with
        // values compared by EqualityComparer<TValue>.Default.
        if (dictionary == other) return true;
        if (dictionary == null || other == null || dictionary.Count != other.Count) return false;
        var comparer = EqualityComparer<TValue>.Default;
        foreach (var pair in dictionary)
            if (!other.TryGetValue(pair.Key, out var value) || !comparer.Equals(pair.Value, value)) return false;
        return true;
    }

    public static TResult[] ToArray<TKey, TValue, TResult>(this Dictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, TResult> selector)
    {
        var result = new TResult[dictionary.Count];
        int i = 0;
        foreach (var pair in dictionary) result[i++] = selector(pair);
        return result;
    }

    public static bool HasUniqueElements<T>(this IEnumerable<T> items)
    {
        var set = new HashSet<T>();
        // Stops at the first item the set already holds; an empty sequence gives true.
        foreach (var item in items)
            if (!set.Add(item)) return false;
        return true;
    }

    // True when the lists share an item.
    public static bool Intersects<T>(this ListReader<T> list, IEnumerable<T> other)
    {
        foreach (var item in other)
            if (list.Contains(item)) return true;
        return false;
    }

    public static T[] Filter<T>(this IEnumerable<T> items, Func<T, bool> predicate)
    {
        var result = new List<T>();
        foreach (var item in items)
            if (predicate(item)) result.Add(item);
        return result.ToArray();
    }

    public static string JoinStringOrDefault(this IEnumerable<string> items, string separator, string defaultValue = "")
    {
        string result = string.Join(separator, items);
        // Only an empty join gives the default: no items, or all-empty items joined with an empty
        // separator; two empty strings with ", " give ", ".
        return result.Length > 0 ? result : defaultValue;
    }

    // Like ToDictionary, a later duplicate key replaces the earlier value.
    public static Dictionary<TKey, TValue> ToDictionaryOverwrite<T, TKey, TValue>(this IEnumerable<T> items, Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
    {
        var result = new Dictionary<TKey, TValue>();
        foreach (var item in items) result[keySelector(item)] = valueSelector(item);
        return result;
    }

    public static DictionaryEnumerable<TKey, TValue> ToDictionaryEnumerable<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> items) => new DictionaryEnumerable<TKey, TValue>(items);

    public static ReverseSpanEnumerator<T> Reverse<T>(this ReadOnlySpan<T> span) => new ReverseSpanEnumerator<T>(span);

    public ref struct ReverseSpanEnumerator<T>
    {
        private readonly ReadOnlySpan<T> m_span;
        private int m_index;

        public ReverseSpanEnumerator(ReadOnlySpan<T> span)
        {
            m_span = span;
            // Starts one past the end because MoveNext decrements first: a span of 3 yields
            // indices 2, 1, 0.
            m_index = span.Length;
        }

        public T Current => m_span[m_index];
        public bool MoveNext() => --m_index >= 0;
        /// <summary>
        /// Returns a copy of itself so foreach can use it directly.
        /// </summary>
        public ReverseSpanEnumerator<T> GetEnumerator() => this;
    }
}

// Key-value pairs shown as a dictionary (inspector and debug views); enumerates the source each time.
public readonly struct DictionaryEnumerable<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
{
    private readonly IEnumerable<KeyValuePair<TKey, TValue>> m_items;

    public DictionaryEnumerable(IEnumerable<KeyValuePair<TKey, TValue>> items) { m_items = items; }

    /// <summary>
    /// A null source enumerates as empty.
    /// </summary>
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => (m_items ?? Array.Empty<KeyValuePair<TKey, TValue>>()).GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
