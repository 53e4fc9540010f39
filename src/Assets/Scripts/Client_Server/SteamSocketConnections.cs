/*
 * Tracks Steam socket connections under small integer ids. An IdPool hands out slot indexes, and a
 * native array of handles grows to match the pool's capacity. Add stores a handle in a slot and
 * writes its id into the connection's user data, which lets callbacks and received messages map
 * back to the id. TryGet and Remove turn an id back into a slot index.
 */
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Steamworks;

public struct SteamSocketConnections : IDisposable
{
    /// <summary>
    /// Each id is its slot index plus one, so id 0 never names a connection: slot 0 is id 1, and
    /// TryGet(0) gives index -1 and fails.
    /// </summary>
    private const int m_startId = 1;

    private IdPool m_connectionsIds;
    private NativeArray<HSteamNetConnection> m_connections;
    private HSteamNetPollGroup m_pollGroup;

    public int Capacity { get { return m_connections.Length; } }

    public HSteamNetConnection this[int index]
    {
        get { return m_connections[index]; }
    }

    public HSteamNetPollGroup PollGroup { get { return m_pollGroup; } }

    public SteamSocketConnections(int defaultCapacity, HSteamNetPollGroup pollGroup = default)
    {
        m_connectionsIds = new IdPool(defaultCapacity);
        m_connections = new NativeArray<HSteamNetConnection>(defaultCapacity, Allocator.Persistent);
        m_pollGroup = pollGroup;
    }

    public void Dispose()
    {
        // Frees only the handle array; any connections still in it are not closed here.
        m_connections.Dispose();
    }

    public int Add(HSteamNetConnection connection, SteamNetworkingSocketsInstance sockets)
    {
        if(!connection.IsValid)
        {
            throw new ArgumentException("Cannot add invalid connection", nameof(connection));
        }

        int index = m_connectionsIds.Allocate();
        // When the pool's capacity grows past the array length, the array is resized so the new
        // index stays in range.
        if(m_connections.Length < m_connectionsIds.Capacity)
        {
            m_connections.Resize(m_connectionsIds.Capacity, Allocator.Persistent);
        }

        m_connections[index] = connection;

        int connId = index + m_startId;
        sockets.SetConnectionUserData(connection, connId);
        sockets.SetConnectionPollGroup(connection, m_pollGroup);

        return connId;
    }

    public bool TryGet(int connectionId, out HSteamNetConnection connection)
    {
        var index = connectionId - m_startId;
        if(index >= 0 && m_connectionsIds.IsAllocated(index))
        {
            connection = m_connections[index];
            return connection.IsValid;
        }

        connection = default;
        return false;
    }

    public bool Remove(int connectionId, out HSteamNetConnection connection)
    {
        var index = connectionId - m_startId;
        if(m_connectionsIds.Deallocate(index))
        {
            connection = m_connections[index];
            // Clearing the slot stops loops over the raw array, such as the host's shutdown sweep,
            // from seeing the old handle.
            m_connections[index] = default;
            return true;
        }

        connection = default;
        return false;
    }
}
