/*
 * At bundle init, logs the change and then passes the new capacity (1 to 128), the prefab's
 * current capacity and a setter that calls SetCapacity on the inventory prefab to
 * ContentPatch.SetValue.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/Inventory Capacity Modifier", fileName = "InventoryCapacityModifier")]
public class InventoryCapacityModifier : BundleInitAsset {
    [Range(1, 128)]
    public int Capacity = 50;
    [NotNull]
    public Inventory InventoryPrefab;

    public override void Init() {
        UnityEngine.Debug.Log($"{nameof(InventoryCapacityModifier)}: Changing inventory capacity from {InventoryPrefab.Capacity} to {Capacity} for {InventoryPrefab.gameObject.name}");
        ContentPatch.SetValue(Capacity, InventoryPrefab.Capacity, v => InventoryPrefab.SetCapacity(v));
    }
}
