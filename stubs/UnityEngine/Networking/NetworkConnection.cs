// Stand-in for the Unity multiplayer HLAPI (UnityEngine.Networking.NetworkConnection, PlayerController and the transport
// layer): the host's server and local client talk through a pair of local connections; the default transport reaches nobody.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        // The other end of a local connection (the host's server <-> its local client), null for a remote one.
        internal NetworkConnection m_LocalPeer;
        // Whether this is a client's connection to its server (messages received here go to the client handlers).
        internal bool m_ToServer;

        public NetworkHost hostId { get; private set; }
        public int connectionId { get; private set; } = -1;
        public string address { get; private set; }
        public bool isReady { get; set; }
        public bool isLocal => m_LocalPeer != null;
        public List<PlayerController> playerControllers { get; } = new List<PlayerController>();
        public float rtt => hostId != null && hostId.GetCurrentPing(connectionId, out int pingMs) ? pingMs : 0f;

        public virtual void Initialize(string networkAddress, NetworkHost host, int networkConnectionId)
        {
            address = networkAddress;
            hostId = host;
            connectionId = networkConnectionId;
        }

        internal static void CreateLocalPair(out NetworkConnection toClient, out NetworkConnection toServer)
        {
            toClient = new NetworkConnection { connectionId = 0, address = "localClient" };
            toServer = new NetworkConnection { connectionId = 0, address = "localServer", m_ToServer = true, m_LocalPeer = toClient };
            toClient.m_LocalPeer = toServer;
        }

        public bool SendWriter(NetworkWriter writer, int channelId) => SendBytes(writer.WrittenData, channelId);

        // Sends whole messages (see NetworkWriter.StartMessage/FinishMessage).
        public bool SendBytes(ReadOnlySpan<byte> bytes, int channelId = Channels.DefaultReliable)
        {
            NetProfiler.Record(bytes, channelId);
            if (m_LocalPeer != null)
            {
                m_LocalPeer.InvokeBytes(bytes.ToArray(), channelId);
                return true;
            }
            return hostId != null && hostId.Send(connectionId, channelId, bytes).IsSuccess;
        }

        // Hands each message of the bytes received on this connection to the client or server handlers.
        internal void InvokeBytes(byte[] bytes, int channelId)
        {
            var reader = new NetworkReader(bytes);
            while (reader.Position + 4 <= bytes.Length)
            {
                int size = reader.ReadUInt16();
                short msgType = reader.ReadInt16();
                var msg = new NetworkMessage { msgType = msgType, conn = this, channelId = channelId, reader = new NetworkReader(bytes, (int)reader.Position, size) };
                reader.Position += (uint)size;
                NetProfiler.Record(msgType, size + 4, -1, msg.reader);
                if (m_ToServer) ClientScene.HandleMessage(msg);
                else NetworkServer.HandleMessage(msg);
            }
        }

        public override string ToString() => $"hostId: {hostId?.ToString() ?? "local"} connectionId: {connectionId} isReady: {isReady}";
    }

    public class PlayerController
    {
        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;

        public PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            unetView = go.GetComponent<NetworkIdentity>();
            this.playerControllerId = playerControllerId;
        }
    }

    // Why a connection was closed; 255 stands for an error of the transport (its own end reason).
    public enum DisconnectReason { Unknown, Shutdown, Kicked, Banned }

    // Connection states as a host reports them (GetConnectionInfo).
    public enum NetworkConnectState { ConnectSent = 1, ConnectReceived, ConnectInfo }

    public readonly struct SendResult
    {
        public static readonly SendResult Success = new SendResult(0);

        public readonly int Error;
        public SendResult(int error) { Error = error; }
        public bool IsSuccess => Error == 0;
    }

    // Bytes received by a host, released by the host's callback when disposed.
    public readonly ref struct NetworkRawBuffer
    {
        public readonly ReadOnlySpan<byte> Data;
        readonly IntPtr m_Handle;
        readonly Action<IntPtr> m_Release;

        public NetworkRawBuffer(ReadOnlySpan<byte> data, IntPtr handle, Action<IntPtr> release) { Data = data; m_Handle = handle; m_Release = release; }
        public void Dispose() => m_Release?.Invoke(m_Handle);
    }

    public interface INetworkTransport
    {
        NetworkHost AddHost(int port, string ip, bool listen);
    }

    // One endpoint of a transport: opens and closes connections, sends and receives packets.
    public abstract class NetworkHost : IDisposable
    {
        public abstract int MaxPacketSize { get; }
        public abstract int Connect(string address, int port);
        public abstract void Disconnect(int connectionId, DisconnectReason reason, string debugMsg);
        public abstract void Flush(int connectionId);
        public abstract bool GetConnectionInfo(int connectionId, out string address, out int port, out int state);
        public abstract bool GetCurrentPing(int connectionId, out int pingMs);
        public abstract bool ReceiveConnect(out int connectionId);
        public abstract bool ReceiveDisconnect(out int connectionId, out int connectionEndReason);
        public abstract bool ReceiveData(out int connectionId, out NetworkRawBuffer data);
        public abstract SendResult Send(int connectionId, int channelId, ReadOnlySpan<byte> buffer);
        public abstract string GetReasonDesc(int connectionEndReason);
        public virtual void Dispose() { }
    }

    public static class Transport
    {
        public static INetworkTransport Current { get; set; } = new OfflineTransport();

        // No network here: a host of this transport reaches nobody and nobody reaches it.
        sealed class OfflineTransport : INetworkTransport
        {
            public NetworkHost AddHost(int port, string ip, bool listen) => new OfflineHost();
        }

        sealed class OfflineHost : NetworkHost
        {
            public override int MaxPacketSize => 1200;
            public override int Connect(string address, int port) => -1;
            public override void Disconnect(int connectionId, DisconnectReason reason, string debugMsg) { }
            public override void Flush(int connectionId) { }
            public override bool GetConnectionInfo(int connectionId, out string address, out int port, out int state) { address = null; port = 0; state = 0; return false; }
            public override bool GetCurrentPing(int connectionId, out int pingMs) { pingMs = 0; return false; }
            public override bool ReceiveConnect(out int connectionId) { connectionId = 0; return false; }
            public override bool ReceiveDisconnect(out int connectionId, out int connectionEndReason) { connectionId = connectionEndReason = 0; return false; }
            public override bool ReceiveData(out int connectionId, out NetworkRawBuffer data) { connectionId = 0; data = default; return false; }
            public override SendResult Send(int connectionId, int channelId, ReadOnlySpan<byte> buffer) => new SendResult(3);
            public override string GetReasonDesc(int connectionEndReason) => "Offline";
        }
    }
}
