/*
 * Asset holding one reload setup: magazine size, reload time in seconds, accepted ammo items and
 * the HUD ammo format.
 */
using UnityEngine;

/// <summary>
/// Definition of <see cref="WeaponReloaderAmmo"/>.
/// </summary>
[CreateAssetMenu(menuName = "Game/Weapons/Ammo Reloader")]
public class WeaponReloaderAmmoDefinition : Definition
{
    [Tooltip("The capacity of magazine")]
    public int AmmoCapacity = 2;
    [Tooltip("Time to reload magazine")]
    public float ReloadTime = 2f;
    [Tooltip("Ammunition items")]
    public AmmoDefinition[] Ammunition = EmptyArray<AmmoDefinition>.Value;

    /// <summary>
    /// Rich-text format with two placeholders; the second number is drawn at 72% size.
    /// </summary>
    [Tooltip("Ammo display format for HUD")]
    public string DisplayFormat = "{0} <size=72%>/ {1}</size>";
}
