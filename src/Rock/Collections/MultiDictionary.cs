/*
 * Groups values under keys in two ways. MultiDictionary maps each key to a list created on its
 * first Add and hands that list out wrapped in a ValueList, which enumerates the live list, or an
 * empty one when it wraps none. Reader forwards lookups and treats a missing dictionary as having
 * no keys. Grouping keeps its groups in a list in the order their keys first came, with a
 * key-to-position dictionary beside it. Each Group holds the list that later Adds append to.
 */
using System.Collections.Generic;

// Dictionary holding a list of values per key.
public class MultiDictionary<TKey, TValue>
{
    private readonly Dictionary<TKey, List<TValue>> m_lookup;

    public MultiDictionary() : this(0) { }
    public MultiDictionary(int capacity) { m_lookup = new Dictionary<TKey, List<TValue>>(capacity); }

    // Adds the key with no values (when it is not there yet).
    public ValueList Add(TKey key)
    {
        // Reuses the key's list, so values added later land in the same list that earlier
        // ValueLists see.
        if (!m_lookup.TryGetValue(key, out var list)) m_lookup.Add(key, list = new List<TValue>());
        return new ValueList(list);
    }

    public void Add(TKey key, TValue value) => Add(key).List.Add(value);

    public bool Remove(TKey key) => m_lookup.Remove(key);

    /// <summary>
    /// 'values' is left unchanged when the key is missing, so a caller can preset it; a default
    /// ValueList still enumerates as empty.
    /// </summary>
    public bool TryGetValues(TKey key, ref ValueList values)
    {
        if (!m_lookup.TryGetValue(key, out var list)) return false;
        values = new ValueList(list);
        return true;
    }

    public readonly struct ValueList
    {
        internal readonly List<TValue> List;

        public ValueList(List<TValue> list) { List = list; }

        public List<TValue>.Enumerator GetEnumerator() => (List ?? Empty).GetEnumerator();

        private static readonly List<TValue> Empty = new List<TValue>(0);
    }

    // Read-only view of a live multi-dictionary.
    public readonly struct Reader
    {
        private readonly MultiDictionary<TKey, TValue> m_dictionary;

        public Reader(MultiDictionary<TKey, TValue> dictionary) { m_dictionary = dictionary; }

        public bool TryGetValues(TKey key, ref ValueList values) => m_dictionary != null && m_dictionary.TryGetValues(key, ref values);

        public static implicit operator Reader(MultiDictionary<TKey, TValue> dictionary) => new Reader(dictionary);
    }
}

// Values grouped by key, the groups kept in the order their keys first came.
public class Grouping<TKey, TValue>
{
    private readonly List<Group<TKey, TValue>> m_groups;
    private readonly Dictionary<TKey, int> m_indices;
    /// <summary>
    /// Initial capacity of each new group's value list.
    /// </summary>
    private readonly int m_groupCapacity;

    public Grouping(int capacity, int groupCapacity, IEqualityComparer<TKey> comparer = null)
    {
        m_groups = new List<Group<TKey, TValue>>(capacity);
        m_indices = new Dictionary<TKey, int>(capacity, comparer);
        m_groupCapacity = groupCapacity;
    }

    public ListReader<Group<TKey, TValue>> Groups => m_groups;

    public void Add(TKey key, TValue value)
    {
        if (!m_indices.TryGetValue(key, out int index))
        {
            // The new group's index is its position at the end of m_groups; Clear empties both
            // collections together, so the stored indices stay in step.
            m_indices.Add(key, index = m_groups.Count);
            m_groups.Add(new Group<TKey, TValue>(key, new List<TValue>(m_groupCapacity)));
        }
        m_groups[index].Values.Add(value);
    }

    public void Clear()
    {
        m_groups.Clear();
        m_indices.Clear();
    }
}

// A key with its values (see Grouping).
public readonly struct Group<TKey, TValue>
{
    public readonly TKey Key;
    internal readonly List<TValue> Values;

    public Group(TKey key, List<TValue> values)
    {
        Key = key;
        Values = values;
    }

    public int Count => Values != null ? Values.Count : 0;
    public TValue this[int index] => Values[index];
}
