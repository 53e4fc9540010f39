/*
 * World item component holding an item definition, its per-instance stats and its stack count.
 */
using UnityEngine;

public class DroppedItem : MonoBehaviour
{
    [SerializeField, Tooltip("Reference to item definition")] private ItemDefinition m_definition;
    [SerializeField, Tooltip("Per-instance item stats"), PropertyType(typeof(ItemStat))]
    private PropertySet m_stats;

    public int ItemCount;
    
    public ItemDefinition Definition
    {
        get => m_definition;
        set => m_definition = value;
    }

    public PropertySetReader Stats => m_stats;

    public static DroppedItem Spawn(
        ItemDefinition item,
        PropertySetReader props,
        int amount,
        Vector3 position,
        Quaternion? rotation = null,
        Vector3 randomOffset = default)
    {
        // Each axis of randomOffset is scaled by its own random factor in [-1, 1]. An offset of
        // (0.5, 0, 0.5) scatters the position up to half a unit in x and z.
        position += Vector3.Scale(randomOffset, new Vector3(Random.value * 2 - 1, Random.value * 2 - 1, Random.value * 2 - 1));
        // Without a given rotation, a uniformly random one is used.
        rotation ??= Random.rotationUniform;

        return null;
    }
}
