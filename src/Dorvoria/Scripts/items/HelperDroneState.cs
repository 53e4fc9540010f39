/// <summary>Cycle of a helper drone: at its module (Ready, Deploying, Loading), then away (Traveling, GoingSurface,
/// GoingUnderground, Working). Synced in 3 bits. The last states are those of other drone versions.</summary>
public enum HelperDroneState : byte
{
    Ready,
    Deploying,
    Loading,
    Traveling,
    GoingSurface,
    GoingUnderground,
    Working,
    Idle,
    InBay,
    InDepo,
    Docking,
}
