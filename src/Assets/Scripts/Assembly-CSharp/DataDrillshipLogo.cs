/*
 * Data component choosing a logo sprite resource or flagging use of the player's logo.
 */
using UnityEngine;

public class DataDrillshipLogo : DataComponent
{
    public ResourceDefinition Sprite;

    public bool UsesPlayerLogo;
}
