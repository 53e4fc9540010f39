/*
 * Wraps List, HashSet and Dictionary in read-only structs that read the live collection, convert
 * implicitly from it, and treat a null collection as empty. Count and membership tests check for
 * null, while enumeration and dictionary lookups fall back to a shared static empty instance per
 * type argument. Enumerators are the collections' own struct enumerators, so foreach over a reader
 * allocates nothing, while the interface enumerators box them. The key and value readers reach the
 * empty dictionary through DictionaryReader.Empty.
 */
using System.Collections;

namespace System.Collections.Generic
{
    // Read-only view of a live List<T>.
    public readonly struct ListReader<T> : IReadOnlyList<T>
    {
        /// <summary>
        /// Shared per T; a null reader enumerates this list, which nothing here adds to.
        /// </summary>
        public static readonly ListReader<T> Empty = new ListReader<T>(new List<T>(0));

        private readonly List<T> m_list;

        public ListReader(List<T> list) { m_list = list; }

        public int Count => m_list != null ? m_list.Count : 0;
        /// <summary>
        /// Tells a null list apart from an empty one, which Count cannot do.
        /// </summary>
        public bool IsNull => m_list == null;
        /// <summary>
        /// The indexer has no null fallback, so it needs a list and an index below Count.
        /// </summary>
        public T this[int index] => m_list[index];

        public int IndexOf(T item) => m_list != null ? m_list.IndexOf(item) : -1;
        public bool Contains(T item) => m_list != null && m_list.Contains(item);
        // An item seen as one of its base types (an Inventory looked up as an InventoryBase).
        public bool Contains<TItem>(TItem item) where TItem : class => item is T value && Contains(value);
        /// <summary>
        /// A null list yields the shared empty array rather than a new one.
        /// </summary>
        public T[] ToArray() => m_list != null ? m_list.ToArray() : EmptyArray<T>.Value;
        /// <summary>
        /// On a null list nothing is copied and 'array' is left as it was.
        /// </summary>
        public void CopyTo(int index, T[] array, int arrayIndex, int count) => m_list?.CopyTo(index, array, arrayIndex, count);

        public List<T>.Enumerator GetEnumerator() => (m_list ?? Empty.m_list).GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator ListReader<T>(List<T> list) => new ListReader<T>(list);

        /// <summary>
        /// Shows the element type and count, for example Int32[3].
        /// </summary>
        public override string ToString() => $"{typeof(T).Name}[{Count}]";
    }

    // Read-only view of a live HashSet<T>.
    public readonly struct HashSetReader<T> : IReadOnlyCollection<T>
    {
        public static readonly HashSetReader<T> Empty = new HashSetReader<T>(new HashSet<T>());

        private readonly HashSet<T> m_set;

        public HashSetReader(HashSet<T> set) { m_set = set; }

        public int Count => m_set != null ? m_set.Count : 0;
        /// <summary>
        /// HashSetIntersectEnumerator reads this to skip filtering when no filter set is given.
        /// </summary>
        public bool IsNull => m_set == null;

        public bool Contains(T item) => m_set != null && m_set.Contains(item);

        public HashSet<T>.Enumerator GetEnumerator() => (m_set ?? Empty.m_set).GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator HashSetReader<T>(HashSet<T> set) => new HashSetReader<T>(set);

        public override string ToString() => $"{typeof(T).Name}{{{Count}}}";
    }

