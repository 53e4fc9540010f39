/*
 * Mirrors a weapon's loaded ammo through the stats on the weapon's slot in the user's inventory.
 * Every frame, RefreshLoadedAmmo reads the slot's ammo stats into the reloader once the inventory
 * version changes. The server always does this; a client only does it once enough time has passed
 * since its own last change. When the reloader's ammo changes on the server, OnLoadedAmmoChanged
 * writes or removes those stats and records the new version. The m_updating flag keeps the two
 * directions from feeding back into each other.
 */
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Networking;

public class WeaponReloaderSyncInventory : WeaponReloaderSync
{
    /// <summary>
    /// Last inventory version seen; -1 before any refresh.
    /// </summary>
    private int m_inventoryVersion = -1;
    /// <summary>
    /// Unscaled time of the most recent local ammo change; clients compare against it to hold off
    /// refreshing.
    /// </summary>
    private double m_lastLocalChange;
    /// <summary>
    /// True only while RefreshLoadedAmmo is applying inventory values, so OnLoadedAmmoChanged does
    /// not write them straight back.
    /// </summary>
    private bool m_updating;

    private void Awake()
    {
        RefreshLoadedAmmo();
    }

    private void Update()
    {
        RefreshLoadedAmmo();
    }

    private void RefreshLoadedAmmo()
    {
        var userInventory = Reloader.UserInventory as Inventory;
        if (userInventory == null)
        {
            // With no inventory, the ammo type is kept but the count drops to zero.
            Reloader.SetLoadedAmmo(Reloader.LoadedAmmoItem, 0);
            return;
        }

        // A client waits for its own recent change to reach the server before reading the
        // inventory, so stale slot stats don't undo it.
        if (NetworkServer.active || CanClientRefreshAmmo())
        {
            if (userInventory.HasChanged(ref m_inventoryVersion))
            {
                if (userInventory.TryFindSlot(Reloader.Weapon.Item, 0, out var index))
                {
                    var stats = userInventory.Slots[index].Stats;
                    // The stored ammo is accepted only if it is an ItemDefinition that the
                    // reloader lists in Ammunition; anything else counts as empty.
                    var equippedAmmo = stats.TryGet(RuntimeAssetCache<CommonStats>.Instance.LoadedAmmo, out var ammoValue) ? ammoValue.Storage.ObjectValue as ItemDefinition is { } asAmmo && Reloader.Ammunition.Contains(asAmmo) ? asAmmo : null : null;
                    // The count is read only when an ammo type was accepted, otherwise it is 0.
                    var equippedCount = equippedAmmo != null && stats.TryGet(RuntimeAssetCache<CommonStats>.Instance.LoadedAmmoAmount, out var countValue) ? countValue.Int : 0;
                    // The finally block clears the flag even if SetLoadedAmmo throws.
                    m_updating = true;
                    try
                    {
                        Reloader.SetLoadedAmmo(equippedAmmo, equippedCount);
                    }
                    finally
                    {
                        m_updating = false;
                    }
                }
            }
        }
    }

    public override void OnLoadedAmmoChanged(ItemDefinition ammo, int amount)
    {
        var userInventory = Reloader.UserInventory as Inventory;
        // Only the server writes slot stats, and never while a refresh is being applied.
        if (!m_updating && NetworkServer.active && userInventory != null && userInventory.TryFindSlot(Reloader.Weapon.Item, 0, out var index))
        {
            if (ammo != null)
            {
                userInventory.SetStat(index, RuntimeAssetCache<CommonStats>.Instance.LoadedAmmo, ammo);
                userInventory.SetStat(index, RuntimeAssetCache<CommonStats>.Instance.LoadedAmmoAmount, amount);
            }
            else
            {
                userInventory.RemoveStat(index, RuntimeAssetCache<CommonStats>.Instance.LoadedAmmo);
                userInventory.RemoveStat(index, RuntimeAssetCache<CommonStats>.Instance.LoadedAmmoAmount);
            }
            // Taking the new version here keeps the server's own write from counting as a change
            // on the next refresh.
            m_inventoryVersion = Reloader.UserInventory.Version;
        }

        // Recorded on client and server alike; CanClientRefreshAmmo measures its delay from this
        // point.
        m_lastLocalChange = Time.unscaledTimeAsDouble;
    }

    private bool CanClientRefreshAmmo()
    {
        float rtt = Player.LocalIdentity != null ? Player.LocalIdentity.connectionToServer.rtt : 0;
        // The timeout is 0.3 s plus two round trips, with rtt in milliseconds; for example, rtt
        // 100 gives 0.3 + 0.2 = 0.5 s.
        var modifyTimeout = 0.3f + rtt * 2 / 1000f;
        var elapsedModify = (float)(Time.unscaledTimeAsDouble - m_lastLocalChange);
        return Player.LocalIdentity != null && Player.LocalIdentity.connectionToServer != null && elapsedModify > modifyTimeout;
    }
}
