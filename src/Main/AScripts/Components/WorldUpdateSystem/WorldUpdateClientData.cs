using System.Collections.Generic;
using UnityEngine.Networking;

/// <summary>What the server knows of one client's world: the state components it observes, the versions it has
/// acknowledged and the ones on their way to it.</summary>
public struct WorldUpdateClientData
{
    public NetworkConnection Connection;
    public List<Entry> Entries;

    public class Entry
    {
        public NetworkStateComponent Component;
        public ServerCustomData CustomData;
        public bool HasAcked;
        public int AckedVersion;
        public int SentVersion;
        public int SentTick = -1;
        public float SentTime;
    }

    public void Register(NetworkConnection client, NetworkStateComponent instance)
    {
        if (Connection != client || Entries == null)
        {
            Connection = client;
            Entries = new List<Entry>();
        }
        if (Find(instance) != null)
            return;
        var entry = new Entry { Component = instance };
        instance.OnRegistered(ref entry.CustomData);
        Entries.Add(entry);
    }

    public void Unregister(NetworkStateComponent instance)
    {
        var entry = Find(instance);
        if (entry != null)
            Entries.Remove(entry);
    }

    public void MarkDirty(NetworkStateComponent instance)
    {
        var entry = Find(instance);
        if (entry != null)
        {
            entry.HasAcked = false;
            entry.SentTick = -1;
        }
    }

    /// <summary>The client has received the update of the tick: what it carried is now the client's state.</summary>
    public void AddAck(int tick)
    {
        if (Entries == null)
            return;
        foreach (var entry in Entries)
        {
            if (entry.SentTick == tick)
            {
                entry.HasAcked = true;
                entry.AckedVersion = entry.SentVersion;
                entry.SentTick = -1;
                entry.Component.OnAcknowledged(ref entry.CustomData);
            }
        }
    }

    private Entry Find(NetworkStateComponent instance) => Entries?.Find(e => e.Component == instance);
}
