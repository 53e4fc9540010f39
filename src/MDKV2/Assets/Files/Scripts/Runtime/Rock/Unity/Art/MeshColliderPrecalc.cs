/*
 * Holds only bake settings, the source renderers and the output mesh asset that a bake step
 * overwrites, and runs no code itself.
 */
using System;
using UnityEngine;

public class MeshColliderPrecalc : MonoBehaviour
{
    [Tooltip("This mesh prefab gets overwritten during bake")]
    public Mesh OutputMeshPrefab;
    [Tooltip("Components used in baking, mesh renderers and skinned mesh renderers are supported")]
    public Renderer[] BakeSources = Array.Empty<Renderer>();
}
