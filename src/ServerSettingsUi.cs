/*
 * Binds a settings form to MultiplayerSettings in both directions: Load copies the fields into the
 * controls and Save copies them back. Apply saves into the current settings, raises the change,
 * then reloads, so the form shows the stored values. OnEnable reloads too, so reopening the form
 * drops unsaved edits.
 */
using UnityEngine;
using UnityEngine.Serialization;

using TMPro;
using UnityEngine.UI;

public class ServerSettingsUi : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private TMP_InputField m_serverNameText;
    [NotNull]
    [SerializeField]
    private TMP_InputField m_password;
    [NotNull]
    [SerializeField]
    private Slider m_maxPlayersSlider;
    [NotNull]
    [SerializeField]
    private Toggle m_pvpToggle;
    [NotNull]
    [SerializeField]
    private TMP_Dropdown m_visibility;

    private void OnEnable() {
        Reload();
    }

    public void Load(MultiplayerSettings settings) {
        m_serverNameText.text = settings.ServerName;
        m_password.text = settings.Password;
        m_maxPlayersSlider.value = settings.MaxPlayers;
        m_pvpToggle.isOn = settings.PvP;
        // The dropdown option order must match the GameServerVisibility values, because the enum
        // is cast to and from the option index.
        m_visibility.value = (int)settings.Visibility;
    }

    public void Save(MultiplayerSettings settings) {
        settings.ServerName = m_serverNameText.text;
        settings.Password = m_password.text;
        // The slider value is truncated, e.g. 3.7 becomes 3.
        settings.MaxPlayers = (int)m_maxPlayersSlider.value;
        settings.PvP = m_pvpToggle.isOn;
        settings.Visibility = (GameServerVisibility)m_visibility.value;
    }

    public void Reload() {
        Load(MultiplayerSettings.Current);
    }

    public void Apply() {
        Save(MultiplayerSettings.Current);
        MultiplayerSettings.RaiseChanged();

        Reload();
    }
}
