// Stand-in for the Unity multiplayer HLAPI (UnityEngine.Networking.NetworkServer, ClientScene, NetworkClient, the message
// handler tables, NetworkMessage, MsgType, Channels, LogFilter): one process is the host, its server and local client
// share the spawned objects and exchange messages in-process. The server listens without opening any socket.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public int channelId;
    }

    // Handlers of the messages that clients send to the server.
    public static class ServerMessageHandlers
    {
        internal static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        public static void Add(short msgType, NetworkMessageDelegate handler) => s_Handlers[msgType] = handler;
    }

    // Handlers of the messages that the server sends to the clients.
    public static class ClientMessageHandlers
    {
        internal static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        public static void Add(short msgType, NetworkMessageDelegate handler) => s_Handlers[msgType] = handler;
    }

    // Handlers of the custom spawn messages that the server sends to the clients (see INetworkSpawner).
    public static class SpawnHandlers
    {
        internal static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        public static void Add(short msgType, NetworkMessageDelegate handler) => s_Handlers[msgType] = handler;
    }

    public static class Channels
    {
        public const int DefaultReliable = 0;
        public const int DefaultUnreliable = 1;
    }

    public static class MsgType
    {
        public const short ObjectDestroy = 1;
        public const short Rpc = 2;
        public const short Command = 5;
        public const short UpdateVars = 8;
        public const short ObjectHide = 13;
        public const short Ready = 35;
        public const short AddPlayer = 37;
        /// <summary>
        /// Only some of Unity's MsgType constants are declared here, so MsgTypeToString names only
        /// these and gives "[n]" for any other value.
        /// </summary>
        public const short Highest = 47;

        static Dictionary<short, string> s_Names;

        public static string MsgTypeToString(short value)
        {
            s_Names ??= typeof(MsgType).GetFields().Where(f => f.IsLiteral && f.Name != nameof(Highest)).ToDictionary(f => (short)f.GetValue(null), f => f.Name);
            return s_Names.TryGetValue(value, out var name) ? name : $"[{value}]";
        }
    }

    public static class LogFilter
    {
        public enum FilterLevel { Info = 2, Warn = 3, Error = 4 }

        public static int currentLogLevel = (int)FilterLevel.Info;
        public static bool logWarn => currentLogLevel <= (int)FilterLevel.Warn;
        public static bool logError => currentLogLevel <= (int)FilterLevel.Error;
    }

    public static class NetworkServer
    {
        static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        static uint s_NextNetId = 1;
        internal static NetworkConnection s_LocalConnection;

        public static bool active { get; private set; }
        public static bool dontListen { get; set; }
        public static bool localClientActive => s_LocalConnection != null;
        public static ReadOnlyCollection<NetworkConnection> connections { get; } = s_Connections.AsReadOnly();
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects => s_Objects;

        // Raised every network update before the spawned objects send their state.
        public static event Action BeforeUpdateObjects;
        // Raised when the server starts and its message handlers are in place.
        public static event Action HandlersRegistered;

        // Starts the server; there is no socket to open.
        public static bool Listen(int serverPort)
        {
            // serverPort is ignored and the result is always true, while Unity's Listen binds that
            // port and returns false when it cannot.
            if (!active)
            {
                active = true;
                HandlersRegistered?.Invoke();
            }
            return true;
        }

        public static void Shutdown()
        {
            foreach (var identity in s_Objects.Values.ToArray())
            {
                if (identity == null) continue;
                if (identity.m_IsClient) ClientScene.RemoveObject(identity);
                identity.Reset();
            }
            s_Objects.Clear();
            s_Connections.Clear();
            s_LocalConnection = null;
            active = false;
        }

        internal static void AddLocalConnection(NetworkConnection toClient)
        {
            s_LocalConnection = toClient;
            s_Connections.Insert(0, toClient);
        }

        internal static void RemoveConnection(NetworkConnection conn)
        {
            s_Connections.Remove(conn);
            if (conn == s_LocalConnection) s_LocalConnection = null;
            foreach (var identity in s_Objects.Values.ToArray())
                if (identity != null) identity.RemoveObserver(conn);
        }

        public static NetworkIdentity FindLocalObject(NetworkInstanceId netId) => s_Objects.TryGetValue(netId, out var identity) ? identity : null;

        public static void Spawn(GameObject obj) => Spawn(GetIdentity(obj));

        public static void Spawn(NetworkIdentity identity)
        {
            // Remote clients learn of the object only through its spawner's SendSpawnMessage,
            // called from AddObserver; an object with no spawner reaches them with no spawn
            // message, while Unity's Spawn sends its own spawn message to each observer.
            if (identity == null || !active || identity.m_IsServer) return;
            if (identity.m_NetId.IsEmpty) identity.m_NetId = new NetworkInstanceId(s_NextNetId++);
            s_Objects[identity.m_NetId] = identity;
            identity.m_IsServer = true;
            identity.m_HasAuthority = !identity.localPlayerAuthority;
            foreach (var behaviour in identity.behaviours) Invoke(behaviour, b => b.OnStartServer());
            identity.spawner?.OnServerSpawn(identity);
            if (localClientActive && NetworkClient.active) ClientScene.StartClientObject(identity);
            if (identity.m_HasAuthority)
                foreach (var behaviour in identity.behaviours) Invoke(behaviour, b => b.OnStartAuthority());
            identity.RebuildObservers();
        }

        public static void UnSpawn(GameObject obj) => UnSpawn(GetIdentity(obj));

        public static void UnSpawn(NetworkIdentity identity)
        {
            if (identity == null || !identity.m_IsServer) return;
            s_Objects.Remove(identity.m_NetId);
            if (identity.m_IsClient) ClientScene.RemoveObject(identity);
            identity.ClearObservers(true);
            identity.Reset();
        }

        public static void Destroy(NetworkIdentity identity)
        {
            if (identity == null) return;
            UnSpawn(identity);
            Object.Destroy(identity.gameObject);
        }

        static NetworkIdentity GetIdentity(GameObject obj) => obj != null ? obj.GetComponent<NetworkIdentity>() : null;

        public static void SetClientReady(NetworkConnection conn)
        {
            if (conn.isReady) return;
            conn.isReady = true;
            foreach (var identity in s_Objects.Values.ToArray())
                if (identity != null && identity.gameObject.activeSelf) identity.RebuildObserver(conn);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var identity = GetIdentity(player);
            if (identity == null) return false;
            // A playerControllerId this connection already holds is added a second time here,
            // while Unity's AddPlayerForConnection refuses it and returns false.
            conn.playerControllers.Add(new PlayerController(player, playerControllerId));
            identity.connectionToClient = conn;
            identity.playerControllerId = playerControllerId;
            if (conn.isLocal)
            {
                identity.m_IsLocalPlayer = true;
                identity.connectionToServer = conn.m_LocalPeer;
            }
            SetClientReady(conn);
            Spawn(identity);
            if (conn.isLocal)
            {
                if (identity.localPlayerAuthority) identity.SetAuthority(true);
                foreach (var behaviour in identity.behaviours) Invoke(behaviour, b => b.OnStartLocalPlayer());
            }
            return true;
        }

        internal static void HandleMessage(NetworkMessage msg)
        {
            if (ServerMessageHandlers.s_Handlers.TryGetValue(msg.msgType, out var handler)) handler(msg);
        }

        internal static void SendObjectMessage(NetworkConnection conn, short msgType, NetworkIdentity identity)
        {
            var writer = new NetworkWriter();
            writer.StartMessage(msgType);
            writer.WriteNetworkId(identity.netId);
            writer.FinishMessage();
            conn.SendBytes(writer.WrittenData);
        }

        // One network update: the objects whose state changed send it to their remote observers (the host's local
        // client shares the objects, it needs none) and their dirty bits are cleared.
        internal static void Update()
        {
            if (!active) return;
            BeforeUpdateObjects?.Invoke();
            foreach (var identity in s_Objects.Values.ToArray())
            {
                if (identity == null) continue;
                var behaviours = identity.behaviours;
                if (!behaviours.Any(b => b.IsDirtyToSend)) continue;
                var remote = identity.observers.Where(conn => !conn.isLocal && conn.isReady).ToArray();
                if (remote.Length > 0)
                {
                    var writer = new NetworkWriter();
                    writer.StartMessage(MsgType.UpdateVars);
                    writer.WriteNetworkId(identity.netId);
                    foreach (var behaviour in behaviours)
                    {
                        writer.WriteBool(behaviour.IsDirtyToSend);
                        if (behaviour.IsDirtyToSend) behaviour.OnSerialize(writer, false);
                    }
                    writer.FinishMessage();
                    int channel = behaviours.First(b => b.IsDirtyToSend).GetNetworkChannel();
                    foreach (var conn in remote) conn.SendBytes(writer.WrittenData, channel);
                }
                foreach (var behaviour in behaviours)
                    if (behaviour.IsDirtyToSend) behaviour.ClearAllDirtyBits();
            }
        }

        internal static void Invoke(NetworkBehaviour behaviour, Action<NetworkBehaviour> callback)
        {
            try { callback(behaviour); }
            catch (Exception e) { Debug.LogException(e, behaviour); }
        }
    }

    public static class ClientScene
    {
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects => s_Objects;
        public static NetworkConnection readyConnection { get; private set; }
        public static bool ready { get; private set; }
        public static List<PlayerController> localPlayers { get; } = new List<PlayerController>();

        // Raised when a client starts and its message handlers are in place.
        public static event Action<NetworkClient, NetworkConnection> HandlersRegistered;

        public static NetworkIdentity FindLocalObject(NetworkInstanceId netId) => s_Objects.TryGetValue(netId, out var identity) ? identity : null;
        public static bool TryFindLocalObject(NetworkInstanceId netId, out NetworkIdentity identity) => s_Objects.TryGetValue(netId, out identity);

        internal static void OnClientStarted(NetworkClient client) => HandlersRegistered?.Invoke(client, client.connection);

        // Tells the server that this client has loaded the scene and wants the objects.
        public static bool Ready(NetworkConnection conn)
        {
            if (ready) return false;
            ready = true;
            readyConnection = conn;
            conn.isReady = true;
            if (conn.m_LocalPeer != null) NetworkServer.SetClientReady(conn.m_LocalPeer);
            else SendEmpty(conn, MsgType.Ready);
            return true;
        }

        // Asks the server for a player object for this client (NetworkManager.OnServerAddPlayer makes it).
        public static bool AddPlayer(NetworkConnection conn, short playerControllerId)
        {
            // This stub takes any playerControllerId, negative ones included, which Unity's
            // AddPlayer refuses.
            if (conn.m_LocalPeer == null)
            {
                var writer = new NetworkWriter();
                writer.StartMessage(MsgType.AddPlayer);
                writer.WriteInt16(playerControllerId);
                writer.FinishMessage();
                return conn.SendBytes(writer.WrittenData);
            }
            var manager = NetworkManager.singleton;
            if (manager == null) return false;
            manager.OnServerAddPlayer(conn.m_LocalPeer, playerControllerId);
            foreach (var player in conn.m_LocalPeer.playerControllers)
                if (player.playerControllerId == playerControllerId && !localPlayers.Contains(player)) localPlayers.Add(player);
            return true;
        }

        static void SendEmpty(NetworkConnection conn, short msgType)
        {
            var writer = new NetworkWriter();
            writer.StartMessage(msgType);
            writer.FinishMessage();
            conn.SendBytes(writer.WrittenData);
        }

        internal static void StartClientObject(NetworkIdentity identity)
        {
            if (identity.m_IsClient) return;
            s_Objects[identity.netId] = identity;
            identity.m_IsClient = true;
            identity.connectionToServer ??= readyConnection;
            foreach (var behaviour in identity.behaviours) NetworkServer.Invoke(behaviour, b => b.OnStartClient());
        }

        internal static void RemoveObject(NetworkIdentity identity)
        {
            if (s_Objects.TryGetValue(identity.netId, out var known) && known == identity) s_Objects.Remove(identity.netId);
            identity.m_IsClient = false;
        }

        internal static void Clear()
        {
            foreach (var identity in s_Objects.Values.ToArray())
                if (identity != null) identity.m_IsClient = false;
            s_Objects.Clear();
            localPlayers.Clear();
            readyConnection = null;
            ready = false;
        }

        internal static void HandleMessage(NetworkMessage msg)
        {
            if (ClientMessageHandlers.s_Handlers.TryGetValue(msg.msgType, out var handler) || SpawnHandlers.s_Handlers.TryGetValue(msg.msgType, out handler))
            {
                handler(msg);
                return;
            }
            switch (msg.msgType)
            {
                case MsgType.UpdateVars:
                    var target = FindLocalObject(msg.reader.ReadNetworkId());
                    if (target == null) break;
                    foreach (var behaviour in target.behaviours)
                        if (msg.reader.ReadBool()) behaviour.OnDeserialize(msg.reader, false);
                    break;
                case MsgType.ObjectDestroy:
                case MsgType.ObjectHide:
                    var removed = FindLocalObject(msg.reader.ReadNetworkId());
                    if (removed == null) break;
                    RemoveObject(removed);
                    // With no spawner the object is destroyed even when it came with the scene,
                    // while Unity's client deactivates such a scene object and keeps it for a
                    // later spawn.
                    if (removed.spawner != null) removed.spawner.Despawn(removed);
                    else Object.Destroy(removed.gameObject);
                    break;
            }
        }
    }

    public class NetworkClient
    {
        static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();

        public static bool active => s_Clients.Count > 0;

        public NetworkConnection connection { get; private set; }

        // A client over a connection that is already open (a remote one, see NetworkManager.UseExternalClient).
        public NetworkClient(NetworkConnection conn)
        {
            connection = conn;
            conn.m_ToServer = true;
            s_Clients.Add(this);
            ClientScene.OnClientStarted(this);
        }

        // The host's local client, connected to the local server through a pair of local connections.
        internal static NetworkClient ConnectLocalServer()
        {
            NetworkConnection.CreateLocalPair(out var toClient, out var toServer);
            NetworkServer.AddLocalConnection(toClient);
            return new NetworkClient(toServer);
        }

        public void Shutdown()
        {
            if (!s_Clients.Remove(this)) return;
            if (connection.m_LocalPeer != null) NetworkServer.RemoveConnection(connection.m_LocalPeer);
            else if (connection.hostId != null)
            {
                connection.hostId.Disconnect(connection.connectionId, DisconnectReason.Shutdown, null);
                connection.hostId.Dispose();
            }
            connection = null;
            if (s_Clients.Count == 0) ClientScene.Clear();
        }

        public static void ShutdownAll()
        {
            foreach (var client in s_Clients.ToArray()) client.Shutdown();
        }

        // Takes what the host of a remote connection received.
        internal static void UpdateClients()
        {
            foreach (var client in s_Clients.ToArray())
            {
                var host = client.connection?.hostId;
                if (host == null) continue;
                // Only data is read from the host here, with the channel passed on as -1; its
                // connect and disconnect events stay unread, while Unity's NetworkClient update
                // handles those events as well.
                while (host.ReceiveData(out int connectionId, out var data))
                {
                    using (data)
                        if (connectionId == client.connection.connectionId) client.connection.InvokeBytes(data.Data.ToArray(), -1);
                }
            }
        }
    }
}
