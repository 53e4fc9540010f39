using UnityEngine;
using UnityEngine.Networking;

/// <summary>What the server keeps for one component and one client: the changed bits not sent yet, and those sent
/// in the latest update that the client has not acknowledged.</summary>
public struct ServerCustomData
{
    public BitField128 Dirty;
    public BitField128 Sent;
}

/// <summary>
/// State of a networked object that the <see cref="WorldUpdateSystem"/> sends to the clients that observe it: each
/// update carries the components whose version the client has not acknowledged, the most important first, as many as fit.
/// </summary>
public abstract class NetworkStateComponent : NetworkBehaviour
{
    /// <summary>
    /// Subscribes only once, even if OnStartServer runs again for the same object.
    /// </summary>
    private bool m_observersTracked;

    protected int CurrentVersion { get; set; }

    /// <summary>The version of the state: the component is sent while the client has not acknowledged this version.</summary>
    protected abstract int GetVersion();
    /// <summary>
    /// A priority of 0 or below keeps the component out of the update.
    /// </summary>
    protected abstract float GetPriority(int clientConnectionId, GameObject player, Vector3 playerPosition);
    /// <summary>Writes the state in at most the available bytes; false when it does not fit.</summary>
    protected abstract bool Serialize(int clientConnectionId, NetworkWriter writer, int availableSpace, ref ServerCustomData customData);
    protected abstract void Deserialize(NetworkReader reader);

    /// <summary>
    /// Internal wrappers let WorldUpdateSystem call the protected members.
    /// </summary>
    internal int Version => GetVersion();
    internal float Priority(int clientConnectionId, GameObject player, Vector3 playerPosition) => GetPriority(clientConnectionId, player, playerPosition);
    internal bool Write(int clientConnectionId, NetworkWriter writer, int availableSpace, ref ServerCustomData customData) => Serialize(clientConnectionId, writer, availableSpace, ref customData);
    internal void Read(NetworkReader reader) => Deserialize(reader);

    internal virtual void OnRegistered(ref ServerCustomData customData) { }
    internal virtual void OnAcknowledged(ref ServerCustomData customData) { }
    internal virtual void PrepareUpdate(ref ServerCustomData customData, int tick) { }

    /// <summary>Sends the state to the client again (it may have guessed a change the server did not make).</summary>
    public void MarkClientDirty(NetworkConnection client)
    {
        // A null connection is ignored.
        if (client != null)
            WorldUpdateSystem.MarkDirty(client, this);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        if (m_observersTracked)
            return;
        m_observersTracked = true;
        netIdentity.OnClientSpawn += OnObserverAdded;
        netIdentity.OnClientDespawn += OnObserverRemoved;
    }

    // The host's own client shares the server's objects: only remote clients get world updates.
    private void OnObserverAdded(NetworkIdentity identity, NetworkConnection client)
    {
        if (!client.isLocal)
            WorldUpdateSystem.Register(client, this);
    }

    private void OnObserverRemoved(NetworkIdentity identity, NetworkConnection client)
    {
        if (!client.isLocal)
            WorldUpdateSystem.Unregister(client, this);
    }
}

/// <summary>State made of up to 128 parts (slots): each client gets the parts changed since it last acknowledged them.</summary>
public abstract class NetworkStateComponentBits : NetworkStateComponent
{
    /// <summary>
    /// Starts at int.MinValue, so the first PrepareUpdate normally sees a changed version and calls
    /// UpdateState.
    /// </summary>
    private int m_stateVersion = int.MinValue;
    /// <summary>
    /// PrepareUpdate runs once per client each tick. This stamp makes UpdateState run only once per
    /// tick, and all clients share the result.
    /// </summary>
    private int m_changesTick = -1;
    private BitField128 m_changes;

    /// <summary>The parts changed since the last call.</summary>
    protected abstract BitField128 UpdateState();
    protected abstract void Serialize(int clientConnectionId, NetworkWriter writer, ref BitField128 dirtySlots);

    protected sealed override bool Serialize(int clientConnectionId, NetworkWriter writer, int availableSpace, ref ServerCustomData customData)
    {
        // Kept so the bits can be restored when the state does not fit; no change is lost.
        ServerCustomData previous = customData;
        int start = writer.Position;
        // Slots sent earlier but not acknowledged are written again along with the new changes.
        // For example, Sent 0b0011 and Dirty 0b0100 write slots 0, 1 and 2.
        customData.Sent.Bits0 |= customData.Dirty.Bits0;
        customData.Sent.Bits1 |= customData.Dirty.Bits1;
        customData.Dirty = default;
        Serialize(clientConnectionId, writer, ref customData.Sent);
        // Writes first and checks afterwards; on false the caller rewinds the writer.
        if (writer.Position - start > availableSpace)
        {
            customData = previous;
            return false;
        }
        return true;
    }

    /// <summary>
    /// A client that starts observing gets every slot.
    /// </summary>
    internal override void OnRegistered(ref ServerCustomData customData) => customData.Dirty = BitField128.Full;

    /// <summary>
    /// An ack clears all slots in flight; changes made since then stay in Dirty.
    /// </summary>
    internal override void OnAcknowledged(ref ServerCustomData customData) => customData.Sent = default;

    internal override void PrepareUpdate(ref ServerCustomData customData, int tick)
    {
        if (m_changesTick != tick)
        {
            m_changesTick = tick;
            int version = GetVersion();
            // When the version is unchanged there are no changes, and UpdateState is not called.
            m_changes = version != m_stateVersion ? UpdateState() : default;
            m_stateVersion = version;
        }
        // OR-ed in, so changes build up for a client until they are sent.
        customData.Dirty.Bits0 |= m_changes.Bits0;
        customData.Dirty.Bits1 |= m_changes.Bits1;
    }
}
