/*
 * Serializable settings that decide where a periscope may be placed on the travel map and on
 * island terrain; PeriscopeUtils reads them when finding a location and choosing a state.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

[Serializable]
public struct PeriscopePlacementData
{
    /// <summary>
    /// NavMeshSampleAreaMask and NavMeshSampleAgentId are not set here, so Default leaves them at
    /// zero.
    /// </summary>
    public static readonly PeriscopePlacementData Default = new PeriscopePlacementData
    {
        PeriscopeAreaMask = 4194304,
        PeriscopeLocationMaxDistance = 1000,
        SurfaceHeight = 1.8f,
        NavMeshSampleDistance = 10,
        NavMeshHeightDifference = 0.5f,
    };

    [Tooltip("Travel map NavMeshArea mask where periscope can be used"), NavMeshAreaMask]
    public int PeriscopeAreaMask;

    [Tooltip("Max distance between drillship and potential PeriscopeLocation")]
    public float PeriscopeLocationMaxDistance;

    [Tooltip("Height of the periscope over the surface, used when placing periscope on terrain")]
    public float SurfaceHeight;

    [Tooltip("NavMeshArea when validating periscope placement on terrain based on Area"), NavMeshAreaMask]
    public int NavMeshSampleAreaMask;

    [Tooltip("NavMeshArea when validating periscope placement on terrain based on Agent"), NavMeshAgentId]
    public int NavMeshSampleAgentId;

    [Tooltip("NavMesh sampling distance when validating periscope placement on terrain")]
    public float NavMeshSampleDistance;

    [Tooltip("Max distance between NavMesh and terrain for valid placement position")]
    public float NavMeshHeightDifference;
}
