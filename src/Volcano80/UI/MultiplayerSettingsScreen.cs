/*
 * Edits multiplayer settings. SetSettings loads values into the server settings UI and stores a
 * callback. Apply saves the UI into a new settings object and passes it to the callback. Disabling
 * drops the callback, so Apply after that only saves.
 */
using UnityEngine;

public class MultiplayerSettingsScreen : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private ServerSettingsUi m_ui;

    private System.Action<MultiplayerSettings>       m_onApply;

    private void OnDisable()
    {
        m_onApply = null;
    }

    public void SetSettings(MultiplayerSettings settings, System.Action<MultiplayerSettings> onApply)
    {
        m_onApply = onApply;
        m_ui.Load(settings);
    }

    public void Apply()
    {
        // Builds a fresh object instead of writing into the one given to SetSettings.
        var settings = new MultiplayerSettings();
        m_ui.Save(settings);

        m_onApply?.Invoke(settings);
    }
}
