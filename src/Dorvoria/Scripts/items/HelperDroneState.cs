/// <summary>Cycle of a helper drone: at its module (Ready, Deploying, Loading), then away (Traveling, GoingSurface,
/// GoingUnderground, Working). Synced in 3 bits. The last names are those of other drone versions for the same states.</summary>
public enum HelperDroneState : byte
{
    Ready,
    Deploying,
    Loading,
    Traveling,
    GoingSurface,
    GoingUnderground,
    Working,
    Idle = Ready,
    InBay = Ready,
    InDepo = Ready,
    Docking = Ready,
    Delivery = Ready,
}

public static class HelperDroneStateExtensions
{
    /// <summary>True while the drone moves between its module and its destination.</summary>
    public static bool IsTransitional(this HelperDroneState state) => state switch
    {
        HelperDroneState.Deploying or HelperDroneState.Loading or HelperDroneState.Traveling or HelperDroneState.GoingSurface
            or HelperDroneState.GoingUnderground => true,
        _ => false,
    };
}
