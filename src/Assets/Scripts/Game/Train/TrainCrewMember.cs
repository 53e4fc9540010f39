using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
///   Describes crew member. That is player that has control over the train.
/// </summary>
[DisallowMultipleComponent]
public class TrainCrewMember : NetworkBehaviour
{
	[NotNull, SerializeField, Tooltip("Target component of this crew member")]
	private Target m_target;

	private List<NetworkReference<TrainCrew>> m_drillships = new List<NetworkReference<TrainCrew>>();

	/// <summary>
	///   Target of the crew member
	/// </summary>
	public Target Target => m_target;

	public Team Team => m_target.Team;

	/// <summary>
	///   Primary of crewed trains.
	/// </summary>
	public TrainCrew PrimaryDrillship
	{
		get
		{
			if (m_drillships.Count <= 0 || !m_drillships[0].TryGetValue(out TrainCrew train))
			{
				return null;
			}

			return train;
		}
	}

	/// <summary>
	///   Owned drillship. Null if there is no and or it is not owned by this crew member.
	/// </summary>
	public TrainCrew OwnedDrillship
	{
		get
		{
			var drillship = PrimaryDrillship;
			if (drillship != null && drillship.IsOwnedBy(Team))
			{
				return drillship;
			}

			return null;
		}
	}

	/// <summary>
	///   All crewed trains. First train is primary (owned) train if owned
	/// </summary>
	[Display(59)]
	public ListReader<NetworkReference<TrainCrew>> Drillships => m_drillships;

	[Display(65)]
	protected IEnumerable<TrainCrew> DebugDrillships => m_drillships.Select(s => s.GetValueOrDefault());

	protected override void Reset()
	{
		base.Reset();
		TryGetComponent(out m_target);
	}

	private void OnDestroy()
	{
		if (NetworkServer.active)
		{
			while (Drillships.Count > 0)
			{
				Drillships[^1].Value.RemoveCrew(gameObject);
			}
		}
	}

	public override void OnStartServer()
	{
		base.OnStartServer();
		foreach (NetworkReference<TrainCrew> drillship in m_drillships)
		{
			drillship.Value.SetDirtyBit(uint.MaxValue);
		}
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		writer.WritePackedUInt32((uint)m_drillships.Count);
		for (int i = 0; i < m_drillships.Count; i++)
		{
			m_drillships[i].Serialize(writer);
		}

		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		m_drillships.Clear();
		uint crewCount = reader.ReadPackedUInt32();
		for (int i = 0; i < crewCount; i++)
		{
			NetworkReference<TrainCrew> drillship = default;
			drillship.Deserialize(reader);
			m_drillships.Add(drillship);
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal void AddAsCrew(TrainCrew drillship, bool isOwner)
	{
		if (isOwner)
		{
			m_drillships.Insert(0, drillship);
		}
		else
		{
			m_drillships.Add(drillship);
		}

		SetDirtyBit(uint.MaxValue);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal void RemoveAsCrew(TrainCrew drillship)
	{
		m_drillships.Remove(drillship);
		SetDirtyBit(uint.MaxValue);
	}
}
