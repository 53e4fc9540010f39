// Stand-in for the Unity multiplayer HLAPI (UnityEngine.Networking.NetworkBehaviour): a script on a networked object,
// with its identity, dirty bits, channel, send interval and the start/authority/observer callbacks.
namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        protected int m_channel = Channels.DefaultReliable;
        protected float m_sendInterval = 0.1f;

        [System.NonSerialized] NetworkIdentity m_NetIdentity;
        [System.NonSerialized] uint m_SyncVarDirtyBits;
        [System.NonSerialized] float m_LastSendTime;

        public NetworkIdentity netIdentity => m_NetIdentity != null ? m_NetIdentity : m_NetIdentity = GetComponent<NetworkIdentity>();
        public NetworkInstanceId netId => netIdentity.netId;
        public bool isServer => netIdentity.isServer;
        public bool isClient => netIdentity.isClient;
        public bool isLocalPlayer => netIdentity.isLocalPlayer;
        public bool hasAuthority => netIdentity.hasAuthority;
        public bool localPlayerAuthority => netIdentity.localPlayerAuthority;
        public NetworkConnection connectionToClient => netIdentity.connectionToClient;

        // Guard of server-only calls (the game's HLAPI): false, with a warning naming the caller, when not on the server.
        public bool IsServer([System.Runtime.CompilerServices.CallerMemberName] string inMethodName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string inFilePath = "", [System.Runtime.CompilerServices.CallerLineNumber] int inLineNumber = 0)
        {
            if (isServer) return true;
            Debug.LogWarning($"{GetType().Name}.{inMethodName} may be called on the server only ({inFilePath}:{inLineNumber})", this);
            return false;
        }

        protected uint syncVarDirtyBits => m_SyncVarDirtyBits;
        public void SetDirtyBit(uint dirtyBit) => m_SyncVarDirtyBits |= dirtyBit;
        public void ClearAllDirtyBits() { m_SyncVarDirtyBits = 0; m_LastSendTime = Time.time; }
        internal bool IsDirtyToSend => m_SyncVarDirtyBits != 0 && Time.time - m_LastSendTime >= GetNetworkSendInterval();

        public virtual int GetNetworkChannel() => m_channel;
        public virtual float GetNetworkSendInterval() => m_sendInterval;

        // Writes the state (all of it when initialState); returns whether anything was written.
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }

        // Whether the connection may see this object; all of the object's behaviours must agree.
        public virtual bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible) => true;

        // Whether a command from the sender is accepted: by default only from the object's owner.
        public virtual bool ValidateCommand(NetworkConnection sender, int cmdHash) =>
            sender != null && (sender == connectionToClient || sender == netIdentity.clientAuthorityOwner);

        protected virtual void Reset() { }
    }
}
