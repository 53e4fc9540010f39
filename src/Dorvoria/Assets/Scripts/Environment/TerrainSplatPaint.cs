/*
 * Declares an empty MonoBehaviour with nothing defined inside its class body.
 */
using UnityEngine;

public class TerrainSplatPaint : MonoBehaviour
{
}
