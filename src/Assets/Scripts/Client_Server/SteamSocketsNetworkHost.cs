/*
 * Implements the engine's NetworkHost over Steam networking sockets, for both outgoing connections
 * and connections accepted on IP or P2P listen sockets. Steam's status callback,
 * OnConnectionChanged, is the only producer of connect events: it accepts or rejects incoming
 * attempts, gives newly connected handles an id in the SteamSocketConnections table, and queues
 * connects and peer-side closes. The engine drains these queues through ReceiveConnect and
 * ReceiveDisconnect, reads messages from the shared poll group with ReceiveData, and sends by id.
 * Local Disconnect calls are queued the same way, so a handle is closed only when its disconnect
 * is dequeued.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using Unity.Collections.LowLevel.Unsafe;
using Steamworks;

public class SteamSocketsNetworkHost : NetworkHost
{
    /// <summary>
    /// Decides from the remote address and identity whether an incoming attempt on a listen socket
    /// is accepted; a null filter accepts every attempt.
    /// </summary>
    public delegate bool AcceptDelegate(SteamSocketsNetworkHost host, in SteamNetworkingIPAddr ipAddr, in SteamNetworkingIdentity identity);

    /// <summary>
    /// Used as the close reason for connections still open at disposal, and as the base added to
    /// local DisconnectReason values.
    /// </summary>
    public const int ReasonShutdown = 1000;

    /// <summary>
    /// A disconnect waiting to be handed out by ReceiveDisconnect; DebugInfo stays null for closes
    /// reported by the peer or detected locally.
    /// </summary>
    private struct Event
    {
        public int ConnectionId;
        public ESteamNetConnectionEnd Reason;
        public string DebugInfo;
    }

    private SteamNetworkingSocketsInstance m_sockets;
    private SteamNetworkingUtilsInstance m_utils;
    private AcceptDelegate m_acceptFilter;

    private Callback<SteamNetConnectionStatusChangedCallback_t> m_connectionStatusCallback;

    private HSteamListenSocket m_listenSocketIP;
    private HSteamListenSocket m_listenSocketP2P;

    private SteamSocketConnections m_connections;

    public SteamSocketConnections Connections { get { return m_connections; } }
    public SteamNetworkingSocketsInstance Sockets { get { return m_sockets; } }
    public SteamNetworkingUtilsInstance Utils { get { return m_utils; } }

    public override int MaxPacketSize { get { return Constants.k_cbMaxSteamNetworkingSocketsMessageSizeSend; } }

    private Queue<int> m_connectQueue = new Queue<int>(16);
    private Queue<Event> m_disconnectQueue = new Queue<Event>(16);

    private nint[] m_msgBuffer = new nint[1];

    public SteamSocketsNetworkHost(SteamNetworkingSocketsInstance sockets,
        SteamNetworkingUtilsInstance utils,
        bool isGameServer,
        HSteamListenSocket listenSocketIP,
        HSteamListenSocket listenSocketP2P,
        AcceptDelegate acceptFilter = null)
    {
        m_sockets = sockets;
        m_utils = utils;
        m_listenSocketIP = listenSocketIP;
        m_listenSocketP2P = listenSocketP2P;
        m_acceptFilter = acceptFilter;

        // Every tracked connection joins this poll group, which ReceiveData reads from;
        // isGameServer picks whether the callback is registered with the game server or the client
        // Steam API.
        m_connections = new SteamSocketConnections(16, sockets.CreatePollGroup());
        m_connectionStatusCallback = new Callback<SteamNetConnectionStatusChangedCallback_t>(
            OnConnectionChanged,
            isGameServer);
    }

    ~SteamSocketsNetworkHost()
    {
        // The finalizer still closes the native sockets but leaves the managed callback alone.
        Dispose(false);
    }

    public sealed override void Dispose()
    {
        GC.SuppressFinalize(this);
        Dispose(true);
    }

    protected void Dispose(bool isDisposing)
    {
        // Queued disconnects are closed first with their own reasons and removed from the table.
        // The sweep below therefore closes only connections that no one asked to close, using
        // ReasonShutdown.
        while(m_disconnectQueue.TryDequeue(out var ev))
        {
            if(m_connections.Remove(ev.ConnectionId, out var conn))
            {
                m_sockets.CloseConnection(conn, (int)ev.Reason, ev.DebugInfo, false);
            }
        }

        // Walks raw slots rather than ids; removed slots hold a default handle and are skipped.
        for(int i = 0; i < m_connections.Capacity; i++)
        {
            var conn = m_connections[i];
            if(conn.IsValid)
            {
                m_sockets.CloseConnection(conn, ReasonShutdown, null, false);
            }
        }

        m_sockets.DestroyPollGroup(m_connections.PollGroup);
        m_connections.Dispose();

        CloseListenSocket();

        if(isDisposing)
        {
            m_connectionStatusCallback.Dispose();
        }
    }

    private void CloseListenSocket()
    {
        if(m_listenSocketIP.IsValid)
        {
            m_sockets.CloseListenSocket(m_listenSocketIP);
            m_listenSocketIP = default;
        }

        if(m_listenSocketP2P.IsValid)
        {
            m_sockets.CloseListenSocket(m_listenSocketP2P);
            m_listenSocketP2P = default;
        }
    }

    public override int Connect(string address, int port)
    {
        if(UInt64.TryParse(address, out var steamId) && port == 0)
        {
            var id = default(SteamNetworkingIdentity);
            id.SetSteamID64(steamId);

            var connection = m_sockets.ConnectP2P(ref id, 0);
            if(!connection.IsValid)
                return -1;

            // The id is assigned before the connection completes, so OnConnectionChanged finds it
            // through the user data when the connection reaches Connected.
            return m_connections.Add(connection, m_sockets);
        }
        else
        {
            var ipAddr = default(SteamNetworkingIPAddr);
            if(m_utils.IPAddressParseAny(address, (ushort)port, ref ipAddr))
            {
                var connection = m_sockets.ConnectByIPAddress(ref ipAddr);
                if(!connection.IsValid)
                    return -1;

                return m_connections.Add(connection, m_sockets);
            }
        }

        // Returns -1 when the address can't be parsed or Steam returns no valid handle.
        return -1;
    }

    public override void Disconnect(int connectionId, DisconnectReason reason, string debugMsg)
    {
        // Nothing is closed here: Send starts ignoring the id, and ReceiveDisconnect closes the
        // handle later. The reason is offset by ReasonShutdown, so a reason value of 2 becomes end
        // reason 1002.
        m_disconnectQueue.Enqueue(new Event {
            ConnectionId = connectionId,
            Reason = (ESteamNetConnectionEnd)(ReasonShutdown + reason),
            DebugInfo = debugMsg,
        });
    }

    public override void Flush(int connectionId)
    {
        if(m_connections.TryGet(connectionId, out var connection))
        {
            m_sockets.FlushMessagesOnConnection(connection);
        }
    }

    public override bool GetConnectionInfo(int connectionId, out string address, out int port, out int state)
    {
        var info = default(SteamNetConnectionInfo_t);
        if(m_connections.TryGet(connectionId, out var connection) &&
           m_sockets.GetConnectionInfo(connection, ref info))
        {
            // The address is the remote Steam identity as text, and the port is always 0.
            address = m_utils.IdentityToString(ref info.m_identityRemote);
            state = (int)info.m_eState;
            port = 0;
            return true;
        }

        address = null;
        state = 0;
        port = 0;
        return false;
    }

    public override bool GetCurrentPing(int connectionId, out int pingMs)
    {
        if(m_connections.TryGet(connectionId, out var connection))
        {
            var info = default(SteamNetConnectionRealTimeStatus_t);
            var result = m_sockets.GetQuickConnectionStatus(connection, ref info);
            if(result == EResult.k_EResultOK)
            {
                pingMs = info.m_nPing;
                return true;
            }
        }

        pingMs = 0;
        return false;
    }

    public override bool ReceiveConnect(out int connectionId)
    {
        // Connections appear here only after OnConnectionChanged sees them reach Connected.
        return m_connectQueue.TryDequeue(out connectionId);
    }

    public override bool ReceiveDisconnect(out int connectionId, out int connectionEndReason)
    {
        if(m_disconnectQueue.TryDequeue(out var ev))
        {
            // The handle stays in the table until this dequeue and is then closed with the queued
            // reason. The id is returned even when an earlier dequeue for the same id already
            // removed it.
            if(m_connections.Remove(ev.ConnectionId, out var conn))
            {
                m_sockets.CloseConnection(conn, (int)ev.Reason, ev.DebugInfo, false);
            }

            connectionId = ev.ConnectionId;
            connectionEndReason = (int)ev.Reason;
            return true;
        }
        connectionId = 0;
        connectionEndReason = 0;
        return false;
    }

    public override unsafe bool ReceiveData(out int connectionId, out NetworkRawBuffer data)
    {
        var msgPtr = default(SteamNetworkingMessagePointer);
        var ptr_span = MemoryMarshal.CreateSpan(ref msgPtr, 1);
        // At most one message is taken per call.
        if(m_sockets.ReceiveMessagesOnPollGroup(m_connections.PollGroup, ptr_span) > 0)
        {
            ref var msg = ref UnsafeUtility.AsRef<SteamNetworkingMessage_t>(msgPtr.Pointer.ToPointer());
            // The user data set by SteamSocketConnections.Add carries the connection id.
            connectionId = (int)msg.m_nConnUserData;
            // The span points into Steam's message memory, so the buffer also carries the message
            // pointer and a callback that releases the message.
            data = new NetworkRawBuffer(new ReadOnlySpan<byte>(msg.m_pData.ToPointer(), msg.m_cbSize),
                msgPtr.Pointer, (s) => SteamNetworkingMessage_t.Release(s));
            return true;
        }

        connectionId = 0;
        data = default;
        return false;
    }

    public override unsafe SendResult Send(int connectionId, int channelId, ReadOnlySpan<byte> buffer)
    {
        // Sends to a connection with a pending disconnect are dropped but reported as successful.
        if(HasPendingDisconnect(connectionId))
        {
            return SendResult.Success;
        }

        if(!m_connections.TryGet(connectionId, out var connection))
        {
            Log($"Send error, no connection: {connectionId}");
            return new SendResult(3);
        }

        fixed(byte* p_buffer = &buffer.GetPinnableReference())
        {
            // Channel 0 sends reliably; every other channel id sends unreliably.
            var flags = channelId == 0 ? ESteamNetworkingSendFlags.k_nSteamNetworkingSend_Reliable : ESteamNetworkingSendFlags.k_nSteamNetworkingSend_Unreliable;
            var result = m_sockets.SendMessageToConnection(connection, (IntPtr)p_buffer, (uint)buffer.Length, flags, out var _);
            if(result == EResult.k_EResultOK)
            {
                return SendResult.Success;
            }

            // A failed send logs the remote identity when Steam still has information on the
            // connection, and returns Steam's result code.
            string identity;
            var info = default(SteamNetConnectionInfo_t);
            if(m_sockets.GetConnectionInfo(connection, ref info))
            {
                identity = m_utils.IdentityToString(ref info.m_identityRemote);
            }
            else
            {
                identity = "unknown";
            }

            Log($"Send error: {result}, connId: {connectionId}, connHandle: {connection.Handle}, identity: {identity}");
            return new SendResult((int)result);
        }
    }

    public override string GetReasonDesc(int connectionEndReason)
    {
        return ((ESteamNetConnectionEnd)connectionEndReason).ToString();
    }

    private bool HasPendingDisconnect(int connectionId)
    {
        foreach(var ev in m_disconnectQueue)
        {
            if(ev.ConnectionId == connectionId)
            {
                return true;
            }
        }

        return false;
    }

    private unsafe void OnConnectionChanged(SteamNetConnectionStatusChangedCallback_t param)
    {
        string peer;
        // Events on one of this host's listen sockets are incoming connections. Events whose user
        // data names a slot holding the same handle belong to connections already in the table,
        // such as those opened through Connect. Any other event belongs to another owner and is
        // ignored.
        if(param.m_info.m_hListenSocket.IsValid && IsListeningOn(param.m_info.m_hListenSocket))
        {
            peer = "Server";
        }
        else if(param.m_hConn.IsValid && m_connections.TryGet((int)param.m_info.m_nUserData, out var conn) && param.m_hConn.Handle == conn.Handle)
        {
            peer = "Client";
        }
        else
        {
            return;
        }

        // m_szEndDebug is an inline character buffer, read here from its address as an ANSI
        // string.
        string endDebug = Marshal.PtrToStringAnsi((IntPtr)(&param.m_info.m_szEndDebug)) ?? string.Empty;

        Log($"{peer} connection '{param.m_hConn.Handle}' changed from '{param.m_eOldState}' to '{param.m_info.m_eState}', remote addr: {param.m_info.m_addrRemote}, {m_utils.IdentityToString(ref param.m_info.m_identityRemote)}, {param.m_info.m_eEndReason}, {endDebug}");
        if(param.m_info.m_eState == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected)
        {
            var connectionId = (int)param.m_info.m_nUserData;
            // Incoming connections reach Connected without a slot of their own, so they are added
            // here; outgoing ones keep the id that Connect gave them.
            if(!m_connections.TryGet(connectionId, out var existing) || existing.Handle != param.m_hConn.Handle)
            {
                connectionId = m_connections.Add(param.m_hConn, m_sockets);
            }

            m_connectQueue.Enqueue(connectionId);
        }
        else if(param.m_info.m_eState == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting &&
                param.m_info.m_hListenSocket.IsValid && IsListeningOn(param.m_info.m_hListenSocket))
        {
            // Attempts are accepted or rejected only while Connecting, and only on this host's
            // listen sockets.
            if(m_acceptFilter is null || m_acceptFilter.Invoke(this, param.m_info.m_addrRemote, param.m_info.m_identityRemote))
            {
                var result = m_sockets.AcceptConnection(param.m_hConn);
                Log($"Connection accept result: {result}");
            }
            else
            {
                m_sockets.CloseConnection(param.m_hConn, 0, "Rejected", false);
                Log("Connected rejected by application");
            }
        }
        else if(param.m_info.m_eState == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer ||
                param.m_info.m_eState == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ProblemDetectedLocally)
        {
            var connectionId = (int)param.m_info.m_nUserData;
            // Tracked connections are queued so the engine sees the disconnect and
            // ReceiveDisconnect closes the handle. Untracked ones, such as an incoming attempt
            // that failed before Connected, are closed at once so their handles are released.
            if(m_connections.TryGet(connectionId, out var existing) && existing.Handle == param.m_hConn.Handle)
            {
                m_disconnectQueue.Enqueue(new Event {
                    ConnectionId = connectionId,
                    Reason = param.m_info.m_eEndReason,
                });
            }
            else
            {
                m_sockets.CloseConnection(param.m_hConn, 0, null, false);
            }
        }
    }

    private bool IsListeningOn(HSteamListenSocket socket)
    {
        // Callers check IsValid first, because an unused listen socket field holds the default
        // handle.
        return socket.Handle == m_listenSocketIP.Handle || socket.Handle == m_listenSocketP2P.Handle;
    }

    private void Log(string msg)
    {
        Debug.Log(msg);
    }
}
