/*
 * Component with no members of its own; it has effect only by being attached.
 */
using UnityEngine;

public class BoardingDroneIgnoreTerrain : MonoBehaviour
{
}
