using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

/// <summary>Game settings profile</summary>
[CreateAssetMenu(menuName = "Game/Settings profile")]
public class GameSettingsProfile : Definition
{
    /// <summary>Profile name</summary>
    [LocalizedStringFormat("gameSettings.profile.{0}.name", "Game settings profile name - {0}")]
    public LocalizedString Name = LocalizedString.Null;
    /// <summary>Settings object</summary>
    public GameSettings Settings = new GameSettings(); // fresh settings

    /// <summary>Group size for 1 player</summary>
    [Title("Group size multiplier"), Display("1 Player")]
    public float GroupSizePlayer1 => Settings.GetGroupSizeMultiplier(0);

    /// <summary>Group size for 2 players</summary>
    [Display("2 Players")]
    public float GroupSizePlayer2 => Settings.GetGroupSizeMultiplier(1);

    /// <summary>Group size for 3 players</summary>
    [Display("3 Players")]
    public float GroupSizePlayer3 => Settings.GetGroupSizeMultiplier(2);

    /// <summary>Group size for 4 players</summary>
    [Display("4 Players")]
    public float GroupSizePlayer4 => Settings.GetGroupSizeMultiplier(3);

    /// <summary>Respawn rate for 1 player</summary>
    [Title("Respawn rate"), Display("1 Player")]
    public float RespawnRatePlayer1 => Settings.GetRespawnRate(0);

    /// <summary>Respawn rate for 2 player</summary>
    [Display("2 Players")]
    public float RespawnRatePlayer2 => Settings.GetRespawnRate(1);

    /// <summary>Respawn rate for 3 player</summary>
    [Display("3 Players")]
    public float RespawnRatePlayer3 => Settings.GetRespawnRate(2);

    /// <summary>Respawn rate for 4 player</summary>
    [Display("4 Players")]
    public float RespawnRatePlayer4 => Settings.GetRespawnRate(3);

    /// <summary>Reset</summary>
    protected override void Reset()
    {
        base.Reset();
        Settings = new GameSettings();
    }

    /// <summary>Apply settings</summary>
    public void Apply()
    {
        var withOrigin = Settings.Clone();
        withOrigin.OriginalProfile = AssetId;
        withOrigin.OriginalVersion = Application.version; 

        GameSettings.Current = withOrigin;
    }

    /// <summary>Localize</summary>
    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref Name);
    }
}
