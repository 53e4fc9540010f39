/*
 * Reloader whose capacity, reload time, accepted ammunition and HUD format come from a shared
 * WeaponReloaderAmmoDefinition asset. The remaining reload behaviour is inherited from
 * WeaponReloaderDefault.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Reloader that reloads ammo from user's inventory.
/// </summary>
public class WeaponReloaderAmmo : WeaponReloaderDefault
{
    [NotNull]
    [SerializeField]
    private WeaponReloaderAmmoDefinition m_definition;

    public WeaponReloaderAmmoDefinition Definition => m_definition;
    public override ReadOnlySpan<ItemDefinition> Ammunition => m_definition.Ammunition;
    public override int AmmoCapacity => m_definition.AmmoCapacity;
    public override float ReloadDuration => m_definition.ReloadTime;
    public override string DisplayFormat => m_definition.DisplayFormat;

    protected override void GetLoadedAmmo(out AmmoStats ammoStats)
    {
        // A null item or one that is not an AmmoDefinition yields default stats.
        ammoStats = LoadedAmmoItem is AmmoDefinition ad ? ad.AmmoStats : default;
    }
}
