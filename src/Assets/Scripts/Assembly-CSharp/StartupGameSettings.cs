using System;
using UnityEngine;

/// <summary>
/// Contains settings of what needs to be loaded when the game starts.
/// </summary>
[Serializable]
public struct StartupGameSettings
{
    public static StartupGameSettings Current
    {
        get => Settings.Current.StartSettings;
        set => Settings.Current.StartSettings = value;
    }

    [Tooltip("Name of the area where the player starts")]
    public GUID AreaGuid;

    [Tooltip("The path to drillship save file")]
    public string DrillshipPath;

    [Tooltip("What lava sources should be deactivated")]
    public int GameProgression;

    public void Clear()
    {
        AreaGuid = default;
        DrillshipPath = null;
        GameProgression = -1;
    }
}
