/// <summary>
/// Holds a drillship brain, a structure and an optional patrol path, which defaults to null.
/// </summary>
public struct CogMissionData : IData
{
    public CogDrillshipBrain Drillship;
    public Structure Structure;
    public PatrolPath PatrolPath;

    public CogMissionData(CogDrillshipBrain drillship, Structure structure, PatrolPath patrolPath = null)
    {
        Drillship = drillship;
        Structure = structure;
        PatrolPath = patrolPath;
    }
}
