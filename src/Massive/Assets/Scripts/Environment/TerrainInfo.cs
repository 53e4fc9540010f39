/*
 * Pairs a Terrain with an island level. Among tracked instances on one level, it finds the highest
 * terrain surface under an XZ point.
 */
using UnityEngine;

public class TerrainInfo : TrackingBehaviour<TerrainInfo>
{
	#region DATA

	[SerializeField, NotNull] private Terrain m_terrain;
	[SerializeField] private int m_islandLevel;

	public Terrain Terrain { get => m_terrain; }
	public int IslandLevel { get => m_islandLevel; }

	#endregion

	#region SETUP

	private void Reset()
	{
		// In the editor, Reset takes the terrain from a component on the same object.
		TryGetComponent( out m_terrain );
	}

	#endregion

	#region PUBLIC

	public static bool SampleTerrain( Vector2 worldPositionXZ, int islandLevel, out TerrainInfo terrain, out Vector3 surfacePosition )
	{
		return SampleTerrain( new Vector3( worldPositionXZ.x, 0.0f, worldPositionXZ.y ), islandLevel, out terrain, out surfacePosition );
	}

	public static bool SampleTerrain( Vector3 worldPosition, int islandLevel, out TerrainInfo terrain, out Vector3 surfacePosition )
	{
		terrain         = null;
		// The height starts at float.MinValue, so the first accepted sample wins. The input y is
		// ignored, and the height stays at MinValue when nothing is accepted.
		surfacePosition = new Vector3( worldPosition.x, float.MinValue, worldPosition.z );
		
		foreach ( var instance in Instances )
		{
			if ( islandLevel != instance.IslandLevel )
			{
				continue;
			}

			float   surfaceHeightLocal  = instance.Terrain.SampleHeight( surfacePosition );
			float   surfaceHeight       = instance.transform.position.y + surfaceHeightLocal;

			// Zero local heights are skipped. Example: a terrain at y 10 sampling 5 gives 15,
			// which loses to one at y 0 sampling 20.
			if ( surfaceHeightLocal > 0f && surfaceHeight > surfacePosition.y )
			{
				surfacePosition.y   = surfaceHeight;
				terrain             = instance;
			}
		}

		return terrain != null;
	}

	#endregion
}
