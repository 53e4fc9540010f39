/*
 * Server and client halves of the world update share m_tick: on the server it counts sent updates,
 * on the client it is the newest update received. Update, once per interval, builds for each ready
 * client one unreliable message 70 from that client's entries, stamping each written entry with
 * the tick, version and time; AddAck later clears those stamps. The client applies each payload,
 * queues those whose object is not spawned yet, and answers with message 71 carrying the tick.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

// Each update the server sends every remote client the state components it has not acknowledged, highest priority first,
// as many as fit; the client applies them and acknowledges the tick.
public static partial class WorldUpdateSystem
{
    public static void MarkDirty(NetworkConnection client, NetworkStateComponent instance)
    {
        var data = m_clientData.GetValueOrDefault(client.connectionId);
        // The slot for the connection id may be empty or hold a different connection; only the
        // matching client's entry is reset so it is resent.
        if (data.Connection == client)
            data.MarkDirty(instance);
    }

    private static void Update()
    {
        m_elapsedTime += Time.unscaledDeltaTime;
        if (m_elapsedTime < UpdateInterval)
            return;
        // Keeps the remainder but caps it at one interval: with interval 0.1 and 0.35 elapsed, 0.1
        // remains, so a stall yields one catch-up send, not a burst.
        m_elapsedTime = Math.Min(m_elapsedTime - UpdateInterval, UpdateInterval);
        m_tick++;

        for (int i = 0; i < m_clientData.Length; i++)
        {
            ref var data = ref m_clientData.Data[i];
            if (data.Connection != null && data.Entries != null && data.Connection.isReady)
                SendUpdate(ref data);
        }
    }

    private static void SendUpdate(ref WorldUpdateClientData data)
    {
        var connection = data.Connection;
        connection.TryGetPlayer(out var player);
        var playerPosition = player != null ? player.transform.position : Vector3.zero;
        float now = Time.unscaledTime;
        // rtt is in milliseconds; with base 0.2 and rtt 100, an unacknowledged send waits 0.3 s
        // before being resent.
        float retransmission = m_baseRetransmissionInterval + connection.rtt / 1000f;
        int packetsLost = 0;

        // Destroyed components compare equal to null and are dropped here.
        data.Entries.RemoveAll(e => e.Component == null);
        m_tmpSyncOrder.Clear();
        foreach (var entry in data.Entries)
        {
            var component = entry.Component;
            component.PrepareUpdate(ref entry.CustomData, m_tick);
            int version = component.Version;
            if (entry.HasAcked && entry.AckedVersion == version)
                continue;
            // An in-flight send of the current version that has not timed out is left alone.
            if (entry.SentTick >= 0 && entry.SentVersion == version && now - entry.SentTime < retransmission)
                continue;
            // Reaching here while still in flight means a timeout or a newer version; both count
            // as lost for the profiler.
            if (entry.SentTick >= 0)
                packetsLost++;
            float priority = component.Priority(connection.connectionId, player, playerPosition);
            // A priority of zero or below skips the component this update; it stays
            // unacknowledged.
            if (priority > 0f)
                m_tmpSyncOrder.Add((priority, component));
        }
        if (m_tmpSyncOrder.Count == 0)
            return;
        m_tmpSyncOrder.Sort(Comparer.Instance);

        var writer = new NetworkWriter();
        writer.StartMessage(70);
        writer.WriteInt32(m_tick);
        int sent = 0;
        for (; sent < m_tmpSyncOrder.Count; sent++)
        {
            var (priority, component) = m_tmpSyncOrder[sent];
            var entry = data.Entries.Find(e => e.Component == component);
            int start = writer.Position;
            writer.WriteNetworkId(component.netId);
            // Position among the object's NetworkBehaviours; TryApply on the client indexes the
            // same array.
            writer.WriteByte((byte)Array.IndexOf(component.GetComponents<NetworkBehaviour>(), component));
            // Length placeholder, patched once the payload size is known.
            writer.WriteUInt16(0);
            int payloadStart = writer.Position;
            int version = component.Version;
            // When the payload does not fit, the partial header is rewound and the loop stops, so
            // lower-priority components wait for a later update.
            if (m_maxUpdateSize - payloadStart <= 0 || !component.Write(connection.connectionId, writer, m_maxUpdateSize - payloadStart, ref entry.CustomData))
            {
                writer.Position = start;
                break;
            }
            int end = writer.Position;
            writer.Position = payloadStart - 2;
            writer.WriteUInt16((ushort)(end - payloadStart));
            writer.Position = end;
            entry.SentTick = m_tick;
            entry.SentVersion = version;
            entry.SentTime = now;
            WorldUpdateProfiler.AddItem(component, priority, end - payloadStart);
        }
        WorldUpdateProfiler.AddUnsentItems(m_tmpSyncOrder, sent);
        if (sent > 0)
        {
            writer.FinishMessage();
            connection.SendBytes(writer.WrittenData, Channels.DefaultUnreliable);
        }
        WorldUpdateProfiler.FinishFrame(connection.connectionId, m_tick, sent > 0 ? writer.Position : 0, packetsLost);
    }

    // On the client m_tick is the latest update received: an older one comes late and is dropped (the server sends its
    // state again, it is not acknowledged).
    private static void OnWorldUpdateReceived(NetworkMessage msg)
    {
        var reader = msg.reader;
        int tick = reader.ReadInt32();
        // Equal ticks are duplicates and dropped too.
        if (tick <= m_tick)
            return;
        m_tick = tick;

        while (reader.Position < reader.Length)
        {
            var payload = new PendingPayload { NetId = reader.ReadNetworkId(), ComponentIndex = reader.ReadByte(), Tick = tick };
            payload.Payload = reader.ReadBytes(reader.ReadUInt16());
            // Fails only when the object is not spawned yet; an unmatched component index still
            // counts as applied and is discarded.
            if (!TryApply(payload))
                m_pendingPayloads.Enqueue(payload);
        }
        // Only the entries queued before the loop are visited. This tick's payloads were just
        // tried and are kept. Older ones are retried and dropped after m_missingPayloadMaxDelay
        // ticks: with 10, a payload from tick 100 is dropped at tick 111.
        for (int i = m_pendingPayloads.Count; i > 0; i--)
        {
            var payload = m_pendingPayloads.Dequeue();
            if (payload.Tick == tick || (!TryApply(payload) && tick - payload.Tick <= m_missingPayloadMaxDelay))
                m_pendingPayloads.Enqueue(payload);
        }

        var ack = new NetworkWriter();
        ack.StartMessage(71);
        ack.WriteInt32(tick);
        ack.FinishMessage();
        msg.conn.SendBytes(ack.WrittenData, Channels.DefaultUnreliable);
    }

    private static bool TryApply(PendingPayload payload)
    {
        var identity = ClientScene.FindLocalObject(payload.NetId);
        if (identity == null)
            return false;
        var behaviours = identity.GetComponents<NetworkBehaviour>();
        if (payload.ComponentIndex < behaviours.Length && behaviours[payload.ComponentIndex] is NetworkStateComponent component)
            component.Read(new NetworkReader(payload.Payload));
        return true;
    }
}
