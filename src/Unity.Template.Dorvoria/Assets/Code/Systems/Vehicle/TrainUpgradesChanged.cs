/// <summary>Raised on the drillship when its installed upgrades (<see cref="TrainUpgrades"/>) change.</summary>
public struct TrainUpgradesChanged
{
    public static void Raise(GameObjectEvents events) => events.Raise(new TrainUpgradesChanged());
}
