/*
 * Resets the path counter and allows 1000 pathfinding iterations per frame.
 */
using UnityEngine;
using UnityEngine.AI;

public class NavMeshMovementInitialization : MonoBehaviour
{
	private void Awake()
	{
		NavMeshPaths.PathCalculations = 0;
		NavMesh.pathfindingIterationsPerFrame = 1000;
	}
}
