/*
 * Maps zone layers to indices into this island's level list. A 32-entry lookup table is built
 * once, in Awake or on the first query, by taking for each layer the first level whose zone mask
 * contains it. Layers that no level claims map to -1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Island))]
public class IslandLevels : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private IslandLevel[] m_levels = EmptyArray<IslandLevel>.Value;

	private int[] m_zoneLayerToIslandLevel;

	public ArrayReader<IslandLevel> Levels => m_levels;

	[Display(20)]
	protected DictionaryEnumerable<string, int> DebugZoneToLevel => Enumerable.Range(0, 32).Select((int i) => new KeyValuePair<string, int>(LayerMask.LayerToName(i), FindLevelForZone(i))).Where((KeyValuePair<string, int> s) => s.Value >= 0)
		.ToDictionaryEnumerable();

	private void Awake()
	{
		InitZones();
	}

	/// <summary>
	/// zoneLayer must be 0 to 31 to index the table.
	/// </summary>
	public int GetIslandLevel(int zoneLayer)
	{
		InitZones();
		return m_zoneLayerToIslandLevel[zoneLayer];
	}

	public int GetIslandLevel(Vector3 worldPosition)
	{
		return GetIslandLevel(Zone.GetPrimaryZone(worldPosition));
	}

	/// <summary>
	/// A null zone counts as level 0, whereas a layer that no level claims gives -1.
	/// </summary>
	public int GetIslandLevel(Zone primaryZone)
	{
		if (!(primaryZone == null))
		{
			return GetIslandLevel(primaryZone.gameObject.layer);
		}
		return 0;
	}

	private void InitZones()
	{
		if (m_zoneLayerToIslandLevel == null)
		{
			m_zoneLayerToIslandLevel = new int[32];
			for (int i = 0; i < m_zoneLayerToIslandLevel.Length; i++)
			{
				m_zoneLayerToIslandLevel[i] = FindLevelForZone(i);
			}
		}
	}

	private int FindLevelForZone(int zoneLayer)
	{
		for (int i = 0; i < m_levels.Length; i++)
		{
			if (m_levels[i].ZoneMask.Contains(zoneLayer))
			{
				return i;
			}
		}
		return -1;
	}
}
