/*
 * Backs menu buttons that open the server settings screen and write preset values into
 * MultiplayerSettings.Current. RaiseChanged is called after each write so listeners pick up the
 * new values. On enable it locks the multiplayer panel when the loaded mods lack multiplayer
 * support.
 */
using UnityEngine;

public class ServerSettingsHelper : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private CanvasGroup m_multiplayer;
    [NotNull]
    [SerializeField]
    private GameObject m_multiplayerDisabledOverlay;

    [NotNull]
    [SerializeField]
    private UiScreen m_self;
    [NotNull]
    [SerializeField]
    private UiScreen m_modOverview;

    // Prevent multiplayer stuff to be applied on mods that don't support it
    void OnEnable()
    {
        m_multiplayer.interactable = ModManager.SupportsMultiplayer;
        // The group is enabled only when multiplayer is unsupported, and then its
        // interactable=false blocks the controls; when multiplayer is supported, the group is
        // switched off and has no effect.
        m_multiplayer.enabled = !ModManager.SupportsMultiplayer; // Prevent interactions too
        m_multiplayerDisabledOverlay.SetActive(!ModManager.SupportsMultiplayer);
    }

    public void Open()
    {
        // When any mods are configured, the mod overview opens instead of this screen.
        var toOpen = ModManager.Configuration.Mods.Count > 0 ? m_modOverview : m_self;
        UiScreenManager<MainMenuManager>.Instance.Open(toOpen);
    }

    public void ApplyOffline()
    {
        // Offline is expressed as zero max players; the other fields keep their values.
        MultiplayerSettings.Current.MaxPlayers = 0;
        MultiplayerSettings.RaiseChanged();
    }

    public void ApplyDefaultPublic()
    {
        ApplyDefault(GameServerVisibility.Public);
    }

    public void ApplyDefaultFriends()
    {
        ApplyDefault(GameServerVisibility.Friends);
    }

    public void ApplyDefault(GameServerVisibility visibility)
    {
        // Both presets clear the name and password, allow 4 players and turn PvP off; only the
        // visibility differs between them.
        MultiplayerSettings.Current.ServerName = string.Empty;
        MultiplayerSettings.Current.Password = string.Empty;
        MultiplayerSettings.Current.MaxPlayers = 4;
        MultiplayerSettings.Current.PvP = false;
        MultiplayerSettings.Current.Visibility = visibility;

        MultiplayerSettings.RaiseChanged();
    }
}
