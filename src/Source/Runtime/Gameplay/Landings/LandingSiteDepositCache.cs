/*
 * Groups a landing site's deposit list, which is expected sorted by ore, into contiguous runs per
 * ore and caches each run's summed yield. Awake builds the runs and hooks each deposit's change
 * event to set its run's bit in a 64-bit dirty mask. On the server, reading Yields recomputes the
 * dirty runs, clears the mask and bumps the version. LandingSiteDepositCacheSync compares Version
 * per client to decide whether to resend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Hold and maintain various cached values of deposit locations by Ore.
/// </summary>
public class LandingSiteDepositCache : MonoBehaviour
{
	[SerializeField, NotNull]
	private LandingSite m_site;

	[SerializeField, NotNull]
	private LandingSiteDeposits m_deposits;

	private ItemDefinition[] m_ores = new ItemDefinition[8];
	private Group[] m_groups = new Group[8];
	private int[] m_yields = new int[8];
	private int m_count = 0;
	private int m_version = 1; // version 0 is reserved for marking data dirty on clients
	private BitField64 m_dirtyBits;

	public LandingSite Site => m_site;
	public LandingSiteDeposits Deposits => m_deposits;
	public ReadOnlySpan<ItemDefinition> Ores => new ReadOnlySpan<ItemDefinition>(m_ores, 0, m_count);
	public ReadOnlySpan<Group> Groups => new ReadOnlySpan<Group>(m_groups, 0, m_count);
	public Span<int> Yields
	{
		get
		{
			// dirty value can be 0 only on client, never on server
			UpdateDirtyYields();
			return new Span<int>(m_yields, 0, m_count);
		}
	}
	public int Version
	{
		get
		{
			// Returning m_version + 1 matches what UpdateDirtyYields will store, so callers see
			// the new version before the recalculation has run.
			if (!m_dirtyBits.IsEmpty)
			{
				// this will always calculate same value for same yields
				return m_version + 1;
			}
			return m_version;
		}
	}

	[DisplayPlay("Yields", "Shows internal cached values for yields")]
	protected DictionaryEnumerable<ItemDefinition, int> DebugYields => new DictionaryEnumerable<ItemDefinition, int>(Enumerable.Range(0, m_count)
		.Select(i => new KeyValuePair<ItemDefinition, int>(m_ores[i], m_yields[i])));

	private void Reset()
	{
		TryGetComponent(out m_site);
		TryGetComponent(out m_deposits);
	}

	private void Awake()
	{
		ItemDefinition previous = null;
		m_count = 0;
		// Starting with every bit set makes the first server read of Yields compute all groups.
		m_dirtyBits = BitField64.Full; // data are uninitialized

		ArrayReader<DepositLocationSurface> deposits = m_deposits.Deposits;
		for (int i = 0; i < deposits.Count; i++)
		{
			DepositLocationSurface deposit = deposits[i];
			// Because equal ores sit next to each other, a change of ore opens a new group. For
			// example, ores A, A, B give A at Offset 0 with Count 2 and B at Offset 2 with Count
			// 1.
			if (previous != deposit.Ore)
			{
				m_count++;
				previous = deposit.Ore;

				ArrayHelper.EnsureCapacity(ref m_ores, m_count);
				ArrayHelper.EnsureCapacity(ref m_groups, m_count);
				ArrayHelper.EnsureCapacity(ref m_yields, m_count);

				m_ores[m_count - 1] = previous;
				m_groups[m_count - 1] = new Group()
				{
					Offset = (ushort)i,
					Count = 1,
				};
			}
			else
			{
				m_groups[m_count - 1].Count++;
			}

			// if new value is received, we need to recalculate cached value for given group
			int groupIndexCopy = m_count - 1;
			deposit.DepositChanged += _ =>
			{
				SetGroupDirty(groupIndexCopy);
			};
		}
	}

	public bool TryGetOreIndex(ItemDefinition ore, out int oreIndex)
	{
		return m_ores.TryGetIndexOf(ore, out oreIndex);
	}

	public ReadOnlySpan<DepositLocationSurface> GetGroup(int groupIndex)
	{
		Group group = m_groups[groupIndex];
		return m_deposits.Deposits.AsSpan().Slice(group.Offset, group.Count);
	}

	private void SetGroupDirty(int groupIndexCopy)
	{
		m_dirtyBits.SetBit(groupIndexCopy);
	}

	[Button(ButtonFlags.Play)]
	private void UpdateDirtyYields()
	{
		// Clients never recompute here. They receive yields written through the Yields span by
		// LandingSiteDepositCacheSync.
		if (NetworkServer.active && !m_dirtyBits.IsEmpty)
		{
			for (int i = 0; i < m_count; i++)
			{
				if (m_dirtyBits[i])
				{
					m_yields[i] = CalculateYield(GetGroup(i));
				}
			}
			m_dirtyBits = default;
			m_version++;
		}
	}

	private int CalculateYield(ReadOnlySpan<DepositLocationSurface> deposits)
	{
		int yield = 0;
		foreach (DepositLocationSurface deposit in deposits)
		{
			yield += deposit.Yield;
		}
		return yield;
	}

	public struct Group
	{
		public ushort Offset;
		public ushort Count;
	}
}
