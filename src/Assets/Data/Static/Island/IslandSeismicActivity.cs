/*
 * Stores an island's seismic activity level, limited in the inspector to 0 to 1.
 */
using UnityEngine;

public class IslandSeismicActivity : MonoBehaviour
{
	[Range(0f, 1f)]
	[Tooltip("Seismic activity level")]
	public float Activity;
}
