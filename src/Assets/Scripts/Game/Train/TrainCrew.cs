using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
///   Describes crew of the train
/// </summary>
public class TrainCrew : NetworkBehaviour, IPersistentBehaviourLateLoad<DataTrainCrew>
{
	[NotNull, SerializeField, Tooltip("Team that defines ownership of this drillship")]
	private Team m_drillshipTeam;

	public Team Team => m_drillshipTeam;

	[Display(24)]
	public ListReader<NetworkReference<TrainCrewMember>> Crew => m_crew;

	[Display(30)]
	protected IEnumerable<TrainCrewMember> DebugCrew => m_crew.Select(s => s.GetValueOrDefault());

	private List<NetworkReference<TrainCrewMember>> m_crew = new List<NetworkReference<TrainCrewMember>>();

	/// <summary>
	///   Whether the drillship is claimed
	/// </summary>
	[Display(39)]
	public bool IsClaimed => m_drillshipTeam.TeamId != TeamId.None;

	/// <summary>
	///   Whether the drillship belongs to any player
	/// </summary>
	[Display(48)]
	public bool IsPlayerOwned => m_drillshipTeam.IsPlayer();

	/// <summary>
	///   Whether the drillship belongs to an AI faction.
	/// </summary>
	public bool IsAiOwned => m_drillshipTeam.IsNpc();

	/// <summary>
	///   Whether the drillship belongs to given team.
	/// </summary>
	public bool IsOwnedBy(Team owner)
	{
		return m_drillshipTeam.GetTeamId() == owner.GetTeamId();
	}

	/// <summary>
	///   True if <c>user</c> can use the drillship.
	/// </summary>
	public bool CanUse(GameObject user)
	{
		return DevSettings.Instance.DisableCrewChecks || IsCrew(user);
	}

	/// <summary>
	///   True if <c>user</c> is drillship crew.
	/// </summary>
	public bool IsCrew(GameObject user)
	{
		int crewIndex;
		return TryGetCrewIndex(user, out crewIndex);
	}

	private void OnDestroy()
	{
		if (NetworkServer.active)
		{
			ClearCrew();
		}
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		if (initialState || syncVarDirtyBits != 0)
		{
			NetworkExtensions.WriteNullablePackedUInt(writer, (uint)m_crew.Count);
			writer.WriteByte((byte)m_drillshipTeam.TeamId);
			for (int i = 0; i < m_crew.Count; i++)
			{
				m_crew[i].Serialize(writer);
			}

			LogCrew(null, "Crew sent");
		}
		else
		{
			NetworkExtensions.WriteNullablePackedUInt(writer, null);
		}

		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		uint? crewCount = NetworkExtensions.ReadNullablePackedUInt(reader);
		if (crewCount.HasValue)
		{
			SetTeam((TeamId)reader.ReadByte());
			m_crew.Clear();
			for (int i = 0; i < crewCount.Value; i++)
			{
				NetworkReference<TrainCrewMember> crewMember = default;
				crewMember.Deserialize(reader);
				m_crew.Add(crewMember);
			}

			LogCrew(null, "Crew received");
		}
	}

	public void SetTeam(TeamId teamId)
	{
		if (m_drillshipTeam.TeamId != teamId)
		{
			m_drillshipTeam.SetTeam(teamId);
			SetDirtyBit(uint.MaxValue);
		}
	}

	/// <summary>
	///   Adds player as crew member to this train.
	/// </summary>
	/// <param name="crewMember">Crew member to be added to the train</param>
	/// <returns>True if the crew member was successfully added</returns>
	public bool AddCrew(GameObject crewMember)
	{
		if (!this.IsServer())
		{
			return false;
		}

		return SetMember(crewMember.AsCrew());
	}

	/// <summary>
	///   Removes player as crew member from this train.
	/// </summary>
	/// <param name="crewMember">Crew member to be removed from the train</param>
	/// <returns>True if the crew member was successfully removed</returns>
	public bool RemoveCrew(GameObject crewMember)
	{
		if (!this.IsServer())
		{
			return false;
		}

		if (TryGetCrewIndex(crewMember, out int crewIndex))
		{
			RemoveCrewAt(crewIndex);
			return true;
		}

		return false;
	}

