/*
 * Declares an empty Unity component; its class body adds no data or logic.
 */
using UnityEngine;

public class TerrainMasks : MonoBehaviour
{
}
