// Stand-in for the Unity multiplayer HLAPI (UnityEngine.Networking.NetworkManager): starts and stops the host (server
// and local client in one process), makes the player object for a client and drives the network update every frame.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static readonly List<Transform> startPositions = new List<Transform>();
        static int s_StartPositionIndex;

        [SerializeField] GameObject m_PlayerPrefab;
        [SerializeField] bool m_AutoCreatePlayer = true;
        [SerializeField] int m_NetworkPort = 7777;

        public GameObject playerPrefab { get => m_PlayerPrefab; set => m_PlayerPrefab = value; }
        public bool autoCreatePlayer { get => m_AutoCreatePlayer; set => m_AutoCreatePlayer = value; }
        [System.NonSerialized] public NetworkClient client;
        [System.NonSerialized] public bool isNetworkActive;
        [System.NonSerialized] public bool clientLoadedScene;
        [System.NonSerialized] public string networkSceneName = "";

        // A game that nobody can join (the server does not listen) is played alone.
        public static bool IsSingleplayer => NetworkServer.active && NetworkServer.dontListen;
        public static bool IsMultiplayer => (NetworkServer.active || NetworkClient.active) && !IsSingleplayer;

        protected virtual void Awake()
        {
            if (singleton == null) singleton = this;
        }

        protected virtual void LateUpdate()
        {
            if (singleton != this) return;
            NetworkClient.UpdateClients();
            NetworkServer.Update();
            NetProfiler.EndFrame();
        }

        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(singleton, this)) Shutdown();
        }

        // Stops the host (or client) of the current manager.
        public static void Shutdown()
        {
            var manager = singleton;
            singleton = null;
            if (!ReferenceEquals(manager, null)) manager.StopHost();
        }

        public virtual NetworkClient StartHost()
        {
            singleton = this;
            OnStartHost();
            // m_NetworkPort reaches Listen, which ignores it in this stub.
            NetworkServer.Listen(m_NetworkPort);
            isNetworkActive = true;
            OnStartServer();
            client = NetworkClient.ConnectLocalServer();
            OnServerConnect(NetworkServer.s_LocalConnection);
            OnStartClient(client);
            OnClientConnect(client.connection);
            return client;
        }

        public void StopHost()
        {
            OnStopHost();
            client?.Shutdown();
            client = null;
            NetworkServer.Shutdown();
            isNetworkActive = false;
        }

        // Uses a client whose connection is already open (to a remote server).
        public void UseExternalClient(NetworkClient externalClient)
        {
            singleton = this;
            client = externalClient;
            isNetworkActive = true;
            OnStartClient(externalClient);
            OnClientConnect(externalClient.connection);
        }

        // Called when a client has finished loading the server's scene.
        public void FinishSceneLoad(string sceneName)
        {
            networkSceneName = sceneName;
            clientLoadedScene = false;
            if (client != null && client.connection != null) OnClientSceneChanged(client.connection);
        }

        public Transform GetStartPosition()
        {
            startPositions.RemoveAll(t => t == null);
            // Positions are always taken in turn through the shared static index (3 positions give
            // 0, 1, 2, 0, …), while Unity's manager can also pick one at random.
            return startPositions.Count == 0 ? null : startPositions[s_StartPositionIndex++ % startPositions.Count];
        }

        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopHost() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            // A missing prefab returns quietly here, where Unity's OnServerAddPlayer logs an error
            // first.
            if (m_PlayerPrefab == null) return;
            var start = GetStartPosition();
            var player = start != null ? Instantiate(m_PlayerPrefab, start.position, start.rotation) : Instantiate(m_PlayerPrefab, Vector3.zero, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (clientLoadedScene) return;
            ClientScene.Ready(conn);
            if (m_AutoCreatePlayer) ClientScene.AddPlayer(conn, 0);
        }

        public virtual void OnClientSceneChanged(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            if (m_AutoCreatePlayer && ClientScene.localPlayers.Count == 0) ClientScene.AddPlayer(conn, 0);
        }
    }
}
