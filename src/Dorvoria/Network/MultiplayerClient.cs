/*
 * Sets Steam presence and connects to a game server, addressed by its Steam id, as soon as the
 * component is enabled. OnEnable reads LobbySteamId, GameServerSteamId and SceneName at once, so
 * these must be set before enabling. ConnectRoutine makes up to three attempts, each on a fresh
 * transport host, and polls every frame until the handshake ends. On success the host and
 * connection are handed to the NetworkManager as its client, and the scene loads behind a loading
 * screen; if every attempt fails the game returns to the main menu with a reason. OnDisable resets
 * presence and shuts networking down.
 */
using System.Collections;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

public class MultiplayerClient : MonoBehaviour
{
    #region Public Fields

    public ulong LobbySteamId { get; set; }
    public ulong GameServerSteamId { get; set; }
    public string SceneName { get; set; }
    public string Password { get; set; }

    #endregion Public Fields

    #region Private Methods

    void OnEnable()
    {
        OnReady();
    }

    void OnDisable()
    {
        Debug.Log("MultiplayerClient shutdown");

        if (Steam.IsInitialized)
        {
            SteamRichPresence.SetStatus("#Status_AtMainMenu");
            SteamRichPresence.ClearLobby();
        }

        NetworkManager.Shutdown();
        NetworkClient.ShutdownAll();
    }

    void OnReady()
    {
        if (Steam.IsInitialized)
        {
            SteamFriends.SetPlayedWith(new CSteamID(GameServerSteamId));

            SteamRichPresence.SetLobby(LobbySteamId);
            SteamRichPresence.SetStatus("#Status_InGame");
        }

        StartCoroutine(ConnectRoutine());
    }

    IEnumerator ConnectRoutine()
    {
        // Overwritten on each failed attempt, so only the reason from the last attempt reaches
        // ReturnToMainMenu.
        string returnToMainMenuReason = null;

        const int maxAttempts = 3;
        for (int currentAttempt = 0; currentAttempt < maxAttempts; currentAttempt++)
        {
            if (currentAttempt > 0)
            {
                // The pause is only between attempts, never before the first one.
                yield return Yield.WaitForSecond;
            }

            Debug.Log($"Connecting to {GameServerSteamId}, attempt {currentAttempt + 1}");

            // A new host is created for every attempt and disposed at the end of a failed one, so
            // no state carries over between retries.
            var host = Transport.Current.AddHost(0, null, false);
            // A negative id means the endpoint was rejected outright; Connecting then stops at
            // once and the attempt is reported as InvalidEndpoint.
            int connectionId = host.Connect(GameServerSteamId.ToString(), 0);

            bool isConnected;
            // Yields one frame per check while the handshake is still in progress.
            while (Connecting(host, connectionId, out isConnected))
            {
                yield return null;
            }

            if (isConnected)
            {
                OnConnected(host, connectionId);
                // The host is not disposed on this path because the new connection keeps using it.
                yield break;
            }
            if (connectionId >= 0)
            {
                host.Disconnect(connectionId, DisconnectReason.Unknown, null);
                returnToMainMenuReason = "ConnectFail";
            }
            else
            {
                returnToMainMenuReason = "InvalidEndpoint";
            }
            host.Dispose();
        }

        ((DorvoriaNetworkManager)NetworkManager.singleton).ReturnToMainMenu(DisconnectReason.Shutdown, 0, returnToMainMenuReason);
    }

    /// <summary>
    /// Returns true only while the state is ConnectSent or ConnectReceived, so the caller keeps
    /// waiting; isConnected is true only for ConnectInfo. A negative id or a failed info lookup
    /// ends the wait as not connected.
    /// </summary>
    bool Connecting(NetworkHost host, int connectionId, out bool isConnected)
    {
        if (connectionId < 0)
        {
            isConnected = false;
            return false;
        }

        if (!host.GetConnectionInfo(connectionId, out _, out _, out int info))
        {
            isConnected = false;
            return false;
        }

        // connecting
        if (info == (int)NetworkConnectState.ConnectSent || info == (int)NetworkConnectState.ConnectReceived)
        {
            isConnected = false;
            return true;
        }

        // only connected has valid connection id
        isConnected = info == (int)NetworkConnectState.ConnectInfo;
        return false;
    }

    void OnConnected(NetworkHost host, int connectionId)
    {
        var manager = NetworkManager.singleton;

        var connection = new NetworkConnection();
        connection.Initialize(string.Empty, host, connectionId);

        var client = new NetworkClient(connection);
        manager.UseExternalClient(client);

        Debug.Log("MultiplayerClient connected, loading scene...");

        // With no scene name the client is registered but no scene is loaded.
        if (SceneName != null)
        {
            manager.clientLoadedScene = true;

            LoadingScreen.Show(SceneName, delegate
            {
                manager.FinishSceneLoad(SceneName);
                Debug.Log("MultiplayerClient loaded and playing");
            });
        }
    }

    #endregion Private Methods
}
