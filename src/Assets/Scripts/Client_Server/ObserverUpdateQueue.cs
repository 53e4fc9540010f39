/*
 * Spreads observer rebuilds for server-side network objects across server updates. Enqueue adds
 * each instance once, tracked by a caller-supplied ref bool flag, and its first call on an active
 * server creates the queue and subscribes to NetworkServer.BeforeUpdateObjects. Each update
 * rebuilds a share of the queue and puts live instances back at the tail. Inactive or null entries
 * are dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ObserverUpdateQueue<T> : IDisposable where T : NetworkBehaviour
{
    public delegate ref bool FlagRefGetter(T instance);

    private Queue<T> m_queue;
    private FlagRefGetter m_getter;

    private float m_updateInterval;
    private int m_defaultCapacity;

    public ObserverUpdateQueue(FlagRefGetter flagRefGetter, float updateInterval = 1.0f, int defaultCapacity = 128)
    {
        m_getter = flagRefGetter;

        m_updateInterval = updateInterval;
        m_defaultCapacity = defaultCapacity;
    }

    ~ObserverUpdateQueue()
    {
        NetworkServer.BeforeUpdateObjects -= UpdateObservers;
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        NetworkServer.BeforeUpdateObjects -= UpdateObservers;
    }

    public void Enqueue(T instance)
    {
        if(NetworkServer.active)
        {
            if(m_queue is null)
            {
                m_queue = new Queue<T>(m_defaultCapacity);
                NetworkServer.BeforeUpdateObjects += UpdateObservers;
            }

            // The getter returns a reference to the instance's own flag, so setting it here stops
            // later Enqueue calls from adding duplicates.
            ref bool isQueued = ref m_getter(instance);
            if(!isQueued)
            {
                m_queue.Enqueue(instance);
                isQueued = true;
            }
        }
    }

    private void UpdateObservers()
    {
        if(m_queue.Count > 0)
        {
            // With 120 queued and an interval of 1.0, 120 / 60 / 1 gives 2 per call. With 5
            // queued, 0.083 rounds up to 1, so each call processes at least one entry.
            int countToDequeue = Mathf.CeilToInt(m_queue.Count / 60.0f / m_updateInterval);
            while(countToDequeue-- > 0)
            {
                var instance = m_queue.Dequeue();
                if(instance != null && instance.isActiveAndEnabled)
                {
                    instance.netIdentity.RebuildObservers();
                    m_queue.Enqueue(instance);
                }
                else
                {
                    // Clearing the flag lets a later Enqueue add this instance again.
                    m_getter(instance) = false;
                    // Stops early because the queue shrank, so Dequeue is not called on an empty
                    // queue.
                    if(m_queue.Count == 0)
                        break;
                }
            }
        }
    }
}
