/*
 * Vegetation layer asset describing how one terrain object set is scattered: its density per 10x10
 * meter area, the band of mask values it favors, placement flags and collision scale. Like
 * TerrainObjectSet, it raises its own static Updated event after inspector validation, deferred
 * through EditorUtils.DelayCall.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Terrain/Vegetation layer")]
public class VegetationLayer : ScriptableObject
{
    [Tooltip("The number of objects per area of 10x10 meters")]
    public float Density = 0.5f;
    [Range(0, 1)]
    [Tooltip("Which value in mask represents highest density")]
    public float MaskMean = 0.5f;
    [Range(0, 2)]
    [Tooltip("How far from MaskMean the objects will be spawned")]
    public float MaskDeviation = 0.15f;
    [Tooltip("Tree or detail mesh / billboard")]
    public TerrainObjectSet Object;
    [Tooltip("Objects won't be placed when in collision")]
    [EnumFlag]
    public PlacementFlags Flags = PlacementFlags.CollideWithObjects;
    [Tooltip("Scale of collision meshes, set to zero for dense objects (e.g. grass). When non-zero, it creates collider for each object during placement.")]
    public float CollisionScale = 1.0f;

    public static event Action<VegetationLayer> Updated;

    private void OnValidate()
    {
        // The handler is copied to a local before scheduling, so the delayed call runs the
        // subscribers present at validation time.
        Action<VegetationLayer> handler = Updated;
        if (handler != null)
        {
            EditorUtils.DelayCall(() =>
            {
                handler(this);
            });
        }
    }
}
