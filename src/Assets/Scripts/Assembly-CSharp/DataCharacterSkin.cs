/*
 * Data component referencing the CharacterSkinDefinition applied to a character.
 */
using UnityEngine;

public class DataCharacterSkin : DataComponent
{
    public CharacterSkinDefinition Definition;
}
