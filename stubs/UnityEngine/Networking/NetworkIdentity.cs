// Stand-in for the Unity multiplayer HLAPI (UnityEngine.Networking.NetworkIdentity, NetworkInstanceId, NetworkSceneId,
// NetworkHash128, INetworkSpawner): the networked object, its id, authority and the connections that observe it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        [SerializeField] uint m_Value;

        public NetworkInstanceId(uint value) { m_Value = value; }
        public uint Value => m_Value;
        public bool IsEmpty => m_Value == 0;

        public bool Equals(NetworkInstanceId other) => m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);
        public override int GetHashCode() => (int)m_Value;
        public override string ToString() => m_Value.ToString();
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value == b.m_Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value != b.m_Value;
    }

    [Serializable]
    public struct NetworkSceneId
    {
        [SerializeField] uint m_Value;

        public bool IsEmpty() => m_Value == 0;
        public override string ToString() => m_Value.ToString();
    }

    [Serializable]
    public struct NetworkHash128
    {
        [SerializeField] ulong m_Low, m_High;

        public override string ToString() => $"{m_Low:x16}{m_High:x16}";
    }

    // Spawns an object on the clients in a way of its own (custom spawn message) and removes it there.
    public interface INetworkSpawner
    {
        void OnServerSpawn(NetworkIdentity identity);
        void SendSpawnMessage(NetworkIdentity identity, NetworkConnection conn);
        void Despawn(NetworkIdentity identity);
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] NetworkSceneId m_SceneId;
        [SerializeField] bool m_LocalPlayerAuthority;

        [NonSerialized] internal NetworkInstanceId m_NetId;
        [NonSerialized] internal bool m_IsServer, m_IsClient, m_HasAuthority, m_IsLocalPlayer;
        [NonSerialized] NetworkBehaviour[] m_Behaviours;
        [NonSerialized] List<NetworkConnection> m_Observers;
        [NonSerialized] ReadOnlyCollection<NetworkConnection> m_ObserversView;

        // Objects spawned by hand: the server does not pick their observers, the spawner adds them (AddManualObserver).
        [NonSerialized] public bool manualSpawning;
        [NonSerialized] public INetworkSpawner spawner;

        // Raised on the server when a client connection starts or stops observing this object.
        [field: NonSerialized] public event Action<NetworkIdentity, NetworkConnection> OnClientSpawn;
        [field: NonSerialized] public event Action<NetworkIdentity, NetworkConnection> OnClientDespawn;

        public NetworkInstanceId netId => m_NetId;
        public NetworkSceneId sceneId => m_SceneId;
        public bool isServer => m_IsServer && NetworkServer.active;
        public bool isClient => m_IsClient;
        public bool hasAuthority => m_HasAuthority;
        public bool isLocalPlayer => m_IsLocalPlayer;
        public bool localPlayerAuthority { get => m_LocalPlayerAuthority; set => m_LocalPlayerAuthority = value; }
        public short playerControllerId { get; internal set; } = -1;
        public NetworkConnection connectionToClient { get; internal set; }
        public NetworkConnection connectionToServer { get; internal set; }
        public NetworkConnection clientAuthorityOwner { get; internal set; }
        public ReadOnlyCollection<NetworkConnection> observers => m_ObserversView ??= Observers.AsReadOnly();

        List<NetworkConnection> Observers => m_Observers ??= new List<NetworkConnection>();
        internal NetworkBehaviour[] behaviours => m_Behaviours ??= GetComponents<NetworkBehaviour>();

        public static bool TryFind(NetworkInstanceId netId, out NetworkIdentity identity) =>
            (NetworkServer.active ? NetworkServer.objects : ClientScene.objects).TryGetValue(netId, out identity) && identity != null;

        public bool HasObserver(NetworkConnection conn) => m_Observers != null && m_Observers.Contains(conn);
        public bool HasRemoteAuthority() => clientAuthorityOwner != null && !clientAuthorityOwner.isLocal;

        public void RebuildObservers()
        {
            if (!isServer || manualSpawning) return;
            foreach (var conn in Observers.ToArray())
                if (!NetworkServer.connections.Contains(conn)) RemoveObserver(conn);
            foreach (var conn in NetworkServer.connections) RebuildObserver(conn);
        }

        public void RebuildObserver(NetworkConnection conn)
        {
            if (!isServer || manualSpawning || conn == null) return;
            bool visible = HasObserver(conn);
            // Each behaviour's OnCheckObserver votes on one connection here, while Unity's
            // RebuildObservers lets the behaviours fill the whole observer set through
            // OnRebuildObservers.
            bool shouldSee = conn.isReady && CheckObserver(conn, visible);
            if (shouldSee && !visible) AddObserver(conn, true);
            else if (!shouldSee && visible) RemoveObserver(conn);
        }

        public void AddManualObserver(NetworkConnection conn)
        {
            if (conn != null && !HasObserver(conn)) AddObserver(conn, false);
        }

        public void RemoveObserver(NetworkConnection conn)
        {
            if (m_Observers == null || !m_Observers.Remove(conn)) return;
            if (!conn.isLocal) NetworkServer.SendObjectMessage(conn, MsgType.ObjectHide, this);
            OnClientDespawn?.Invoke(this, conn);
        }

        bool CheckObserver(NetworkConnection conn, bool currentlyVisible)
        {
            foreach (var behaviour in behaviours)
                if (!behaviour.OnCheckObserver(conn, currentlyVisible)) return false;
            return true;
        }

        void AddObserver(NetworkConnection conn, bool sendSpawn)
        {
            Observers.Add(conn);
            // The host's own client shares the server's objects: it needs no spawn message, it only starts them.
            if (conn.isLocal) ClientScene.StartClientObject(this);
            else if (sendSpawn) spawner?.SendSpawnMessage(this, conn);
            OnClientSpawn?.Invoke(this, conn);
        }

        internal void ClearObservers(bool notify)
        {
            if (m_Observers == null) return;
            var old = m_Observers.ToArray();
            m_Observers.Clear();
            foreach (var conn in old)
            {
                if (notify && !conn.isLocal) NetworkServer.SendObjectMessage(conn, MsgType.ObjectDestroy, this);
                if (notify) OnClientDespawn?.Invoke(this, conn);
            }
        }

        public bool AssignClientAuthority(NetworkConnection conn)
        {
            // This stub neither refuses an object whose localPlayerAuthority is off nor sends the
            // new owner a message, while Unity's AssignClientAuthority returns false for such an
            // object and tells the owning client.
            if (!isServer || conn == null || clientAuthorityOwner != null && clientAuthorityOwner != conn) return false;
            clientAuthorityOwner = conn;
            // On the host the server and the local client share the object: authority goes to whichever holds it.
            SetAuthority(conn.isLocal);
            return true;
        }

        internal void SetAuthority(bool authority)
        {
            if (m_HasAuthority == authority) return;
            m_HasAuthority = authority;
            foreach (var behaviour in behaviours)
                NetworkServer.Invoke(behaviour, authority ? (Action<NetworkBehaviour>)(b => b.OnStartAuthority()) : b => b.OnStopAuthority());
        }

        // Every behaviour's full state, each behind its length so that a receiver may skip it.
        public void UNetSerializeAllVars(NetworkWriter writer)
        {
            foreach (var behaviour in behaviours)
            {
                // Unity's UNetSerializeAllVars writes the states back to back with no length; here
                // two placeholder bytes are patched afterwards: start 10, a 5-byte state ends at
                // 17, so 17 - 10 - 2 = 5 is written at 10.
                int start = writer.Position;
                writer.WriteUInt16(0);
                behaviour.OnSerialize(writer, true);
                int end = writer.Position;
                writer.Position = start;
                writer.WriteUInt16((ushort)(end - start - 2));
                writer.Position = end;
            }
        }

        // Client side of a custom spawn: takes the netId and the state written by UNetSerializeAllVars.
        public void ApplySpawnPayload(NetworkReader reader, NetworkInstanceId netId)
        {
            // The host's object is the server's own: its state is already there.
            bool own = isServer;
            if (!own) m_NetId = netId;
            foreach (var behaviour in behaviours)
            {
                // The length prefix written by UNetSerializeAllVars gives the position right after
                // this behaviour's state, so the host can skip it unread; Unity's payload carries
                // no such prefix.
                uint end = reader.ReadUInt16() + reader.Position;
                if (!own) behaviour.OnDeserialize(reader, true);
                reader.Position = end;
            }
            if (!own) ClientScene.StartClientObject(this);
        }

        // Clears the network state so that the object can be spawned again.
        public void Reset()
        {
            m_NetId = default;
            m_IsServer = m_IsClient = m_HasAuthority = m_IsLocalPlayer = false;
            connectionToClient = connectionToServer = clientAuthorityOwner = null;
            playerControllerId = -1;
            m_Observers?.Clear();
        }

        void OnDestroy()
        {
            if (m_IsServer && NetworkServer.active) NetworkServer.UnSpawn(this);
            else if (m_IsClient) ClientScene.RemoveObject(this);
        }
    }
}
