/*
 * Static hub for sending world state between server and client. On load it registers handlers for
 * message ids 70 and 71, subscribes Update to the server's BeforeUpdateObjects event, and resets
 * all state whenever server or client handlers are registered. Per-connection data sits in an
 * ArrayStore indexed by connectionId: Register and Unregister forward to that slot, and
 * acknowledged ticks from clients are handed to it. A queue holds pending payloads tagged with
 * tick, object id and component index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public static partial class WorldUpdateSystem
{
    private static readonly int m_updateRate = 10;
    private static readonly float m_baseRetransmissionInterval = 1f / 50f;
    private static readonly int m_missingPayloadMaxDelay = 20;

    private static readonly int m_maxUpdateSize = 1090; // Maximum allowed size of an update

    private static int m_tick;
    private static Queue<PendingPayload> m_pendingPayloads = new Queue<PendingPayload>(8);
    private static ArrayStore<WorldUpdateClientData> m_clientData = new ArrayStore<WorldUpdateClientData>(16);

    /// <summary>
    /// Reusable buffer pairing components with their priority, meant to be ordered highest first
    /// with Comparer.
    /// </summary>
    private static List<(float Priority, NetworkStateComponent Component)> m_tmpSyncOrder = new List<(float Priority, NetworkStateComponent Instance)>(64);

    private class Comparer : IComparer<(float Priority, NetworkStateComponent Component)>
    {
        public static readonly Comparer Instance = new Comparer();
        /// <summary>
        /// The arguments are swapped so larger priorities sort first; for example, 0.9 comes before
        /// 0.2.
        /// </summary>
        public int Compare((float Priority, NetworkStateComponent Component) x, (float Priority, NetworkStateComponent Component) y) =>
            y.Priority.CompareTo(x.Priority);
    }

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        ClientMessageHandlers.Add(70, OnWorldUpdateReceived);
        ServerMessageHandlers.Add(71, OnAckReceived);
        NetworkServer.BeforeUpdateObjects += Update;
        NetworkServer.HandlersRegistered += Reset;
        ClientScene.HandlersRegistered += (a, b) => Reset();
    }

    private static float m_elapsedTime = 0f;
    /// <summary>
    /// With an update rate of 10, this is 0.1 seconds.
    /// </summary>
    public static float UpdateInterval => 1f / m_updateRate;
    
    public static void Register(NetworkConnection client, NetworkStateComponent instance)
    {
        m_clientData.GetOrAdd(client.connectionId).Register(client, instance);
    }

    public static void Unregister(NetworkConnection client, NetworkStateComponent instance)
    {
        m_clientData.GetOrAdd(client.connectionId).Unregister(instance);
    }

    public static void Reset()
    {
        WorldUpdateProfiler.Clear();
        m_pendingPayloads.Clear();
        m_clientData.Clear();
        m_tick = 0;
        m_elapsedTime = 0;
    }

    private static void OnAckReceived(NetworkMessage msg)
    {
        var connectionId = msg.conn.connectionId;
        var tick = msg.reader.ReadInt32();

        // The slot is taken by reference so AddAck updates the stored entry in place. The
        // connection check drops acks aimed at a slot that now belongs to another connection.
        ref var data = ref m_clientData.Data[connectionId];
        if (data.Connection == msg.conn)
            data.AddAck(tick);
    }

    private struct PendingPayload
    {
        public NetworkInstanceId NetId;
        public int ComponentIndex;
        public byte[] Payload;
        public int Tick;
    }
}
