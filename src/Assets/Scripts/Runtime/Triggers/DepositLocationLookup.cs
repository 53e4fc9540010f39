/*
 * Keeps a spatial hash grid of every tracked DepositLocation, keyed by the XZ of its spawn
 * position, so deposits can be found by area. The singleton subscribes to TrackingHandler
 * callbacks and then fills the grid from the instances already registered; later additions and
 * removals keep the grid current. Each entry also stores the island level and whether the deposit
 * is on the surface.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Runtime.CompilerServices;

public class DepositLocationLookup : ITrackingHandlerCallback<DepositLocation>
{
	public static readonly DepositLocationLookup Instance = new ();

	private HashGrid<Element> m_lookup = new (20.0f, 1024, 2048);

	private DepositLocationLookup()
	{
		TrackingHandler<DepositLocation>.Subscribe(this, initialize: false);
		Populate();
	}

	public void Get(Vector3 worldPositionMin, Vector3 worldPositionMax, List<Element> results)
	{
		worldPositionMin.z = 0;
		worldPositionMax.z = 0;
		m_lookup.Get(worldPositionMin, worldPositionMax, results);
	}

	private void Populate()
	{
		m_lookup.Clear();
		foreach (DepositLocation instance in TrackingHandler<DepositLocation>.Instances)
		{
			Add(instance);
		}
	}

	private void Add(DepositLocation location)
	{
		Element element = default;
		element.Deposit = location;
		element.Position = location.SpawnPosition.GetXZ();
		// Underground deposits carry their own level, while a surface deposit takes its level from
		// the island levels at its world position.
		if (location is DepositLocationUnderground withLevel)
		{
			element.IslandLevel = withLevel.IslandLevel;
			element.IsSurface = false;
			m_lookup.Add(element.Position, element);
		}
		else
		{
			element.IslandLevel = Island.Current.Levels.GetIslandLevel(location.transform.position);
			element.IsSurface = true;
			m_lookup.Add(element.Position, element);
		}
	}

	void ITrackingHandlerCallback<DepositLocation>.OnAdded(DepositLocation instance)
	{
		Add(instance);
	}

	void ITrackingHandlerCallback<DepositLocation>.OnRemoved(DepositLocation instance)
	{
		// Removal uses the same XZ key as Add and an Element with only Deposit set. This matches
		// the stored entry because Element equality compares Deposit alone.
		if (!m_lookup.Remove(instance.SpawnPosition.GetXZ(), new Element() { Deposit = instance }))
		{
			Debug.LogError($"Deposit was not removed from lookup");
		}
	}

	public struct Element : System.IEquatable<Element>
	{
		public DepositLocation Deposit;
		public Vector2 Position;
		public int IslandLevel;
		public bool IsSurface;

		/// <summary>
		/// Equality and hash use only Deposit, so Position, IslandLevel and IsSurface never affect
		/// lookup or removal.
		/// </summary>
		public bool Equals(Element other)
		{
			return Deposit == other.Deposit;
		}
		public override bool Equals(object obj)
		{
			if (obj is Element element)
			{
				return Equals(element);
			}
			return false;
		}
		public override int GetHashCode()
		{
			return Deposit.GetHashCode();
		}
	}
}
