/*
 * Picks the map images for an island level from the cell materials that can currently be drilled.
 * TryGetDrillableLayer walks the layers from last to first and takes the first one whose material
 * is unset or drillable. GetTexture uses that layer, or falls back to the first layer when none
 * match, and returns null when there are no layers.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class IslandLevelMapImages : MonoBehaviour
{
	[Serializable]
	public struct Layer
	{
		[NotNull]
		[Tooltip("Map image for the surface of this island level")]
		public Texture2D SurfaceMap;

		[NotNull]
		[Tooltip("Map image for the underground of this island level")]
		public Texture2D UndergroundMap;

		[Tooltip("Material that needs to be drillable for the map layer to be revealed. The highest drillable map layer will be used. Null means drillable even without drillship.")]
		public CellMaterial DrillableMaterial;
	}

	[SerializeField]
	private Layer[] m_mapLayers = EmptyArray<Layer>.Value;

	[SerializeField]
	private int m_debugSize = 1024;

	protected int DebugSize => m_debugSize;

	public bool TryGetDrillableLayer(ArrayReader<CellMaterial> drillableMaterials, out Layer result)
	{
		// Searching from the end gives later entries priority; e.g. with layers [unset, A], layer
		// 1 wins when A is drillable, otherwise layer 0.
		ArrayReverseEnumerator<Layer> enumerator = m_mapLayers.Reverse().GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				Layer current = enumerator.Current;
				if (current.DrillableMaterial == null || drillableMaterials.Contains(current.DrillableMaterial))
				{
					result = current;
					return true;
				}
			}
		}
		finally
		{
			enumerator.Dispose();
		}
		result = default(Layer);
		return false;
	}

	public Texture2D GetDefaultTexture(bool surface)
	{
		if (m_mapLayers.Length == 0)
		{
			return null;
		}
		if (!surface)
		{
			return m_mapLayers[0].UndergroundMap;
		}
		return m_mapLayers[0].SurfaceMap;
	}

	public Texture2D GetTexture(bool surface, ArrayReader<CellMaterial> drillableMaterials)
	{
		if (TryGetDrillableLayer(drillableMaterials, out var result))
		{
			if (!surface)
			{
				return result.UndergroundMap;
			}
			return result.SurfaceMap;
		}
		return GetDefaultTexture(surface);
	}
}
