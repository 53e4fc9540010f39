using UnityEngine;

/// <summary> Settings used to apply save files at app startup</summary>
public class GameStartSettings : SettingsBase<GameStartSettings> {
  /// <summary> Name of the area where the player starts </summary>
  [Tooltip("Name of the area where the player starts")]
  public GUID AreaGuid;

  /// <summary> The path to drillship save file </summary>
  [Tooltip("The path to drillship save file")]
  public string DrillshipPath;

  /// <summary> What lava sources should be deactivated </summary>
  [Tooltip("What lava sources should be deactivated")]
  public int GameProgression = -1;

  public static GameStartSettings Current {
    get => Settings.Current.StartSettings;
    set {
      Settings.Current.StartSettings = value ?? new GameStartSettings();
      RaiseChanged();
    }
  }

  public void Clear() {
    AreaGuid = default;
    DrillshipPath = null;
    GameProgression = -1;
  }
}
