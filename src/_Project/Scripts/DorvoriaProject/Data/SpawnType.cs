/*
 * An empty asset type made from the Game/Spawn type menu, with no data of its own.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Spawn type")]
public class SpawnType : ScriptableObject
{

}
