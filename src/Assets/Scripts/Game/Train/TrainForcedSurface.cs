using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Component taking care of the exception forcing the drillship to surface. It should be triggered when the drillship
/// is taken over by COGs from the player while the drillship is elsewhere than the player's landing site.
/// </summary>
public class TrainForcedSurface : MonoBehaviour, ITeamChangeNotify
{
	[SerializeField, NotNull]
	private Train m_train;

	/// <inheritdoc />
	public void OnTeamChanged()
	{
		if (!NetworkServer.active)
		{
			return;
		}

		if (!m_train.Wagons.HasPlayerOnBoard() || m_train.Wagons.Crew.Team.TeamId != TeamId.Cog)
		{
			return;
		}

		if (m_train.Location == null || m_train.Location.Train != m_train)
		{
			LandingSite site = LandingSite.FindFree(gameObject, Player.Local != null ? Player.Local.transform.position : Player.Players.First.transform.position);
			m_train.SetTarget(site);
			m_train.Teleport(site, TrainState.Surface);
			m_train.Go();
		}
		else
		{
			m_train.SetTarget(m_train.Location);
		}
	}
}
