using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MonoBehaviour wrapper component of each <see cref="Actor"/> holding <see cref="TeamId"/>.
/// </summary>
public class Team : MonoBehaviour
{
	#region Fields

	/// <summary>
	/// Storage for scripts that need access to team.
	/// </summary>
	private static List<ITeamChangeNotify> m_tmpListeners = new List<ITeamChangeNotify>(128);

	/// <summary>
	/// Current team id hold by this instance.
	/// </summary>
	[SerializeField]
	private TeamId m_teamId;

	#endregion

	#region Properties

	/// <summary>
	/// Current team id hold by this instance.
	/// </summary>
	public TeamId TeamId => m_teamId;

	#endregion

	/// <summary>
	/// Allows to convert <see cref="Team"/> instance to <see cref="TeamId"/> instantly.
	/// </summary>
	/// <param name="team">Team instance to convert.</param>
	public static implicit operator TeamId(Team team)
	{
		return team != null ? team.m_teamId : TeamId.None;
	}

	/// <summary>
	/// Changes team id of this script. Greater team id rank has higher priority.
	/// Changes changes if and only if new <paramref name="teamId"/> is different that old one.
	/// </summary>
	/// <param name="teamId">New team id.</param>
	/// <param name="notifyChildHierarchy">Defines if method <see cref="ITeamChangeNotify.OnTeamChanged"/> called on components
	/// implementing <see cref="ITeamChangeNotify"/> in child hierarchy should be called.</param>
	public void SetTeam(TeamId teamId, bool notifyChildHierarchy = false)
	{
		if (m_teamId != teamId)
		{
			m_teamId = teamId;
			SendNotifications(notifyChildHierarchy);
		}
	}

	private void SendNotifications(bool notifyChildHierarchy)
	{
		using (CollectionExtensions.Temporary(m_tmpListeners))
		{
			if (notifyChildHierarchy)
			{
				gameObject.GetComponentsInChildren(true, m_tmpListeners);
			}
			else
			{
				gameObject.GetComponents(m_tmpListeners);
			}

			foreach (var listener in m_tmpListeners)
			{
				listener.OnTeamChanged();
			}
		}
	}
}
