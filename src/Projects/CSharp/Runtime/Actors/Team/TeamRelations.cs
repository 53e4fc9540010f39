/// <summary>
/// Provides methods for team relations queries.
/// </summary>
public static class TeamRelations
{
	/// <summary>
	/// Stores <see cref="TeamId"/> enemies bitmask for every <see cref="TeamId"/>.
	/// Bitmask enables per instruction single team or multiple team querying.
	/// </summary>
	private static readonly ulong[] m_enemyMasks = new ulong[(int)TeamId.Count];

	#region Constructor

	static TeamRelations()
	{
		m_enemyMasks[(int)TeamId.Neutral] = 0UL;
		m_enemyMasks[(int)TeamId.Player1] = 1UL << (byte)TeamId.Neutral1;
		m_enemyMasks[(int)TeamId.Neutral1] = 1UL << (byte)TeamId.Player1;
	}
	#endregion

	/// <summary>
	/// Gets all enemies of <paramref name="team"/>.
	/// </summary>
	/// <param name="team">Team to get its enemies.</param>
	/// <returns><see cref="TeamId.None"/> if there are no enemies. Team mask otherwise.</returns>
	public static TeamMask GetEnemies(TeamId team)
	{
		return new TeamMask(m_enemyMasks[(int)team]);
	}

	/// <summary>
	/// Indicates if <paramref name="team1"/> and <paramref name="team2"/> are enemies.
	/// </summary>
	/// <param name="team1">First team to check for enemyship.</param>
	/// <param name="team2">Second team to check for enemyship.</param>
	/// <returns>True if <paramref name="team1"/> and <paramref name="team2"/> are enemies, false otherwise.</returns>
	public static bool AreEnemies(TeamId team1, TeamId team2)
	{
		return (m_enemyMasks[(int)team1] & (1UL << (byte)team2)) != 0;
	}

	/// <summary>
	/// Indicates if <paramref name="team"/> and <paramref name="otherTeam"/> are enemies.
	/// </summary>
	/// <param name="team">First team to check for enemyship.</param>
	/// <param name="otherTeam">Second team to check for enemyship.</param>
	/// <returns>True if <paramref name="team"/> and <paramref name="otherTeam"/> are enemies, false otherwise.</returns>
	public static bool IsEnemyOf(this Team team, TeamId otherTeam)
	{
		return AreEnemies(team, otherTeam);
	}

	/// <summary>
	/// Indicates if <paramref name="team"/> and <paramref name="otherTeam"/> are enemies.
	/// </summary>
	/// <param name="team">First team to check for enemyship.</param>
	/// <param name="otherTeam">Second team to check for enemyship.</param>
	/// <returns>True if <paramref name="team"/> and <paramref name="otherTeam"/> are enemies, false otherwise.</returns>
	public static bool IsEnemyOf(this TeamId team, TeamId otherTeam)
	{
		return AreEnemies(team, otherTeam);
	}
}
