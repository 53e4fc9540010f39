/*
 * One row of the player list. Set fills in the name, a SteamId tooltip and a rank icon for the
 * host, and enables kick, ban and unban only while this instance runs the server. Awake wires the
 * buttons once. The click handlers act on the m_player saved by the latest Set, so Set must run
 * before any button can do anything. Ban and Unban only flip IsBanned, and the next Set swaps
 * which of those two buttons is shown.
 */
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlayerListItemUi : MonoBehaviour, ITemplateItem<PlayerListUi, Player>
{
    #region Fields
    [NotNull, SerializeField]
    private Image m_rankIcon;
    [NotNull, SerializeField]
    private TMP_Text m_nameText;
    [NotNull, SerializeField]
    private TooltipText m_nameTooltip;
    [NotNull, SerializeField]
    private Button m_profileButton;
    [NotNull, SerializeField]
    private Button m_kickButton;
    [NotNull, SerializeField]
    private Button m_banButton;
    [NotNull, SerializeField]
    private Button m_unbanButton;
    private Player m_player;
    #endregion

    #region MonoBehaviour
    private void Awake()
    {
        m_profileButton.onClick.AddListener(OpenProfile);
        m_kickButton.onClick.AddListener(Kick);
        m_banButton.onClick.AddListener(Ban);
        m_unbanButton.onClick.AddListener(Unban);
    }
    #endregion

    #region Templating
    public void Set(PlayerListUi context, Player data)
    {
        // True when this row's player object is the host's object. The rank icon then marks the
        // host, and kick and ban stay disabled for the host's row.
        var me = data.gameObject == Player.Host;
        m_player = data;
        m_rankIcon.enabled = me;
        m_nameText.text = data.Name;
        m_nameTooltip.Text = data.SteamId.ToString();
        // Kick needs a server-side connection to drop, so a player without one gets a disabled
        // button.
        m_kickButton.interactable = NetworkServer.active && !me && data.netIdentity.connectionToClient != null;
        m_banButton.interactable = NetworkServer.active && !me;
        // Unban is enabled on the server even for the host's row.
        m_unbanButton.interactable = NetworkServer.active;

        // Exactly one of Ban and Unban is visible, chosen by the player's current IsBanned flag.
        m_banButton.gameObject.SetActive(!data.IsBanned);
        m_unbanButton.gameObject.SetActive(data.IsBanned);
    }
    #endregion
    private void OpenProfile()
    {
        if (Steam.IsInitialized)
        {
            // Opens the Steam overlay on the profile page of this row's SteamId.
            SteamFriends.ActivateGameOverlayToUser("steamid", new CSteamID(m_player.SteamId));
        }
        else
        {
            Debug.LogWarning("Steam overlay not available");
        }
    }
    private void Kick()
    {
        // The button state comes from the last Set call, so the connection is checked again at
        // click time.
        if (m_player.netIdentity.connectionToClient != null)
        {
            DorvoriaNetworkManager.DisconnectClient(m_player.netIdentity.connectionToClient, DisconnectReason.Kicked);
            Debug.Log($"Player kicked {m_player}");
        }
    }
    private void Ban()
    {
        // The flag is set before any disconnect, so the ban is recorded even for a player with no
        // client connection.
        m_player.IsBanned = true;
        if (m_player.netIdentity.connectionToClient != null)
        {
            DorvoriaNetworkManager.DisconnectClient(m_player.netIdentity.connectionToClient, DisconnectReason.Banned);
        }
        Debug.Log($"Player banned {m_player}");
    }
    private void Unban()
    {
        m_player.IsBanned = false;
        Debug.Log($"Player unbanned {m_player}");
    }
}
