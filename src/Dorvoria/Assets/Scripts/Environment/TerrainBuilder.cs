/*
 * Collects tree and detail placements for a Unity terrain in memory, then writes them to a terrain
 * in one step. Restart binds the terrain and creates two child holders for temporary collider
 * copies. AddVegetation turns each mask pixel's red value into a random instance count and sends
 * each instance through AddTree or AddDetail. When EnableCollisions is set and the collision scale
 * is positive, accepted instances leave scaled collider copies so that later placements can be
 * tested against them by overlap. Apply then pushes prototypes, trees and detail counts to the
 * terrain.
 */
using Rock;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TerrainBuilder
{
	#region DATA

	private List<TreePrototype>                      m_treePrototypes		   = new List<TreePrototype>();
	private List<DetailPrototype>                    m_detailPrototypes        = new List<DetailPrototype>();
	/// <summary>
	/// Per-prototype collider data, indexed like m_treePrototypes and grown by AddPrototype.
	/// </summary>
	private CollisionData[]                          m_treePrototypeCollisionData = EmptyArray<CollisionData>.Value;
	private CollisionData[]                          m_detailPrototypeCollisionData = EmptyArray<CollisionData>.Value;
	private List<TreeInstance>                       m_trees                   = new List<TreeInstance>();
	/// <summary>
	/// One count grid per detail prototype, indexed like m_detailPrototypes and sized detailWidth
	/// by detailHeight when the prototype is first added.
	/// </summary>
	private DetailLayer[]                            m_detailLayers            = EmptyArray<DetailLayer>.Value;
	/// <summary>
	/// Shared hit buffer for every overlap query; only the first count returned by each query is
	/// read.
	/// </summary>
	private Collider[]                               m_tmpColliderHits         = new Collider[128];
	/// <summary>
	/// Reused zero grid for Clear, reallocated only when the detail resolution changes.
	/// </summary>
	private DetailLayer                              m_tmpEmptyLayer;
	/// <summary>
	/// Reused arrays that Apply resizes to the exact prototype counts before assigning them to the
	/// terrain.
	/// </summary>
	private TreePrototype[]                          m_tmpTreePrototypes;
	private DetailPrototype[]                        m_tmpDetailPrototypes;

	private Terrain                                  m_terrain;
	private Transform                                m_treeColliders;
	private Transform                                m_detailColliders;
	/// <summary>
	/// Physics scene of the terrain's scene, used for the box overlap of billboard details.
	/// </summary>
	private PhysicsScene                             m_physics;

	/// <summary>
	/// The names let ReleaseObject find leftover holders under the terrain even when the field no
	/// longer references them.
	/// </summary>
	private const string                             m_treeColliderName   = "TempTreeColliders";
	private const string                             m_detailColliderName = "TempDetailColliders";

	public bool EnableCollisions;

	public Vector3 TerrainSize { get => m_terrain.terrainData.size; }

	#endregion

	#region SETUP

	/// <summary>
	/// Cleanup runs while m_terrain still refers to the previous terrain, so holders under that
	/// terrain are removed before new ones are made under this one.
	/// </summary>
	public void Restart( Terrain terrain )
	{
		Cleanup();

		m_terrain = terrain;
		m_physics = terrain.gameObject.scene.GetPhysicsScene();

		CreateObject( ref m_treeColliders,   m_terrain.TryGetComponentSafe<Transform>(), m_treeColliderName );
		CreateObject( ref m_detailColliders, m_terrain.TryGetComponentSafe<Transform>(), m_detailColliderName );
	}

	public void Cleanup()
	{
		// Detail layers and collision arrays are not cleared here; they are overwritten when
		// prototypes are added again.
		m_treePrototypes.Clear();
		m_detailPrototypes.Clear();
		m_trees.Clear();

		ReleaseObject( ref m_treeColliders,   m_terrain.TryGetComponentSafe<Transform>(), m_treeColliderName );
		ReleaseObject( ref m_detailColliders, m_terrain.TryGetComponentSafe<Transform>(), m_detailColliderName );

		m_terrain = null;
	}

	/// <summary>
	/// Creates an empty child at the parent's local origin with identity rotation and stores it in
	/// the ref field.
	/// </summary>
	private static void CreateObject( ref Transform obj, Transform parent, string name )
	{
		obj           = new GameObject( name ).transform;
		obj.SetParent( parent );
		obj.localPosition = Vector3.zero;
		obj.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// Destroys the tracked holder, then searches the parent's hierarchy for an object of that
	/// name, compared without case, and destroys the first match found.
	/// </summary>
	private static void ReleaseObject( ref Transform obj, Transform parent, string name )
	{
		if ( obj != null )
		{
			UnityEngine.Object.DestroyImmediate( obj.gameObject );
			obj = null;
		}

		if ( parent != null )
		{
			var tempObj = GetComponentInChildren<Transform>( parent, name );
			if ( tempObj != null )
			{
				UnityEngine.Object.DestroyImmediate( tempObj.gameObject );
			}
		}
	}

	/// <summary>
	/// Depth-first search: tests obj itself, then recurses into children in order and stops at the
	/// first match.
	/// </summary>
	private static T GetComponentInChildren<T>( Transform obj, string childName ) where T : Component
	{
		T target = default( T );
		if ( obj.gameObject.name.Equals( childName, StringComparison.OrdinalIgnoreCase ) )
		{
			target = obj.TryGetComponentSafe<T>();
		}

		if ( target == null )
		{
			foreach ( Transform child in obj.GetChildren() )
			{
				target = GetComponentInChildren<T>( child, childName );
				if ( target != null ) break;
			}
		}

		return target;
	}

	#endregion

	#region GENERATION

	/// <summary>
	/// Add trees and details to the terrain. The amount of trees being placed is determined by the masks.
	/// </summary>
	public void AddVegetation( VegetationLayer[] vegetationLayers, Texture2D[] vegetationMasks, PixelCache vegetationMasksCache, int seed )
	{
		// Seeding the global generator makes a pass repeatable for the same seed and inputs.
		UnityEngine.Random.InitState( seed );

		// Layers and masks pair by index, and extra entries in the longer array are ignored.
		int minLength = Mathf.Min( vegetationLayers.Length, vegetationMasks.Length );

		try
		{
			for ( int i = 0; i < minLength; i++ )
			{
				var texture = vegetationMasks[i];

				// Masks without valid cached pixel data are skipped without a message.
				if ( texture != null && vegetationMasksCache.TryGetValue( texture, out var pixelData ) && pixelData.IsValid )
				{
					GenerateVegetation( vegetationLayers[i], pixelData, seed );
				}
			}
		}
		finally
		{
			// The progress bar is cleared even when generation throws or is cancelled.
			EditorUtils.ClearProgressBar();
		}
	}

	private void GenerateVegetation( VegetationLayer layer, PixelData mask, int seed )
	{
		// World area covered by one mask pixel; for example, a 1000 by 1000 terrain with a 512 by
		// 512 mask gives about 3.81 square units.
		float averageDensity = ( TerrainSize.x * TerrainSize.z ) / ( mask.Width * mask.Height );

		int prototypeIndex;
		// treeSet stays non-null only for tree sets, and that later chooses between AddTree and
		// AddDetail.
		if ( layer.Object.TryCast<TerrainObjectSet, TreeSet>( out var treeSet ) )
		{
			prototypeIndex = AddPrototype( treeSet.Prototype );
		}
		else if ( layer.Object.TryCast<TerrainObjectSet, DetailSet>( out var detailSet ) )
		{
			prototypeIndex = AddPrototype( detailSet.Prototype );
		}
		else
		{
			Debug.LogErrorFormat( "Unknown or missing TerrainSetObject '{1}' in layer '{0}';", layer.name, layer.Object != null ? layer.Object.name : "null" );
			return;
		}

		if ( prototypeIndex < 0 )
		{
			Debug.LogErrorFormat( "Cannot place objects for vegetation layer '{0}', set '{1}' is invalid (it is missing prefab or billboard texture)", layer.name, layer.Object.name );
			return;
		}

		const string progressBarCaption = "Generating vegetation";
		string progressBarDescription = "Generating vegetation layer: " + layer.name;

		var time = TimeOffset.Now;
		for ( int x = 0; x < mask.Width; x++ )
		{
			for ( int y = 0; y < mask.Height; y++ )
			{
				// The progress bar is refreshed at most every 0.2 seconds; cancelling returns
				// early and keeps the instances already placed.
				if ( time.Elapsed.SecondsF > 0.2f )
				{
					time = TimeOffset.Now;

					if ( EditorUtils.DisplayCancelableProgressBar( progressBarCaption, progressBarDescription, ( x * mask.Height + y ) / (float) ( mask.Width * mask.Height ) ) )
					{
						return;
					}
				}

				Color pixel = mask[x, y];
				// Expected instance count for the pixel; area 4, red 0.5 and Density 75 give 4 ×
				// 0.5 × 0.75 = 1.5.
				float count = averageDensity * pixel.r * layer.Density / 100.0f;

				int integerPart = Mathf.FloorToInt( count );
				float decimalPart = count - integerPart;

				// The fraction becomes one extra instance with that probability, so 1.5 yields 1
				// or 2 and averages 1.5. This draw uses the global stream seeded above.
				if ( UnityEngine.Random.value <= decimalPart )
				{
					integerPart++;
				}

				if ( integerPart != 0 )
				{
					// Draws for this pixel run under a state derived from x, y and seed, so each
					// pixel's positions depend only on those values.
					using ( var rngState = RandomUtil.PushState( ( x * 50971 ^ y ) * 397 ^ seed ) )
					{
						for ( int i = 0; i < integerPart; i++ )
						{
							// Each candidate survives with a probability given by the Gaussian of
							// the red value around MaskMean; MaskDeviation is squared before it is
							// passed.
							float value = MathUtil.GaussNormalized( pixel.r, layer.MaskMean, layer.MaskDeviation * layer.MaskDeviation );
							if ( UnityEngine.Random.value > value )
							{
								continue;
							}

							Vector2 normalizedPosition;
							// Jitters the position inside the pixel's cell; the result stays in
							// the normalized range 0 to 1.
							normalizedPosition.x = ( x + UnityEngine.Random.value ) / mask.Width;
							normalizedPosition.y = ( y + UnityEngine.Random.value ) / mask.Height;

							if ( treeSet != null )
							{
								AddTree( treeSet.GenerateInstance( prototypeIndex, normalizedPosition, GetNormalizedHeight( normalizedPosition ) ), layer.Flags, layer.CollisionScale );
							}
							else
							{
								AddDetail( prototypeIndex, normalizedPosition, 1, layer.Flags, layer.CollisionScale );
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Wraps a detail count grid so that its storage can be reused across clears.
	/// </summary>
	private struct DetailLayer
	{
		public int[,] Values;

		public void Clear( int width, int height )
		{
			// Reallocates only on a size change; otherwise it zeroes the existing grid in place.
			if ( Values == null || Values.GetLength( 0 ) != width || Values.GetLength( 1 ) != height )
			{
				Values = new int[width, height];
			}
			else
			{
				Array.Clear( Values, 0, Values.Length );
			}
		}
	}

	/// <summary>
	/// Removes all trees and zeroes every detail layer of the given terrain; its prototypes are
	/// left as they are.
	/// </summary>
	public void Clear( Terrain terrain )
	{
		terrain.terrainData.treeInstances = EmptyArray<TreeInstance>.Value;

		m_tmpEmptyLayer.Clear( terrain.terrainData.detailWidth, terrain.terrainData.detailHeight );

		for ( int i = 0; i < terrain.terrainData.detailPrototypes.Length; i++ )
		{
			terrain.terrainData.SetDetailLayer( 0, 0, i, m_tmpEmptyLayer.Values );
		}
	}

	public void Apply( Terrain terrain )
	{
		Array.Resize( ref m_tmpTreePrototypes,   m_treePrototypes.Count );
		m_treePrototypes.CopyTo( m_tmpTreePrototypes );

		Array.Resize( ref m_tmpDetailPrototypes, m_detailPrototypes.Count );
		m_detailPrototypes.CopyTo( m_tmpDetailPrototypes );

		// Existing instances are removed before the prototypes are replaced.
		terrain.terrainData.treeInstances = EmptyArray<TreeInstance>.Value;
		terrain.terrainData.treePrototypes = m_tmpTreePrototypes;
		terrain.terrainData.detailPrototypes = m_tmpDetailPrototypes;

		foreach ( var tree in m_trees )
		{
			terrain.AddTreeInstance( tree );
		}

		// Detail layer i belongs to prototype i, because AddPrototype grows both together.
		for ( int i = 0; i < m_detailPrototypes.Count; i++ )
		{
			terrain.terrainData.SetDetailLayer( 0, 0, i, m_detailLayers[i].Values );
		}
	}

	public float GetNormalizedHeight( Vector2 normalizedPosition )
	{
		// GetInterpolatedHeight takes normalized coordinates and returns local height, so dividing
		// by size.y gives a value from 0 to 1.
		return m_terrain.terrainData.GetInterpolatedHeight( normalizedPosition.x, normalizedPosition.y ) / m_terrain.terrainData.size.y;
	}

	/// <summary>
	/// Make a new tree prototype.
	/// </summary>
	/// <param name="tree">Prototype object.</param>
	/// <returns>The index that is used when making a tree instance.</returns>
	public int AddPrototype( TreePrototype tree )
	{
		if ( tree.prefab == null )
		{
			return -1;
		}

		for ( int i = 0; i < m_treePrototypes.Count; i++ )
		{
			if ( m_treePrototypes[i].prefab == tree.prefab )
			{
				return i;
			}
		}

		int prototypeIndex = m_treePrototypes.Count;
		m_treePrototypes .Add( tree );

		// Keeps the collision array at least as long as the prototype list, so the new index is
		// valid.
		ArrayHelper.EnsureCapacity( ref m_treePrototypeCollisionData, m_treePrototypes.Count );
		AddCollisionData( tree.prefab, ref m_treePrototypeCollisionData[prototypeIndex] );

		return prototypeIndex;
	}

	/// <summary>
	/// Make a new detail prototype.
	/// </summary>
	/// <param name="detail">Prototype object.</param>
	/// <returns>The index of the detail layer.</returns>
	public int AddPrototype( DetailPrototype detail )
	{
		bool hasPrefab = detail.usePrototypeMesh ? detail.prototype != null : detail.prototypeTexture != null;
		if ( !hasPrefab )
		{
			return -1;
		}

		int prototypeIndex = m_detailPrototypes.IndexOf( detail );
		if ( prototypeIndex == -1 )
		{
			prototypeIndex =  m_detailPrototypes.Count;
			m_detailPrototypes.Add( detail );

			ArrayHelper.EnsureCapacity( ref m_detailLayers, m_detailPrototypes.Count );
			m_detailLayers[prototypeIndex].Clear( m_terrain.terrainData.detailWidth, m_terrain.terrainData.detailHeight );

			ArrayHelper.EnsureCapacity( ref m_detailPrototypeCollisionData, m_detailPrototypes.Count );
			// Billboard details get an empty collider list; CanPlaceDetail tests them with a plain
			// box instead.
			AddCollisionData( detail.usePrototypeMesh ? detail.prototype : null, ref m_detailPrototypeCollisionData[prototypeIndex] );
		}

		return prototypeIndex;
	}

	/// <summary>
	/// Reuses the collider list and stores the prefab's inverse world matrix and rotation, so that
	/// the Overlap call can map the prefab's colliders onto an instance pose.
	/// </summary>
	private void AddCollisionData( GameObject prefab, ref CollisionData collisionData )
	{
		collisionData.Colliders ??= new List<Collider>();

		if ( prefab != null )
		{
			prefab.GetComponentsInChildren<Collider>( collisionData.Colliders );

			collisionData.SourceInvWorld    = prefab.transform.worldToLocalMatrix;
			collisionData.SourceInvWorldRot = Quaternion.Inverse( prefab.transform.rotation );
		}
		else
		{
			collisionData.Colliders.Clear();
		}
	}

	private struct CollisionData
	{
		public List<Collider> Colliders;
		public Matrix4x4      SourceInvWorld;
		public Quaternion     SourceInvWorldRot;
	}

	public void AddDetail( int detailLayer, Vector2 normalizedPosition, int count, PlacementFlags flags, float collisionScale )
	{
		// Swaps the axes so that the grid's first index follows terrain z, matching GetDetailBox,
		// which takes world x from detailY.
		normalizedPosition = new Vector2( normalizedPosition.y, normalizedPosition.x );

		// Scaling by size minus one maps 1.0 to the last cell; width 512 and 0.5 give floor(255.5)
		// = 255.
		int detailX = Mathf.FloorToInt( normalizedPosition.x * ( m_terrain.terrainData.detailWidth - 1 ) );
		int detailY = Mathf.FloorToInt( normalizedPosition.y * ( m_terrain.terrainData.detailHeight - 1 ) );

		const PlacementFlags CollisionCheckFlags = PlacementFlags.CollideWithObjects | PlacementFlags.CollideWithTrees | PlacementFlags.CollideWithDetails;

		// Checks collisions only when they are enabled, the scale is positive and at least one
		// collide flag is set.
		bool checkCollisions = EnableCollisions
	                           && collisionScale > 0.0f
	                           && ( flags & ( CollisionCheckFlags ) ) != 0;

		var prototype = m_detailPrototypes[detailLayer];
		var detailBox = GetDetailBox( m_terrain, detailX, detailY );

		if ( !checkCollisions || CanPlaceDetail( prototype, detailBox, flags, collisionScale, ref m_detailPrototypeCollisionData[detailLayer] ))
		{
			// Accepted details leave a collider copy even when no check ran, so later placements
			// can be tested against them.
			if ( EnableCollisions && collisionScale > 0.0f )
			{
				Vector3 scale = new Vector3( prototype.maxWidth, prototype.maxHeight, prototype.maxWidth );

				if ( prototype.usePrototypeMesh )
				{
					var obj = UnityEngine.Object.Instantiate( prototype.prototype, detailBox.center, Quaternion.identity, m_detailColliders );
					obj.transform.localScale = scale * collisionScale;
				}
				else
				{
					// Billboards get a default box collider scaled to maxWidth and maxHeight times
					// collisionScale.
					var obj = new GameObject("TempDetail");
					obj.transform.SetParent( m_detailColliders );
					obj.transform.position = detailBox.center;
					obj.transform.localScale = scale * collisionScale;

					obj.AddComponent<BoxCollider>();
				}
			}

			// Counts accumulate, so several placements in one cell add up.
			ref int detailValue = ref m_detailLayers[detailLayer].Values[detailX, detailY];
			detailValue += count;
		}
	}

	/// <summary>
	/// Same gating as AddDetail. The accepted tree is stored in normalized form for Apply.
	/// </summary>
	public void AddTree( TreeInstance tree, PlacementFlags flags, float collisionScale )
	{
		const PlacementFlags CollisionCheckFlags = PlacementFlags.CollideWithObjects | PlacementFlags.CollideWithTrees | PlacementFlags.CollideWithDetails;

		bool checkCollisions = EnableCollisions
		                       && collisionScale > 0.0f
		                       && ( flags & ( CollisionCheckFlags ) ) != 0;

		if ( !checkCollisions || CanPlaceTree( tree, flags, collisionScale, ref m_treePrototypeCollisionData[tree.prototypeIndex] ) )
		{
			if ( EnableCollisions && collisionScale > 0.0f )
			{
				// Converts the normalized position to world space and the radian rotation to
				// degrees about Y.
				var treePosition = m_terrain.transform.position + Vector3.Scale( tree.position, m_terrain.terrainData.size );
				var treeRotation = Quaternion.Euler( 0, Mathf.Rad2Deg * tree.rotation, 0 );

				var obj = UnityEngine.Object.Instantiate( m_treePrototypes[tree.prototypeIndex].prefab, treePosition, treeRotation, m_treeColliders );
				var scale = new Vector3(tree.widthScale, tree.heightScale, tree.widthScale);

				// Multiplies the prefab's own scale by the tree's width and height scales, then by
				// collisionScale.
				obj.transform.localScale = Vector3.Scale( obj.transform.localScale, scale ) * collisionScale;;
			}

			m_trees.Add( tree );
		}
	}

	/// <summary>
	/// Returns the world box of one detail cell: its center at terrain height, a footprint of one
	/// cell, and a height equal to the larger side. For example, 1000 units over 512 cells gives
	/// about 1.95.
	/// </summary>
	private static Bounds GetDetailBox( Terrain terrain, int detailX, int detailY )
	{
		float oneOverDetailWidth  = 1f / terrain.terrainData.detailWidth;
		float oneOverDetailHeight = 1f / terrain.terrainData.detailHeight;

		float spacingXZ0 = (detailY + 0.5f) * oneOverDetailHeight;
		float spacingXZ1 = (detailX + 0.5f) * oneOverDetailWidth;

		Vector3 size     = terrain.terrainData.size;
		Vector3 position = terrain.transform.position;
		position.x += spacingXZ0 * size.x;
		position.z += spacingXZ1 * size.z;
		position.y += terrain.terrainData.GetInterpolatedHeight( spacingXZ0, spacingXZ1 );

		Vector3 scale;
		scale.x = oneOverDetailWidth * size.x;
		scale.z = oneOverDetailHeight * size.z;
		scale.y = Mathf.Max( scale.x, scale.z );

		return new Bounds(position, scale);
	}
	
	/// <summary>
	/// Billboards are tested with a physics box of half the cell size times collisionScale. Mesh
	/// details are tested collider by collider at the cell center, with identity rotation and a
	/// scale of maxWidth and maxHeight times collisionScale.
	/// </summary>
	private bool CanPlaceDetail( DetailPrototype detail, Bounds detailBox, PlacementFlags flags, float collisionScale, ref CollisionData collisionData )
	{
		if (!detail.usePrototypeMesh)
		{
			int hitCount = m_physics.OverlapBox( detailBox.center, detailBox.size * 0.5f * collisionScale, m_tmpColliderHits );
			for ( int hitIndex = 0; hitIndex != hitCount; hitIndex++ )
			{
				if ( Collides( flags, m_tmpColliderHits[hitIndex] ) )
				{
					return false;
				}
			}

			return true;
		}

		Vector3    extents = detailBox.center;
		Quaternion rotation = Quaternion.identity;
		Vector3    scale = new Vector3( detail.maxWidth, detail.maxHeight, detail.maxWidth ) * collisionScale;

		Matrix4x4 dstWorld    = Matrix4x4.TRS( extents, rotation, scale );

		foreach ( var source in collisionData.Colliders)
		{
			int hitCount = source.Overlap( ref collisionData.SourceInvWorld,
			                               ref collisionData.SourceInvWorldRot,
			                               ref dstWorld,
			                               ref rotation,
			                               m_tmpColliderHits,
			                               -1,
			                               QueryTriggerInteraction.Ignore, true );
			for ( int hitIndex = 0; hitIndex != hitCount; hitIndex++ )
			{
				if ( Collides( flags, m_tmpColliderHits[hitIndex] ) )
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Builds the tree's world pose as AddTree does, with width and height scales times
	/// collisionScale, and rejects the tree on the first colliding hit.
	/// </summary>
	private bool CanPlaceTree( TreeInstance tree, PlacementFlags flags, float collisionScale, ref CollisionData collisionData )
	{
		var treePosition = m_terrain.transform.position + Vector3.Scale( tree.position, m_terrain.terrainData.size );
		var treeRotation = Quaternion.Euler( 0, Mathf.Rad2Deg * tree.rotation, 0 );

		var scale = new Vector3( tree.widthScale, tree.heightScale, tree.widthScale ) * collisionScale;

		Matrix4x4 destinationMeshWorld = Matrix4x4.TRS( treePosition, treeRotation, scale );

		foreach( var source in collisionData.Colliders )
		{
			int hitCount = source.Overlap( ref collisionData.SourceInvWorld,
			                               ref collisionData.SourceInvWorldRot,
			                               ref destinationMeshWorld,
			                               ref treeRotation,
			                               m_tmpColliderHits,
			                               -1,
			                               QueryTriggerInteraction.Ignore, true );

			for ( int hitIndex = 0; hitIndex != hitCount; hitIndex++ )
			{
				if ( Collides( flags, m_tmpColliderHits[hitIndex] ) )
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Terrain colliders never block. Hits under the tree holder block only with CollideWithTrees,
	/// and hits under the detail holder only with CollideWithDetails. Any other collider blocks
	/// only with CollideWithObjects, and a holder hit whose flag is off never falls through to that
	/// check.
	/// </summary>
	private bool Collides( PlacementFlags flags, Collider hit )
	{
		if ( hit is TerrainCollider )
		{
			return false;
		}

		if ( hit.transform.IsChildOf( m_treeColliders ) )
		{
			if ( ( flags & PlacementFlags.CollideWithTrees ) != 0 )
			{
				return true;
			}
		}
		else if ( hit.transform.IsChildOf( m_detailColliders ) )
		{
			if ( ( flags & PlacementFlags.CollideWithDetails ) != 0 )
			{
				return true;
			}
		}
		else if ( ( flags & PlacementFlags.CollideWithObjects ) != 0 )
		{
			return true;
		}

		return false;
	}

	#endregion
}
