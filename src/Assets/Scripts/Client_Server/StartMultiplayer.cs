/*
 * Starts networking when the multiplayer scene loads, either by joining a remote game server or by
 * hosting locally. The static fields carry a pending join across the scene change: Connect stores
 * the server id and password, and Start reads and clears them in the loaded scene.
 * JoinGameAskPassword and JoinGame run from the main menu before that, asking for a password and
 * checking mods. A join reaches Connect only when the server's mods are compatible with the local
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class StartMultiplayer : MonoBehaviour
{
    public static ulong JoinLobbyId;

    public static ulong JoinGameSteamId;

    public static string Password;

    public static DataSaveGame GameToLoad;

    [NotNull]
    [SerializeField]
    private NetworkManager m_managerPrefab;

    public UnityEngine.Networking.NetworkManager Manager { get { return m_managerPrefab; } }

    private void Start()
    {
        // An existing NetworkManager is kept, so loading this scene again doesn't start a second
        // session.
        if(NetworkManager.singleton == null)
        {
            if(JoinGameSteamId != 0)
            {
                var gameServerId = JoinGameSteamId;
                // Each value is cleared as soon as it is read, so a later load of this scene with
                // no new join takes the hosting branch instead of rejoining.
                JoinGameSteamId = 0;

                var lobbyId = JoinLobbyId;
                JoinLobbyId = 0;

                var password = Password;
                Password = null;

                var networkManager = Instantiate(m_managerPrefab);
                var mgr = networkManager.gameObject.GetOrAddComponent<MultiplayerClient>();
                mgr.LobbySteamId = lobbyId;
                mgr.GameServerSteamId = gameServerId;
                mgr.Password = password;
                mgr.SceneName = null;
                mgr.enabled = true;
            }
            else
            {
                var networkManager = Instantiate(m_managerPrefab);
                // A positive MaxPlayers hosts a listening server through MultiplayerServer; zero
                // or less starts a host that doesn't listen for remote connections.
                if(MultiplayerSettings.Current.MaxPlayers > 0)
                {
                    NetworkServer.dontListen = false;
                    MultiplayerServer mgr = networkManager.gameObject.GetOrAddComponent<MultiplayerServer>();
                    mgr.enabled = true;
                }
                else
                {
                    NetworkServer.dontListen = true;
                    networkManager.StartHost();
                }
            }
        }

        // Both new and existing managers are moved into the active scene, so the manager unloads
        // along with that scene.
        SceneManager.MoveGameObjectToScene(NetworkManager.singleton.gameObject, SceneManager.GetActiveScene());
    }

    public static void JoinGameAskPassword(ulong lobbyId, ulong serverSteamId, string sceneName, string passwordHash, ArrayReader<ModNetworkInfo> mods, bool canSwitchMods)
    {
        var data = new JoinGameData(lobbyId, serverSteamId, sceneName, passwordHash, null, mods, canSwitchMods);
        // An empty hash means no password is needed, and the join goes ahead with a null password;
        // otherwise the password screen receives the join data.
        if(string.IsNullOrEmpty(passwordHash))
        {
            JoinGame(data);
        }
        else
        {
            var ui = MainMenuManager.Instance.Open(GlobalConfig<JoinGamePasswordUi>.Value.GetComponent<UiScreen>());
            ui.GetComponentInChildren<JoinGamePasswordUi>().Data = data;
        }
    }

    public static void JoinGame(JoinGameData data)
    {
        if(ModNetworkInfo.IsConfigurationCompatible(data.Mods))
        {
            Connect(data.GameServerId, data.SceneName, data.Password);
        }
        else
        {
            // When the server doesn't allow switching mods, the mismatch is only logged with both
            // mod sets, and the join stops here.
            if(!data.CanSwitchMods)
            {
                Debug.LogError(
                    $"Error joining lobby, mods don't match, server mods: {data.Mods.Select(s => s.ToString()).JoinStringOrDefault("\r\n", "")} \r\n\r\n Your mods: {ModManager.Configuration}");
            }
            else
            {
                // Otherwise only the mods that the server marks RequiredOnClients are queued for
                // download, together with a command line built from the lobby id.
                var clParams = SteamLobbyJoin.CreateJoinCommandLine(data.LobbyId, false);

                var modDatas = new List<ModDownloader.Input>();
                foreach(var mod in data.Mods)
                {
                    if(mod.RequiredOnClients)
                    {
                        modDatas.Add(new ModDownloader.Input
                        {
                            ModId = mod.Id,
                            Version = mod.Version,
                        });
                    }
                }

                var ui = MainMenuManager.Instance.Open(GlobalConfig<ModDownloaderUi>.Value.GetComponent<UiScreen>());
                ui.GetComponentInChildren<ModDownloaderUi>().BeginDownload(modDatas, clParams);
            }
        }
    }

    public static void Connect(ulong serverSteamId, string sceneName, string password)
    {
        // Only these two fields are set here; JoinLobbyId keeps whatever value it already holds
        // when Start reads it.
        JoinGameSteamId = serverSteamId;
        Password = password;

        LoadingScreen.Show(sceneName, null, null);
    }
}