    // Read-only view of a live Dictionary<TKey, TValue>.
    public readonly struct DictionaryReader<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
    {
        public static readonly DictionaryReader<TKey, TValue> Empty = new DictionaryReader<TKey, TValue>(new Dictionary<TKey, TValue>());

        private readonly Dictionary<TKey, TValue> m_dictionary;

        public DictionaryReader(Dictionary<TKey, TValue> dictionary) { m_dictionary = dictionary; }

        /// <summary>
        /// Fallback used by the lookups and enumerators; Count and ContainsKey check the field
        /// itself instead.
        /// </summary>
        private Dictionary<TKey, TValue> Dictionary => m_dictionary ?? Empty.m_dictionary;
        public int Count => m_dictionary != null ? m_dictionary.Count : 0;
        /// <summary>
        /// On a missing key or a null dictionary, the empty fallback throws KeyNotFoundException.
        /// </summary>
        public TValue this[TKey key] => Dictionary[key];
        /// <summary>
        /// The implicit conversions from the dictionary build these readers.
        /// </summary>
        public DictionaryKeyReader<TKey, TValue> Keys => Dictionary;
        public DictionaryValueReader<TKey, TValue> Values => Dictionary;
        /// <summary>
        /// The interface versions hand out the dictionary's own collections instead of the reader
        /// structs.
        /// </summary>
        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Dictionary.Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Dictionary.Values;

        public bool ContainsKey(TKey key) => m_dictionary != null && m_dictionary.ContainsKey(key);
        public bool Contains(TKey key) => ContainsKey(key);
        /// <summary>
        /// Taking the enumerator as a generic parameter lets struct enumerators pass without
        /// boxing; the walk stops at the first key present and returns false when there are no
        /// keys.
        /// </summary>
        public bool ContainsAnyKey<TEnumerator>(TEnumerator keys) where TEnumerator : IEnumerator<TKey>
        {
            while (keys.MoveNext())
                if (ContainsKey(keys.Current)) return true;
            return false;
        }

        /// <summary>
        /// Through the fallback, a null dictionary reports every key as missing, with value
        /// default.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value) => Dictionary.TryGetValue(key, out value);
        /// <summary>
        /// Returns 'defaultValue' for a missing key or a null dictionary.
        /// </summary>
        public TValue GetValueOrDefault(TKey key, TValue defaultValue = default) => Dictionary.TryGetValue(key, out var value) ? value : defaultValue;

        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => Dictionary.GetEnumerator();
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator DictionaryReader<TKey, TValue>(Dictionary<TKey, TValue> dictionary) => new DictionaryReader<TKey, TValue>(dictionary);

        /// <summary>
        /// For example String-&gt;Int32{2}.
        /// </summary>
        public override string ToString() => $"{typeof(TKey).Name}->{typeof(TValue).Name}{{{Count}}}";
    }

    // Read-only view of the keys of a live dictionary.
    public readonly struct DictionaryKeyReader<TKey, TValue> : IReadOnlyCollection<TKey>
    {
        private readonly Dictionary<TKey, TValue> m_dictionary;

        public DictionaryKeyReader(Dictionary<TKey, TValue> dictionary) { m_dictionary = dictionary; }

        /// <summary>
        /// Reaches the shared empty dictionary through DictionaryReader's Empty, so the key, value
        /// and dictionary readers share one instance per type pair.
        /// </summary>
        private Dictionary<TKey, TValue> Dictionary => m_dictionary ?? DictionaryReader<TKey, TValue>.Empty.Keys.m_dictionary;
        public int Count => m_dictionary != null ? m_dictionary.Count : 0;

        public Dictionary<TKey, TValue>.KeyCollection.Enumerator GetEnumerator() => Dictionary.Keys.GetEnumerator();
        IEnumerator<TKey> IEnumerable<TKey>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator DictionaryKeyReader<TKey, TValue>(Dictionary<TKey, TValue> dictionary) => new DictionaryKeyReader<TKey, TValue>(dictionary);
    }

    // Read-only view of the values of a live dictionary.
    public readonly struct DictionaryValueReader<TKey, TValue> : IReadOnlyCollection<TValue>
    {
        private readonly Dictionary<TKey, TValue> m_dictionary;

        public DictionaryValueReader(Dictionary<TKey, TValue> dictionary) { m_dictionary = dictionary; }

        /// <summary>
        /// Same shared empty dictionary as the key reader.
        /// </summary>
        private Dictionary<TKey, TValue> Dictionary => m_dictionary ?? DictionaryReader<TKey, TValue>.Empty.Values.m_dictionary;
        public int Count => m_dictionary != null ? m_dictionary.Count : 0;

        public Dictionary<TKey, TValue>.ValueCollection.Enumerator GetEnumerator() => Dictionary.Values.GetEnumerator();
        IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator DictionaryValueReader<TKey, TValue>(Dictionary<TKey, TValue> dictionary) => new DictionaryValueReader<TKey, TValue>(dictionary);
    }
}
