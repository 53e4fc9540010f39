/*
 * Asset definition with no members, creatable from the Game editor menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Tag definition")]
public class TagDefinition : Definition
{
}
