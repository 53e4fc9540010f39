using System;

// Array indexed by small ids (connection id, message type...): grows to fit the highest index used.
public class ArrayStore<T> : IClearable
{
    public T[] Data;
    private int m_length;

    public ArrayStore(int capacity)
    {
        Data = new T[Math.Max(capacity, 1)];
    }

    // One past the highest index stored.
    public int Length => m_length;

    public T this[int index]
    {
        get => GetValueOrDefault(index);
        set => GetOrAdd(index) = value;
    }

    public T GetValueOrDefault(int index) => (uint)index < (uint)m_length ? Data[index] : default;

    public ref T GetOrAdd(int index)
    {
        if (index >= m_length)
        {
            ArrayHelper.EnsureCapacity(ref Data, index + 1);
            m_length = index + 1;
        }
        return ref Data[index];
    }

    public void Clear()
    {
        Array.Clear(Data, 0, m_length);
        m_length = 0;
    }
}
