using System;

// Queue in a ring buffer that grows when full.
public class ArrayQueue<T>
{
    private T[] m_elements;
    private int m_head;
    private int m_count;

    public ArrayQueue(int capacity)
    {
        m_elements = new T[Math.Max(capacity, 1)];
    }

    public int Count => m_count;
    public int Capacity => m_elements.Length;
    // The raw ring buffer: the queue starts at HeadIndex and wraps around.
    public T[] Elements => m_elements;
    // Index in Elements where the next element is enqueued.
    public int TailIndex => (m_head + m_count) % m_elements.Length;

    // Index 0 is the front (oldest element).
    public ref T this[int index]
    {
        get
        {
            if ((uint)index >= (uint)m_count) throw new ArgumentOutOfRangeException(nameof(index));
            return ref m_elements[(m_head + index) % m_elements.Length];
        }
    }

    public ref T Front => ref this[0];
    public ref T Back => ref this[m_count - 1];

    public void Enqueue(T item)
    {
        if (m_count == m_elements.Length) Grow();
        m_elements[TailIndex] = item;
        m_count++;
    }

    public T Dequeue()
    {
        if (m_count == 0) throw new InvalidOperationException("Queue is empty");
        T item = m_elements[m_head];
        m_elements[m_head] = default;
        m_head = (m_head + 1) % m_elements.Length;
        m_count--;
        return item;
    }

    // Drops the 'count' oldest elements.
    public void Dequeue(int count)
    {
        for (int i = 0; i < count; i++) Dequeue();
    }

    public void Clear()
    {
        Array.Clear(m_elements, 0, m_elements.Length);
        m_head = 0;
        m_count = 0;
    }

    // Enumerates from the front (oldest) to the back.
    public Enumerator GetEnumerator() => new Enumerator(this);

    public struct Enumerator
    {
        private readonly ArrayQueue<T> m_queue;
        private int m_index;

        public Enumerator(ArrayQueue<T> queue)
        {
            m_queue = queue;
            m_index = -1;
        }

        public ref T Current => ref m_queue[m_index];
        public bool MoveNext() => ++m_index < m_queue.m_count;
    }

    private void Grow()
    {
        var elements = new T[m_elements.Length * 2];
        for (int i = 0; i < m_count; i++) elements[i] = m_elements[(m_head + i) % m_elements.Length];
        m_elements = elements;
        m_head = 0;
    }
}
