/*
 * Keeps a Steam lobby in step with the networking server: each frame it asks Lobby to create one
 * while the server is active, Steam is up, MaxPlayers is above zero and mods allow multiplayer,
 * and to destroy it when the server is inactive.
 */
using UnityEngine;
using UnityEngine.Networking;

public class LobbyCreate : MonoBehaviour
{
		private void OnEnable()
		{
				MultiplayerSettings.Changed += OnSettingsChanged;
		}

		private void OnDisable()
		{
				MultiplayerSettings.Changed -= OnSettingsChanged;
				DestroyLobby();
		}

		private void Update()
		{
				if (NetworkServer.active)
				{
						CreateLobby();
				}
				else
				{
						DestroyLobby();
				}
		}

		private void OnSettingsChanged()
		{
				if (Steam.IsInitialized)
				{
						// An existing lobby only gets its settings refreshed; without a valid
						// lobby the same conditions as CreateLobby decide whether to create one.
						if (Lobby.LobbyId.IsValid())
						{
								Lobby.UpdateGameSettings();
						}
						else
						{
								// Try to restart
								if (MultiplayerSettings.Current.MaxPlayers > 0 && ModManager.SupportsMultiplayer)
								{
										Lobby.Create();
								}
						}
				}
		}

		private void CreateLobby()
		{
				if (Steam.IsInitialized && MultiplayerSettings.Current.MaxPlayers > 0 && ModManager.SupportsMultiplayer)
				{
						Lobby.Create();
				}
		}

		private void DestroyLobby()
		{
				if (Steam.IsInitialized)
				{
						Lobby.Destroy();
				}
		}
}
