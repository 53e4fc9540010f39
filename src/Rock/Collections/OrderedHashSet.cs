/*
 * Keeps items in a list for order and in a dictionary from item to list index for lookups, so
 * every change must update both. Removing or inserting shifts the later items and rewrites their
 * stored indices, which costs time in proportion to the items after that position. Reader, View
 * and Enumerator read the live list directly, stepping forwards or backwards from a start index;
 * Reader treats a null set as a shared empty one. OrderedDictionary pairs keys with values in the
 * same list-plus-index layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// Set that keeps its items in the order they were added (removing keeps the order of the others).
public class OrderedHashSet<T>
{
    private readonly List<T> m_items;
    private readonly Dictionary<T, int> m_indices;

    public OrderedHashSet() : this(0) { }
    public OrderedHashSet(int capacity) : this(capacity, null) { }

    public OrderedHashSet(int capacity, IEqualityComparer<T> comparer)
    {
        m_items = new List<T>(capacity);
        // A null comparer makes the dictionary use the default equality for T.
        m_indices = new Dictionary<T, int>(capacity, comparer);
    }

    public int Count => m_items.Count;
    public T this[int index] => m_items[index];
    public Reader Items => new Reader(this);

    public bool Contains(T item) => m_indices.ContainsKey(item);
    public int IndexOf(T item) => m_indices.TryGetValue(item, out int index) ? index : -1;

    public bool Add(T item)
    {
        if (m_indices.ContainsKey(item)) return false;
        // The new item's index is the current count, which is where the list's Add puts it.
        m_indices.Add(item, m_items.Count);
        m_items.Add(item);
        return true;
    }

    public bool Remove(T item)
    {
        if (!m_indices.TryGetValue(item, out int index)) return false;
        RemoveAt(index);
        return true;
    }

    public void RemoveAt(int index)
    {
        m_indices.Remove(m_items[index]);
        m_items.RemoveAt(index);
        // Every item after the removed one moved down by one, so its stored index is rewritten;
        // removing index 1 of [a, b, c] leaves c stored at index 1.
        for (int i = index; i < m_items.Count; i++) m_indices[m_items[i]] = i;
    }

    // Moves the item (added when missing) to the start or the end of the order.
    public void MoveFirst(T item) => Move(item, 0);
    public void MoveLast(T item) => Move(item, -1);

    private void Move(T item, int index)
    {
        Remove(item);
        // A negative index means the end; Add appends after Remove, so the item becomes last even
        // if it was already present.
        if (index < 0) Add(item);
        else
        {
            m_items.Insert(index, item);
            // Items from the insert point on shifted up by one; for MoveFirst every item is
            // reindexed.
            for (int i = index; i < m_items.Count; i++) m_indices[m_items[i]] = i;
        }
    }

    public bool TryGetFirst(out T item)
    {
        item = m_items.Count > 0 ? m_items[0] : default;
        return m_items.Count > 0;
    }

    public T[] ToArray() => m_items.ToArray();

    public List<T>.Enumerator GetEnumerator() => m_items.GetEnumerator();

    // Read-only view of a live set.
    public readonly struct Reader : IReadOnlyList<T>
    {
        private readonly OrderedHashSet<T> m_set;

        public Reader(OrderedHashSet<T> set) { m_set = set; }

        public int Count => m_set != null ? m_set.Count : 0;
        /// <summary>
        /// Unlike Count and Contains, these index the set's list directly, so they need a non-null
        /// set and a valid index.
        /// </summary>
        public T this[int index] => m_set.m_items[index];
        public T First => m_set.m_items[0];
        public bool Contains(T item) => m_set != null && m_set.Contains(item);
        public T[] ToArray() => m_set != null ? m_set.ToArray() : EmptyArray<T>.Value;

        // The items from the last added to the first.
        public View Reversed => new View(m_set ?? Empty, Count - 1, -1);
        // The items from 'item' on (from the first when it is not in the set).
        public View StartWith(T item) => new View(m_set ?? Empty, 0, 1).StartWith(item);

        public Enumerator GetEnumerator() => new Enumerator(m_set ?? Empty, 0, 1);
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static readonly OrderedHashSet<T> Empty = new OrderedHashSet<T>();

        public static implicit operator Reader(OrderedHashSet<T> set) => new Reader(set);
    }

    // The items of a live set from a start index, forwards (step 1) or backwards (step -1).
    public readonly struct View
    {
        private readonly OrderedHashSet<T> m_set;
        private readonly int m_start;
        private readonly int m_step;

        public View(OrderedHashSet<T> set, int start, int step)
        {
            m_set = set;
            m_start = start;
            m_step = step;
        }

        public View StartWith(T item)
        {
            int index = m_set.IndexOf(item);
            // A missing item starts the walk at the first index for forward steps and at the last
            // for backward steps; with 5 items going backwards, it starts at 4.
            return new View(m_set, index >= 0 ? index : m_step > 0 ? 0 : m_set.Count - 1, m_step);
        }

        public Enumerator GetEnumerator() => new Enumerator(m_set, m_start, m_step);
    }

    public struct Enumerator : IEnumerator<T>
    {
        private readonly OrderedHashSet<T> m_set;
        private readonly int m_step;
        private int m_index;

        public Enumerator(OrderedHashSet<T> set, int start, int step)
        {
            m_set = set;
            m_step = step;
            // Starts one step before 'start', so the first MoveNext lands on it.
            m_index = start - step;
        }

        public T Current => m_set.m_items[m_index];
        object IEnumerator.Current => Current;
        /// <summary>
        /// The unsigned compare ends the walk both past the last item and below zero when stepping
        /// backwards, since -1 becomes a huge value; it reads the count on each step, so changing
        /// the set during the walk changes where it stops.
        /// </summary>
        public bool MoveNext() => (uint)(m_index += m_step) < (uint)m_set.m_items.Count;
        public void Reset() => throw new NotSupportedException();
        public void Dispose() { }
    }
}

// Dictionary that keeps its entries in the order they were added (removing keeps the order of the others).
public class OrderedDictionary<TKey, TValue> : IReadOnlyList<KeyValuePair<TKey, TValue>>
{
    private readonly List<KeyValuePair<TKey, TValue>> m_items;
    private readonly Dictionary<TKey, int> m_indices;

    public OrderedDictionary(int capacity) : this(capacity, null) { }

    public OrderedDictionary(int capacity, IEqualityComparer<TKey> comparer)
    {
        m_items = new List<KeyValuePair<TKey, TValue>>(capacity);
        m_indices = new Dictionary<TKey, int>(capacity, comparer);
    }

    public int Count => m_items.Count;
    public KeyValuePair<TKey, TValue> this[int index] => m_items[index];
    public Reader Items => new Reader(this);

    public bool TryGetValue(TKey key, out TValue value)
    {
        if (m_indices.TryGetValue(key, out int index))
        {
            value = m_items[index].Value;
            return true;
        }
        value = default;
        return false;
    }

    public void Add(TKey key, TValue value)
    {
        // Dictionary.Add throws on a duplicate key before the list is touched, so the two stay in
        // step.
        m_indices.Add(key, m_items.Count);
        m_items.Add(new KeyValuePair<TKey, TValue>(key, value));
    }

    public List<KeyValuePair<TKey, TValue>>.Enumerator GetEnumerator() => m_items.GetEnumerator();
    IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    // Read-only view of a live dictionary.
    public readonly struct Reader
    {
        private readonly OrderedDictionary<TKey, TValue> m_dictionary;

        public Reader(OrderedDictionary<TKey, TValue> dictionary) { m_dictionary = dictionary; }

        public bool TryGetValue(TKey key, out TValue value)
        {
            // The value is set to default first because out parameters must be assigned even when
            // the dictionary is null.
            value = default;
            return m_dictionary != null && m_dictionary.TryGetValue(key, out value);
        }
    }
}
