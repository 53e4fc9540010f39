using System.Collections.Generic;

/// <summary>
/// Pool for AI threads to avoid allocations when spawning new subthreads
/// </summary>
public class AiThreadPool
{
    public static readonly AiThreadPool Instance = new AiThreadPool();

    private Stack<AiThread> m_threads = new Stack<AiThread>(16);

    public AiThread Obtain()
    {
        if (m_threads.Count > 0)
            return m_threads.Pop();

        return new AiThread();
    }

    public void Return(AiThread thread)
    {
        m_threads.Push(thread);
    }
}
