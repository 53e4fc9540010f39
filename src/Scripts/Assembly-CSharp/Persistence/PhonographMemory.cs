/*
 * Keeps the set of phonograph songs, taken from the items in an ItemMemory, and raises the static
 * SongAdded event as songs enter the set. The server builds the set on enable and after loading,
 * and adds songs as items arrive, sending each new one to clients by RPC. Clients receive the full
 * list once in the initial serialization. Phonograph and PhonographAchievement listen to
 * SongAdded.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public class PhonographMemory : NetworkBehaviour, IPersistentBehaviourPostLoad
{
    private static readonly RpcCall<PhonographMemory, PhonographSong> m_addSongRpc = new RpcCall<PhonographMemory, PhonographSong>(
        (comp, data) => comp.OnRpcAddSong(data), true);

    private HashSet<PhonographSong> m_knownSongs = new HashSet<PhonographSong>(256);

    [SerializeField, NotNull]
    private ItemMemory m_itemMemory;

    public static event Action<PhonographMemory, PhonographSong> SongAdded;

    public static PhonographMemory Instance => TrackingHandler<PhonographMemory>.Instance;

    public HashSetReader<PhonographSong> KnownSongs => m_knownSongs;

    private void OnEnable()
    {
        TrackingHandler<PhonographMemory>.AddInstance(this);
        m_itemMemory.ItemAdded += OnItemAdded;

        if (NetworkServer.active)
            RebuildKnownSongs();
    }

    private void OnDisable()
    {
        m_itemMemory.ItemAdded -= OnItemAdded;
        TrackingHandler<PhonographMemory>.RemoveInstance(this);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Songs are written in sequence and ended with a null entry, which OnDeserialize takes as
        // the end of the list; later syncs send nothing, since new songs travel by RPC.
        if (initialState)
        {
            foreach (var item in m_knownSongs)
                RuntimeAssetCache<NetworkResources>.Instance.Items.Serialize(writer, item);
            RuntimeAssetCache<NetworkResources>.Instance.Items.Serialize(writer, null);
            return true;
        }
        else
            return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            // Each received song raises SongAdded; Phonograph ignores songs whose slots are
            // already known.
            m_knownSongs.Clear();
            while (RuntimeAssetCache<NetworkResources>.Instance.Items.Deserialize(reader, out ItemDefinition item))
                OnRpcAddSong((PhonographSong)item);
        }
    }

    void RebuildKnownSongs()
    {
        // Because the set is cleared first, SongAdded fires for every song found, not only new
        // ones.
        m_knownSongs.Clear();
        foreach (var item in m_itemMemory.KnownItems)
        {
            if (item is PhonographSong song && m_knownSongs.Add(song))
                SongAdded?.Invoke(this, song);
        }
    }

    void OnItemAdded(ItemDefinition item)
    {
        if (NetworkServer.active)
        {
            if (item is PhonographSong song && m_knownSongs.Add(song))
            {
                SongAdded?.Invoke(this, song);
                m_addSongRpc.CallRpc(this, song);
            }
        }
    }

    void OnRpcAddSong(PhonographSong item)
    {
        m_knownSongs.Add(item);
        SongAdded?.Invoke(this, item);
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        // Songs are part of the ItemMemory, and may be loaded after the phonograph. Rebuild after loading is finished.
        RebuildKnownSongs();
    }
}
