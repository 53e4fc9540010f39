/// <summary>
/// Crew data for a drillship, adding an initial spawn count and a CrewDefinition.
/// </summary>
public class DataDrillshipCrew : DataCrew
{
    public int InitialSpawnCount;
    public CrewDefinition Definition;
}
