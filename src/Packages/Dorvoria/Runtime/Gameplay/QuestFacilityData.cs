/// <summary>
/// Bundles a drillship with its production, runtime, cargo, crew, wagon and reachability parts,
/// gathered once from the facility. Create returns a default value, where IsNull is true, for a
/// null facility. Parts the facility lacks stay null.
/// </summary>
public struct QuestFacilityData
{
    public Drillship Facility;
    public TrainProduction Production;
    public TrainRuntime Runtime;
    public OnlineCargo OnlineCargo;
    public Cargo Cargo;
    public TrainCrew Crew;
    public TrainWagons Wagons;
    public DrillshipReachability Reachability;
    public bool IsNull => Facility == null;

    public static QuestFacilityData Create(Drillship facility)
    {
        if (facility == null)
        {
            return new(); // default
        }

        return new(facility);
    }

    private QuestFacilityData(Drillship facility)
    {
        Facility = facility;
        facility.TryGetComponent(out Production);
        facility.TryGetComponent(out Runtime);
        facility.TryGetComponent(out OnlineCargo);
        facility.TryGetComponent(out Cargo);
        facility.TryGetComponent(out Crew);
        facility.TryCast(out Wagons);
        facility.TryGetComponent(out Reachability);
    }
}
