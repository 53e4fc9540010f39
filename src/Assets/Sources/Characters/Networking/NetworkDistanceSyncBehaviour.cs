/*
 * Network behaviour whose visibility to each connection depends on distance, with
 * SyncHysteresisDistance added for connections that already see it. Enabling it puts it in a
 * shared static observer update queue.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetworkDistanceSyncBehaviour : NetworkBehaviour
{
    [SerializeField]
    private int m_syncDisance = 220;

    private bool m_inQueue;
    private static ObserverUpdateQueue<NetworkDistanceSyncBehaviour> m_queue = new ObserverUpdateQueue<NetworkDistanceSyncBehaviour>(x => ref x.m_inQueue);

    /// <summary>
    /// Virtual so subclasses can add to it; an override must call base to keep being enqueued on
    /// enable.
    /// </summary>
    protected virtual void OnEnable()
    {
        m_queue.Enqueue(this);
    }

    public override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible)
    {
        return conn.IsWithinDistance(transform, m_syncDisance + (currentlyVisible ? GlobalConfig<GameplayConfig>.Value.SyncHysteresisDistance : 0.0f));
    }
}
