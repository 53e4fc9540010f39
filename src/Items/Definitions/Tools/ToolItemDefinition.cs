using UnityEngine;

/// <summary>
/// Item that is held in the hands: equipping it spawns its tool prefab under the user.
/// </summary>
[CreateAssetMenu(menuName = "Items/Tool Item")]
public class ToolItemDefinition : ItemDefinition
{
    [NotNull, SerializeField, Tooltip("Tool spawned in the hands when the item is equipped")]
    private Tool m_prefab;

    public Tool Prefab => m_prefab;
}
