using System;

public class ClientInterpolationQueue<TState>
    where TState : struct
{
    private ArrayQueue<TState> m_queue = new ArrayQueue<TState>(8);

    private float m_interpolator = 0f;

    private bool m_hasFinalState = false;

    public bool HasFinalState
    {
        get { return m_hasFinalState; }
    }

    public int Count
    {
        get { return m_queue.Count; }
    }

    public float TimeScale
    {
        get { return CalculateTimeScale(); }
    }

    public bool HasFinished
    {
        get { return m_hasFinalState && Count == 1; }
    }

    public void Clear()
    {
        m_queue.Clear();
        m_interpolator = 0f;
    }

    public void Push(TState state, bool finalState = false)
    {
        m_queue.Enqueue(state);
        m_hasFinalState = finalState;

        DiscardOldHistory();
    }

    public bool TryGetStates(float interpolationIncrement, out TState from, out TState to, out float t)
    {
        if (m_queue.Count == 0)
        {
            from = default;
            to = default;
            t = default;
            return false;
        }

        if (m_queue.Count > 1) m_interpolator += interpolationIncrement * TimeScale;

        if (m_interpolator > 8f || m_queue.Count > 10)
        {
            ResetHistory();
        }
        else DiscardOldHistory();

        if (m_queue.Count == 1)
        {
            from = m_queue[0];
            to = m_queue[0];
            t = 0f;
            return m_interpolator == 0f || m_hasFinalState;
        }
        else
        {
            from = m_queue[0];
            to = m_queue[1];
            t = Math.Min(m_interpolator, 1f);
            return true;
        }
    }

    private float CalculateTimeScale()
    {
        // We have a lot of states, optimize for latency
        if (m_queue.Count > 8) return 2f;
        if (m_queue.Count > 4) return 1.5f;

        // As both client and server are ticking at the same speed, accelerate or brake slightly to
        // try to adapt and not allocate more history. For this, we pay attention to only two states at once.
        if (m_queue.Count == 4) return 1.2f;
        if (m_queue.Count == 3) return m_interpolator < 0.5f ? 1.02f : 1f;
        if (m_queue.Count == 2) return m_interpolator > 0.5f ? 0.98f : 1f;

        // We are starving of history, brake to maintain
        return 0.95f;
    }

    private void ResetHistory()
    {
        while (m_queue.Count > 3) m_queue.Dequeue();
        m_interpolator = 0f;
    }

    private void DiscardOldHistory()
    {
        while (m_interpolator > 1f && m_queue.Count > 1)
        {
            m_queue.Dequeue();
            m_interpolator -= 1f;
        }
    }
}
