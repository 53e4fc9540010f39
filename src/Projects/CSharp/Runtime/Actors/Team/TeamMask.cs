using System;

/// <summary>
/// Holds bit mask representation of <see cref="TeamId"/>s. Helps especially with querying objects in <see cref="TargetManager"/>.
/// </summary>
public struct TeamMask : IEquatable<TeamMask>
{
	public readonly ulong Value;

	public TeamMask(ulong value)
	{
		Value = value;
	}

	/// <summary>
    /// Creates instance of <see cref="TeamMask"/> for <paramref name="team"/>.
    /// </summary>
    /// <param name="team">Team which bit mask to set.</param>
    public TeamMask(TeamId team)
	{
		Value = 1UL << (byte)team;
	}

	/// <summary>
    /// Checks if this multi-team mask contains <paramref name="team"/>.
    /// </summary>
    /// <param name="team">Tested team id.</param>
    public bool Contains(TeamId team)
	{
		return (Value & (1UL << (byte)team)) != 0;
	}

	public override bool Equals(object obj)
	{
		return obj is TeamMask other && Equals(other);
	}

	public bool Equals(TeamMask other)
	{
		return Value == other.Value;
	}

	public override int GetHashCode()
	{
		return Value.GetHashCode();
	}

	public override string ToString()
	{
		string result = string.Empty;
		for (byte index = 0; index < 64; index++)
		{
			if ((Value & (1UL << index)) != 0) 
			{
				string nextTerm = ((TeamId)index).ToString();
				result = result.Length > 0 ? $"{result}, {nextTerm}" : nextTerm;
			}
		}

		return result.Length > 0 ? result : "None";
	}

	#region Operator overloads

	public static TeamMask operator |(TeamMask left, TeamId right)
	{
		return new TeamMask(left.Value | new TeamMask(right).Value);
	}

	public static TeamMask operator |(TeamMask left, TeamMask right)
	{
		return new TeamMask(left.Value | right.Value);
	}

	public static bool operator ==(TeamMask left, TeamMask right)
	{
		return left.Value == right.Value;
	}

	public static bool operator !=(TeamMask left, TeamMask right)
	{
		return !(left == right);
	}
	#endregion
}
