/// <summary>
/// Saved settings bundle: startup settings, game and multiplayer settings, and mod ids; the
/// reference fields start non-null.
/// </summary>
public class DataGameSettings : DataSettings
{
    public StartupGameSettings StartupGameSettings;
    public GameSettings Settings = new GameSettings();
    public MultiplayerSettings Multiplayer = new MultiplayerSettings();

    public ModId[] Mods = EmptyArray<ModId>.Value;
}
