using System;
using System.Runtime.InteropServices;

// A value that can be reset to its empty state (temporary buffers kept in static fields).
public interface IClearable
{
    void Clear();
}

public static class ClearableExtensions
{
    // Clears the value it was taken from when disposed: 'using (ClearableExtensions.Temporary(ref m_tmp)) { ... }'.
    public readonly ref struct ClearableToken<T> : IDisposable where T : struct, IClearable
    {
        private readonly Span<T> m_value;

        public ClearableToken(Span<T> value) { m_value = value; }

        public void Dispose()
        {
            if (m_value.Length != 0) m_value[0].Clear();
        }
    }

    public static ClearableToken<T> Temporary<T>(this scoped ref T value) where T : struct, IClearable => new ClearableToken<T>(MemoryMarshal.CreateSpan(ref value, 1));
}
