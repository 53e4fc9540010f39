using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Starts the NetworkManager as host as soon as the component is enabled and sets Steam presence to
/// in game. On disable it restores the main-menu presence, clears the lobby, and shuts down the
/// manager and all clients.
/// </summary>
public class MultiplayerServer : MonoBehaviour
{
    #region Private Methods

    void OnEnable()
    {
        OnReady();
    }

    void OnDisable()
    {
        Debug.Log("MultiplayerServer shutdown");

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
        NetworkManager.singleton.StartHost();

        if (Steam.IsInitialized)
        {
            SteamRichPresence.SetStatus("#Status_InGame");
        }

        Debug.Log($"{DateTime.Now:hh:mm:ss.fff} MultiplayerServer started");
    }

    #endregion Private Methods
}
