/*
 * Abstract networked base for locations that clear and respawn their content. Each enabled
 * instance joins one observer update queue shared by every subclass.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Observes location and triggers respawn
/// </summary>
[DisallowMultipleComponent]
public abstract class RegenerationLocation : NetworkBehaviour, IPersistentRoot
{
    /// <summary>
    /// The accessor gives the queue each instance's m_inQueue flag.
    /// </summary>
    private static ObserverUpdateQueue<RegenerationLocation> m_queue = new ObserverUpdateQueue<RegenerationLocation>(x => ref x.m_inQueue, 1.0f);

    private bool m_inQueue = default;

    public abstract override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible);
    public abstract void Clear();
    public abstract void Respawn(IslandState state);

    protected virtual void OnEnable()
    {
        m_queue.Enqueue(this);
    }
}
