/*
 * Edits the settings of an existing saved game from the main menu. SetSavedGame must be called
 * first: it stores the save and its settings data, loads them into the CustomSettings UI,
 * refreshes the multiplayer toggle and raises SaveFileAssigned; until then m_data is null and
 * OnEnable skips Refresh. The mod and multiplayer sub-screens write their results back into the
 * same DataGameSettings through callbacks, each followed by Refresh, and SaveSettings copies the
 * UI state into that data before handing it to SavedGame.ReplaceSettings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EditSaveSettingsUi : MonoBehaviour
{
    [SerializeField, NotNull]
    private CustomSettings m_settings;
    [SerializeField, NotNull]
    private UiScreen m_modScreen;
    [SerializeField, NotNull]
    private UnityEngine.UI.Toggle m_multiplayerToggle;
    [SerializeField, NotNull]
    private GameObject m_multiplayerUnavailableInfo;
    [SerializeField, NotNull]
    private UiScreen m_multiplayerScreen;

    private SavedGame m_savedGame;
    private DataGameSettings m_data;

    public event Action SaveFileAssigned;

    public SavedGame SavedGame => m_savedGame;

    private void OnEnable()
    {
        //Don't refresh if we haven't assigned a savegame
        if (m_data != null)
            Refresh();
    }

    public void SetSavedGame(SavedGame game, DataGameSettings settings)
    {
        m_data = settings;
        m_savedGame = game;
        // Settings are loaded together with their OriginalProfile; startup settings are optional
        // and are only handled when the CustomSettings has them.
        m_settings.LoadSettings(m_data.Settings, m_data.Settings.OriginalProfile);
        if (m_settings.StartupSettings != null)
        {
            m_settings.StartupSettings.LoadSettings(m_data.StartupGameSettings);
        }
        Refresh();
        SaveFileAssigned?.Invoke();
    }

    public void SaveSettings()
    {
        // UI values are written into m_data before ReplaceSettings, so the save receives what is
        // currently on screen rather than what was loaded.
        m_settings.SaveSettings(m_data.Settings);
        m_settings.Apply();

        if (m_settings.StartupSettings != null)
        {
            m_settings.StartupSettings.SaveSettings(ref m_data.StartupGameSettings);
            m_settings.StartupSettings.Apply();
        }

        m_savedGame.ReplaceSettings(m_data);
    }

    public void LoadGame()
    {
        m_savedGame.Load(false, true);
    }

    public void EditMultiplayer()
    {
        UiScreen screen = UiScreenManager<MainMenuManager>.Instance.Open(m_multiplayerScreen);
        // The multiplayer screen gets the current settings and calls SetMultiplayerSettings with
        // its result, which replaces m_data.Multiplayer and refreshes the toggle.
        screen.GetComponent<MultiplayerSettingsScreen>().SetSettings(m_data.Multiplayer, SetMultiplayerSettings);
    }

    private void SetMultiplayerSettings(MultiplayerSettings settings)
    {
        m_data.Multiplayer = settings;
        Refresh();
    }

    public void EditMods()
    {
        UiScreen screen = UiScreenManager<MainMenuManager>.Instance.Open(m_modScreen);
        ModSelectionUi ui = screen.GetComponent<ModSelectionUi>();
        ui.ModUi.SetSelectedMods(m_data.Mods);
        ui.OnApply = mods =>
        {
            SetMods(mods);
        };
        // Local mods can be picked here; if any chosen mod is local, the Refresh that follows
        // SetMods switches multiplayer off and locks the toggle.
        ui.GetComponent<WorkshopItemListUi>().IncludeLocalMods = true;
    }

    /// <summary>
    /// Determine if this savegame uses local mods
    /// </summary>
    public bool UsesLocalMods()
    {
        foreach (ModId id in m_data.Mods)
        {
            if (id.IsLocal)
                return true;
        }
        return false;
    }

    public void SetMultiplayer(bool enabled)
    {
        // Multiplayer on or off is stored as MaxPlayers: enabling sets it to 4, disabling to 0,
        // and Refresh treats any value above 0 as on.
        m_data.Multiplayer.MaxPlayers = enabled ? 4 : 0;
    }

    private void SetMods(ListReader<ModId> mods)
    {
        m_data.Mods = mods.ToArray();
        Refresh();
    }

    private void Refresh()
    {
        //Local mods are disabled in multiplayer, disable the toggle completely
        if (UsesLocalMods())
        {
            SetMultiplayer(false);
            //Change the toggles checkbox so that players see there is nothing going on here
            m_multiplayerToggle.isOn = false;
            //Then make sure they can't accidentally enable it
            m_multiplayerToggle.interactable = false;
            
            //And display a message as to why we can't play with a localmod
            m_multiplayerUnavailableInfo.SetActive(true);
            return;
        }

        m_multiplayerToggle.isOn = m_data.Multiplayer.MaxPlayers > 0;
        m_multiplayerToggle.interactable = true;
        m_multiplayerUnavailableInfo.SetActive(false);

    }
}
