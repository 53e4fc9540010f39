using System;
using System.Collections.Concurrent;
using System.Threading;

/// <summary>
/// Reads lines typed on the standard input without blocking the caller: a background thread reads the lines into a queue
/// which <see cref="FetchLine"/> drains, one line per call.
/// </summary>
public class ConsoleReader : IDisposable
{
    private static readonly ConcurrentQueue<string> m_lines = new ConcurrentQueue<string>();
    private static Thread m_thread;
    private static readonly object m_lock = new object();

    private bool m_disposed;

    public ConsoleReader()
    {
        lock (m_lock)
        {
            if (m_thread != null)
                return;
            m_thread = new Thread(ReadLines) { IsBackground = true, Name = "ConsoleReader" };
            m_thread.Start();
        }
    }

    /// <summary>Takes the next line typed, false when there is none yet.</summary>
    public bool FetchLine(out string line)
    {
        line = null;
        return !m_disposed && m_lines.TryDequeue(out line);
    }

    public void Dispose()
    {
        m_disposed = true;
    }

    private static void ReadLines()
    {
        string line;
        while ((line = System.Console.In.ReadLine()) != null)
            m_lines.Enqueue(line);
    }
}
