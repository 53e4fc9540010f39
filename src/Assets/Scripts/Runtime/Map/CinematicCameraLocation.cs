/*
 * Holds a Transform reference that marks where the cinematic camera goes.
 */
using UnityEngine;

public class CinematicCameraLocation : MonoBehaviour
{
	[Tooltip("Transform for the cinematic camera")]
	public Transform Target;
}
