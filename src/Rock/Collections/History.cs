using System.Collections.Generic;

// Back/forward history (like a browser): adding after going back drops the forward entries; the oldest entries
// are dropped beyond the capacity.
public struct History<T>
{
    private List<T> m_items;
    private int m_capacity;
    private int m_index;

    public History(int capacity)
    {
        m_items = new List<T>(capacity);
        m_capacity = capacity;
        m_index = -1;
    }

    public int Count => m_items != null ? m_items.Count : 0;
    public T Current => m_items[m_index];
    public T CurrentOrDefault => m_index >= 0 ? m_items[m_index] : default;
    public bool CanGoBack => m_index > 0;
    public bool CanGoForward => m_items != null && m_index < m_items.Count - 1;

    public void Add(T item)
    {
        m_items.RemoveRange(m_index + 1, m_items.Count - m_index - 1);
        m_items.Add(item);
        if (m_items.Count > m_capacity) m_items.RemoveAt(0);
        m_index = m_items.Count - 1;
    }

    // Replaces the current entry (adds it when there is none).
    public void Overwrite(T item)
    {
        if (m_index < 0) Add(item);
        else m_items[m_index] = item;
    }

    public void GoBack()
    {
        if (CanGoBack) m_index--;
    }

    public void GoForward()
    {
        if (CanGoForward) m_index++;
    }
}
