using System.Text;
using UnityEngine;

namespace Rock.Logging { }

/// <summary>Log text collected in a builder and written as one message when flushed.</summary>
public class DelayedLog
{
    private readonly StringBuilder m_builder;
    private TimeOffset m_lastFlush;

    public StringBuilder Builder => m_builder;

    public DelayedLog(int capacity)
    {
        m_builder = new StringBuilder(capacity);
    }

    /// <summary>Writes the collected text (if any) and clears it.</summary>
    public void Flush(Object context)
    {
        m_lastFlush = TimeOffset.Now;
        if (m_builder.Length == 0)
            return;
        Debug.Log(m_builder.ToString(), context);
        m_builder.Clear();
    }

    /// <summary>Writes the collected text when the delay passed since the last write or the text is longer than maxLength.</summary>
    public void Flush(Object context, TimeOffset delay, int maxLength)
    {
        if (m_builder.Length > maxLength || TimeOffset.Now - m_lastFlush >= delay)
            Flush(context);
    }
}
