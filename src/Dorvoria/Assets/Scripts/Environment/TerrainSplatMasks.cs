/*
 * Declares an empty MonoBehaviour whose body holds no state or callbacks.
 */
using UnityEngine;

public class TerrainSplatMasks : MonoBehaviour
{
}
