/*
 * Provides a developer overlay panel, registered as "WorldUpdate", that shows world-update network
 * traffic for one selected connection id. On every GUI call it first applies PageUp/PageDown to
 * the selected id. It then rebuilds every statistic from WorldUpdateProfiler's frame and item
 * records, and finally draws totals, packet loss, per-component-type rows and per-network-instance
 * rows. All state is static and recomputed on each draw, so nothing accumulates between calls
 * except the selected connection id.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.Networking;

public static class NetworkWorldUpdateDebug
{
    static GUIStyle Monospace => DevOutput.Styles.Monospace;
    /// <summary>
    /// Changed by the connection selector UI and by the page keys; HandleInput does not clamp it.
    /// </summary>
    static int m_connectionId = 1;
    static StringBuilder m_tmp = new StringBuilder(1024);

    static int m_frameCount = 0;
    static int m_packetTotal = 0;
    static int m_packetLost = 0;
    static float m_duration = 0f;
    
    /// <summary>
    /// A mutable struct, so dictionary entries must be read, modified and written back, as
    /// AddMessage does.
    /// </summary>
    struct GroupData
    {
        public int ItemCount;
        public int TotalBytes;
        public float TotalPriority;
        public NetworkStateComponent Instance;
    }

    static Dictionary<Type, GroupData> m_byType = new Dictionary<Type, GroupData>();
    static Dictionary<uint, GroupData> m_byNetId = new Dictionary<uint, GroupData>();
    /// <summary>
    /// Only the count and byte fields are filled for the global totals.
    /// </summary>
    static GroupData m_global;

    [RuntimeInitializeOnLoadMethod]
    static void Init() => DevOutput.Register("WorldUpdate", OnGui);

    static void OnGui(bool hasInput)
    {
        HandleInput(hasInput);
        UpdateData();

        GUILayout.BeginHorizontal();

        GUILayout.BeginHorizontal(GUI.skin.box);
        GUILayout.Space(20f);
        GUILayout.BeginVertical();

        NetworkDebugHelper.ConnectionSelectUI(ref m_connectionId);

        OnGuiGlobal();
        OnGuiTypes();
        OnGuiInstances();

        GUILayout.EndVertical();
        GUILayout.Space(10f);
        GUILayout.EndHorizontal();

        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();
    }

    static void OnGuiGlobal()
    {
        GUILayout.Space(10f);

        string label = "Total";
        int tickCount = Mathf.RoundToInt(m_global.ItemCount / m_duration);
        int bytesPerSec = Mathf.RoundToInt(m_global.TotalBytes / m_duration);
        GUILayout.Label($"{label,22}: {tickCount,4}x /s {bytesPerSec,4} B/s".GetTempContent(), Monospace);

        // Clamped to 0..100 percent. For example, 5 lost of 50 counted packets shows 10%. With no
        // counted packets it shows 0, which avoids a division by zero.
        int lossRatio = m_packetTotal > 0 ? Mathf.RoundToInt(Mathf.Clamp01((float)m_packetLost / m_packetTotal) * 100) : 0;
        GUILayout.Label($"Packet loss {lossRatio,4}%, {m_packetLost,4}x".GetTempContent(), Monospace);

    }

    static void OnGuiTypes()
    {
        GUILayout.Space(10f);
        GUILayout.Label("By type:", Monospace);
        foreach (var (type, record) in m_byType)
        {
            // Per-second rates divide by the simulated duration. For example, 90 items over 30
            // frames at an update interval of 0.1 s is 90 / 3 s = 30x/s.
            int tickCount = Mathf.RoundToInt(record.ItemCount / m_duration);
            int bytesPerSec = Mathf.RoundToInt(record.TotalBytes / m_duration);
            float priority = record.TotalPriority / record.ItemCount;
            GUILayout.Label($"{type.Name,22}: {tickCount,4}x /s {bytesPerSec,4} B/s {record.ItemCount,4}x".GetTempContent(), Monospace);
        }
    }

    static void OnGuiInstances()
    {
        GUILayout.Space(10f);
        GUILayout.Label("By instance:", Monospace);
        foreach (var (netId, record) in m_byNetId)
        {
            int tickCount = Mathf.RoundToInt(record.ItemCount / m_duration);
            int bytesPerSec = Mathf.RoundToInt(record.TotalBytes / m_duration);
            float priority = record.TotalPriority / record.ItemCount;

            // Falls back to the numeric id when the component reference is null or destroyed.
            var name = record.Instance != null ? record.Instance.gameObject.name : netId.ToString();
            GUILayout.Label($"{name,22}: {tickCount,4}x /s {bytesPerSec,4} B/s {record.ItemCount,4}x".GetTempContent(), Monospace);
        }
    }

    static void UpdateData()
    {
        m_frameCount = 0;
        m_packetLost = 0;
        m_packetTotal = 0;
        m_global = default;
        m_byNetId.Clear();
        m_byType.Clear();

        // Items is one flat sequence, and each frame owns the next ItemCount entries. Items are
        // therefore consumed for every frame, including other connections' frames, to keep the two
        // sequences aligned, but only the selected connection's items are aggregated.
        var queue = WorldUpdateProfiler.Items.GetEnumerator();
        foreach (var frame in WorldUpdateProfiler.Frames)
        {
            if (frame.ConnectionId == m_connectionId)
            {
                m_frameCount++;
                // Only frames that carried data count as sent packets for the loss ratio.
                if (frame.TotalSize > 0)
                {
                    m_packetTotal++;
                }
                m_packetLost += frame.PacketsLost;
            }
            for (int t = 0; t < frame.ItemCount; t++)
            {
                if (queue.MoveNext())
                {
                    if (frame.ConnectionId == m_connectionId)
                    {
                        AddMessage(queue.Current);
                    }
                }
            }
        }

        // Duration is the number of selected frames times the update interval. It falls back to 1
        // second when no frames matched, so the rate divisions never divide by zero.
        m_duration = m_frameCount > 0 ? WorldUpdateSystem.UpdateInterval * m_frameCount : 1f;
    }

    static void AddMessage(WorldUpdateProfiler.ItemInfo info)
    {
        // Missing keys start from a zeroed GroupData, so the first item for an id creates its
        // entry.
        var group = m_byNetId.GetValueOrDefault(info.NetId);
        group.Instance = info.Component;
        group.ItemCount++;
        group.TotalBytes += info.DataSize;
        group.TotalPriority += info.Priority;
        m_byNetId[info.NetId] = group;

        // Grouping uses the runtime type of the component, so each subclass gets its own row.
        var type = info.Component.GetType();
        var record = m_byType.GetValueOrDefault(type);
        record.ItemCount++;
        record.TotalBytes += info.DataSize;
        record.TotalPriority += info.Priority;
        m_byType[type] = record;

        m_global.ItemCount++;
        m_global.TotalBytes += info.DataSize;
    }

    static void HandleInput(bool hasInput)
    {
        // Key handling only happens when the overlay reports that it has input focus.
        if (hasInput && Event.current != null)
        {
            if (Event.current.type == EventType.KeyDown)
            {
                if (Event.current.keyCode == KeyCode.PageDown)
                {
                    m_connectionId += 1;
                }
                else if (Event.current.keyCode == KeyCode.PageUp)
                {
                    m_connectionId -= 1;
                }
            }
        }
    }
}
