/// <summary>
/// Collection of easy to use helper methods for <see cref="Team"/> related structures.
/// </summary>
public static class TeamExtensions
{
	#region Team extensions
	/// <summary>
	/// Gets <see cref="TeamId"/> of this script. Greater team id rank has higher priority.
	/// </summary>
	/// <param name="team">Team instance.</param>
	public static TeamId GetTeamId(this Team team)
	{
		return team;
	}

	/// <summary>
	/// Indicates if this team id belongs to player.
	/// </summary>
	/// <param name="team">Team instance.</param>
	public static bool IsPlayer(this Team team)
	{
		return ((TeamId)team).IsPlayer();
	}

	/// <summary>
	/// Indicates if this team id belongs to npc.
	/// </summary>
	/// <param name="team">Team instance.</param>
	public static bool IsNpc(this Team team)
	{
		return ((TeamId)team).IsNpc();
	}
	#endregion

	#region TeamId extensions
	/// <summary>
	/// Indicates if this team id belongs to player.
	/// </summary>
	/// <param name="teamId">Team Id.</param>
	public static bool IsPlayer(this TeamId teamId)
	{
		return TeamId.FirstPlayer <= teamId && teamId < TeamId.FirstNpc;
	}

	/// <summary>
	/// Indicates if this team id belongs to npc.
	/// </summary>
	/// <param name="teamId">Team Id.</param>
	public static bool IsNpc(this TeamId teamId)
	{
		return TeamId.FirstNpc <= teamId && teamId < TeamId.Count;
	}
	#endregion
}
