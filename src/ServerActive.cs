/*
 * On enable, reports through three bool events whether a network server is running and whether
 * NetworkManager says the game is single player or multiplayer.
 */
using UnityEngine;
using UnityEngine.Networking;


public class ServerActive : MonoBehaviour
{
    [SerializeField]
    private BoolEvent m_serverActive;
    [SerializeField]
    private BoolEvent m_singlePlayer;
    [SerializeField]
    private BoolEvent m_multiplayer;

    private void OnEnable() {
        m_serverActive.Invoke(NetworkServer.active);
        m_singlePlayer.Invoke(NetworkManager.IsSingleplayer);
        m_multiplayer.Invoke(NetworkManager.IsMultiplayer);
    }
}
