/*
 * Reads a turret drone's weapon, ammo and health for display. Loaded ammo plus matching inventory
 * ammo gives the total. The inventory sum is cached and recomputed only when the inventory's
 * version changes.
 */
using Unity.Mathematics;
using UnityEngine;

public class HelperDroneTurretUi : MonoBehaviour {
    [NotNull, SerializeField]
    private HelperTurretDrone m_drone;
    [NotNull, SerializeField]
    private Health m_health;

    public Sprite WeaponIcon => m_drone.WeaponItem.GetIcon();
    public Sprite AmmoIcon => m_drone.Reloader != null && m_drone.Reloader.LoadedAmmoItem != null
        ? m_drone.Reloader.LoadedAmmoItem.GetIcon()
        : null;
    /// <summary>
    /// For example, 10 rounds loaded plus 60 in inventory gives 70. With no reloader, only the
    /// inventory part counts, and that part is 0 too.
    /// </summary>
    public int TotalAmmoAmount => (m_drone.Reloader != null ? m_drone.Reloader.LoadedAmmoAmount : 0) + InventoryAmmoAmount;

    public int InventoryAmmoAmount {
        get {
            if (m_drone.Reloader == null || m_drone.Inventory == null) {
                return 0;
            }

            // The inventory is summed again only after its version changes, so repeated reads each
            // frame are cheap.
            if (m_drone.Inventory.Version != m_inventoryVersion) {
                var inventory = m_drone.Inventory;
                m_inventoryVersion = inventory.Version;
                m_inventoryAmmoAmount = 0;
                var ammo = m_drone.Reloader.Ammunition;
                // Adds the inventory amount of each ammo type the reloader accepts.
                for (var i = 0; i < ammo.Length; i++) {
                    var ammoItem = ammo[i];
                    m_inventoryAmmoAmount += inventory.GetAmount(ammoItem, int.MaxValue);
                }
            }

            return m_inventoryAmmoAmount;
        }
    }

    public float HealthLevel => m_health.Level;

    /// <summary>
    /// Starts at -1, so the first read recomputes unless the inventory reports that same version.
    /// </summary>
    private int m_inventoryVersion = -1;
    private int m_inventoryAmmoAmount;
}
