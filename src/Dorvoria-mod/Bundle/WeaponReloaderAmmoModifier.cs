/*
 * At bundle init, patches a reloader ammo definition through ContentPatch. Capacity and reload
 * time change only when set to zero or more. The ammunition list changes only when ammo is added
 * or removed. With RemoveAllAmmo the list becomes AddedAmmo; otherwise removals and additions are
 * applied step by step.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/Weapon Reloader Ammo Modifier", fileName = "WeaponReloaderAmmoModifier")]
public class WeaponReloaderAmmoModifier : BundleInitAsset {
    [Tooltip("New ammo capacity, negative value keeps original capacity")]
    public int AmmoCapacity = -1;
    [Tooltip("New reload time, negative value keeps original reload time")]
    public float ReloadTime = -1.0f;

    [NotNull]
    [Tooltip("Definition to modify")]
    public WeaponReloaderAmmoDefinition ReloaderAmmoDefinition;
    [Tooltip("True to remove all ammo, except AddedAmmo")]
    public bool RemoveAllAmmo;
    [NotNull]
    [Tooltip("Ammo to remove")]
    public AmmoDefinition[] RemovedAmmo;
    [NotNull]
    [Tooltip("Ammo to add")]
    public AmmoDefinition[] AddedAmmo;

    public override void Init() {
        if (AmmoCapacity >= 0) {
            ContentPatch.SetValue(AmmoCapacity, () => ref ReloaderAmmoDefinition.AmmoCapacity);
        }
        if (ReloadTime >= 0.0f) {
            ContentPatch.SetValue(ReloadTime, () => ref ReloaderAmmoDefinition.ReloadTime);
        }

        if (AddedAmmo.Length > 0 || RemovedAmmo.Length > 0) {
            if (RemoveAllAmmo) {
                ContentPatch.SetValue(AddedAmmo, () => ref ReloaderAmmoDefinition.Ammunition);
            } else {
                var ammo = ReloaderAmmoDefinition.Ammunition;
                foreach (var removed in RemovedAmmo) {
                    // Each removed entry looks up one index and passes it to Except; each added
                    // entry is appended only when it is not already contained.
                    if (ammo.TryGetIndexOf(removed, out int index)) {
                        ammo = ammo.Except(index);
                    }
                }
                foreach (var added in AddedAmmo) {
                    if (!ammo.Contains(added)) {
                        ammo = ammo.Append(added);
                    }
                }
                // When no step changed it, ammo is still the original reference, so no patch is
                // made.
                if (ammo != ReloaderAmmoDefinition.Ammunition) {
                    ContentPatch.SetValue(ammo, () => ref ReloaderAmmoDefinition.Ammunition);
                }
            }
        }
    }
}
