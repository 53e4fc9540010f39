using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Waypoints an agent patrols through (in order or at random), e.g. around a landing site or a structure.
/// </summary>
public class PatrolPath : MonoBehaviour
{
    [NotNull, SerializeField]
    private Transform[] m_waypoints = EmptyArray<Transform>.Value;

    public ArrayReader<Transform> Waypoints => m_waypoints;
    public int Length => m_waypoints.Length;
    public Transform this[int index] => m_waypoints[index];
}
