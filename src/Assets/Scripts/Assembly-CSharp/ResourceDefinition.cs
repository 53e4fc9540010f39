/*
 * Asset wrapping one object, whose icon is that object when it is a Sprite.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Resource definition")]
public class ResourceDefinition : Definition
{
    [NotNull]
    public Object Resource;

    public override Sprite GetIcon()
    {
        return Resource as Sprite;
    }
}
