/*
 * Static storage and record shapes for profiling network world updates: a queue of per-frame
 * summaries and a queue of per-item entries, both exposed directly, plus a public HistorySize
 * setting. WorldUpdateSystem's Reset calls Clear here.
 */
using System.Collections.Generic;

public static class WorldUpdateProfiler
{
    public static Queue<FrameInfo> Frames => m_updates;
    public static Queue<ItemInfo> Items => m_items;
    
    /// <summary>
    /// These are initial capacities only; a Queue grows past them as needed.
    /// </summary>
    private static Queue<FrameInfo> m_updates = new Queue<FrameInfo>(8);
    private static Queue<ItemInfo> m_items = new Queue<ItemInfo>(128);
    private static int m_currentFrame = 0;
    
    public static int HistorySize = 20;

    public struct FrameInfo
    {
        public int ItemCount;
        public float Time;
        public int ServerTick;
        public int TotalSize;
        public int ConnectionId;
        public int PacketsLost;
    }
    
    public struct ItemInfo
    {
        public uint NetId;
        public NetworkStateComponent Component;
        public float Priority;
        public int DataSize;
    }

    public static void Clear()
    {
    }

    public static void AddItem(ItemInfo item)
    {
    }
    
    public static void FinishFrame(int connectionId, int serverTick, int totalSize, int packetsLost)
    {
    }
    
    public static void AddItem(NetworkStateComponent component, float priority, int dataSize)
    {
    }
    
    /// <summary>
    /// Takes the same (Priority, Component) tuple list shape that WorldUpdateSystem sorts into.
    /// </summary>
    public static void AddUnsentItems(List<(float Priority, NetworkStateComponent Component)> data, int firstUnsentIndex)
    {
    }
}
