using System;

// Stack reused as temporary storage: a token taken before pushing drops what was pushed after it when disposed.
public class PushStack<T>
{
    public T[] Data;
    public int Count;

    public PushStack(int capacity)
    {
        Data = new T[Math.Max(capacity, 1)];
    }

    public void Push(T item)
    {
        ArrayHelper.EnsureCapacity(ref Data, Count + 1);
        Data[Count++] = item;
    }

    public Token GetToken() => new Token(this, Count);

    public readonly struct Token : IDisposable
    {
        private readonly PushStack<T> m_stack;
        private readonly int m_count;

        public Token(PushStack<T> stack, int count)
        {
            m_stack = stack;
            m_count = count;
        }

        public void Dispose()
        {
            if (m_stack == null || m_stack.Count < m_count) return;
            Array.Clear(m_stack.Data, m_count, m_stack.Count - m_count);
            m_stack.Count = m_count;
        }
    }
}

// Characters pushed one string after another into one buffer; the token of a push drops it (and what followed) when disposed.
public class TextStack
{
    public char[] Data;
    public int Length;

    public TextStack(int capacity)
    {
        Data = new char[Math.Max(capacity, 1)];
    }

    public Token Push(string text, out CharSpan span)
    {
        var token = new Token(this, Length);
        text = text ?? string.Empty;
        ArrayHelper.EnsureCapacity(ref Data, Length + text.Length);
        text.CopyTo(0, Data, Length, text.Length);
        span = new CharSpan(Data, Length, text.Length);
        Length += text.Length;
        return token;
    }

    public readonly struct Token : IDisposable
    {
        private readonly TextStack m_stack;
        private readonly int m_length;

        public Token(TextStack stack, int length)
        {
            m_stack = stack;
            m_length = length;
        }

        public void Dispose()
        {
            if (m_stack != null && m_stack.Length > m_length) m_stack.Length = m_length;
        }
    }
}
