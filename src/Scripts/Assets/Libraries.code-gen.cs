/// <summary>
/// Gives tag names as string fields so code does not repeat the literals; each value must match a
/// tag defined in the project exactly as spelled here, or lookups and comparisons by that tag will
/// not find it.
/// </summary>
public static class Tags
{
    public static readonly string Untagged = "Untagged";
    public static readonly string Respawn = "Respawn";
    public static readonly string Finish = "Finish";
    public static readonly string EditorOnly = "EditorOnly";
    public static readonly string MainCamera = "MainCamera";
    public static readonly string Player = "Player";
    public static readonly string GameController = "GameController";
    public static readonly string Ladder = "Ladder";
    public static readonly string Fire = "Fire";
    public static readonly string DualUse = "DualUse";
    public static readonly string Exposed = "Exposed";
    public static readonly string HelperDroneDrill = "HelperDroneDrill";
    public static readonly string BackgroudSceneEnvironment = "BackgroudSceneEnvironment";
    public static readonly string TankCritical = "TankCritical";
}
