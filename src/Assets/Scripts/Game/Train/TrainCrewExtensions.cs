/*
 * Extension helpers that resolve a game object to its crew member component and hand a drillship
 * over to a team, rebuilding its crew around the claiming player.
 */
using System.Linq;
using UnityEngine;

public static class TrainCrewExtensions
{
	/// <summary>
	///   Represents game object as train crew component
	/// </summary>
	/// <returns>TrainCrewMember component</returns>
	public static TrainCrewMember AsCrew(this GameObject crewMember)
	{
		// When the component is missing, an error is logged and null is returned.
		if (!crewMember.TryGetComponent(out TrainCrewMember trainCrewMember))
		{
			Debug.LogError($"Missing TrainCrewMember component on {crewMember.name}", crewMember);
		}

		return trainCrewMember;
	}

	public static void Claim(this TrainCrew trainCrew, GameObject player)
	{
		player = Player.Host;
		TrainCrewMember crewMember = player.AsCrew();
		// Each ClearAndUnclaim clears that drillship's crew, which calls RemoveAsCrew on this
		// member and shrinks Drillships, so the loop ends.
		while (crewMember.Drillships.Count > 0)
		{
			crewMember.Drillships[^1].Value.ClearAndUnclaim();
		}

		LogOwnerChanged(trainCrew, crewMember.Team);
		trainCrew.ClearCrew();
		trainCrew.SetTeam(crewMember.Team);
		// This is the first crew entry, so AddAsCrew is told it is the owner and puts this
		// drillship at the front of the member's list as primary.
		trainCrew.AddCrew(player);
		// Null entries and the owner are skipped; every other player joins as ordinary crew.
		foreach (Player otherPlayer in Player.AllPlayers.Values.Where(_ => _ != null && _.gameObject != player))
		{
			trainCrew.AddCrew(otherPlayer.gameObject);
		}
	}

	private static void LogOwnerChanged([CanBeNull] TrainCrew crew, [CanBeNull] Team newOwner)
	{
		string oldOwnerId = crew != null ? crew.Team.GetTeamId().ToString() : "null";
		string newOwnerId = newOwner != null ? newOwner.GetTeamId().ToString() : "null";
		Debug.Log($"Drillship '{crew.gameObject.name ?? string.Empty}': Owner changed from '{oldOwnerId ?? string.Empty }' to '{newOwnerId ?? string.Empty}'");
	}
}
