/*
 * A TerrainHole subclass that adds no members of its own.
 */
using Unity.Mathematics;
using UnityEngine;

public class EditorTerrainHole : TerrainHole
{

}
