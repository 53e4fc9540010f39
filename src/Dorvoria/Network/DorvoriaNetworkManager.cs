using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's network manager: the server loads the saved game chosen to load; the host disconnects clients (kick, ban);
/// a client whose connection ends goes back to the main menu, which tells why.
/// </summary>
public class DorvoriaNetworkManager : NetworkManager
{
    // Transport end reasons from here on carry a DisconnectReason (see SteamSocketsNetworkHost.ReasonShutdown).
    const int AppEndReason = 1000;

    public static void DisconnectClient(NetworkConnection connection, DisconnectReason reason)
    {
        if (connection.hostId != null)
            connection.hostId.Disconnect(connection.connectionId, reason, null);
    }

    /// <summary>The server sets the scene to the saved game chosen to load (SavedGame.ApplySavedGame), if any.</summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        var game = StartMultiplayer.GameToLoad;
        StartMultiplayer.GameToLoad = null;
        if (game != null)
            SavedGame.Load(game);
    }

    /// <summary>A connection gets the saved player loaded under its id ("local" for the host's, else its Steam id, as Player names them); a new one when there is none.</summary>
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        string id = conn.isLocal ? "local" : conn.hostId != null && conn.hostId.GetConnectionInfo(conn.connectionId, out string address, out _, out _) ? address.Replace("steamid:", "") : null;
        if (id != null && Player.AllPlayers.TryGetValue(id, out var player) && player != null)
            NetworkServer.AddPlayerForConnection(conn, player.gameObject, playerControllerId);
        else
            base.OnServerAddPlayer(conn, playerControllerId);
    }

    protected override void LateUpdate()
    {
        var connection = client?.connection;
        if (singleton == this && connection?.hostId != null && connection.hostId.ReceiveDisconnect(out int connectionId, out int endReason) && connectionId == connection.connectionId)
        {
            bool isApp = endReason >= AppEndReason && endReason < AppEndReason + byte.MaxValue;
            ReturnToMainMenu(isApp ? (DisconnectReason)(endReason - AppEndReason) : (DisconnectReason)byte.MaxValue, endReason, connection.hostId.GetReasonDesc(endReason));
            return;
        }
        base.LateUpdate();
    }

    /// <summary>Ends the game (loading the main menu ends the network) and shows the reason there.</summary>
    public void ReturnToMainMenu(DisconnectReason reason, int endReason, string desc)
    {
        Time.timeScale = 1.0f;
        SceneManager.LoadSceneAsync(GameConstants.EffectiveMenuScenePath).completed += _ =>
        {
            var screen = MainMenuManager.Instance.Open(GlobalConfig<DisconnectedUi>.Value.Screen);
            screen.GetComponentInChildren<DisconnectedUi>().SetReason(reason, endReason, desc);
        };
    }
}
