/*
 * Cuts a box-shaped hole into the terrain beneath the component and can later fill it again. The
 * box is m_offset and m_size in the object's local space. TryGetTerrain finds the terrain collider
 * by overlap on the terrain-zone layer. CutOut marks as holes the cells that have a corner inside
 * the box and returns the clamped cell range it touched; Fill takes that range and makes it solid
 * again. The gizmo draws the box and the affected cells.
 */
using Rock;
using System;
using System.Linq;
using UnityEngine;

public abstract class TerrainHole : MonoBehaviour
{
	#region DATA

	[SerializeField] private Vector3 m_offset;
	[SerializeField] private Vector3 m_size = Vector3.one;

	[Display( DisplayFlags.ReadOnly, Order = -1000 )]
	protected int HoleResolution
	{
		get
		{
			// Returns -1 when no terrain is found under the box.
			if ( !TryGetTerrain( out var terrain ) )
			{
				return -1;
			}

			return terrain.terrainData.holesResolution;
		}
	}

	public Vector3 Offset => m_offset;
	public Vector3 Size => m_size;

	#endregion

	#region LOGIC

	public bool TryGetTerrain( out TerrainCollider terrain )
	{
		// m_size * 2 is passed as half-extents, so the query box is four times the hole's size.
		// The first terrain collider found is used.
		terrain = Physics.OverlapBox( transform.position + m_offset, m_size * 2, transform.rotation, Layers.MaskTerrainZones , QueryTriggerInteraction.Ignore )
		                 .OfType<TerrainCollider>().FirstOrDefault();

		return terrain != null;
	}

	public void CutOut( TerrainCollider terrain, out Vector2I min, out Vector2I max )
	{
		Bounds bounds               = new Bounds( m_offset, m_size );
		// The combined matrix maps object-local points into terrain-local space; its inverse
		// brings grid corners back into object space to test them against the box.
		Matrix4x4 terrainToObject   = terrain.transform.worldToLocalMatrix * transform.localToWorldMatrix;
		Matrix4x4 objectToTerrain   = Matrix4x4.Inverse( terrainToObject );
		Bounds terrainSpaceBounds   = bounds.Transform( terrainToObject );

		int resolution              = terrain.terrainData.holesResolution;
		// Cell size in terrain units; 1000 units at resolution 1024 gives about 0.98.
		Vector2 gridSize            = terrain.terrainData.size.GetXZ() / resolution;

		Vector2 limit               = Vector2.one * ( resolution - 1 );
		// Converts the box to cell indices clamped to 0 through resolution minus one. Min is
		// floored and max is ceiled, so partly covered cells are included.
		min = new Vector2I( Vector2.Max( Vector2.zero, Vector2.Min( terrainSpaceBounds.min.GetXZ() / gridSize, limit ) ).Floor() );
		max = new Vector2I( Vector2.Max( Vector2.zero, Vector2.Min( terrainSpaceBounds.max.GetXZ() / gridSize, limit ) ).Ceil() );

		Vector2I dim                = max - min + Vector2I.One;

		// Starts from the current hole map so that cells outside the box keep their state. The
		// array is indexed [y, x], hence the swapped write below.
		bool[,] holes = terrain.terrainData.GetHoles( min.x, min.y, dim.x, dim.y );

		for ( int x = min.x; x <= max.x; x++ )
		{
			for ( int y = min.y; y <= max.y; y++ )
			{
				// Tests each cell's four corners at terrain height; a box that falls between
				// corners cuts nothing.
				var position        = new Vector3( x * gridSize.x, 0, y * gridSize.y);
				position.y          = terrain.terrainData.GetLocalHeight( position );

				var p0              = objectToTerrain.MultiplyPoint3x4( position );
				var p1              = objectToTerrain.MultiplyPoint3x4( position + new Vector3( gridSize.x, 0, 0 ) );
				var p2              = objectToTerrain.MultiplyPoint3x4( position + new Vector3( 0, 0, gridSize.y ) );
				var p3              = objectToTerrain.MultiplyPoint3x4( position + new Vector3( gridSize.x, 0, gridSize.y ) );

				if ( bounds.Contains( p0 ) || bounds.Contains( p1 ) || bounds.Contains( p2 ) || bounds.Contains( p3 ) )
				{
					// In Unity's hole map, false means a hole.
					holes[y - min.y, x - min.x] = false;
				}
			}
		}

		terrain.terrainData.SetHoles( min.x, min.y, holes );
	}

	/// <summary>
	/// Writes true, meaning solid, over the whole inclusive range, including holes that this
	/// component did not cut.
	/// </summary>
	public void Fill( TerrainCollider terrain, Vector2I min, Vector2I max )
	{
		var dim             = max - min + Vector2I.One;

		bool[,] holes       = new bool[dim.y, dim.x];

		for ( int x = 0; x < dim.x; x++ )
		{
			for ( int y = 0; y < dim.y; y++ )
			{
				holes[y, x] = true;
			}
		}

		terrain.terrainData.SetHoles( min.x, min.y, holes );
	}

	/// <summary>
	/// Repeats CutOut's corner test without clamping and draws the affected cells as translucent
	/// green squares, then draws the box in white in the object's own space.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		if ( TryGetTerrain( out var terrain ) )
		{
			var bounds                  = new Bounds( m_offset, m_size );
			var terrainToObject         = terrain.transform.worldToLocalMatrix * transform.localToWorldMatrix;
			Matrix4x4 objectToTerrain   = Matrix4x4.Inverse( terrainToObject );
			Bounds terrainSpaceBounds   = bounds.Transform( terrainToObject );

			Gizmos.color                = Color.green;

			Gizmos.matrix               = terrain.transform.localToWorldMatrix;
			Gizmos.DrawWireCube( terrainSpaceBounds.center, terrainSpaceBounds.size );

			int resolution              = terrain.terrainData.holesResolution;
			Vector2 gridSize            = terrain.terrainData.size.GetXZ() / resolution;

			var min                     = new Vector2I( ( terrainSpaceBounds.min.GetXZ() / gridSize ).Floor() );
			var max                     = new Vector2I( ( terrainSpaceBounds.max.GetXZ() / gridSize ).Ceil() );

			Gizmos.matrix               = Matrix4x4.identity;

			for ( int x = min.x; x <= max.x; x++ )
			{
				for ( int y = min.y; y <= max.y; y++ )
				{
					var position        = new Vector3( x * gridSize.x, 0, y * gridSize.y);
					position.y          = terrain.terrainData.GetLocalHeight( position );

					var p0              = objectToTerrain.MultiplyPoint3x4( position );
					var p1              = objectToTerrain.MultiplyPoint3x4( position + new Vector3( gridSize.x, 0, 0 ) );
					var p2              = objectToTerrain.MultiplyPoint3x4( position + new Vector3( 0, 0, gridSize.y ) );
					var p3              = objectToTerrain.MultiplyPoint3x4( position + new Vector3( gridSize.x, 0, gridSize.y ) );

					if ( bounds.Contains( p0 ) || bounds.Contains( p1 ) || bounds.Contains( p2 ) || bounds.Contains( p3 ) )
					{
						Gizmos.color = new Color( 0, 1.0f, 0, 0.25f );
						Gizmos.DrawCube( terrain.transform.TransformPoint( position + new Vector3( gridSize.x, 0, gridSize.y ) * 0.5f ), new Vector3( gridSize.x, 0, gridSize.y ) );
					}
				}
			}
		}

		Gizmos.color            = Color.white;
		Gizmos.matrix           = transform.localToWorldMatrix;
		Gizmos.DrawWireCube( m_offset, m_size );
	}

	#endregion
}