	public void ClearCrew()
	{
		if (!this.IsServer())
		{
			return;
		}

		while (m_crew.Count > 0)
		{
			RemoveCrewAt(m_crew.Count - 1);
		}
	}

	/// <summary>
	///   Removes player as crew member from this train.
	/// </summary>
	/// <param name="memberIndex">Index of the crew member to be removed from the train</param>
	/// <returns>The removed crew member, or null if it is not available</returns>
	/// <remarks>Server only</remarks>
	public TrainCrewMember RemoveCrewAt(int memberIndex)
	{
		if (!this.IsServer())
		{
			return null;
		}

		TrainCrewMember crewMember = m_crew[memberIndex].Value;

		m_crew.RemoveAt(memberIndex);
		SetDirtyBit(uint.MaxValue);
		if (crewMember != null)
		{
			crewMember.RemoveAsCrew(this);
			LogCrew(crewMember, "Member removed");
		}

		return crewMember;
	}

	private bool SetMember(TrainCrewMember crewMember)
	{
		if (!m_crew.Contains(crewMember))
		{
			m_crew.Add(crewMember);
			crewMember.AddAsCrew(this, m_crew.Count == 1);
			SetDirtyBit(uint.MaxValue);
			LogCrew(crewMember, "Member added");
			return true;
		}

		return false;
	}

	private bool TryGetCrewIndex(GameObject crewMember, out int crewIndex)
	{
		for (crewIndex = 0; crewIndex < m_crew.Count; crewIndex++)
		{
			NetworkReference<TrainCrewMember> member = m_crew[crewIndex];
			bool isMember = member.Is(crewMember);
			m_crew[crewIndex] = member;
			if (isMember)
			{
				return true;
			}
		}

		return false;
	}

	[ContextMenu("Clear crew and unclaim")]
	public void ClearAndUnclaim()
	{
		if (this.IsServer())
		{
			ClearCrew();
			SetTeam(TeamId.None);
		}
	}

	[ContextMenu("Set owned by COGs")]
	public void ClaimByCogs()
	{
		if (this.IsServer() && !IsAiOwned)
		{
			ClearCrew();
			SetTeam(TeamId.Cog);
		}
	}

	[ContextMenu("Claim by player")]
	public void ClaimByPlayer()
	{
		if (this.IsServer())
		{
			this.Claim(Player.Local);
		}
	}

	private void LogCrew(TrainCrewMember changedMember, string info)
	{
		if (IsPlayerOwned)
		{
			string debugMessage = string.Empty;

			debugMessage += $"{info} {gameObject.name}:\r\n";
			if (changedMember != null)
			{
				string changedMemberName = changedMember.TryGetComponent(out Player changedPlayer) ? changedPlayer.Name : changedMember.name;
				debugMessage +=
					$"Changed crew member: {changedMemberName}, net id: {changedMember.netId}\r\n";
			}

			foreach (NetworkReference<TrainCrewMember> crewMemberReference in m_crew)
			{
				string crewName;
				if (!crewMemberReference.TryGetValue(out TrainCrewMember crewMember))
				{
					crewName = "<not-synced>";
				}
				else if (crewMember == null)
				{
					crewName = "<offline>";
				}
				else
				{
					crewName = crewMember.TryGetComponent(out Player crewPlayer) ? crewPlayer.Name : crewMember.name;
				}

				debugMessage += $"{crewName}, net id: {crewMemberReference.NetId}\r\n";
			}

			Debug.Log(debugMessage, gameObject);
		}
	}

	void IPersistentBehaviourBase<DataTrainCrew>.Save(DataTrainCrew data)
	{
		data.Crew = new ObjectReference[m_crew.Count];
		for (int i = 0; i < data.Crew.Length; i++)
		{
			data.Crew[i] = m_crew[i].Value.SaveReference();
		}

		data.TeamId = (byte)m_drillshipTeam.TeamId;
	}

	void IPersistentBehaviourLateLoad<DataTrainCrew>.LateLoad(DataTrainCrew data)
	{
		SetTeam((TeamId)data.TeamId);
		m_crew.Clear();
		foreach (ObjectReference objectRef in data.Crew)
		{
			GameObject crewObject = objectRef.LoadReference();
			if (crewObject != null)
			{
				AddCrew(crewObject);
			}
		}

		LogCrew(null, "Crew loaded");
	}
}
