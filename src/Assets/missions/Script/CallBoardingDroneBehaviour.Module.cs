public partial class CallBoardingDroneBehaviour
{
    /// <summary>The boarding drone module of the player's drillship, while it can send the drone.</summary>
    private static bool TryFindModule(out ModuleBoardingDrone module)
    {
        Train drillship = GlobalGameState.LastState.PlayerDrillship;
        module = drillship != null ? drillship.GetComponentInChildren<ModuleBoardingDrone>() : null;
        if (module != null && module.IsActive)
            return true;
        module = null;
        return false;
    }
}
