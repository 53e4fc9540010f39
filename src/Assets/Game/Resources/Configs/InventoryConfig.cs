/*
 * References what the inventory uses: the item indicator effect, the full-inventory notices for
 * player and drill, and the drop crate prefabs.
 */
using UnityEngine;

public class InventoryConfig : ScriptableObject
{
    [SerializeField, NotNull]
    public PooledEffect ItemIndicator;

    [SerializeField, NotNull]
    public HudNotification InventoryFull;
    [SerializeField, NotNull]
    public HudNotification DrillInventoryFull;

    [NotNull, SerializeField]
    public DropCrate[] DropPrefabs = EmptyArray<DropCrate>.Value;
}
