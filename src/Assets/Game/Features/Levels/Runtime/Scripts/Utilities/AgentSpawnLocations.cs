/*
 * Holds the spawn areas for navigation agents. Each area is a centre transform with a radius, a
 * minimum gap, a list of point offsets from the centre, a NavMesh agent type and a spawn type. The
 * validator flags the component when any area has no points yet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using static Unity.Mathematics.math;
using Unity.Mathematics;

/// <summary>
/// Holds spawning locations for agents.
/// </summary>
[ValidateComponent(typeof(SceneObjectIdentifier))]
public class AgentSpawnLocations : MonoBehaviour
{
    #region Serializable types
    /// <summary>
    /// Point offsets are relative to CenterPoint; a world position is the CenterPoint position plus
    /// the offset.
    /// </summary>
    [Serializable]
    public struct Element
    {
        /// <summary>
        /// FormerlySerializedAs keeps data that was saved under the field name "Location".
        /// </summary>
        [NotNull, FormerlySerializedAs("Location")]
        public Transform CenterPoint;

        [Tooltip("The radius of the circle in which the points are generated")]
        public float Radius;

        [Tooltip("Minimal distance between two points")]
        public float MinimalSpawningGap;

        [Tooltip("List of the points (around the CenterPoint). To get the point in world coordinatec take CenterPoint + Point[i]")]
        public Vector3[] Points;

        [NavMeshAgentId]
        public int AgentTypeId;

        public SpawnType SpawnType;
    }
    #endregion

    //================================================================================
    // Properties
    //================================================================================

    public ReadOnlySpan<Element> Locations => m_locations;

    //================================================================================
    // Private Fields
    //================================================================================

    [SerializeField] Element[] m_locations = EmptyArray<Element>.Value;

    //================================================================================
    // Validators
    //================================================================================

    [Validate("No points are generated")]
    public bool ValidatePointsFilled()
    {
        foreach (var element in m_locations)
        {
            // One empty area fails the whole check; an empty m_locations array passes.
            if (element.Points.Length == 0)
            {
                return false;
            }
        }
        return true;
    }
}
