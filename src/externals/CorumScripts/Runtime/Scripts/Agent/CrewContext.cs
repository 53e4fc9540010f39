/// <summary>
/// Crew and mission data providers handed to crew group types.
/// </summary>
public readonly struct CrewContext
{
    public readonly IDataProvider Crew;
    public readonly IDataProvider Mission;

    public CrewContext(IDataProvider crew, IDataProvider mission)
    {
        Crew = crew;
        Mission = mission;
    }
}
