/*
 * Holds the game's live settings in a static current instance, which the instance Apply replaces.
 * Save packs game, multiplayer and mod settings into a DataGameSettings; Load copies such data
 * back and treats null as a new default DataGameSettings. The static Apply loads into the current
 * instance and then raises the changed events for game and multiplayer settings.
 */
using System;
using UnityEngine;


/// <summary>
/// Single point of truth for Settings in the game.
/// </summary>
public class Settings
{
    public StartupGameSettings StartSettings;

    private static Settings m_current = new();

    public static Settings Current => m_current;

    public GameSettings Game = new();

    public MultiplayerSettings Multiplayer = new();

    /// <summary>
    /// When saveStartupSettings is false, a default StartupGameSettings is written in place of
    /// StartSettings.
    /// </summary>
    public DataGameSettings Save(bool saveStartupSettings)
    {
        return new DataGameSettings
        {
            Settings = Game,
            Multiplayer = Multiplayer,
            Mods = ModConfig.ToModIds(ModManager.Configuration.Mods),
            StartupGameSettings = saveStartupSettings ? StartSettings : new StartupGameSettings()
        };
    }

    public void Load(DataGameSettings settings)
    {
        settings ??= new DataGameSettings();
        Game = settings.Settings;
        StartSettings = settings.StartupGameSettings;
        Multiplayer = settings.Multiplayer;
    }

    public void Apply()
    {
        m_current = this;
        SettingsBase<GameSettings>.RaiseChanged();
        SettingsBase<MultiplayerSettings>.RaiseChanged();
    }

    public static void Apply(DataGameSettings settings)
    {
        m_current.Load(settings);
        m_current.Apply();
    }
}
