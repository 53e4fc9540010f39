/*
 * Lists item definitions for a landing site; LandingSiteKnownItemUnlock adds them to ItemMemory
 * once a drillship finishes deploying there.
 */
using UnityEngine;

public class LandingSiteKnownItems : MonoBehaviour
{
    public ArrayReader<ItemDefinition> Items => m_items;

    [NotNull]
    [SerializeField]
    [Tooltip("Items added into known items when player drillship arrives at landing site.")]
    private ItemDefinition[] m_items = EmptyArray<ItemDefinition>.Value;
}
