/// <summary>
/// Component told by <see cref="Team.SetTeam"/> when the team of its object changes.
/// </summary>
public interface ITeamChangeNotify
{
    void OnTeamChanged();
}
